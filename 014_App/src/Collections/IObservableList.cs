/*
 * Declares a disposable list contract that raises events on insert, move and remove; Remove
 * returns a ListEntry that Restore accepts to put the item back.
 */
using System;
using Layout;

namespace Collections
{
    internal interface IObservableList<T> : IDisposable
    {
        event EventHandler<InsertedEventArgs<T>> Inserted;
        event EventHandler<MovedEventArgs<T>> Moved;
        event EventHandler<RemovedEventArgs<T>> Removed;
        int Number { get; }
        T GetAt(int index);
        void Move(T item, int newIndex);
        ListEntry<T> Remove(T item);
        void Restore(ListEntry<T> entry);
    }
}
