/*
 * A read-only list that always holds exactly one item with no backing array: Count is 1 on every
 * interface, index 0 is the only valid position, each mutating member throws
 * NotSupportedException, and enumeration goes through a nested enumerator that yields the item
 * once. All members are explicit interface implementations, reached only through the interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Win32Interop
{
    internal sealed class SingleItemList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, IList, ICollection, IReadOnlyList<T>, IReadOnlyCollection<T>
    {
        private readonly T item;

        public SingleItemList(T item)
        {
            this.item = item;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new SingleItemEnumerator(item);
        }

        int ICollection.Count => 1;

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => this;

        void ICollection.CopyTo(Array array, int index)
        {
            // Writes the single item into the one slot at index; no other array positions are
            // touched.
            array.SetValue(item, index);
        }

        object IList.this[int index]
        {
            get
            {
                // Any index but 0 throws IndexOutOfRangeException rather than
                // ArgumentOutOfRangeException.
                if (index != 0)
                    throw new IndexOutOfRangeException();
                return item;
            }
            set { throw new NotSupportedException(); }
        }

        bool IList.IsFixedSize => true;

        bool IList.IsReadOnly => true;

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        void IList.Clear()
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            // The object is cast to T first, so a value of another type throws
            // InvalidCastException instead of returning false.
            return EqualityComparer<T>.Default.Equals(item, (T)value);
        }

        int IList.IndexOf(object value)
        {
            // Returns 0 when the value equals the item under the default comparer and -1
            // otherwise.
            if (!EqualityComparer<T>.Default.Equals(item, (T)value))
                return -1;
            return 0;
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        void IList.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new SingleItemEnumerator(item);
        }

        int IReadOnlyCollection<T>.Count => 1;

        T IReadOnlyList<T>.this[int index]
        {
            get
            {
                if (index != 0)
                    throw new IndexOutOfRangeException();
                return item;
            }
        }

        int ICollection<T>.Count => 1;

        bool ICollection<T>.IsReadOnly => true;

        void ICollection<T>.Add(T item)
        {
            throw new NotSupportedException();
        }

        void ICollection<T>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<T>.Contains(T item)
        {
            return EqualityComparer<T>.Default.Equals(this.item, item);
        }

        void ICollection<T>.CopyTo(T[] array, int index)
        {
            // Fills only array[index]; the array must have room at that position.
            array[index] = item;
        }

        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException();
        }

        T IList<T>.this[int index]
        {
            get
            {
                if (index != 0)
                    throw new IndexOutOfRangeException();
                return item;
            }
            set => throw new NotSupportedException();
        }

        int IList<T>.IndexOf(T item)
        {
            if (!EqualityComparer<T>.Default.Equals(this.item, item))
                return -1;
            return 0;
        }

        void IList<T>.Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        void IList<T>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// One flag tracks whether the item was handed out; Current returns the item whatever the
        /// flag says, even before the first MoveNext.
        /// </summary>
        private sealed class SingleItemEnumerator : IEnumerator<T>, IEnumerator, IDisposable
        {
            public SingleItemEnumerator(T item)
            {
                _item = item;
            }

            object IEnumerator.Current => _item;

            T IEnumerator<T>.Current => _item;

            bool IEnumerator.MoveNext()
            {
                // The first call sets the flag and returns true, the value of the assignment; each
                // later call returns false until Reset.
                if (!_returnedItem)
                {
                    return _returnedItem = true;
                }
                return false;
            }

            void IEnumerator.Reset()
            {
                // Clearing the flag lets the same enumerator yield the item again.
                _returnedItem = false;
            }

            void IDisposable.Dispose() { }
            private readonly T _item;
            private bool _returnedItem;
        }
    }
}
