using System.Collections.Generic;

namespace App.Diagnostics
{
    /// <summary>
    /// Thread safe FIFO queue whose reader takes every waiting item at once: Add queues one item
    /// and wakes a waiting reader; Get blocks until at least one item is queued and returns all
    /// of them in order.
    /// </summary>
    internal class BatchQueue<T0> : Helpers.BlockingQueue<T0>
    {
        public void Add(T0 item)
        {
            this.Enqueue(item);
        }

        public List<T0> Get()
        {
            return this.DequeueAll();
        }
    }
}
