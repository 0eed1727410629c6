/*
 * Carries one AddInRegistry.ExperimentRunner and one integer to event handlers, both set at
 * construction and read back through GetElement and GetIndex.
 */
using System;

namespace Extensibility
{
    internal class ObjectEventArgs : EventArgs
    {
        private readonly AddInRegistry.ExperimentRunner progress;
        private readonly int threadNum;

        /// <summary>
        /// Internal, so only code in this assembly can create these arguments, and neither value
        /// changes afterwards.
        /// </summary>
        internal ObjectEventArgs(AddInRegistry.ExperimentRunner progress, int threadNum)
        {
            this.progress = progress;
            this.threadNum = threadNum;
        }

        public AddInRegistry.ExperimentRunner GetElement()
        {
            return this.progress;
        }

        public int GetIndex()
        {
            return this.threadNum;
        }
    }
}
