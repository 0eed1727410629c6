using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace App.EditHelpers;

/// <summary>
/// A bindable view of one list whose columns can be changed: each property descriptor of the
/// items is passed through WrapDescriptor (which may wrap it, or drop it by returning null) and
/// AddMoreDescriptors may add columns of its own. Adding, inserting and removing items go through
/// the view to the list and tell a kind of view before and after (so it can record them); a value
/// of an item that is itself a bindable list is shown as a view of the same kind, made by
/// CreateList.
/// </summary>
public class DescriptorBindingList<T> : CompositeBindingList<T>, IBindingList, ICancelAddNew, ITypedList, IEditableObject, IDisposable
{
    /// <summary>Why a descriptor is wrapped: for the list of columns, or for a change of the list passed on to its listeners.</summary>
    public enum ChangeReason
    {
        ItemProperties,
        ListChanged,
    }

    private readonly IBindingList list;
    private readonly Dictionary<IBindingList, DescriptorBindingList<T>> childLists = new Dictionary<IBindingList, DescriptorBindingList<T>>();
    private object newItem;
    private int newItemIndex = -1;
    private bool cancellingNew;

    public DescriptorBindingList(IBindingList list)
        : base(new IBindingList[] { list })
    {
        this.list = list ?? throw new ArgumentNullException(nameof(list));
        AllowNew = list.AllowNew;
        AllowEdit = list.AllowEdit;
        AllowRemove = list.AllowRemove;
    }

    /// <summary>The list this view shows.</summary>
    public IBindingList c() => list;

    /// <summary>True while a new item is being cancelled, so its removal is not taken for a user's removal.</summary>
    public bool D() => cancellingNew;

    public new bool AllowNew { get; set; }

    public new bool AllowEdit { get; set; }

    public new bool AllowRemove { get; set; }

    public new bool IsReadOnly => list.IsReadOnly;

    public new bool IsFixedSize => list.IsFixedSize;

    public new bool SupportsSearching => list.SupportsSearching;

    public new bool SupportsSorting => list.SupportsSorting;

    public new bool IsSorted => list.IsSorted;

    public new PropertyDescriptor SortProperty => list.SortProperty;

    public new ListSortDirection SortDirection => list.SortDirection;

    /// <summary>The view of a list that an item's value holds; owner is the item.</summary>
    protected virtual DescriptorBindingList<T> CreateList(IBindingList list, object owner)
    {
        return new DescriptorBindingList<T>(list);
    }

    /// <summary>The descriptor shown for a column of the list, or null to leave the column out.</summary>
    protected virtual PropertyDescriptor WrapDescriptor(PropertyDescriptor descriptor, ChangeReason reason)
    {
        return new WrappedDescriptor(descriptor, this);
    }

    /// <summary>Adds columns of the view's own after the list's columns.</summary>
    protected virtual void AddMoreDescriptors(List<PropertyDescriptor> descriptors)
    {
    }

    protected virtual void OnBeginAddNew()
    {
    }

    protected virtual void OnEndAddNew(IBindingList list, T item, int index)
    {
    }

    protected virtual void OnEndNew()
    {
    }

    protected virtual void OnCancelNew()
    {
    }

    protected virtual void OnInsertItem(IBindingList list, T item, int index)
    {
    }

    /// <summary>Called before an item is removed; what it returns is given to OnRemovedItem.</summary>
    protected virtual object OnRemovingItem(IBindingList list, T item, int index)
    {
        return null;
    }

    protected virtual void OnRemovedItem(IBindingList list, T item, int index, object removingValue)
    {
    }

    internal DescriptorBindingList<T> GetChildList(IBindingList childList, object owner)
    {
        DescriptorBindingList<T> view;
        if (!childLists.TryGetValue(childList, out view))
        {
            view = CreateList(childList, owner);
            childLists.Add(childList, view);
        }
        return view;
    }

    /// <summary>Descriptors in a change of the list are passed on as the view shows them.</summary>
    protected override void OnListChanged(ListChangedEventArgs e)
    {
        switch (e.ListChangedType)
        {
            case ListChangedType.PropertyDescriptorAdded:
            case ListChangedType.PropertyDescriptorDeleted:
            case ListChangedType.PropertyDescriptorChanged:
                base.OnListChanged(new ListChangedEventArgs(e.ListChangedType, ShownDescriptor(e.PropertyDescriptor)));
                return;
            case ListChangedType.ItemChanged:
                if (e.PropertyDescriptor != null && !(e.PropertyDescriptor is WrappedDescriptor))
                {
                    base.OnListChanged(new ListChangedEventArgs(e.ListChangedType, e.NewIndex, ShownDescriptor(e.PropertyDescriptor)));
                    return;
                }
                break;
        }
        base.OnListChanged(e);
    }

    private PropertyDescriptor ShownDescriptor(PropertyDescriptor descriptor)
    {
        if (descriptor == null || descriptor is WrappedDescriptor)
        {
            return descriptor;
        }
        return WrapDescriptor(descriptor, ChangeReason.ListChanged);
    }

    public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
    {
        List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();
        foreach (PropertyDescriptor descriptor in ListBindingHelper.GetListItemProperties(list, listAccessors))
        {
            PropertyDescriptor shown = WrapDescriptor(descriptor, ChangeReason.ItemProperties);
            if (shown != null)
            {
                descriptors.Add(shown);
            }
        }
        if (listAccessors == null || listAccessors.Length == 0)
        {
            AddMoreDescriptors(descriptors);
        }
        return new PropertyDescriptorCollection(descriptors.ToArray());
    }

