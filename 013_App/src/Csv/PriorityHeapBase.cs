namespace Csv
{
    /// <summary>
    /// The binary heap of Helpers.PriorityHeap under the names the event calendar and the path
    /// search use: Add, Pop, Peek, Remove and b (clear), with the node hooks named AssignHeapIndex,
    /// GetPriorityOf, UnknownPriority, MinimumOf and Compare.
    /// </summary>
    internal abstract class PriorityHeapBase<T0, T1> : Helpers.PriorityHeap<T0, T1> where T0 : class
    {
        protected abstract void AssignHeapIndex(T0 node, int index);

        protected abstract T1 GetPriorityOf(T0 node);

        protected abstract T1 UnknownPriority { get; }

        protected abstract T1 MinimumOf(T1 first, T1 second);

        protected abstract int Compare(T0 first, T0 second);

        protected sealed override void SetHeapIndex(T0 node, int index) => this.AssignHeapIndex(node, index);

        protected sealed override T1 GetPriority(T0 node) => this.GetPriorityOf(node);

        protected sealed override T1 DefaultPriority => this.UnknownPriority;

        protected sealed override T1 CombinePriorities(T1 priority0, T1 priority1) => this.MinimumOf(priority0, priority1);

        protected sealed override int CompareItems(T0 nodeOne, T0 nodeTwo) => this.Compare(nodeOne, nodeTwo);

        public void Add(T0 node)
        {
            this.Enqueue(node);
        }

        /// <summary>
        /// Removes and returns the minimum node.
        /// </summary>
        public T0 Pop()
        {
            return this.Dequeue();
        }

        /// <summary>
        /// The minimum node, left in the heap. After a Pop the root slot is empty until the next
        /// change, and the minimum is then the smaller of the root's two children.
        /// </summary>
        public T0 Peek()
        {
            if (this.Count == 0)
            {
                throw new System.InvalidOperationException("No items on the heap");
            }
            if (this.IsRootFilled)
            {
                return this.ItemAt(0);
            }
            T0 left = this.ItemAt(1);
            T0 right = this.Count >= 2 ? this.ItemAt(2) : null;
            return right != null && this.Compare(right, left) < 0 ? right : left;
        }

        public void Remove(T0 node)
        {
            T1 _;
            this.Remove(node, out _);
        }

        /// <summary>
        /// Empties the heap.
        /// </summary>
        public void b()
        {
            this.Clear();
        }
    }
}
