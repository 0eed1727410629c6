/*
 * Event data holding an experiment and an integer index, both set by the internal constructor and
 * only read back afterwards through the two getter methods.
 */
using System;
using App.Experimentation;

namespace App.Diagnostics
{
    internal class ElementChildEventArgs : EventArgs
    {
        private Experiment2 source;
        private int index;

        internal ElementChildEventArgs(Experiment2 source, int index)
        {
            this.source = source;
            this.index = index;
        }

        public Experiment2 GetSource()
        {
            return source;
        }

        public int GetIndex()
        {
            return index;
        }
    }
}
