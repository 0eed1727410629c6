using System;
using System.Collections.Generic;

namespace Helpers
{
    /// <summary>
    /// A binary heap where the heap nodes are stored and managed by the derived class.
    /// </summary>
    internal abstract class PriorityHeap<T0, T1> where T0 : class
    {
        /// <summary>
        /// Nodes are stored in array order. The children of slot i are at 2i+1 and 2i+2, and its
        /// parent is at (i-1)/2. After a Dequeue the root slot is left null and isRootFilled is
        /// false. The next Enqueue or Dequeue fills it, so one sift-down serves both operations.
        /// Every move of a node goes through SetHeapIndex, so GetHeapIndex always matches its slot.
        /// </summary>
        private const int InitialCapacity = 4096;
        private readonly List<T0> items = new List<T0>(InitialCapacity);
        private bool isRootFilled = false;
        private int count = 0;
        /// <summary>
        /// Slot of the last occupied entry. With the root filled, lastIndex + 1 == count; with the
        /// root empty, lastIndex == count.
        /// </summary>
        private int lastIndex = 0;

        protected PriorityHeap()
        {
        }

        /// <summary>
        /// Index this node in the structure
        /// </summary>
        protected abstract void SetHeapIndex(T0 node, int index);

        /// <summary>
        /// Get the index from this node
        /// </summary>
        protected abstract int GetHeapIndex(T0 node);

        /// <summary>
        /// Gets priority from a node
        /// </summary>
        protected abstract T1 GetPriority(T0 node);

        /// <summary>
        /// Gets priority when the stack is empty.
        /// </summary>
        protected abstract T1 DefaultPriority { get; }

        /// <summary>
        /// Combines two priorities into one.
        /// </summary>
        protected abstract T1 CombinePriorities(T1 priority0, T1 priority1);

        /// <summary>
        /// Compares two nodes to determine the minimum node
        /// </summary>
        /// <returns>-1 if nodeOne &lt; nodeTwo; 1 if nodeOne &gt; nodeTwo; 0 if nodeOne == nodeTwo</returns>
        protected abstract int CompareItems(T0 nodeOne, T0 nodeTwo);

        /// <summary>
        /// Gets the current number of items in the queue
        /// </summary>
        public int Count
        {
            get { return this.count; }
        }

        /// <summary>
        /// Live storage, including null slots. Reordering it bypasses SetHeapIndex.
        /// </summary>
        public List<T0> Items => this.items;

        /// <summary>
        /// Clears the heap of all values
        /// </summary>
        public void Clear()
        {
            this.items.Clear();
            this.count = 0;
            this.isRootFilled = false;
            this.lastIndex = 0;
        }

        /// <summary>
        /// Adds a node and returns the next (minimum) value in the queue
        /// </summary>
        public T0 Enqueue(T0 node)
        {
            // Remove can bring the count to zero without clearing the list, so slot 0 may still
            // exist and is then overwritten.
            this.count++;
            if (this.count == 1)
            {
                this.lastIndex = 0;
                if (this.items.Count == 0)
                {
                    this.items.Add(node);
                }
                else
                {
                    this.items[0] = node;
                }

                this.SetHeapIndex(node, 0);
                //The values stored in the node and in the underlying storage here are set up in such
                //a way that the minimum value in the stack will always be in index 0, but
                //because we are initializing, none of the other values are in place yet
            }
            else if (this.isRootFilled)
            {
                this.lastIndex++;
                // Remove nulls the last slot without shrinking the list, so a slot past lastIndex
                // may already exist and is reused rather than appended.
                if (this.items.Count < this.count)
                {
                    this.items.Add(node);
                }
                else
                {
                    this.items[this.lastIndex] = node;
                }

                this.SetHeapIndex(node, this.lastIndex);
                this.BubbleUp(this.lastIndex);
            }
            else
            {
                // The root is empty from the last Dequeue, so the new node fills that hole and
                // sifts down, and lastIndex is unchanged. Example: dequeuing from 3 nodes leaves
                // slots 1 and 2 with lastIndex 2; enqueueing puts the node at 0 and lastIndex
                // stays 2.
                this.items[0] = node;
                this.SetHeapIndex(node, 0);
                this.BubbleDown(0);
            }

            this.isRootFilled = true;
            // Returns the current minimum, which may be an older node rather than the one just
            // added.
            var v = this.items[0];
            if (v == null)
            {
                throw new InvalidOperationException("Somehow have a null first item even though we just added something");
            }
            return v;
        }

        /// <summary>
        /// Gets the next (minimum) value in the queue and removes it. Indexes of other nodes in the queue
        /// remain unchanged.
        /// </summary>
        public T0 Dequeue()
        {
            T1 _;
            return this.DequeueWithPriority(out _);
        }

