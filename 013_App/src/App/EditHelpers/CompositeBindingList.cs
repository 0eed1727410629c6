using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace App.EditHelpers;

/// <summary>
/// One bindable list over several others: its items are the items of the inner lists in the order
/// the lists were added, and a change in any inner list is passed on with its index shifted by the
/// items of the lists before it. Adding or removing a whole list resets the view. Items are not
/// added or removed through the view.
/// </summary>
public class CompositeBindingList<T> : IBindingList, IEnumerable<T>, IDisposable
{
    private readonly List<IBindingList> lists = new List<IBindingList>();

    private int ownChangeDepth;

    public event ListChangedEventHandler ListChanged;

    /// <summary>
    /// The lists may be null, for an empty view.
    /// </summary>
    public CompositeBindingList(IBindingList[] lists)
    {
        if (lists != null)
        {
            foreach (IBindingList list in lists)
            {
                Attach(list);
            }
        }
    }

    public void AddList(IBindingList list)
    {
        Attach(list);
        OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    public void Add(IBindingList list)
    {
        AddList(list);
    }

    public void RemoveList(IBindingList list)
    {
        if (lists.Remove(list))
        {
            list.ListChanged -= OnInnerListChanged;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
    }

    public void Remove(IBindingList list)
    {
        RemoveList(list);
    }

    /// <summary>
    /// Removes the item from the inner list that holds it; false when no inner list holds it.
    /// </summary>
    public bool Remove(object item)
    {
        foreach (IBindingList list in lists)
        {
            if (list.Contains(item))
            {
                list.Remove(item);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The first inner list that matches, or null.
    /// </summary>
    public IBindingList FindList(Predicate<IBindingList> match)
    {
        return lists.Find(match);
    }

    public IBindingList Find(Predicate<IBindingList> match)
    {
        return FindList(match);
    }

    private void Attach(IBindingList list)
    {
        if (list == null)
        {
            return;
        }
        lists.Add(list);
        list.ListChanged += OnInnerListChanged;
    }

    /// <summary>
    /// Opens a scope in which the view raises a change of its own; changes the inner lists raise
    /// meanwhile are not passed on, as the view's own change already tells of them. Scopes nest.
    /// </summary>
    public IDisposable c()
    {
        ownChangeDepth++;
        return new OwnChangeScope(this);
    }

    private sealed class OwnChangeScope : IDisposable
    {
        private CompositeBindingList<T> owner;

        public OwnChangeScope(CompositeBindingList<T> owner)
        {
            this.owner = owner;
        }

        public void Dispose()
        {
            if (owner != null)
            {
                owner.ownChangeDepth--;
                owner = null;
            }
        }
    }

    private void OnInnerListChanged(object sender, ListChangedEventArgs e)
    {
        if (ownChangeDepth > 0)
        {
            return;
        }
        int offset = 0;
        foreach (IBindingList list in lists)
        {
            if (list == sender)
            {
                break;
            }
            offset += list.Count;
        }
        switch (e.ListChangedType)
        {
            case ListChangedType.ItemAdded:
            case ListChangedType.ItemDeleted:
            case ListChangedType.ItemChanged:
                OnListChanged(new ListChangedEventArgs(e.ListChangedType, e.NewIndex + offset, e.PropertyDescriptor));
                break;
            case ListChangedType.ItemMoved:
                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, e.NewIndex + offset, e.OldIndex + offset));
                break;
            default:
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
                break;
        }
    }

    protected virtual void OnListChanged(ListChangedEventArgs e)
    {
        ListChanged?.Invoke(this, e);
    }

    public int Count
    {
        get
        {
            int count = 0;
            foreach (IBindingList list in lists)
            {
                count += list.Count;
            }
            return count;
        }
    }

    public T this[int index]
    {
        get
        {
            if (index >= 0)
            {
                foreach (IBindingList list in lists)
                {
                    if (index < list.Count)
                    {
                        return (T)list[index];
                    }
                    index -= list.Count;
                }
            }
            throw new ArgumentOutOfRangeException(nameof(index));
        }
    }

    object IList.this[int index]
    {
        get { return this[index]; }
        set { throw new NotSupportedException(); }
    }

    public IEnumerator<T> GetEnumerator()
    {
        foreach (IBindingList list in lists.ToArray())
        {
            foreach (object item in list)
            {
                yield return (T)item;
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public bool Contains(object value)
    {
        return IndexOf(value) >= 0;
    }

    public int IndexOf(object value)
    {
        int offset = 0;
        foreach (IBindingList list in lists)
        {
            int index = list.IndexOf(value);
            if (index >= 0)
            {
                return offset + index;
            }
            offset += list.Count;
        }
        return -1;
    }

    public void CopyTo(Array array, int index)
    {
        foreach (T item in this)
        {
            array.SetValue(item, index++);
        }
    }

    /// <summary>
    /// Stops listening to the inner lists and lets them go.
    /// </summary>
    public void Dispose()
    {
        foreach (IBindingList list in lists)
        {
            list.ListChanged -= OnInnerListChanged;
        }
        lists.Clear();
    }

    public bool IsReadOnly => true;

    public bool IsFixedSize => true;

    public bool IsSynchronized => false;

    public object SyncRoot => this;

    public bool AllowNew => false;

    public bool AllowEdit => true;

    public bool AllowRemove => false;

    public bool SupportsChangeNotification => true;

    public bool SupportsSearching => false;

    public bool SupportsSorting => false;

    public bool IsSorted => false;

    public PropertyDescriptor SortProperty => null;

    public ListSortDirection SortDirection => ListSortDirection.Ascending;

    int IList.Add(object value) => throw new NotSupportedException();

    void IList.Clear() => throw new NotSupportedException();

    void IList.Insert(int index, object value) => throw new NotSupportedException();

    void IList.Remove(object value) => throw new NotSupportedException();

    void IList.RemoveAt(int index) => throw new NotSupportedException();

    object IBindingList.AddNew() => throw new NotSupportedException();

    void IBindingList.AddIndex(PropertyDescriptor property) { }

    void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) => throw new NotSupportedException();

    int IBindingList.Find(PropertyDescriptor property, object key) => throw new NotSupportedException();

    void IBindingList.RemoveIndex(PropertyDescriptor property) { }

    void IBindingList.RemoveSort() => throw new NotSupportedException();
}
