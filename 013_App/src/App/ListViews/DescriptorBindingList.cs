using System.Collections.Generic;
using System.ComponentModel;
using App.Model;
using Commands;
using Dorvetec;

namespace App.ListViews
{
    /// <summary>
    /// The items of several bindable lists of a context, each as an entry the list views show, in
    /// the order the lists are given. A change in an inner list is followed here: an added item
    /// gets its entry at the same place, a removed item loses it, a changed item resets its entry,
    /// and a reset or move rebuilds the entries.
    /// </summary>
    internal class DescriptorBindingList : BindingList<IItemDescriptor>
    {
        private readonly ProjectController controller;
        private readonly PropertyGridContext context;
        private readonly List<IBindingList> lists = new List<IBindingList>();
        private readonly ListMode mode;

        /// <summary>
        /// How the given lists' items make the entries: the table schedule list takes them as
        /// given, the states view merges the children in, the events view names the third.
        /// </summary>
        public enum ListMode
        {
            Direct,
            MergeChildren,
            eHo
        }

        /// <summary>
        /// The lists may hold nulls, which are skipped.
        /// </summary>
        public DescriptorBindingList(ProjectController controller, PropertyGridContext context, IBindingList[] lists)
            : this(controller, context, lists, ListMode.Direct)
        {
        }

        public DescriptorBindingList(ProjectController controller, PropertyGridContext context, IBindingList[] lists, ListMode mode)
        {
            this.mode = mode;
            this.controller = controller;
            this.context = context;
            if (lists != null)
            {
                foreach (IBindingList list in lists)
                {
                    if (list != null)
                    {
                        this.lists.Add(list);
                        list.ListChanged += OnInnerListChanged;
                    }
                }
            }
            Rebuild();
        }

        /// <summary>
        /// The number of entries before the given inner list.
        /// </summary>
        private int OffsetOf(IBindingList list)
        {
            int offset = 0;
            foreach (IBindingList inner in lists)
            {
                if (inner == list)
                {
                    break;
                }
                offset += inner.Count;
            }
            return offset;
        }

        private void Rebuild()
        {
            bool raised = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            try
            {
                ClearItems();
                foreach (IBindingList list in lists)
                {
                    foreach (object item in list)
                    {
                        Add(new Entry(item));
                    }
                }
            }
            finally
            {
                RaiseListChangedEvents = raised;
            }
            ResetBindings();
        }

        private void OnInnerListChanged(object sender, ListChangedEventArgs e)
        {
            IBindingList list = (IBindingList)sender;
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    Insert(OffsetOf(list) + e.NewIndex, new Entry(list[e.NewIndex]));
                    break;
                case ListChangedType.ItemDeleted:
                    RemoveAt(OffsetOf(list) + e.NewIndex);
                    break;
                case ListChangedType.ItemChanged:
                    ResetItem(OffsetOf(list) + e.NewIndex);
                    break;
                case ListChangedType.ItemMoved:
                case ListChangedType.Reset:
                    Rebuild();
                    break;
            }
        }

        /// <summary>
        /// One item of an inner list; what it tells of the item comes from the item's own
        /// descriptor, where it has one.
        /// </summary>
        public class Entry : IItemDescriptor
        {
            private readonly object item;

            public Entry(object item)
            {
                this.item = item;
            }

            public object Item => item;

            private IItemDescriptor Descriptor => item as IItemDescriptor;

            public string Name => Descriptor != null ? Descriptor.Name : item?.ToString();

            public string Group => Descriptor?.Group;

            public int GroupImportance => Descriptor != null ? Descriptor.GroupImportance : 0;

            public string DisplayName => Descriptor != null ? Descriptor.DisplayName : Name;

            public string Description => Descriptor?.Description;

            public string ObjectType => Descriptor?.ObjectType;

            public string Category => Descriptor?.Category;

            public int IconIndex => Descriptor != null ? Descriptor.IconIndex : -1;

            public int StateIconIndex => Descriptor != null ? Descriptor.StateIconIndex : -1;

            public System.Drawing.Image Icon => Descriptor?.Icon;

            public string Summary => Descriptor?.Summary;

            public void Rename(string newName)
            {
                Descriptor?.Rename(newName);
            }

            public bool CanRenameTo(string newName, ref string failureReason)
            {
                return Descriptor != null && Descriptor.CanRenameTo(newName, ref failureReason);
            }

            public override string ToString() => DisplayName;
        }
    }
}
