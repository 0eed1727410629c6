using System.Collections.Generic;
using System.Threading;

namespace Helpers
{
    /// <summary>
    /// Thread safe FIFO queue.
    /// </summary>
    internal class BlockingQueue<T0>
    {
        private Queue<T0> queue = new Queue<T0>();
        private object sync = new object();

        public void Enqueue(T0 item)
        {
            lock (this.sync)
            {
                this.queue.Enqueue(item);
                // Wakes one thread waiting in Dequeue or DequeueAll.
                Monitor.Pulse(this.sync);
            }
        }

        /// <summary>
        /// Dequeues an item, returning it once one becomes available.
        /// </summary>
        public T0 Dequeue()
        {
            lock (this.sync)
            {
                // The count is rechecked after waking, since another consumer may have taken the
                // item first.
                while (this.queue.Count == 0)
                    Monitor.Wait(this.sync);
                return this.queue.Dequeue();
            }
        }

        /// <summary>
        /// Dequeues all available items, returning a list of values.
        /// </summary>
        public List<T0> DequeueAll()
        {
            lock (this.sync)
            {
                // Blocks until at least one item exists, so the returned list is never empty.
                // Items come back in FIFO order.
                while (this.queue.Count == 0)
                    Monitor.Wait(this.sync);
                var ret = new List<T0>(this.queue.ToArray());
                this.queue.Clear();
                return ret;
            }
        }
    }
}
