/*
 * Coalesces size-change notifications by posting a single deferred BeginInvoke callback, which
 * then re-enters and runs the direct action.
 */
using System;
using System.Windows.Forms;

namespace App.Dashboards
{
    internal class ResizeGuard
    {
        private Control control;
        private bool pending;
        private bool invoking;

        public ResizeGuard(Control control)
        {
            this.control = control;
        }

        public void ExecuteOnUiThread(EventArgs e, Action<EventArgs> direct, Action<EventArgs> deferred)
        {
            // The direct action runs when the posted callback re-enters (pending and invoking) or
            // when the control has no handle, and it clears pending so the next resize posts
            // again.
            if (pending && invoking || control.Handle == IntPtr.Zero)
            {
                direct(e);
                pending = false;
                return;
            }
            // While a callback is pending, further calls are dropped, so a burst of resizes yields
            // one deferred call carrying the first EventArgs.
            if (!pending)
            {
                pending = true;
                control.BeginInvoke(new MethodInvoker(() =>
                {
                    invoking = true;
                    deferred(e);
                    invoking = false;
                }));
            }
        }
    }
}
