/*
 * Ties a lazily built list of item descriptors to an attached selector control, the project
 * controller's current object and saved group view state. Items come from ListViewItemsCore,
 * wrapped in a DescriptorBindingList whose change events drive selection: added items may be
 * selected, and after a delete the selection moves to an item captured beforehand or to the
 * neighbour at the deleted index. Selection is mirrored to the selector and, while
 * DoGlobalSelection is true, to the controller. Group state is captured from and restored to
 * subscribers of two events, and written to or read from XML under XmlViewStateElementName.
 */
namespace App.Commands{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Xml;
	using global::AddInContexts;
	using global::App.EditHelpers;
	using global::App.ListViews;
	using global::App.Model;
	using global::App.ResourceLocations;
	using global::App.Support2;
	using global::Commands;
	using global::Parsing;
	using global::PropertyGrid;
	using global::Dorvetec;
	internal abstract class ListViewBase<T0>: ISelectionProvider, IViewPersistable, IDisposable
		where T0: class, IItemDescriptor {
		/// <summary>
		/// A change type outside the ListChangedType members; OnListChanged treats it as a notice
		/// ahead of a deletion and records the selector's next item, which the following
		/// ItemDeleted consumes.
		/// </summary>
		private const ListChangedType ListChangedTypeBeforeDelete = (ListChangedType)100;
		protected ProjectController eIB;
		private DescriptorBindingList<T0> listViewItems;
		private T0 selectedItem;
		/// <summary>
		/// Cleared as soon as ItemDeleted reads it, so a captured item serves one deletion only.
		/// </summary>
		private T0 itemToSelectAfterDelete;
		private IItemSelector<T0> listView;
		private event Action<ListViewState> ViewStateRequested;
		private event Action<ListViewState> ViewStateRestored;
		/// <summary>
		/// View state that arrived while no restore subscriber existed; it waits here until C
		/// attaches one and replays it.
		/// </summary>
		private ListViewState pendingViewState;
		public virtual IBindingList ListViewItems {
			get {
				this.EnsureListViewItems();
				return listViewItems;
			}
		}
		/// <summary>
		/// Builds the wrapper once, and only when the core list exists; a null core leaves
		/// ListViewItems null until a later call finds it.
		/// </summary>
		private void EnsureListViewItems() {
			if (listViewItems == null && this.ListViewItemsCore != null) {
				DescriptorBindingList<T0> items = new DescriptorBindingList<T0>(this.ListViewItemsCore);
				// Subscribing here ties selection to the wrapper's change events.
				items.ListChanged += new ListChangedEventHandler(this.OnListChanged);
				listViewItems = items;
			}
		}
		protected abstract IBindingList ListViewItemsCore { get; }
		public virtual List<string> AdditionalFieldNames => new List<string> { "ObjectType" };
		public ListViewBase(ProjectController context) {
			eIB = context;
		}
		public ProjectController ab() {
			return eIB;
		}
		// The names the list views call for the controller.
		public ProjectController aD() => this.ab();
		public ProjectController GetController() => this.ab();
		public ProjectController GetProjectController() => this.ab();
		public ProjectController GetApp() => this.ab();
		public ProjectController GetProject() => this.ab();
		public ProjectController Controller => this.ab();
		protected abstract string XmlViewStateElementName { get; }
		/// <summary>
		/// Derived views return false to keep selection local to the selector and leave the
		/// controller's current object alone.
		/// </summary>
		protected virtual bool DoGlobalSelection => true;
		public virtual void SelectItem(T0 descriptor) {
			T0 item;
			item = null;
			// An entry over an item that is no descriptor itself (a property of the properties
			// view's list) is selected as the entry.
			if (descriptor != null) {
				item = descriptor.Item as T0 ?? descriptor;
			}
			// Even when the item is already selected here, the controller's current object may
			// differ, so it is pushed again without touching the selector.
			if (selectedItem == item) {
				if (eIB != null && (object)eIB.GetCurrentObject() != item && this.DoGlobalSelection) {
					eIB.SetCurrentObject(item as IGridObject, this.ObjectSelectionContext);
				}
				return;
			}
			selectedItem = item;
			if (listView != null) {
				// The selector gets the descriptor as passed, not the unwrapped item.
				listView.SelectItem(descriptor);
			}
			if (eIB != null && this.DoGlobalSelection) {
				eIB.SetCurrentObject(item as IGridObject, this.ObjectSelectionContext);
			}
		}
		protected virtual PropertyGridContext ObjectSelectionContext => null;
		public T0 aC() {
			return selectedItem;
		}
		// The names the list views call for the selected item.
		public T0 ad() => this.aC();
		public T0 GetSelectedItem() => this.aC();
		public T0 GetSelectedDescriptor() => this.aC();
		public T0 GetCurrentItemDescriptor() => this.aC();
		public T0 GetCurrentlySelectedItemDescriptor() => this.aC();
		public T0 SelectedObject() => this.aC();
		public T0 ActiveItem => this.aC();
		public IItemSelector<T0> ac() {
			return listView;
		}
		public IItemSelector<T0> GetViewState() => this.ac();
		// The names the views and the controller call for the attached selector.
		public IItemSelector<T0> GetTreeView() => this.ac();
		public IItemSelector<T0> GetSelectionControl() => this.ac();
		public IItemSelector<T0> GetItemsGrid() => this.ac();
		public IItemSelector<T0> aE() => this.ac();
		/// <summary>
		/// Attaching creates the wrapper and shows the current selection; detaching with null
		/// disposes the wrapper, so it is rebuilt on the next attach or ListViewItems read.
		/// </summary>
		public void A(IItemSelector<T0> view) {
			listView = view;
			if (listView != null) {
				this.EnsureListViewItems();
			} else if (listViewItems != null) {
				listViewItems.Dispose();
				listViewItems = null;
			}
			if (listView != null) {
				listView.SelectItem(selectedItem);
			}
		}
		public void SetSelector(IItemSelector<T0> view) => this.A(view);
		private void OnListChanged(object sender, ListChangedEventArgs e) {
			T0 nextItem;
			ListChangedType list_change_type = e.ListChangedType;
			switch (list_change_type) {
				case ListChangedType.ItemAdded: {
					if (this.SelectWhenAdded(this.ListViewItems[e.NewIndex] as T0)) {
						this.SelectItem(this.ListViewItems[e.NewIndex] as T0);
						break;
					}
					break;
				}
				case ListChangedType.ItemDeleted: {
					nextItem = itemToSelectAfterDelete;
					itemToSelectAfterDelete = null;
					// If the selected item survived, another item was removed: the selection stays
					// and the captured next item is dropped.
					if (this.ListViewItems.Contains(this.aC())) {
						break;
					}
					if (nextItem != null) {
						this.SelectItem(nextItem);
						break;
					}
					// Falls back to the deleted position, clamped to the end: deleting index 4 of
					// five items leaves Count 4, so min(4, 3) = 3 is selected; emptying the list
					// gives -1 and clears the selection.
					var index = Math.Min(e.NewIndex, this.ListViewItems.Count - 1);
					if (index >= 0) {
						this.SelectItem(this.ListViewItems[index] as T0);
						break;
					}
					else if (index == -1) {
						this.SelectItem(null);
					}
					break;
				}
				case ListChangedType.ItemMoved: {
					throw new NotSupportedException();
				}
				case ListChangedTypeBeforeDelete: {
					// The args are cast to ListItemChangedArgs, so this notice must carry that
					// type; with no selector attached nothing is captured.
					itemToSelectAfterDelete = listView?.NextItemAfter((e as ListItemChangedArgs).GetItem() as T0);
					break;
				}
				case ListChangedType.ItemChanged: {
					break;
				}
				default: {
					break;
				}
			}
		}
		public void A(IGridObject item) {
			eIB.SetCurrentObject(item, null);
		}
		public string A(string caption, string message, string xslt, string inputXml) {
			return eIB.GetHostWindow()?.PromptForXSLT(caption, message, xslt, inputXml);
		}
		public string D(string text) {
			return eIB.GetHostWindow()?.PromptForText("Edit", String.Empty, text);
		}
		/// <summary>
		/// Returning false leaves a newly added item unselected; the default selects each item as
		/// it arrives.
		/// </summary>
		protected virtual bool SelectWhenAdded(T0 item) {
			return true;
		}
		public virtual bool CanRenameItem(T0 item) {
			return true;
		}
		/// <summary>
		/// Two checks run in order, the item's own CanRenameTo and then, for IRenameValidator
		/// items, the interactive check; either can fill error and stop before a RenameItemCommand
		/// runs through the project view.
		/// </summary>
		public virtual bool A(T0 item, string newName, ref string error) {
			if (!item.CanRenameTo(newName, ref error)) {
				return false;
			}
			IRenameValidator renamable = item as IRenameValidator;
			if (renamable != null && !renamable.CanInteractivelyRenameTo(newName, ref error)) {
				return false;
			}
			eIB.GetProjectContext().View.Execute(new RenameItemCommand(eIB, item, newName));
			return true;
		}
		public bool RenameItem(T0 item, string newName, ref string error) => this.A(item, newName, ref error);
		public bool ValidateRename(T0 item, string newName, ref string error) => this.A(item, newName, ref error);
		public virtual IEnumerable<object> SelectedObjects => new List<object> { this.aC() };
		public PropertyGridContext SelectionContext => this.ObjectSelectionContext;
		public virtual string Description => null;
		/// <summary>
		/// Matches on the wrapped Item of each core entry, not the entry itself, and only while a
		/// selector is attached.
		/// </summary>
		public virtual bool OwnsObject(object value) {
			if (value is T0 && this.ac() != null) {
				foreach (object entry in this.ListViewItemsCore) {
					if (((IItemDescriptor) entry ).Item == value) {
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Selects through the selector directly, bypassing SelectItem, so selectedItem is not set
		/// here; the loop stops at the first entry whose Item matches.
		/// </summary>
		public virtual bool SelectObject(object value, string propertyName) {
			bool selected = false;
			if (value is T0 && this.ac() != null) {
				foreach (IItemDescriptor entry in this.ListViewItemsCore) {
					if (entry.Item == value) {
						this.ac().SelectItem(entry as T0);
						selected = true;
						break;
					}
				}
			}
			return selected;
		}
		public void A(Action<ListViewState> handler) {
			ViewStateRequested += handler;
		}
		public void a(Action<ListViewState> handler) {
			ViewStateRequested -= handler;
		}
		/// <summary>
		/// A new restore subscriber replays any state that arrived earlier with no one to take it.
		/// </summary>
		public void C(Action<ListViewState> handler) {
			ViewStateRestored += handler;
			if (pendingViewState != null) {
				ApplyViewState(pendingViewState);
			}
		}
		public void c(Action<ListViewState> handler) {
			ViewStateRestored -= handler;
		}
		// The names the list controls subscribe under: asked to capture their group state, and to apply it.
		public event Action<ListViewState> RefreshTreeViewRequired {
			add { this.A(value); }
			remove { this.a(value); }
		}
		public event Action<ListViewState> SelectTreeNodeRequired {
			add { this.C(value); }
			remove { this.c(value); }
		}
		/// <summary>
		/// Captures state now and returns the result of the lock's b; the lambda reapplies the
		/// captured state, which is null when no capture subscriber exists.
		/// </summary>
		internal IDisposable PreserveViewState() {
			ListViewState viewState = this.CreateViewState();
			var scope = new UpdateLock(() => this.ApplyViewState(viewState));
			return scope.b();
		}
		/// <summary>
		/// Returns null when nobody subscribes, which WriteToXml treats as nothing to save.
		/// </summary>
		private ListViewState CreateViewState() {
			if (ViewStateRequested != null) {
				ListViewState viewState = new ListViewState();
				ViewStateRequested(viewState);
				return viewState;
			}
			return null;
		}
		/// <summary>
		/// State is held as pending first and cleared only after subscribers run, so with none
		/// attached it waits for C.
		/// </summary>
		private void ApplyViewState(ListViewState viewState) {
			pendingViewState = viewState;
			if (ViewStateRestored != null) {
				ViewStateRestored(viewState);
				pendingViewState = null;
			}
		}
		public void WriteToXml(XmlWriter writer, XmlWriteContext context) {
			ListViewState viewState = this.CreateViewState();
			if (viewState == null) {
				return;
			}
			// With no groups or a blank element name nothing is written; otherwise the shape is
			// element, Groups, then one Group per entry holding Name and Expanded.
			if (viewState.A() is {Length: > 0} && !String.IsNullOrWhiteSpace(this.XmlViewStateElementName)) {
				writer.WriteStartElement(this.XmlViewStateElementName);
				writer.WriteStartElement("Groups");
				foreach(var group in viewState.A()) {
					writer.WriteStartElement("Group");
					XmlHelper.B(writer, "Name", group.A());
					XmlHelper.a(writer, "Expanded", group.a());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}
		/// <summary>
		/// Reads the same nested shape back; a group defaults to expanded when Expanded is missing
		/// and is skipped when its Name is blank.
		/// </summary>
		public bool ReadFromXml(XmlReader reader, LoadContext context, object parent) {
			List<ListViewGroupState> groups = null;
			bool found = XmlHelper.A(reader, this.XmlViewStateElementName, null, viewStateReader =>
				XmlHelper.A(reader, "Groups", null, groupsReader =>
					XmlHelper.A(reader, "Group", groupReader => {
						string name = null;
						bool? expanded = true;
						XmlHelper.A(groupReader, "Name", (string value) => name = value);
						XmlHelper.A(groupReader, "Expanded", (bool value) => expanded = value);
						if (!String.IsNullOrWhiteSpace(name) && expanded.HasValue) {
							if (groups == null) {
								groups = new List<ListViewGroupState>();
							}
							ListViewGroupState group = new ListViewGroupState();
							group.A(name);
							group.A(expanded.Value);
							groups.Add(group);
						}
					}, null)));
			// Finding the outer element is enough to return true, but state is applied only when
			// at least one group was read.
			if (found && groups != null) {
				ListViewState viewState = new ListViewState();
				viewState.A(groups.ToArray());
				this.ApplyViewState(viewState);
			}
			return found;
		}
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Only the wrapper is released here, since EnsureListViewItems created it and this class
		/// owns it.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				if (listViewItems != null) {
					listViewItems.Dispose();
					listViewItems = null;
				}
			}
		}
	}
}
