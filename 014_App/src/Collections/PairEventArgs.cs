/*
 * Event data pairing two items, first and second, each stored read-only at construction.
 */
using System;
namespace Collections {
    internal class PairEventArgs : EventArgs {
        public readonly Item First;
        public readonly Item Second;

        public PairEventArgs(Item first, Item second) {
            this.First = first;
            this.Second = second;
        }
    }
}