        /// <summary>
        /// Gets the next (minimum) value in the queue (returned as the result of the
        /// function) and gets the next value in the queue (returned as an out parameter)
        /// </summary>
        public T0 DequeueWithPriority(out T1 next)
        {
            if (this.count == 0)
            {
                throw new InvalidOperationException("No items on the heap");
            }

            T0 ret;
            // Deferred refill from the previous Dequeue. The last node moves into the empty root
            // and sifts down before the minimum is taken.
            if (!this.isRootFilled)
            {
                this.items[0] = this.items[this.lastIndex];
                this.items.RemoveAt(this.lastIndex);
                ret = this.items[0];
                if (ret == null)
                {
                    throw new InvalidOperationException("First item was null after bubbling");
                }
                this.SetHeapIndex(ret, 0);
                this.lastIndex--;
                this.BubbleDown(0);
            }
            ret = this.items[0];
            if (ret == null)
            {
                throw new InvalidOperationException("First item was null for normalized heap");
            }
            // The root is left empty instead of being refilled here, and the next Enqueue can drop
            // its node straight into this hole.
            this.items[0] = null;
            this.count--;
            if (this.count == 0)
            {
                this.items.Clear();
                this.isRootFilled = true;
            }
            else
            {
                this.isRootFilled = false; //the root is refilled on the next add or removal
            }
            next = this.NextPriority();
            return ret;
        }

        /// <summary>
        /// Gets the node at a specific index and then re-indexes the heap without that
        /// node, but retains the minimal value as indicated by the setting in 
        /// nextPriority when calling popMin. If the node in the parameter is not at the specific
        /// index, undefined behavior may result.
        /// </summary>
        public void Remove(T0 node, out T1 next)
        {
            // The node must currently be in the heap. Its slot is filled by the last node, which
            // then moves up if it is smaller than its new parent, otherwise down.
            var idx = this.GetHeapIndex(node);
            var last = this.items[lastIndex];
            if (last == null)
            {
                throw new InvalidOperationException("last item was null");
            }
            this.items[this.lastIndex] = null;
            this.count--;
            this.lastIndex--;
            // If the removed node was itself the last one, nothing needs moving.
            if (idx <= this.lastIndex)
            {
                this.items[idx] = last;
                this.SetHeapIndex(last, idx);
                T0 parent = null;
                if (idx > 0)
                {
                    var pi = (idx - 1) / 2;
                    parent = this.items[pi];
                }
                if (parent != null && this.CompareItems(last, parent) < 0)
                {
                    this.BubbleUp(idx);
                }
                else
                {
                    this.BubbleDown(idx);
                }
            }
            next = this.NextPriority();
        }

        /// <summary>
        /// Reindex an item in the heap, but throw away the return index
        /// </summary>
        public void Refresh(T0 node)
        {
            T1 _;
            this.Reheapify(node, out _);
        }

        /// <summary>
        /// Reindex an item in the heap
        /// </summary>
        /// <param name="next">the next value in the queue, after the node has been re-indexed</param>
        public void Reheapify(T0 node, out T1 next)
        {
            // Call this after a node's priority changes in place. A node now smaller than its
            // parent moves up; otherwise it moves down, which does nothing if it is still in
            // order.
            var idx = this.GetHeapIndex(node);
            if (idx == 0)
            {
                this.BubbleDown(0);
            }
            else
            {
                var parentIdx = (idx - 1) / 2;
                var parent = this.items[parentIdx];
                if (parent != null && this.CompareItems(node, parent) < 0)
                {
                    this.BubbleUp(idx);
                }
                else
                {
                    this.BubbleDown(idx);
                }
            }
            next = this.NextPriority();
        }

        private T1 NextPriority()
        {
            if (this.count == 0)
            {
                return this.DefaultPriority;
            }
            if (this.isRootFilled)
            {
                var minChild = this.items[0];
                if (minChild == null)
                {
                    throw new InvalidOperationException("Unexpected Null item at index 0 at next priority value");
                }
                return this.GetPriority(minChild);
            }

            {
                // With an empty root the minimum is one of its two children, so both priorities
                // are combined.
                var minChild = this.items[1];
                if (minChild == null)
                {
                    throw new InvalidOperationException("Unexpected Null item at index 1 at next priority value");
                }
                var minPriority = this.GetPriority(minChild);
                // A count of 1 with an empty root means only slot 1 is occupied.
                if (this.count >= 2)
                {
                    minChild = this.items[2];
                    if (minChild == null)
                    {
                        throw new InvalidOperationException("Unexpected Null item at index 2 at next priority value");
                    }
                    minPriority = this.CombinePriorities(minPriority, this.GetPriority(minChild));
                }
                return minPriority;
            }
        }

