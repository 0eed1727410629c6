/*
 * Wraps one compositor added to a viewport at construction. Enable and Disable switch it on and
 * off, and Dispose removes it and drops both references.
 */
using System;

using AldaLix;
using OgreBindingInterfaces;

namespace App
{
    class GlowHighlighter : IDisposable
    {
        const string CompositorName = "Dorvetec/GlowHilighter";

        private IOgreViewport viewport;
        private object compositor;
        private bool enabled;

        public GlowHighlighter(IOgreViewport v)
        {
            viewport = v;
            compositor = viewport.AddCompositor(CompositorName);
        }

        public void Enable()
        {
            this.SetEnabled(true);
        }
        public void Disable()
        {
            this.SetEnabled(false);
        }

        /// <summary>
        /// enabled starts false, so the first Enable reaches the viewport and a Disable before that
        /// is skipped.
        /// </summary>
        private void SetEnabled(bool value)
        {
            if(enabled != value)
            {
                enabled = value;
                viewport.SetCompositorEnabled(compositor, enabled);
            }
        }

        public void Dispose()
        {
            // Nulling the viewport makes a second Dispose do nothing.
            if (viewport != null)
            {
                viewport.RemoveCompositor(compositor);
                compositor = null;
                viewport = null;
            }
        }
    }
}
