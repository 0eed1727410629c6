/*
 * Event data that pairs an ExperimentRunner with an integer index, both set once in the
 * constructor and read back through the Item and Index methods.
 */
using System;
using AddInRegistry;

namespace App.Diagnostics {
    internal class ItemEventArgs : EventArgs {
        /// <summary>
        /// Stores both arguments as given, without checking them.
        /// </summary>
        internal ItemEventArgs(ExperimentRunner item, int index) {
            this.item = item;
            this.index = index;
        }

        public ExperimentRunner Item() {
            return item;
        }
        public int Index() {
            return index;
        }
        private ExperimentRunner item;
        private int index;
    }
}
