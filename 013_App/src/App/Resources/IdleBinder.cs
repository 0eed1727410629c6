/*
 * Drives repeated redraws of a target. OnIdle runs on every application idle event and, after
 * Attach, on each view refresh from the project controller, calling DrawFrame on the target. The
 * target is held only through a WeakReference, so once it has been collected the next event
 * unsubscribes from both sources and the binder stays inert.
 */
namespace App.Resources
{
    using System;
    using System.Windows.Forms;
    using App.ResourceLocations;
    using global::Commands;

    class IdleBinder
    {
        private ProjectController controller;
        private WeakReference targetReference;
        public IdleBinder(IIdleTarget target)
        {
            targetReference = new WeakReference(target);
            Application.Idle += OnIdle;
        }

        public void Attach(ProjectController projectController)
        {
            controller = projectController;
            this.controller.AddViewRefreshed(new EventHandler(OnIdle));
        }
        private void OnIdle(object sender, EventArgs e)
        {
            if (this.targetReference != null)
            {
                IIdleTarget target = this.targetReference.Target as IIdleTarget;
                if (target != null)
                {
                    target.DrawFrame(sender, e);
                    return;
                }
            }
            Application.Idle -= OnIdle;
            if (this.controller != null)
            {
                this.controller.RemoveViewRefreshed(new EventHandler(OnIdle));
            }
            // Clearing the reference sends any later call from either source straight to the
            // unsubscribe path again.
            this.targetReference = null;
        }
    }
}
