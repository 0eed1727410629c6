using System;

namespace App.Support2
{
    /// <summary>
    /// Ties a pipe link to the sandboxed host process it was opened for, by that process's handle.
    /// The handle stays owned by the launcher's ProcessHandle; disposing this only lets it go.
    /// </summary>
    internal sealed class ProcessPipeClient : IDisposable
    {
        private IntPtr processHandle;

        public ProcessPipeClient(IntPtr processHandle)
        {
            this.processHandle = processHandle;
        }

        public void Dispose()
        {
            processHandle = IntPtr.Zero;
        }
    }
}
