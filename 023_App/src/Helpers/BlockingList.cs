using System;
using System.Collections.Generic;
using System.Threading;

namespace Helpers
{
    /// <summary>
    /// A thread-safe collection that preserves the order of our input.
    /// </summary>
    internal class BlockingList<T0>
    {
        private List<T0> items = new List<T0>();
        private object sync = new object();

        public void Add(T0 item)
        {
            lock (this.sync)
            {
                this.items.Add(item);
                // Wakes one thread waiting in TakeMatching.
                Monitor.Pulse(this.sync);
            }
        }

        /// <summary>
        /// Blocks until the collection is not empty, then removes and returns the first element
        /// satisfying the predicate, or the first element if none does.
        /// </summary>
        public T0 TakeMatching(Predicate<T0> predicate)
        {
            lock (this.sync)
            {
                // Rechecked after waking, since another taker may have emptied the list.
                while (this.items.Count == 0)
                    Monitor.Wait(this.sync);
                // The predicate runs while the lock is held. With no match the oldest item is
                // taken, so this never waits for a matching item.
                var idx = this.items.FindIndex(predicate);
                if (idx == -1)
                {
                    idx = 0;
                }
                var val = this.items[idx];
                this.items.RemoveAt(idx);
                return val;
            }
        }
    }
}
