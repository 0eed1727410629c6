using System.Windows.Forms;
using DevExpress.XtraBars.Docking;

namespace App.Editors
{
    /// <summary>
    /// A container of views in dock panels: the first view fills the container itself, and the
    /// dock manager (aNA) makes a floating panel for each later one.
    /// </summary>
    internal class DockContainer : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>The dock manager whose panels hold the views after the first.</summary>
        public DockManager aNA;

        public DockContainer()
        {
            aNA = new DockManager();
            aNA.Form = this;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                aNA.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
