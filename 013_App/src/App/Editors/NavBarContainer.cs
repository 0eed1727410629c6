using System.Windows.Forms;
using DevExpress.XtraNavBar;

namespace App.Editors
{
    /// <summary>
    /// A container of views as links of a navigation bar (aNb, one group) beside a content panel
    /// (aNC) that holds the view controls, one visible at a time.
    /// </summary>
    internal class NavBarContainer : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>The navigation bar; its first group holds a link per view.</summary>
        public NavBarControl aNb;

        /// <summary>The panel the view controls fill.</summary>
        public Panel aNC;

        public NavBarContainer()
        {
            aNC = new Panel { Dock = DockStyle.Fill };
            aNb = new NavBarControl { Dock = DockStyle.Left };
            aNb.Groups.Add(string.Empty);
            // The content panel is added first so the docked bar takes its side before the panel
            // fills the rest.
            Controls.Add(aNC);
            Controls.Add(aNb);
        }

        /// <summary>Gives the focus to the visible view.</summary>
        public void A()
        {
            foreach (Control control in aNC.Controls)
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
