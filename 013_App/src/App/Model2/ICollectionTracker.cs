/*
 * Generic ordered collection that raises Inserted, Removed and Moved events as it changes. Remove
 * hands back an ItemLocation token, and passing that token to Restore reverses the removal.
 */
using System;

namespace App.Model2
{
	internal interface ICollectionTracker<T> : IDisposable
	{
		int Number { get; }

		event EventHandler<IndexValueEventArgs<T>> Inserted;
		event EventHandler<ValueEventArgs<T>> Removed;
		event EventHandler<IndexedValueEventArgs<T>> Moved;

		T GetAt(int index);
		void Move(T item, int targetIndex);
		ItemLocation<T> Remove(T item);
		void Restore(ItemLocation<T> token);
	}
}
