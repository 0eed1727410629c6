/*
 * Keeps one flat BindingList<T> that mirrors the items of several watched IBindingList sources
 * laid end to end, in the order they were added. Each source is copied in when it is watched. Its
 * ListChanged events are then turned into inserts, removals and notifications at the matching
 * aggregate offset, found by summing the counts of the sources before it. Error events and
 * BeginEdit/EndEdit/CancelEdit calls are passed through to the sources. Dispose unhooks every
 * source and disposes those that are IDisposable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Dorvetec.UtilBindings
{
    /// <summary>
    /// Index i of a watched list maps to aggregate index i plus the total Count of the lists
    /// watched before it.
    /// </summary>
    internal class AggregateAsyncBindingList<T> : BindingList<T>, IDisposable, IItemsChangedErrorProvider, IEditableObject
    {
        /// <summary>
        /// Depth of nested EventSuppressor scopes; above zero while the aggregate is inside one of
        /// its own updates.
        /// </summary>
        private int _raiseEventsCount = 0;
        private ListChangedEventHandler _ListChangedDelegate;

        /// <summary>
        /// Raised with the aggregate as sender and empty args whenever a watched
        /// IItemsChangedErrorProvider raises its own ItemsChangedErrors.
        /// </summary>
        public event EventHandler ItemsChangedErrors;

        /// <summary>
        /// Order here decides where each source's items sit, so it may only change together with
        /// those items.
        /// </summary>
        private readonly List<IBindingList> _WatchedLists;
        private AggregateAsyncBindingList()
            : base()
        {
            _WatchedLists = new List<IBindingList>();
        }
        private AggregateAsyncBindingList(IList<T> list)
            : base()
        {
            _WatchedLists = new List<IBindingList>();
        }
        public AggregateAsyncBindingList(IBindingList[] lists)
        {
            // A null array gives an aggregate with no sources, and null entries are skipped.
            // Example: lists of 3 and 2 items give 5 items, with the second list's items starting
            // at index 3.
            if (lists != null)
            {
                _WatchedLists = new List<IBindingList>();
                foreach (IBindingList list in lists)
                {
                    if (list != null)
                    {
                        // Registered before copying so its items are appended after those of
                        // earlier lists, matching the offsets GetIndexForIList computes.
                        _WatchedLists.Add(list);
                        using (AquireAggrSuppression())
                        {
                            BuildInternalAggrList(list);
                        }
                        list.ListChanged += new ListChangedEventHandler(WatchedList_ListChanged);
                        if (list is IItemsChangedErrorProvider prov)
                        {
                            prov.ItemsChangedErrors += WatchedList_ItemsChangedErrors;
                        }
                    }
                }
            }
            else // If lists == null
            {
                _WatchedLists = new List<IBindingList>();
            }
        }
        private void WatchedList_ItemsChangedErrors(object sender, EventArgs e)
        {
            ItemsChangedErrors?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Watched lists are disposed along with the aggregate, but the aggregate's own items are
        /// left in place.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_WatchedLists != null)
                {
                    foreach (IBindingList current in _WatchedLists)
                    {
                        current.ListChanged -= new ListChangedEventHandler(WatchedList_ListChanged);
                        if (current is IItemsChangedErrorProvider provider)
                        {
                            provider.ItemsChangedErrors -= WatchedList_ItemsChangedErrors;
                        }
                        if (current is IDisposable disposable)
                        {
                            disposable.Dispose();
                        }
                    }
                    _WatchedLists.Clear();
                }
            }
        }

        public void AddWatchedList(IBindingList addedList)
        {
            _WatchedLists.Add(addedList);
            using (AquireAggrSuppression())
            {
                BuildInternalAggrList(addedList);
            }
            addedList.ListChanged += new ListChangedEventHandler(WatchedList_ListChanged);
            if (addedList is IItemsChangedErrorProvider prov)
            {
                prov.ItemsChangedErrors += WatchedList_ItemsChangedErrors;
            }
        }

        private void BuildInternalAggrList(IBindingList referencedList)
        {
            // Appends at the current end in source order; InsertItem is called directly, so
            // ItemAdded follows RaiseListChangedEvents.
            int insertAtIndex = Count;
            foreach (T item in referencedList)
            {
                InsertItem(insertAtIndex, item);
                insertAtIndex++;
            }
        }
        public IBindingList FindListWhere(Predicate<IBindingList> match)
        {
            return _WatchedLists.Find(match);
        }
        public void RemoveWatchedList(IBindingList removedList)
        {
            // The items are removed while the list is still in _WatchedLists, because
            // GetIndexForIList needs it there to find its offset.
            removedList.ListChanged -= new ListChangedEventHandler(WatchedList_ListChanged);
            if (removedList is IItemsChangedErrorProvider prov)
            {
                prov.ItemsChangedErrors -= WatchedList_ItemsChangedErrors;
            }
            RemoveListItems(removedList);
            _WatchedLists.Remove(removedList);
        }
        protected virtual void RemoveListItems(IBindingList list)
        {
            // Remove the items of the list being removed
            using (AquireAggrSuppression())
            {
                // Removes from last to first so the remaining indexes stay valid. Example: sources
                // of 3 and 2 items, removing the second starts at index 3 and removes at 4, then
                // 3. Assumes the list's Count still equals the number of its items mirrored here.
                int index = GetIndexForIList(list, 0);
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    RemoveAt(index + i);
                }
            }
        }
        protected bool IsAggrSuppressed
        {
            get { return (_raiseEventsCount > 0); }
        }
        /// <summary>
        /// Scopes nest, so IsAggrSuppressed stays true until the outermost one is disposed.
        /// </summary>
        protected IDisposable AquireAggrSuppression()
        {
            return new EventSuppressor(this);
        }

        private void WatchedList_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (sender is IBindingList list == false)
                return;
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    using (AquireAggrSuppression())
                    {
                        // An added value that is not a T is not mirrored; break leaves the switch
                        // and the scope is still disposed.
                        if (list[e.NewIndex] is not T newItem)
                            break;
                        // Example: with sources of 3 and 2 items, an item added at index 1 of the
                        // second lands at aggregate index 4.
                        Insert(GetIndexForIList(list, e.NewIndex), newItem);
                    }
                    break;
                case ListChangedType.ItemChanged:
                    using (AquireAggrSuppression())
                    {
                        // The element is not replaced; only a notification is raised, at the
                        // translated index.
                        OnListChanged(new ListChangedEventArgs(
                                ListChangedType.ItemChanged,
                                GetIndexForIList(list, e.NewIndex)));
                    }
                    break;
                case ListChangedType.ItemDeleted:
                    using (AquireAggrSuppression())
                    {
                        RemoveAt(GetIndexForIList(list, e.NewIndex));
                    }
                    break;
                case ListChangedType.ItemMoved:
                    // Moves are not mirrored, and the exception propagates back to the list that
                    // raised the event.
                    throw new NotSupportedException();
                case ListChangedType.Reset:
                    using (AquireAggrSuppression())
                    {
                        // With events off, Clear and the rebuild raise no per-item events, and one
                        // Reset is raised at the end with the original arguments.
                        RaiseListChangedEvents = false;
                        Clear();
                        foreach (IBindingList current in _WatchedLists)
                        {
                            BuildInternalAggrList(current);
                        }
                        RaiseListChangedEvents = true;
                        OnListChanged(e);
                    }
                    break;
                // Other kinds, such as property descriptor changes, are passed on with their
                // indexes untranslated.
                default:
                    using (AquireAggrSuppression())
                    {
                        OnListChanged(e);
                    }
                    break;
            }
        }

        public ListChangedEventHandler ListChangedHandler
        {
            get { return _ListChangedDelegate; }
            set { _ListChangedDelegate = value; }
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            base.OnListChanged(e);
            if (_ListChangedDelegate != null)
            {
                // The optional handler receives the same arguments after the regular ListChanged
                // subscribers.
                _ListChangedDelegate(this, e);
            }
        }
        private int GetIndexForIList(IBindingList list, int indexInList)
        {
            // Sources are matched by reference, and only those before the given one are counted.
            int indexResult = 0;
            foreach (IBindingList current in _WatchedLists)
            {
                if (ReferenceEquals(current, list))
                {
                    break;
                }
                indexResult += current.Count;
            }
            indexResult += indexInList;
            return indexResult;
        }
        /// <summary>
        /// Sources that do not implement IEditableObject are skipped, here and in EndEdit and
        /// CancelEdit.
        /// </summary>
        public virtual void BeginEdit()
        {
            foreach (IBindingList current in _WatchedLists)
            {
                if (current is IEditableObject editableObj)
                {
                    editableObj.BeginEdit();
                }
            }
        }
        public virtual void EndEdit()
        {
            foreach (IBindingList current in _WatchedLists)
            {
                if (current is IEditableObject editableObj)
                {
                    editableObj.EndEdit();
                }
            }
        }
        public virtual void CancelEdit()
        {
            foreach (IBindingList current in _WatchedLists)
            {
                if (current is IEditableObject editableObj)
                {
                    editableObj.CancelEdit();
                }
            }
        }
        private class EventSuppressor : IDisposable
        {
            private readonly AggregateAsyncBindingList<T> watchedList;

            public EventSuppressor(AggregateAsyncBindingList<T> watchedList)
            {
                this.watchedList = watchedList;
                this.watchedList._raiseEventsCount++;
            }

            public void Dispose()
            {
                watchedList._raiseEventsCount--;
            }
        }
    }
}
