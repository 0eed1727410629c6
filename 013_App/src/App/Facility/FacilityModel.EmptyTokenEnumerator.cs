using System;
using System.Diagnostics;
using App.Memory;

namespace App.Facility;

internal partial class FacilityModel
{
    /// <summary>
    /// The state of the built-in namespace choices enumerator: -2 before its first GetEnumerator
    /// call, 0..9 while stepping, -1 when finished.
    /// </summary>
    private sealed partial class EmptyTokenEnumerator
    {
        private int state;

        private AutoCompleteChoice current;

        private readonly int threadId;

        [DebuggerHidden]
        public EmptyTokenEnumerator(int state)
        {
            this.state = state;
            this.threadId = System.Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// The enumerator holds nothing to release.
        /// </summary>
        [DebuggerHidden]
        void IDisposable.Dispose()
        {
        }
    }
}
