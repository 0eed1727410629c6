using System;

namespace Extensibility
{
    /// <summary>
    /// Event data pairing a model record with the worker thread number that raised the event, so
    /// handlers can tell parallel replications apart.
    /// </summary>
    public class ObjectEventArgs : EventArgs
    {
        private readonly Grids.ModelRecord progress;
        private readonly int threadNum;

        internal ObjectEventArgs(Grids.ModelRecord progress, int threadNum)
        {
            this.progress = progress;
            this.threadNum = threadNum;
        }

        public Grids.ModelRecord GetElement()
        {
            return this.progress;
        }

        public int GetIndex()
        {
            return this.threadNum;
        }
    }
}
