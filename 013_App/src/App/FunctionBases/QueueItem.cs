namespace App.FunctionBases
{
    using App.Collections;
    using App.Facility;
    using App.Properties;
    using App.Tokens;

    /// <summary>
    /// A node of a ranked linked queue: the queued value, its rank, the time it entered, the queue it
    /// is in and its neighbours. Nodes are rented from and returned to a NodePool, so a node is reset
    /// before reuse. The value tells the token and the object the item waits for.
    /// </summary>
    internal sealed class QueueItem<T0> : IQueueItem where T0 : class
    {
        private T0 value;
        private double rank;
        private double entryTime;
        private int position;
        private bool associatedObjectDestroying;
        private LinkedQueue<T0> queue;
        private QueueItem<T0> previous;
        private QueueItem<T0> next;

        /// <summary>The queued value.</summary>
        public T0 E() => value;

        public T0 GetItem() => value;

        public T0 GetValue() => value;

        public T0 Value => value;

        public void SetValue(T0 item)
        {
            value = item;
        }

        /// <summary>The rank the queue orders the value by.</summary>
        public double GetOrderingRank() => rank;

        public void SetOrderingRank(double itemRank)
        {
            rank = itemRank;
        }

        /// <summary>The time the value entered the queue; its wait is measured from it.</summary>
        public double GetEntryTime() => entryTime;

        public void SetEntryTime(double time)
        {
            entryTime = time;
        }

        /// <summary>
        /// The 1-based place the value had in the last scan of its queue, numbered afresh by each
        /// scan and shown in the traces of the selected item.
        /// </summary>
        public int Position
        {
            get => position;
            set => position = value;
        }

        public int f() => position;

        public void a(int index)
        {
            position = index;
        }

        public int GetRank() => position;

        public void SetRank(int index)
        {
            position = index;
        }

        public void SetRankIndex(int index)
        {
            position = index;
        }

        /// <summary>The rank index, as the batch traces read it.</summary>
        public int GetEntityType() => position;

        /// <summary>The token of the value, or null.</summary>
        public TokenRunSpace TokenRunSpace => (value as ITokenContext)?.TokenRunSpace;

        /// <summary>The object the value waits for; null once that object is being destroyed.</summary>
        public ObjectRunSpace AssociatedObjectRunSpace => associatedObjectDestroying ? null : (value as ITokenContext)?.AssociatedObjectRunSpace;

        /// <summary>The item's slot in its associated object's list of items.</summary>
        public int AssociatedObjectQueueItemListIndex { get; set; }

        /// <summary>The object's cost when the item entered, then the cost accrued while it waited.</summary>
        public double CostValue { get; set; }

        /// <summary>The queue state the item waits in, or null.</summary>
        public Entity2 ParentQueueStateRunSpace => queue?.Context;

        public global::Dorvetec.Containers.QueueStateType ParentQueueStateType => queue?.Context?.QueueStateType ?? default(global::Dorvetec.Containers.QueueStateType);

        /// <summary>
        /// Takes the item out of the queue state it waits in; prioritized hands it to the queue's
        /// prioritized removal, where the queue has one.
        /// </summary>
        public void RemoveFromParentQueueState(bool prioritized)
        {
            queue?.Context?.RemoveItem(this, prioritized);
        }

        /// <summary>
        /// The associated object is being destroyed and clears its own list of items: the item lets go
        /// of it, so leaving its queue later does not touch that list.
        /// </summary>
        public void NotifyAssociatedObjectDestroying()
        {
            associatedObjectDestroying = true;
        }

        /// <summary>The queue the node is in, or null.</summary>
        public LinkedQueue<T0> GetQueue() => queue;

        public void SetQueue(LinkedQueue<T0> owner)
        {
            queue = owner;
        }

        /// <summary>The node before this one (towards the head), or null.</summary>
        public QueueItem<T0> GetPrevious() => previous;

        public void SetPrevious(QueueItem<T0> node)
        {
            previous = node;
        }

        /// <summary>The node after this one (towards the tail), or null.</summary>
        public QueueItem<T0> g() => next;

        public QueueItem<T0> Next() => next;

        public QueueItem<T0> GetNext() => next;

        public void SetNext(QueueItem<T0> node)
        {
            next = node;
        }

        /// <summary>Clears the node (value, rank, times, queue and links) before it goes back to its pool.</summary>
        public void Reset()
        {
            value = default(T0);
            rank = 0.0;
            entryTime = 0.0;
            position = 0;
            associatedObjectDestroying = false;
            queue = null;
            previous = null;
            next = null;
        }
    }
}
