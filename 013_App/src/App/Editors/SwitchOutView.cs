using System.Windows.Forms;

namespace App.Editors
{
    /// <summary>
    /// The main window's area for views: its panel (ControlPanel) holds the view controls, one
    /// visible at a time, with no titles shown.
    /// </summary>
    internal class SwitchOutView : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>The panel the view controls fill.</summary>
        public Panel ControlPanel;

        public SwitchOutView()
        {
            ControlPanel = new Panel { Dock = DockStyle.Fill };
            Controls.Add(ControlPanel);
        }

        /// <summary>Gives the focus back to the visible view.</summary>
        public void RefreshSelection()
        {
            foreach (Control control in ControlPanel.Controls)
            {
                if (control.Visible)
                {
                    control.Select();
                    return;
                }
            }
        }
    }
}
