// Stand-in for the report designer's script editor pane (DevExpress.XtraReports.Design.ScriptControl): the pane that
// holds the script text editor; the stand-in designer runs no scripts.
using System.Windows.Forms;
using DevExpress.XtraRichEdit;

namespace DevExpress.XtraReports.Design
{
    public class ScriptControl : UserControl
    {
        private SyntaxEditor syntaxEditor = new SyntaxEditor { Dock = DockStyle.Fill };

        public ScriptControl()
        {
            Controls.Add(syntaxEditor);
        }
    }
}
