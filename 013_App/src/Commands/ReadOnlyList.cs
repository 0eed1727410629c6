/*
 * Wraps an array as a list that can be read but not changed, implementing every list and
 * collection interface explicitly, so its members are reachable only through an interface
 * reference. Reads, searches, copies and enumeration all forward to the array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Commands;

/// <summary>
/// Read-only list view over an array. All mutating members throw
/// <see cref="NotSupportedException"/>.
/// </summary>
internal sealed class ReadOnlyList<T> : IEnumerable, ICollection, IList, IEnumerable<T>, IReadOnlyCollection<T>, IReadOnlyList<T>, ICollection<T>, IList<T>
{
	/// <summary>
	/// The array is stored as passed in, so later writes made through another reference to it show
	/// through this view.
	/// </summary>
	private readonly T[] _items;

	public ReadOnlyList(T[] items)
	{
		_items = items;
	}

	IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)_items).GetEnumerator();

	int ICollection.Count => _items.Length;

	bool ICollection.IsSynchronized => false;

	/// <summary>
	/// SyncRoot is this wrapper, so locking on it does not lock the array itself.
	/// </summary>
	object ICollection.SyncRoot => this;

	void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);

	object? IList.this[int index]
	{
		// Reads go straight to the array, so an out-of-range index throws
		// IndexOutOfRangeException.
		get => _items[index];
		set => throw new NotSupportedException();
	}

	bool IList.IsFixedSize => true;

	bool IList.IsReadOnly => true;

	int IList.Add(object? value) => throw new NotSupportedException();

	void IList.Clear() => throw new NotSupportedException();

	/// <summary>
	/// Contains and IndexOf use the array's own IList implementation, so IndexOf returns -1 when
	/// nothing matches.
	/// </summary>
	bool IList.Contains(object? value) => ((IList)_items).Contains(value);

	int IList.IndexOf(object? value) => ((IList)_items).IndexOf(value);

	void IList.Insert(int index, object? value) => throw new NotSupportedException();

	void IList.Remove(object? value) => throw new NotSupportedException();

	void IList.RemoveAt(int index) => throw new NotSupportedException();

	/// <summary>
	/// Enumeration runs in index order, from 0 to Length - 1.
	/// </summary>
	IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

	int IReadOnlyCollection<T>.Count => _items.Length;

	T IReadOnlyList<T>.this[int index] => _items[index];

	int ICollection<T>.Count => _items.Length;

	bool ICollection<T>.IsReadOnly => true;

	void ICollection<T>.Add(T item) => throw new NotSupportedException();

	void ICollection<T>.Clear() => throw new NotSupportedException();

	bool ICollection<T>.Contains(T item) => ((ICollection<T>)_items).Contains(item);

	void ICollection<T>.CopyTo(T[] array, int arrayIndex) => ((ICollection<T>)_items).CopyTo(array, arrayIndex);

	bool ICollection<T>.Remove(T item) => throw new NotSupportedException();

	T IList<T>.this[int index]
	{
		get => _items[index];
		set => throw new NotSupportedException();
	}

	int IList<T>.IndexOf(T item) => ((IList<T>)_items).IndexOf(item);

	void IList<T>.Insert(int index, T item) => throw new NotSupportedException();

	void IList<T>.RemoveAt(int index) => throw new NotSupportedException();
}
