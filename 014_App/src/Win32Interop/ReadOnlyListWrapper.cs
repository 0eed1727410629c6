/*
 * Presents a List<T> through the generic and non-generic list, collection and read-only interfaces
 * while refusing every change. Count, indexing, Contains, IndexOf, CopyTo and enumeration go
 * straight to the wrapped list, and each add, insert, remove, clear or indexer set throws
 * NotSupportedException. The wrapper keeps the list reference it was given, so changes the owner
 * makes show through. All members are explicit interface implementations, reachable only through
 * those interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Win32Interop
{
    internal sealed class ReadOnlyListWrapper<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, IList, ICollection, IReadOnlyList<T>, IReadOnlyCollection<T>
    {
        private readonly List<T> list;

        public ReadOnlyListWrapper(List<T> list)
        {
            this.list = list;
        }

        /// <summary>
        /// Uses the list's own enumerator, so changing the list during a loop fails as it would on
        /// List&lt;T&gt;.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)list).GetEnumerator();
        }

        int ICollection.Count => list.Count;

        bool ICollection.IsSynchronized => false;

        /// <summary>
        /// SyncRoot is the wrapper itself, not the wrapped list's root.
        /// </summary>
        object ICollection.SyncRoot => this;

        void ICollection.CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)list).CopyTo(array, index);
        }

        /// <summary>
        /// Reading an index outside the list throws as List&lt;T&gt; does; writing throws every
        /// time.
        /// </summary>
        object IList.this[int index]
        {
            get { return list[index]; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Reported as fixed-size and read-only, matching the throwing mutators.
        /// </summary>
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
            return ((System.Collections.IList)list).Contains(value);
        }

        int IList.IndexOf(object value)
        {
            return ((System.Collections.IList)list).IndexOf(value);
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
            return ((System.Collections.Generic.IEnumerable<T>)list).GetEnumerator();
        }

        int IReadOnlyCollection<T>.Count => list.Count;
        T IReadOnlyList<T>.this[int index] => list[index];

        int ICollection<T>.Count => list.Count;

        bool ICollection<T>.IsReadOnly => true;

        void ICollection<T>.Add(T value)
        {
            throw new NotSupportedException();
        }

        void ICollection<T>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<T>.Contains(T value)
        {
            return list.Contains(value);
        }

        void ICollection<T>.CopyTo(T[] array, int index)
        {
            list.CopyTo(array, index);
        }

        bool ICollection<T>.Remove(T value)
        {
            throw new NotSupportedException();
        }

        T IList<T>.this[int index]
        {
            get => list[index];
            set => throw new NotSupportedException();
        }

        int IList<T>.IndexOf(T value)
        {
            return list.IndexOf(value);
        }

        void IList<T>.Insert(int index, T value)
        {
            throw new NotSupportedException();
        }

        void IList<T>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
    }
}
