/*
 * Event data carrying a single item, set once by the constructor.
 */
using System;
namespace Collections {
    internal class ItemEventArgs : EventArgs {
        public readonly Item Item;

        public ItemEventArgs(Item item) {
            this.Item = item;
        }
    }
}
