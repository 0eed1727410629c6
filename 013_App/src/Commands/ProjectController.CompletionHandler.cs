using System;
using App.Diagnostics;

namespace Commands
{
    internal sealed partial class ProjectController
    {
        /// <summary>
        /// Routes a change of the loaded project, and the release of the controller's busy lock,
        /// to the one action set in OnCompleted (the controller's default model view).
        /// </summary>
        private sealed class CompletionHandler
        {
            /// <summary>The controller the handler works for.</summary>
            public ProjectController Owner;

            /// <summary>Run on each project change and on each release of the busy lock.</summary>
            public Action OnCompleted;

            internal void HandleEvent(object sender, ItemEventArgs e)
            {
                Complete();
            }

            internal void Complete()
            {
                OnCompleted();
            }
        }
    }
}