    public string GetListName(PropertyDescriptor[] listAccessors)
    {
        return ListBindingHelper.GetListName(list, listAccessors);
    }

    public object AddNew()
    {
        EndPendingNew();
        OnBeginAddNew();
        object item = list.AddNew();
        newItem = item;
        newItemIndex = list.IndexOf(item);
        OnEndAddNew(list, (T)item, newItemIndex);
        return item;
    }

    public void EndNew(int itemIndex)
    {
        if (newItem == null || itemIndex != newItemIndex)
        {
            return;
        }
        (list as ICancelAddNew)?.EndNew(itemIndex);
        newItem = null;
        newItemIndex = -1;
        OnEndNew();
    }

    public void CancelNew(int itemIndex)
    {
        if (newItem == null || itemIndex != newItemIndex)
        {
            return;
        }
        cancellingNew = true;
        try
        {
            ICancelAddNew cancelAddNew = list as ICancelAddNew;
            if (cancelAddNew != null)
            {
                cancelAddNew.CancelNew(itemIndex);
            }
            else
            {
                list.RemoveAt(itemIndex);
            }
        }
        finally
        {
            cancellingNew = false;
        }
        newItem = null;
        newItemIndex = -1;
        OnCancelNew();
    }

    private void EndPendingNew()
    {
        if (newItem != null)
        {
            EndNew(newItemIndex);
        }
    }

    public int Add(object value)
    {
        EndPendingNew();
        int index = list.Add(value);
        OnInsertItem(list, (T)value, index);
        return index;
    }

    public void Insert(int index, object value)
    {
        EndPendingNew();
        list.Insert(index, value);
        OnInsertItem(list, (T)value, index);
    }

    public void Remove(object value)
    {
        int index = list.IndexOf(value);
        if (index >= 0)
        {
            RemoveAt(index);
        }
    }

    public void RemoveAt(int index)
    {
        EndPendingNew();
        T item = (T)list[index];
        object removingValue = OnRemovingItem(list, item, index);
        list.RemoveAt(index);
        OnRemovedItem(list, item, index, removingValue);
    }

    /// <summary>Removes the items one by one from the last, so each removal is told as any other.</summary>
    public void Clear()
    {
        for (int index = list.Count - 1; index >= 0; index--)
        {
            RemoveAt(index);
        }
    }

    object IList.this[int index]
    {
        get { return this[index]; }
        set { list[index] = value; }
    }

    public virtual void BeginEdit()
    {
        (list as IEditableObject)?.BeginEdit();
    }

    public virtual void EndEdit()
    {
        (list as IEditableObject)?.EndEdit();
    }

    public virtual void CancelEdit()
    {
        (list as IEditableObject)?.CancelEdit();
    }

    public void AddIndex(PropertyDescriptor property)
    {
        list.AddIndex(property);
    }

    public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
    {
        list.ApplySort(property, direction);
    }

    public int Find(PropertyDescriptor property, object key)
    {
        return list.Find(property, key);
    }

    public void RemoveIndex(PropertyDescriptor property)
    {
        list.RemoveIndex(property);
    }

    public void RemoveSort()
    {
        list.RemoveSort();
    }

    public new void Dispose()
    {
        Dispose(true);
    }

    /// <summary>Lets the list and the views of its items' lists go.</summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            foreach (DescriptorBindingList<T> child in childLists.Values)
            {
                child.Dispose();
            }
            childLists.Clear();
            base.Dispose();
        }
    }

    /// <summary>
    /// A column as the view shows it: the list's descriptor, read-only where the view allows no
    /// edits, and a value that is a bindable list shown as a view of the same kind.
    /// </summary>
    public class WrappedDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor descriptor;
        private readonly DescriptorBindingList<T> owner;

        public WrappedDescriptor(PropertyDescriptor descriptor, DescriptorBindingList<T> owner)
            : base(descriptor)
        {
            this.descriptor = descriptor;
            this.owner = owner;
        }

        /// <summary>The given attributes are added to the descriptor's own (one of the same type replaces it).</summary>
        public WrappedDescriptor(PropertyDescriptor descriptor, DescriptorBindingList<T> owner, Attribute[] additionalAttributes)
            : base(descriptor, additionalAttributes)
        {
            this.descriptor = descriptor;
            this.owner = owner;
        }

        /// <summary>The list's own descriptor.</summary>
        public PropertyDescriptor A() => descriptor;

        public override Type ComponentType => descriptor.ComponentType;

        public override Type PropertyType => descriptor.PropertyType;

        public override bool IsReadOnly => descriptor.IsReadOnly || !owner.AllowEdit;

        public override TypeConverter Converter => descriptor.Converter;

        public override object GetValue(object component)
        {
            object value = descriptor.GetValue(component);
            IBindingList childList = value as IBindingList;
            if (childList != null)
            {
                return owner.GetChildList(childList, component);
            }
            return value;
        }

        public override void SetValue(object component, object value)
        {
            SetValue(component, value, null);
        }

        /// <summary>Sets the value; a descriptor that keeps a state between its changes gets it and gives back the next one.</summary>
        public virtual object SetValue(object component, object value, object state)
        {
            global::Publishing.IValueSetter setter = descriptor as global::Publishing.IValueSetter;
            if (setter != null)
            {
                return setter.SetValue(component, value, state);
            }
            descriptor.SetValue(component, value);
            return state;
        }

        public override bool CanResetValue(object component)
        {
            return !IsReadOnly && descriptor.CanResetValue(component);
        }

        public override void ResetValue(object component)
        {
            descriptor.ResetValue(component);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return descriptor.ShouldSerializeValue(component);
        }
    }
}
