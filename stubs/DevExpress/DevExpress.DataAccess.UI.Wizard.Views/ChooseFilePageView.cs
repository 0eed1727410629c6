// Stand-in for the data source wizard's file page (DevExpress.DataAccess.UI.Wizard.Views.ChooseFilePageView): a path
// box with a Browse button that opens its file dialog.
using System.Windows.Forms;
using DevExpress.DataAccess.Wizard.Views;

namespace DevExpress.DataAccess.UI.Wizard.Views
{
    public class ChooseFilePageView : UserControl, IChooseFilePageView
    {
        protected OpenFileDialog openDialog = new OpenFileDialog();
        private readonly TextBox path = new TextBox { Dock = DockStyle.Fill };

        public ChooseFilePageView()
        {
            var browse = new Button { Text = "Browse...", Dock = DockStyle.Right };
            browse.Click += (sender, e) =>
            {
                if (openDialog.ShowDialog(this) == DialogResult.OK)
                    path.Text = openDialog.FileName;
            };
            Controls.Add(path);
            Controls.Add(browse);
            Height = path.Height;
        }
    }
}
