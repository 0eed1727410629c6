using System;
using System.Collections;
using System.Collections.Generic;

namespace Resources
{
    /// <summary>
    /// A read-only view of a list that its owner keeps changing: the view holds the owner's list, not
    /// a copy, so it always shows the current items, while its users cannot add or remove any.
    /// </summary>
    internal sealed class ReadOnlyList<T> : IReadOnlyList<T>
    {
        private readonly IList<T> items;

        public ReadOnlyList(IList<T> items)
        {
            this.items = items ?? throw new ArgumentNullException(nameof(items));
        }

        public int Count => items.Count;

        public T this[int index] => items[index];

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public ItemEnumerator GetEnumerator()
        {
            return new ItemEnumerator(items);
        }

        public ItemEnumerator A()
        {
            return GetEnumerator();
        }

        public ItemEnumerator Enumerate()
        {
            return GetEnumerator();
        }

        public ItemEnumerator GetItemEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Walks the items by index, from the first to the last.
        /// </summary>
        public sealed class ItemEnumerator : IEnumerator<T>
        {
            private readonly IList<T> items;
            private int index = -1;

            internal ItemEnumerator(IList<T> items)
            {
                this.items = items;
            }

            public T Current => items[index];

            public T CurrentItem => Current;

            public T Hyi => Current;

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                if (index + 1 >= items.Count)
                {
                    index = items.Count;
                    return false;
                }
                index++;
                return true;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
