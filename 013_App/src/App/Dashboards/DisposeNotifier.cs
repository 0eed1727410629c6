/*
 * Lets an owner react to disposal: the base Component disposal runs first, then the disposing flag
 * is passed to the callback given at construction.
 */
using System;
using System.ComponentModel;

namespace App.Dashboards
{
    internal class DisposeNotifier : Component
    {
        private readonly Action<bool> disposeCallback;

        public DisposeNotifier(Action<bool> callback)
        {
            this.disposeCallback = callback;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.disposeCallback(disposing);
        }
    }

}
