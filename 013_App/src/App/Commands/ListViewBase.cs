using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using AddInContexts;
using App.EditHelpers;
using App.ListViews;
using App.Model;
using App.ResourceLocations;
using App.Support2;
using Commands;
using Dorvetec;
using Parsing;
using PropertyGrid;

namespace App.Commands
{
    /// <summary>
    /// The model of a list view of the project (events, lists, tables, states, …): it holds the
    /// items the view shows, the selected item, pushes the selection to the property grid, and
    /// keeps the view's group state in the project file.
    /// </summary>
    internal abstract class ListViewBase<T> : ISelectionProvider, IViewPersistable, IDisposable
        where T : class, IItemDescriptor
    {
        /// <summary>
        /// Custom change type outside the ListChangedType range; it signals that an item is about
        /// to be deleted, so the next item can be chosen while it is still in the list.
        /// </summary>
        private const ListChangedType ListChangedTypeBeforeDelete = (ListChangedType)100;

        protected ProjectController eIB;

        private DescriptorBindingList<T> listViewItems;

        private T selectedItem;

        private T itemToSelectAfterDelete;

        private IItemSelector<T> listView;

        private event Action<ListViewState> ViewStateRequested;

        private event Action<ListViewState> ViewStateRestored;

        private ListViewState pendingViewState;

        /// <summary>
        /// The groups of a list view and whether each is expanded.
        /// </summary>
        public sealed class ListViewState
        {
            private GroupState[] groups;

            public GroupState[] GetGroups()
            {
                return groups;
            }

            public void SetGroups(GroupState[] value)
            {
                groups = value;
            }
        }

        /// <summary>
        /// One group of a list view, by name.
        /// </summary>
        public sealed class GroupState
        {
            private string name;

            private bool expanded;

            public string GetName()
            {
                return name;
            }

            public void SetName(string value)
            {
                name = value;
            }

            public bool IsExpanded()
            {
                return expanded;
            }

            public void SetExpanded(bool value)
            {
                expanded = value;
            }
        }

        public virtual IBindingList ListViewItems
        {
            get
            {
                this.EnsureListViewItems();
                return listViewItems;
            }
        }

        /// <summary>
        /// Built lazily, only when the core list exists; the wrapper routes its change events to
        /// OnListChanged.
        /// </summary>
        private void EnsureListViewItems()
        {
            if (listViewItems == null && this.ListViewItemsCore != null)
            {
                DescriptorBindingList<T> items = new DescriptorBindingList<T>(this.ListViewItemsCore);
                items.ListChanged += new ListChangedEventHandler(this.OnListChanged);
                listViewItems = items;
            }
        }

        protected abstract IBindingList ListViewItemsCore { get; }

        public virtual List<string> AdditionalFieldNames => new List<string> { "ObjectType" };

        public ListViewBase(ProjectController context)
        {
            eIB = context;
        }

        /// <summary>
        /// The project controller the view works for.
        /// </summary>
        public ProjectController aD()
        {
            return eIB;
        }

        public ProjectController GetController()
        {
            return eIB;
        }

        public ProjectController GetProjectController()
        {
            return eIB;
        }

        public ProjectController GetApp()
        {
            return eIB;
        }

        public ProjectController Controller => eIB;

        protected abstract string XmlViewStateElementName { get; }

        protected virtual bool DoGlobalSelection => true;

        public virtual void SelectItem(T descriptor)
        {
            T item = null;
            if (descriptor != null)
            {
                item = descriptor.Item as T;
            }
            // Reselecting the current item still pushes it to the app-wide selection if that has
            // moved elsewhere, but does not touch the view.
            if (selectedItem == item)
            {
                if (eIB != null && (object)eIB.GetCurrentObject() != item && this.DoGlobalSelection)
                {
                    eIB.SetCurrentObject(item as IGridObject, this.ObjectSelectionContext);
                }
                return;
            }
            selectedItem = item;
            if (listView != null)
            {
                listView.SelectItem(descriptor);
            }
            if (eIB != null && this.DoGlobalSelection)
            {
                eIB.SetCurrentObject(item as IGridObject, this.ObjectSelectionContext);
            }
        }

        protected virtual PropertyGridContext ObjectSelectionContext => null;

        /// <summary>
        /// The selected item.
        /// </summary>
        public T ad()
        {
            return selectedItem;
        }

        public T GetSelectedItem()
        {
            return selectedItem;
        }

        public T GetSelectedDescriptor()
        {
            return selectedItem;
        }

        public T GetCurrentItemDescriptor()
        {
            return selectedItem;
        }

        public T GetCurrentlySelectedItemDescriptor()
        {
            return selectedItem;
        }

        public T SelectedObject()
        {
            return selectedItem;
        }

        public T ActiveItem => selectedItem;

        /// <summary>
        /// The view attached to this model, if any.
        /// </summary>
        public IItemSelector<T> GetViewState()
        {
            return listView;
        }

        /// <summary>
        /// Attaching a view builds the wrapper list; detaching disposes it, so it is rebuilt on the
        /// next attach. The stored selection is then pushed to the new view.
        /// </summary>
        public void A(IItemSelector<T> view)
        {
            listView = view;
            if (listView != null)
            {
                this.EnsureListViewItems();
            }
            else if (listViewItems != null)
            {
                listViewItems.Dispose();
                listViewItems = null;
            }
            if (listView != null)
            {
                listView.SelectItem(selectedItem);
            }
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            T nextItem;
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    if (this.SelectWhenAdded(this.ListViewItems[e.NewIndex] as T))
                    {
                        this.SelectItem(this.ListViewItems[e.NewIndex] as T);
                    }
                    break;
                case ListChangedType.ItemDeleted:
                    // The pending choice is cleared before any early exit, so it never carries
                    // over into a later delete.
                    nextItem = itemToSelectAfterDelete;
                    itemToSelectAfterDelete = null;
                    // If the deleted item was not the selected one, the selection stays as it is.
                    if (this.ListViewItems.Contains(this.ad()))
                    {
                        break;
                    }
                    if (nextItem != null)
                    {
                        this.SelectItem(nextItem);
                        break;
                    }
                    // Falls back to the item now at the deleted position, or the last item when
                    // the end was removed. Example: deleting index 4 of 5 leaves Count 4, so index
                    // 3 is selected; an emptied list gives -1 and clears the selection.
                    var index = Math.Min(e.NewIndex, this.ListViewItems.Count - 1);
                    if (index >= 0)
                    {
                        this.SelectItem(this.ListViewItems[index] as T);
                    }
                    else if (index == -1)
                    {
                        this.SelectItem(null);
                    }
                    break;
                case ListChangedType.ItemMoved:
                    throw new NotSupportedException();
                case ListChangedTypeBeforeDelete:
                    itemToSelectAfterDelete = listView?.NextItemAfter((e as ListItemChangedArgs).GetItem() as T);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows an object in the property grid with no selection context.
        /// </summary>
        public void A(IGridObject item)
        {
            eIB.SetCurrentObject(item, null);
        }

        public string A(string caption, string message, string xslt, string inputXml)
        {
            return eIB.GetHostWindow()?.PromptForXSLT(caption, message, xslt, inputXml);
        }

        public string D(string text)
        {
            return eIB.GetHostWindow()?.PromptForText("Edit", String.Empty, text);
        }

        protected virtual bool SelectWhenAdded(T item)
        {
            return true;
        }

        public virtual bool CanRenameItem(T item)
        {
            return true;
        }

        /// <summary>
        /// Both the item's own check and the interactive check must pass before the rename is
        /// queued as a command; error carries the reason when either refuses.
        /// </summary>
        public virtual bool RenameItem(T item, string newName, ref string error)
        {
            if (!item.CanRenameTo(newName, ref error))
            {
                return false;
            }
            IRenameValidator renamable = item as IRenameValidator;
            if (renamable != null && !renamable.CanInteractivelyRenameTo(newName, ref error))
            {
                return false;
            }
            eIB.GetProjectContext().View.Execute(new RenameItemCommand(eIB, item, newName));
            return true;
        }

        public virtual IEnumerable<object> SelectedObjects => new List<object> { this.ad() };

        public PropertyGridContext SelectionContext => this.ObjectSelectionContext;

        public virtual string Description => null;

        /// <summary>
        /// Only answers while a view is attached; compares the wrapped items, not the descriptors.
        /// </summary>
        public virtual bool OwnsObject(object value)
        {
            if (value is T && this.GetViewState() != null)
            {
                foreach (object entry in this.ListViewItemsCore)
                {
                    if (((IItemDescriptor)entry).Item == value)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual bool SelectObject(object value, string propertyName)
        {
            bool selected = false;
            if (value is T && this.GetViewState() != null)
            {
                foreach (IItemDescriptor entry in this.ListViewItemsCore)
                {
                    if (entry.Item == value)
                    {
                        this.GetViewState().SelectItem(entry as T);
                        selected = true;
                        break;
                    }
                }
            }
            return selected;
        }

        public void A(Action<ListViewState> handler)
        {
            ViewStateRequested += handler;
        }

        public void a(Action<ListViewState> handler)
        {
            ViewStateRequested -= handler;
        }

        /// <summary>
        /// A view state that arrived before any listener is replayed as soon as one subscribes.
        /// </summary>
        public void C(Action<ListViewState> handler)
        {
            ViewStateRestored += handler;
            if (pendingViewState != null)
            {
                ApplyViewState(pendingViewState);
            }
        }

        public void c(Action<ListViewState> handler)
        {
            ViewStateRestored -= handler;
        }

        /// <summary>
        /// Captures the current view state now and reapplies it when the returned scope is
        /// disposed.
        /// </summary>
        internal IDisposable PreserveViewState()
        {
            ListViewState viewState = this.CreateViewState();
            var scope = new UpdateLock(() => this.ApplyViewState(viewState));
            return scope.b();
        }

        private ListViewState CreateViewState()
        {
            if (ViewStateRequested != null)
            {
                ListViewState viewState = new ListViewState();
                ViewStateRequested(viewState);
                return viewState;
            }
            return null;
        }

        /// <summary>
        /// The state is kept as pending until some listener has consumed it.
        /// </summary>
        private void ApplyViewState(ListViewState viewState)
        {
            pendingViewState = viewState;
            if (ViewStateRestored != null)
            {
                ViewStateRestored(viewState);
                pendingViewState = null;
            }
        }

        public void WriteToXml(XmlWriter writer, XmlWriteContext context)
        {
            ListViewState viewState = this.CreateViewState();
            if (viewState == null)
            {
                return;
            }
            // Nothing is written when there are no groups or the subclass gives no element name.
            if (viewState.GetGroups() is { Length: > 0 } && !String.IsNullOrWhiteSpace(this.XmlViewStateElementName))
            {
                writer.WriteStartElement(this.XmlViewStateElementName);
                writer.WriteStartElement("Groups");
                foreach (var group in viewState.GetGroups())
                {
                    writer.WriteStartElement("Group");
                    XmlHelper.WriteAttributeIfNotNull(writer, "Name", group.GetName());
                    XmlHelper.WriteValue(writer, "Expanded", group.IsExpanded());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public bool ReadFromXml(XmlReader reader, LoadContext context, object parent)
        {
            List<GroupState> groups = null;
            bool found = XmlHelper.ReadElement(reader, this.XmlViewStateElementName, null, viewStateReader =>
                XmlHelper.ReadElement(reader, "Groups", null, groupsReader =>
                    XmlHelper.ReadElement(reader, "Group", groupReader =>
                    {
                        string name = null;
                        // Starts as expanded when the Expanded field is absent; groups without a
                        // name are dropped.
                        bool? expanded = true;
                        XmlHelper.ReadAttribute(groupReader, "Name", (string value) => name = value);
                        XmlHelper.ReadAttribute(groupReader, "Expanded", (bool value) => expanded = value);
                        if (!String.IsNullOrWhiteSpace(name) && expanded.HasValue)
                        {
                            if (groups == null)
                            {
                                groups = new List<GroupState>();
                            }
                            GroupState group = new GroupState();
                            group.SetName(name);
                            group.SetExpanded(expanded.Value);
                            groups.Add(group);
                        }
                    }, null)));
            // State is applied only when the element was found and at least one valid group was
            // read.
            if (found && groups != null)
            {
                ListViewState viewState = new ListViewState();
                viewState.SetGroups(groups.ToArray());
                this.ApplyViewState(viewState);
            }
            return found;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (listViewItems != null)
                {
                    listViewItems.Dispose();
                    listViewItems = null;
                }
            }
        }
    }
}
