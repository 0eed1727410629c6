/*
 * Exposes an array as a read-only list to both the generic and non-generic collection interfaces
 * without copying its elements. The constructor keeps the caller's array reference, so any later
 * change the caller makes to that array shows through this wrapper. Every member is an explicit
 * interface implementation, so callers reach them only through one of the listed interfaces. Reads
 * pass through to the array's own implementation of the same interface, while every member that
 * would add, remove, clear, insert or assign throws NotSupportedException.
 */
namespace Querying {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Read-only list over an array.
    /// </summary>
    /// <typeparam name="T0">Collection type.</typeparam>
    internal sealed class ReadOnlyArrayList<T0> : System.Collections.IEnumerable, System.Collections.ICollection, System.Collections.IList, System.Collections.Generic.IEnumerable<T0>, System.Collections.Generic.IReadOnlyCollection<T0>, System.Collections.Generic.IReadOnlyList<T0>, System.Collections.Generic.ICollection<T0>, System.Collections.Generic.IList<T0> {
        /// <summary>
        /// Backing field for this collection.
        /// </summary>
        private readonly T0[] items;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyArrayList{T0}"/> class.
        /// </summary>
        /// <param name="items">The array to wrap.</param>
        public ReadOnlyArrayList(T0[] items) {
            // The reference is stored as given, not copied, and is never replaced afterwards.
            this.items = items;
        }


        /// <inheritdoc/>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            // Enumeration order is array order, from index 0 up to Length - 1.
            return ((System.Collections.IEnumerable)this.items).GetEnumerator();
        }

        /// <inheritdoc/>
        int System.Collections.ICollection.Count => this.items.Length;

        /// <inheritdoc/>
        bool System.Collections.ICollection.IsSynchronized => false;

        /// <inheritdoc/>
        object System.Collections.ICollection.SyncRoot => this;

        /// <inheritdoc/>
        void System.Collections.ICollection.CopyTo(System.Array array, int index) {
            ((System.Collections.ICollection)items).CopyTo(array, index);
        }

        /// <inheritdoc/>
        object System.Collections.IList.this[int index] { get => this.items[index]; set => throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        bool System.Collections.IList.IsFixedSize => true;

        /// <inheritdoc/>
        bool System.Collections.IList.IsReadOnly => true;

        /// <inheritdoc/>
        int System.Collections.IList.Add(object value) { throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        void System.Collections.IList.Clear() { throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        bool System.Collections.IList.Contains(object value) { 
            // Uses the array's non-generic IList lookup, which matches elements with
            // Object.Equals, so a value of another type simply is not found instead of failing a
            // cast.
            return ((System.Collections.IList)this.items).Contains(value); 
        }

        /// <inheritdoc/>
        int System.Collections.IList.IndexOf(object value) { 
            // Returns the first matching position, or -1 when there is no match; for an array of 3
            // items that holds the value at positions 1 and 2, the result is 1.
            return ((System.Collections.IList)this.items).IndexOf(value); 
        }

        /// <inheritdoc/>
        void System.Collections.IList.Insert(int index, object value) { throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        void System.Collections.IList.Remove(object value) { throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        void System.Collections.IList.RemoveAt(int index) { throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        System.Collections.Generic.IEnumerator<T0> System.Collections.Generic.IEnumerable<T0>.GetEnumerator() { 
            // Generic enumeration also goes through the array, so its order matches the
            // non-generic enumerator.
            return ((System.Collections.Generic.IEnumerable<T0>)this.items).GetEnumerator(); 
        }

        /// <inheritdoc/>
        int System.Collections.Generic.IReadOnlyCollection<T0>.Count => this.items.Length;

        /// <inheritdoc/>
        T0 System.Collections.Generic.IReadOnlyList<T0>.this[int index] => this.items[index];

        /// <inheritdoc/>
        int System.Collections.Generic.ICollection<T0>.Count => this.items.Length;

        /// <inheritdoc/>
        bool System.Collections.Generic.ICollection<T0>.IsReadOnly => true;

        /// <inheritdoc/>
        void System.Collections.Generic.ICollection<T0>.Add(T0 item) { throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        void System.Collections.Generic.ICollection<T0>.Clear() { throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        bool System.Collections.Generic.ICollection<T0>.Contains(T0 item) { 
            // Generic lookup goes through the array's ICollection<T0> implementation, which
            // compares with the default equality comparer for T0.
            return ((System.Collections.Generic.ICollection<T0>)items).Contains(item); 
        }

        /// <inheritdoc/>
        void System.Collections.Generic.ICollection<T0>.CopyTo(T0[] array, int arrayIndex) {
            ((System.Collections.Generic.ICollection<T0>)items).CopyTo(array, arrayIndex);
        }

        /// <inheritdoc/>
        bool System.Collections.Generic.ICollection<T0>.Remove(T0 item) { throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        T0 System.Collections.Generic.IList<T0>.this[int index] { get => this.items[index]; set => throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        int System.Collections.Generic.IList<T0>.IndexOf(T0 item) { 
            // Same rule as the non-generic IndexOf: the first index that matches, or -1 when none
            // does.
            return ((System.Collections.Generic.IList<T0>)this.items).IndexOf(item); 
        }

        /// <inheritdoc/>
        void System.Collections.Generic.IList<T0>.Insert(int index, T0 item) { throw new System.NotSupportedException(); }

        /// <inheritdoc/>
        void System.Collections.Generic.IList<T0>.RemoveAt(int index) { throw new System.NotSupportedException(); }
    }
}