        /// <summary>
        /// Moves the item at the location of the index to the bottom of the stack.
        /// Callers are expected to verify that the item is below its children before calling this.
        /// </summary>
        private void BubbleDown(int index)
        {
            // Hole technique: smaller children shift up into orgIndex, and the node is written
            // once at its final slot. Example: node 9 at slot 0 with children 3 and 5; 3 moves to
            // 0, then 9 continues down from slot 1.
            var orgIndex = index;
            var left = 2 * index + 1;
            var node = this.items[orgIndex];
            if (node == null)
            {
                throw new InvalidOperationException("Unexpected Null item at bubble down");
            }
            while (left <= this.lastIndex)
            {
                var leftChild = this.items[left];
                if (leftChild == null)
                {
                    throw new InvalidOperationException("Unexpected Null left child at bubble down");
                }
                
                var right = left + 1;
                if (right > this.lastIndex)
                {
                    //the left node is a leaf, but we still need to check
                    //whether we need to bubble up to it
                    if (this.CompareItems(node, leftChild) > 0)
                    {
                        this.items[orgIndex] = leftChild;
                        this.SetHeapIndex(leftChild, orgIndex);
                        orgIndex = left;
                    }
                    break;
                }

                var rightChild = this.items[right];
                if (rightChild == null)
                {
                    throw new InvalidOperationException("Unexpected Null right child at bubble down");
                }

                var compRlRights = this.CompareItems(leftChild, rightChild);
                if (compRlRights <= 0) //the left is not larger than the right
                {
                    if (this.CompareItems(node, leftChild) > 0)
                    {
                        this.items[orgIndex] = leftChild;
                        this.SetHeapIndex(leftChild, orgIndex);
                        orgIndex = left;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    if (this.CompareItems(node, rightChild) > 0)
                    {
                        this.items[orgIndex] = rightChild;
                        this.SetHeapIndex(rightChild, orgIndex);
                        orgIndex = right;
                    }
                    else
                    {
                        break;
                    }
                }
                left = 2 * orgIndex + 1;
            }
            if (orgIndex != index)
            {
                this.items[orgIndex] = node;
                this.SetHeapIndex(node, orgIndex);
            }
        }

        /// <summary>
        /// Moves the value at the index to the proper location in the stack.
        /// Callers are expected to assure that the node is above their parent.
        /// </summary>
        private void BubbleUp(int index)
        {
            // Same hole technique upward. It stops at an equal parent, so equal priorities are not
            // swapped. It also stops at a null parent, which is the empty root, leaving the node
            // below it.
            var orgIndex = index;
            var node = this.items[orgIndex];
            if (node == null)
            {
                throw new InvalidOperationException("Unexpected Null item at bubble down");
            }
            while (orgIndex > 0)
            {
                var parentIndex = (orgIndex - 1) / 2;
                var parent = this.items[parentIndex];
                if (parent == null || this.CompareItems(node, parent) >= 0) break;
                this.items[orgIndex] = parent;
                this.SetHeapIndex(parent, orgIndex);
                orgIndex = parentIndex;
            }
            if (orgIndex != index)
            {
                this.items[orgIndex] = node;
                this.SetHeapIndex(node, orgIndex);
            }
        }

        /// <summary>
        /// Verifies whether we have the minimum priority value indexed at the head of the heap
        /// </summary>
        public bool IsRootFilled
        {
            get { return this.isRootFilled; }
        }

        /// <summary>
        /// Gets the item specified by the index from the underlying storage.
        /// Used for testing only.
        /// </summary>
        public T0 ItemAt(int index)
        {
            // Past the end of storage this returns null instead of throwing. Slots inside the
            // storage may also be null.
            return index >= this.items.Count
                ? default
                : this.items[index];
        }

        /// <summary>
        /// Walks the priority heap and verifies that we do no have a node that is larger than its child nodes.
        /// Returns false if we determine this to be illegally working. Used for testing only.
        /// </summary>
        public bool IsValidHeap()
        {
            if (this.count != 0)
            {
                // With an empty root, slot 0 is skipped and the occupied slots run from 1 to
                // lastIndex.
                var start = this.isRootFilled ? 0 : 1;

                if (this.lastIndex + 1 - start != this.count) // validate size as we walk
                {
                    return false;
                }
                for (var indexParent = start; indexParent <= lastIndex; indexParent++)
                {
                    var node = this.items[indexParent];
                    var l = 2 * indexParent + 1;
                    // In array order, once a node lacks a child every later slot is a leaf, so the
                    // walk ends with true.
                    if (l <= lastIndex)
                    {
                        var left = this.items[l];
                        if (node == null || left == null)
                        {
                            return false;
                        }
                        if (this.CompareItems(node, left) > 0)
                        {
                            return false;
                        }

                        var r = l + 1;
                        if (r <= lastIndex)
                        {
                            var right = this.items[r];
                            if (right == null)
                            {
                                return false;
                            }
                            if (this.CompareItems(node, right) > 0)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return true;
        }
    }
}

#nullable restore
