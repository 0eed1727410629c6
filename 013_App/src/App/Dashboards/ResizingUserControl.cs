/*
 * Routes OnSizeChanged through ResizeGuard. The first resize posts a callback that calls
 * OnSizeChanged again, and only that re-entry reaches base.OnSizeChanged, so SizeChanged is raised
 * later, once per burst of resizes.
 */
using System;
using DevExpress.XtraEditors;

namespace App.Dashboards
{
    internal class ResizingUserControl : XtraUserControl
    {
        private ResizeGuard resizeGuard;

        public ResizingUserControl()
        {
            InitializeComponent();
            resizeGuard = new ResizeGuard(this);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "UserControlWithProperResizing";
            ResumeLayout(false);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            resizeGuard.ExecuteOnUiThread(e, new Action<EventArgs>(RaiseBaseSizeChanged), new Action<EventArgs>(RaiseSizeChanged));
        }

        private void RaiseBaseSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

        private void RaiseSizeChanged(EventArgs e)
        {
            OnSizeChanged(e);
        }
    }
}
