namespace App.FunctionBases
{
    using App.Collections;

    /// <summary>
    /// A node of a ranked linked queue: the queued value, its rank, the queue it is in and its
    /// neighbours. Nodes are rented from and returned to a NodePool, so a node is reset before reuse.
    /// </summary>
    internal sealed class QueueItem<T0> where T0 : class
    {
        private T0 value;
        private double rank;
        private LinkedQueue<T0> queue;
        private QueueItem<T0> previous;
        private QueueItem<T0> next;

        /// <summary>The queued value.</summary>
        public T0 E() => value;

        public T0 GetItem() => value;

        public T0 Value => value;

        public void A(T0 item)
        {
            value = item;
        }

        /// <summary>The rank the value was queued with.</summary>
        public double F() => rank;

        public void a(double itemRank)
        {
            rank = itemRank;
        }

        /// <summary>The queue the node is in, or null.</summary>
        public LinkedQueue<T0> GetQueue() => queue;

        public void A(LinkedQueue<T0> owner)
        {
            queue = owner;
        }

        /// <summary>The node before this one (towards the head), or null.</summary>
        public QueueItem<T0> G() => previous;

        public void A(QueueItem<T0> node)
        {
            previous = node;
        }

        /// <summary>The node after this one (towards the tail), or null.</summary>
        public QueueItem<T0> g() => next;

        public void a(QueueItem<T0> node)
        {
            next = node;
        }

        /// <summary>Clears the node (value, rank, queue and links) before it goes back to its pool.</summary>
        public void H()
        {
            value = default(T0);
            rank = 0.0;
            queue = null;
            previous = null;
            next = null;
        }
    }
}
