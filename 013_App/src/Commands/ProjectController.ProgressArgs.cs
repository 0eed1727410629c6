using System;

namespace Commands
{
    internal sealed partial class ProjectController
    {
        /// <summary>
        /// Tells handlers that the controller's active view changed: the view before and the view
        /// now (either may be a view still being made, which handlers wait for).
        /// </summary>
        public sealed class ProgressArgs : EventArgs
        {
            public ProgressArgs(object oldValue, object newValue)
            {
                OldValue = oldValue;
                NewValue = newValue;
            }

            public object OldValue { get; }

            public object NewValue { get; }
        }
    }
}
