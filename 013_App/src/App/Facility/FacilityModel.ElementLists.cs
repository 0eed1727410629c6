/*
 * Keeps the model's ordered collections of elements, intelligent objects, processes, nodes, links
 * and lists in step as items are added, moved, replaced, removed, destroyed or restored. Each
 * item's RunSpaceIndex mirrors its position: after an insert or removal the items behind it are
 * renumbered. Most changes are reported to parent-object listeners through ProcessListeners and
 * then handed to every FacilityModel that ForEachObject visits. The "remove" paths return records
 * (InstanceRecord, RestorationBase, AdditionalRestoration) that the matching restore methods take
 * back, while the "destroy" paths also destroy the instance and its definition and return nothing.
 * IObjectContainer is the callback a holding container receives on restores and link removals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Containers;
using App.Elements;
using App.Inventory;
using App.Model;
using App.Properties;
using PropertyGrid;

namespace App.Facility
{
	internal partial class FacilityModel :
		ElementDefinitionBase,
		GalteZa.IModel,
		GalteZa.IElementObjects,
		GalteZa.IFacility,
		GalteZa.IIntelligentObjects,
		GalteZa.IExperiments,
		GalteZa.IRunSetup,
		GalteZa.Extensions.IGenericQuery
	{
		/// <summary>
		/// Public entry point that only forwards to InsertNode, so adding a node always raises
		/// ElementActivated.
		/// </summary>
		public void AddNode(FacilityNode node)
		{
			this.InsertNode(node);
		}

		/// <summary>
		/// Listeners are told first, then ElementActivated is raised with the detacher's element,
		/// and only then is the detacher applied to each visited model. The structure update comes
		/// last, after every party has seen the node.
		/// </summary>
		private void InsertNode(FacilityNode node)
		{
			var detacher = new LocalElementDetacher();
			detacher.Element = node;
			this.ProcessListeners(new Action<IParentObjectListener>(detacher.Notify), ListenerScope.All, true, null, null, ListenerFilter.None);
			// With no ElementActivated subscribers this step is skipped and the rest still runs.
			this.ElementActivated?.Invoke(this, new ChangeArgs(detacher.Element));
			this.ForEachObject(new Action<FacilityModel>(detacher.Detach));
			this.Update(ChangeKind.Structure);
		}

		/// <summary>
		/// Follows the same path as InsertNode, with an unlinker instead of a detacher and without
		/// raising ElementActivated.
		/// </summary>
		public void AddNodeWithoutEvents(FacilityNode node)
		{
			var unlinker = new LocalElementUnlinker();
			unlinker.Element = node;
			this.ProcessListeners(new Action<IParentObjectListener>(unlinker.Notify), ListenerScope.All, true, null, null, ListenerFilter.None);
			this.ForEachObject(new Action<FacilityModel>(unlinker.Unlink));
			this.Update(ChangeKind.Structure);
		}

		/// <summary>
		/// Moves a process by removing it and reinserting it, so newIndex counts positions after
		/// the removal. Example: with [A,B,C,D], MoveNode(0,2) removes A to give [B,C,D] and
		/// inserts A at 2 to give [B,C,A,D].
		/// </summary>
		private void MoveNode(int oldIndex, int newIndex)
		{
			var swapper = new IndexSwapper();
			swapper.First = oldIndex;
			swapper.Second = newIndex;

			FacilityNode node = this.GetProcesses()[swapper.First];
			this.GetProcesses().RemoveAt(swapper.First);
			this.GetProcesses().Insert(swapper.Second, node);

			// The whole list is renumbered because every item between the old and new positions
			// has shifted by one.
			for (int index = 0; index < this.GetProcesses().Count; index++)
			{
				this.GetProcesses()[index].RunSpaceIndex = index;
			}

			// The swapper still holds both original indices when it is applied to each visited
			// model.
			this.ForEachObject(new Action<FacilityModel>(swapper.Swap));
		}

		/// <summary>
		/// Finds the node with the given name, or null if none is found.
		/// </summary>
		public FacilityNode FindNodeByName(string name)
		{
			// The name registry can hold several objects under one name, so anything that is not a
			// FacilityNode is filtered out before the first match is taken.
			return this.GetNameRegistry().FindAll(name).OfType<FacilityNode>().FirstOrDefault();
		}

		/// <summary>
		/// Appends the element, records it in Attachments when it is a NetworkElementInstance, and
		/// registers its name. No event is raised and no other model is told here.
		/// </summary>
		private void AddElement(Element element)
		{
			this.Elements3.Add(element);

			NetworkElementInstance instance = element as NetworkElementInstance;
			if (instance != null)
			{
				this.Attachments.Add(instance);
			}

			this.RegisterName(element.InstanceName, element);
		}

		/// <summary>
		/// Runs the action on each element of this model, in order.
		/// </summary>
		public void ForEachElement(Action<Element> action)
		{
			foreach (Element element in this.Elements3)
			{
				action(element);
			}
		}

		/// <summary>
		/// Inserting at index shifts every later element up by one. Example: inserting X at 1 into
		/// [A,B,C] gives [A,X,B,C], and positions 1 to 3 are then renumbered 1, 2, 3.
		/// </summary>
		private void InsertElement(Element element, int index)
		{
			this.Elements3.Insert(index, element);

			NetworkElementInstance instance = element as NetworkElementInstance;
			if (instance != null)
			{
				this.Attachments.Add(instance);
			}

			// ElementAdded2 handlers run before the renumbering below, so they can still see the
			// old RunSpaceIndex values of the shifted elements.
			if (this.ElementAdded2 != null)
			{
				this.ElementAdded2(this, new CommitArgs(element));
			}

			for (int position = index; position < this.Elements3.Count; ++position)
			{
				this.Elements3[position].RunSpaceIndex = position;
			}

			this.InsertAddedElement(element, index);
		}

		/// <summary>
		/// The returned index is -1 when the element was not found at its stored position.
		/// ReindexCollection then renumbers the whole list from 0.
		/// </summary>
		private void RemoveElement(Element element)
		{
			int index = RemoveFromCollectionWithIndex<Element>(this.Elements3, element);
			NetworkElementInstance instance = element as NetworkElementInstance;
			if (instance != null)
			{
				this.Attachments.Remove(instance);
			}

			// The element is announced before the remaining elements are renumbered and before the
			// visited models drop it.
			this.AnnounceElement(element);
			ReindexCollection<Element>(this.Elements3, index);

			this.RemoveAddedElement(element);
		}

		/// <summary>
		/// Replacing an element with itself returns at once, with no name changes, notifications or
		/// update.
		/// </summary>
		private void ReplaceElement(int index, Element element)
		{
			var changer = new MemberObjectChanger();
			changer.Index9 = index;
			changer.Target = element;
			changer.Element = this.Elements3[changer.Index9];

			if (changer.Element == changer.Target)
			{
				return;
			}
			this.Elements3[changer.Index9] = changer.Target;

			// The registered name moves from the old element to the new one before anyone is
			// notified, so listeners find the replacement by name.
			this.UnregisterName(changer.Element.InstanceName, changer.Element);
			this.RegisterName(changer.Target.InstanceName, changer.Target);

			this.ProcessListeners(new Action<IParentObjectListener>(changer.Notify), ListenerScope.All, true, null, null, ListenerFilter.None);
			this.RequestUpdate();

			this.ForEachObject(new Action<FacilityModel>(changer.Replace));
		}

		/// <summary>
		/// Every process is renumbered from 0, not just those behind index. ElementAdded2 is raised
		/// only for a non-null process.
		/// </summary>
		public void InsertConnector(ProcessElement process, int index)
		{
			this.Experiments2.Insert(index, process);

			if (this.ElementAdded2 != null && process != null)
			{
				this.ElementAdded2(this, new CommitArgs(process));
			}
			this.ReindexConnectors();
			this.AddObjectAt(process, index);
		}

		/// <summary>
		/// Both collector kinds feed the same name list and filter. All table definitions are added
		/// first, then the children of each RepeatingPropertyDefinition whose visibility setting is
		/// true. When nothing matches, the result is an empty list, not null.
		/// </summary>
		public IEnumerable<string> GetElementNames(Predicate<PropertyDefinition> filter)
		{
			var collector = new ElementNameCollector();
			collector.Predicate = filter;
			collector.Names = new List<string>();

			foreach (var table in this.GetTables())
			{
				var tableCollector = new PrefixedNameCollector();
				tableCollector.Collector = collector;
				tableCollector.Owner = table;
				// Every definition in the table's scope context is offered to the prefixed
				// collector, which knows the table as its owner.
				tableCollector.Owner.GetScopeContext().ForEach(new Action<PropertyDefinition>(tableCollector.Collect));
			}

			foreach (var definition in this.GetPropertyDefinitions().Items())
			{
				var visibleCollector = new VisibleNameCollector();
				visibleCollector.Collector = collector;
				visibleCollector.Owner = definition as RepeatingPropertyDefinition;
				// Definitions that are not RepeatingPropertyDefinition give a null owner and are
				// skipped, as are those whose visibility setting is false.
				if (visibleCollector.Owner != null && visibleCollector.Owner.GetVisiblitySetting(this.GetPropertyDefinitions()))
				{
					visibleCollector.Owner.ChildDefinitions.ForEach(new Action<PropertyDefinition>(visibleCollector.Collect));
				}
			}
			return collector.Names;
		}

		/// <summary>
		/// Find the property with the given name in the form "Owner.Property".
		/// </summary>
		/// <param name="path">The name of the property being sought in the form "Owner.Property"</param>
		/// <param name="match">Optional predicate to define what property is valid</param>
		/// <returns>The property or null if it is not found.</returns>
		public PropertyDefinition FindObjectByPath(string path, Predicate<PropertyDefinition> match = null)
		{
			var finder = new NamedElementFinder();

			// A null, empty or whitespace path returns before any lookup.
			if (string.IsNullOrWhiteSpace(path))
				return null;

			// Empty parts are kept, so "a.b.c" gives three parts and returns null. "Tbl." still
			// gives two parts, the second one empty.
			string[] parts = path.Split(new[] { '.' }, StringSplitOptions.None);
			finder.Found = null;

			// Only a path with exactly one dot is searched. Example: "Tbl.Col" sets OwnerName to
			// "Tbl" and Name10 to "Col".
			if (parts.Length == 2)
			{
				finder.OwnerName = parts[0];
				finder.Name10 = parts[1];

				var table = this.GetTables().Find(finder.OwnerName);
				if (table != null)
				{
					table.GetScopeContext().ForEach(new Action<PropertyDefinition>(finder.Find));
				}

				// Repeating property definitions are searched only when no table of that name
				// exists, or when its scope held no match.
				if (finder.Found == null)
				{
					RepeatingPropertyDefinition owner =
						this.GetPropertyDefinitions().OfType<RepeatingPropertyDefinition>().FirstOrDefault(
							new Func<RepeatingPropertyDefinition, bool>(finder.MatchesOwner));

					if (owner != null)
					{
						owner.ChildDefinitions.ForEach(new Action<PropertyDefinition>(finder.FindAlt));
					}
				}
			}
			else
			{
				return null;
			}
			if (finder.Found == null)
				return null;
			// The match predicate is applied only to the single found property. A rejection yields
			// null and no other candidate is tried.
			if (match != null && !match.Invoke(finder.Found))
				return null;
			return finder.Found;
		}

		/// <summary>
		/// Parent is set before the list enters the registry. The same list is returned so the
		/// Create methods can return it directly.
		/// </summary>
		private T RegisterElement<T>(T list) where T : ListDefinition
		{
			list.Parent = this;
			this.GetListRegistry().Add(list);
			return list;
		}

		public ListObject CreateStringList(string name = null)
		{
			// Without a name, GetUniqueName builds one from the list kind. The cast throws if
			// CreateInstance returns another type, and each of the four Create methods follows
			// this pattern.
			return this.RegisterElement((ListObject)StringListProperty.Get(this.Context).CreateInstance(name ?? this.GetUniqueName("StringList")));
		}

		public ObjectListObject CreateObjectList(string name = null)
		{
			return this.RegisterElement((ObjectListObject)ObjectListProperty.Get(this.Context).CreateInstance(name ?? this.GetUniqueName("ObjectList")));
		}

		public TransporterListObject CreateTransporterList(string name = null)
		{
			return this.RegisterElement((TransporterListObject)TransporterListProperty.Get(this.Context).CreateInstance(name ?? this.GetUniqueName("TransporterList")));
		}

		public NodeListObject CreateNodeList(string name = null)
		{
			return this.RegisterElement((NodeListObject)NodeListProperty.Get(this.Context).CreateInstance(name ?? this.GetUniqueName("NodeList")));
		}

		public ListDefinition FindElementByName(string name, bool recursive = false)
		{
			var filter = new VisibilityFilter();
			filter.Restricted = recursive;
			filter.Model = this;
			// Several lists may share a name. The filter, built from this model and the recursive
			// flag, decides which of them qualify, and the first one that passes is returned, or
			// null.
			return this.GetListRegistry().FindByName(name).Where(new Func<ListDefinition, bool>(filter.Matches)).FirstOrDefault();
		}

		public ListDefinition FindElementInFacility(string name, FacilityModel model)
		{
			var matcher = new ModelOwnerMatcher();
			matcher.Model = model;
			// Same lookup as FindElementByName, but a list qualifies through the owner matcher
			// built from the given model.
			return this.GetListRegistry().FindByName(name).Where(new Func<ListDefinition, bool>(matcher.Matches)).FirstOrDefault();
		}

		/// <summary>
		/// Remove the list from the model's registry and destroy it.
		/// </summary>
		/// <param name="list">The list to remove.</param>
		/// <returns>Returns true if the list was removed, false otherwise</returns>
		public bool DestroyElementInstance(ListDefinition list)
		{
			// Lists parented elsewhere are left untouched and give false. Both destroy calls run
			// before the list leaves the registry, and its Parent is cleared last.
			if (list.Parent == this)
			{
				list.DestroyInstance();
				list.definition.DestroyInstance(list);
				this.GetListRegistry().Remove(list);
				((ObjectInstance)list).Parent = null;
				return true;
			}
			return false;
		}

		internal void RestoreElementAt(ListDefinition list, int index)
		{
			var inserter = new ListItemInserter();
			inserter.Index10 = index;
			inserter.Item = list;

			// The name is registered before the inserter reaches each visited model, so they can
			// resolve the restored list by name.
			this.RegisterName(inserter.Item.InstanceName, inserter.Item);
			this.ForEachObject(new Action<FacilityModel>(inserter.Insert8));
			this.RequestUpdate();

			// A structure update is made only when the list is owned by this model, while
			// RequestUpdate runs for every list.
			if (inserter.Item.IsOwnedBy(this))
			{
				this.Update(ChangeKind.Structure);
			}

			this.NotifyListAdded(inserter.Item);
		}

		internal void NotifyListRestored(ListDefinition list, int index, Dictionary<IListRestorer, object> restoreHandles)
		{
			// Each restorer gets back the value stored under its own key in restoreHandles.
			foreach (var kvp in restoreHandles)
			{
				kvp.Key.ListRestored(list, kvp.Value);
			}
		}

		internal void RestoreElementHandles(ListDefinition list, Dictionary<IListRestorer, object> restoreHandles)
		{
			var restorer = new ListItemRestorer();
			restorer.Item = list;
			restorer.Handles = restoreHandles;

			// Listeners receive the restore before the visited models do.
			this.ProcessListeners(new Action<IParentObjectListener>(restorer.Restore), ListenerScope.All, true, null, null, ListenerFilter.None);
			this.ForEachObject(new Action<FacilityModel>(restorer.Restore));
		}

		internal void RemoveElementFromList(ListDefinition list)
		{
			var remover = new ListItemRemover();
			remover.Item = list;

			// The structure update is requested before the list's name is unregistered and before
			// anyone is notified.
			if (remover.Item.IsOwnedBy(this))
			{
				this.Update(ChangeKind.Structure);
			}
			this.UnregisterName(remover.Item.InstanceName, remover.Item);
			this.ProcessListeners(new Action<IParentObjectListener>(remover.Notify), ListenerScope.All, true, null, null, ListenerFilter.None);
			// Validation errors held for the list's rows are dropped so none outlive the removed
			// list.
			foreach (IGridObject item in remover.Item.ListData)
			{
				this.Runtime.GetValidationErrors().Remove(item);
			}
			this.ForEachObject(new Action<FacilityModel>(remover.Remove15));
			this.NotifyListRemoved(remover.Item);
		}

		internal void ReplaceElementInList(int index, ListDefinition list, ListDefinition replacement)
		{
			var replacer = new ListItemReplacer();
			replacer.Item = list;
			replacer.Index11 = index;
			replacer.Replacement = replacement;

			// The old list's name and row errors are cleared before the replacement's name is
			// registered. Afterwards, NotifyListRemoved for the old list runs before
			// NotifyListAdded for the new one.
			this.UnregisterName(replacer.Item.InstanceName, replacer.Item);
			foreach (IGridObject item in replacer.Item.ListData)
			{
				this.Runtime.GetValidationErrors().Remove(item);
			}
			this.RegisterName(replacer.Replacement.InstanceName, replacer.Replacement);

			this.ProcessListeners(new Action<IParentObjectListener>(replacer.Notify), ListenerScope.All, true, null, null, ListenerFilter.None);
			this.RequestUpdate();

			this.ForEachObject(new Action<FacilityModel>(replacer.Replace));

			this.NotifyListRemoved(replacer.Item);
			this.NotifyListAdded(replacer.Replacement);
		}

		/// <summary>
		/// Unlike NotifyListRestored, this tolerates a null handle dictionary. Each restorer
		/// receives the list, the row index, the row and its own stored value.
		/// </summary>
		internal void NotifyListItemRestored(ListDefinition list, TableRow row, int index, Dictionary<IListRestorer, object> restoreHandles)
		{
			var restorer = new ListTupleRestorer();
			restorer.Item = list;
			restorer.Tuple = row;
			restorer.Index12 = index;
			restorer.Handles = restoreHandles;

			this.RequestUpdate();
			if (restorer.Item.IsOwnedBy(this))
			{
				this.Update(ChangeKind.Structure);
			}

			if (restorer.Handles != null)
			{
				foreach (var kvp in restorer.Handles)
				{
					kvp.Key.ListItemRestored(restorer.Item, restorer.Index12, restorer.Tuple, kvp.Value);
				}
			}

			// NotifyListChanged runs before the restorer reaches the visited models.
			this.NotifyListChanged(restorer.Item);

			this.ForEachObject(new Action<FacilityModel>(restorer.Restore));
		}

		internal void RestoreListItem(ListDefinition list, TableRow row, Dictionary<IListRestorer, object> restoreHandles)
		{
			var restorer = new ListTupleItemRestorer();
			restorer.Item = list;
			restorer.Tuple = row;
			restorer.Handles = restoreHandles;

			// Listeners first, then each visited model, the same order as RestoreElementHandles.
			this.ProcessListeners(new Action<IParentObjectListener>(restorer.Restore), ListenerScope.All, true, null, null, ListenerFilter.None);
			this.ForEachObject(new Action<FacilityModel>(restorer.Restore));
		}

		internal void NotifyListItemRemoved(ListDefinition list, TableRow row)
		{
			var notifier = new ListTupleNotifier();
			notifier.Item = list;
			notifier.Tuple = row;

			this.ProcessListeners(new Action<IParentObjectListener>(notifier.Notify), ListenerScope.All, true, null, null, ListenerFilter.None);
			this.ForEachObject(new Action<FacilityModel>(notifier.Subscribe));
			// The structure update here comes after listeners and visited models have handled the
			// removal, not before.
			if (notifier.Item.IsOwnedBy(this))
			{
				this.Update(ChangeKind.Structure);
			}

			this.NotifyListChanged(notifier.Item);
		}

		internal void RemoveListItem(ListDefinition list, TableRow row)
		{
			var remover = new ListTupleRemover();
			remover.Item = list;
			remover.Tuple = row;

			// When GetFlag is true for the context, the method returns with no notification or
			// update at all.
			if (GetFlag(this.Context))
			{
				return;
			}
			// Only the listener step depends on CanNotify. The update request, the visited models
			// and NotifyListChanged still run when it is false.
			if (this.CanNotify())
			{
				this.ProcessListeners(new Action<IParentObjectListener>(remover.Notify), ListenerScope.All, true, null, null, ListenerFilter.None);
			}
			this.RequestUpdate();
			this.ForEachObject(new Action<FacilityModel>(remover.Remove16));
			this.NotifyListChanged(remover.Item);
		}

		/// <summary>
		/// Determines if the given element belongs to an unrelated model.
		/// </summary>
		/// <param name="element">The element being inspected</param>
		/// <returns><see langword="true"/> if the given element belongs to an unrelated model</returns>
		public bool IsElementForeign(Element element)
		{
			// Both conditions must hold: a different model id alone is not enough when the
			// inheritance comparison finds any relation.
			if (element.Parent.GetModelId() != this.GetModelId() && this.CompareInheritance(element.Parent) == FacilityRelation.Unrelated)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the given element from the model and destroys it
		/// </summary>
		/// <param name="element">The element to remove</param>
		public void DestroyElement(Element element, bool announce = true)
		{
			// Elements of other parents are ignored. Processes leave through
			// RemoveConnectorOrDestroy because they live in a separate list.
			if (element.Parent != this)
			{
				return;
			}

			var process = element as ProcessElement;
			if (process != null)
			{
				this.RemoveConnectorOrDestroy(process);
				return;
			}

			// The instance is destroyed and reported removed before it leaves Elements3. Its
			// definition is destroyed afterwards, then its Parent is cleared and its name removed.
			element.DestroyInstance();

			this.NotifyElementRemoved(element);

			int index = RemoveFromCollectionWithIndex<Element>(this.Elements3, element);

			var instance = element as NetworkElementInstance;
			if (instance != null)
			{
				this.Attachments.Remove(instance);
			}

			element.definition.DestroyInstance(element);
			((ObjectInstance)element).Parent = null;
			this.GetNameRegistry().Remove(element.InstanceName, element);

			ReindexCollection<Element>(this.Elements3, index);

			// Passing announce as false skips only the announcement. RemoveAddedElement and
			// objectRemovedHandler still run.
			if (announce)
			{
				this.AnnounceElement(element);
			}

			this.RemoveAddedElement(element);
			if (this.objectRemovedHandler != null)
			{
				this.objectRemovedHandler(this, new CommitArgs(element));
			}
		}

		/// <summary>
		/// Follows DestroyElement but destroys nothing and keeps the state from NotifyRemoving in
		/// the returned record. Removal leaves the element's own RunSpaceIndex at its old position;
		/// only the elements behind it are renumbered.
		/// </summary>
		public ElementHandle RemoveElementForRestore(Element element)
		{
			if (element.Parent != this)
			{
				return null;
			}
			object state = null;
			var process = element as ProcessElement;
			if (process != null)
			{
				// For a process the handle comes from PrepareConnectorRemoval, which is null when
				// the process cannot be removed.
				return this.PrepareConnectorRemoval(process);
			}
			state = element.NotifyRemoving();

			this.NotifyElementRemoved(element);

			int index = RemoveFromCollectionWithIndex<Element>(this.Elements3, element);

			var instance = element as NetworkElementInstance;
			if (instance != null)
			{
				this.Attachments.Remove(instance);
			}

			((ObjectInstance)element).Parent = null;
			this.GetNameRegistry().Remove(element.InstanceName, element);

			ReindexCollection<Element>(this.Elements3, index);
			this.AnnounceElement(element);
			this.RemoveAddedElement(element);
			if (this.objectRemovedHandler != null)
			{
				this.objectRemovedHandler(this, new CommitArgs(element));
			}
			return new InstanceRecord(element, this, null, null, state);
		}

		public Element RestoreRemovedElement(ElementHandle handle)
		{
			// The handle is expected to be an InstanceRecord from RemoveElementForRestore or
			// PrepareConnectorRemoval. A record from another model gives null.
			var record = handle as InstanceRecord;
			if (record.Model() == this)
			{
				if (record.Instance() is ProcessElement)
				{
					return this.RestoreConnector(record);
				}

				// Parent is restored before InsertElement, so handlers raised during the insert
				// see the element as belonging to this model.
				record.Instance().Parent = this;

				// RunSpaceIndex is reused as the insert position, so restores must happen in
				// reverse removal order to land correctly.
				// InsertElement passes the element on to the derived models itself.
				this.InsertElement(record.Instance(), record.InstanceId());
				// NotifyRestored is called only when a non-null state was captured at removal.
				if (record.State() != null)
				{
					record.Instance().NotifyRestored(record.State());
				}
				this.NotifyElementChanged(record.Instance());

				return record.Instance();
			}
			return null;
		}

		/// <summary>
		/// Throws when the record belongs to another model or was already restored. Registration
		/// and notifications run under a suspend scope and the root's update lock. Reattaching to
		/// the attachment parent and telling the container happen after both scopes end. Anything
		/// that is not a RestorationBase returns null.
		/// </summary>
		public AttachedObjectType RestoreObjectInstance(RemovalRecord removal)
		{
			var record = removal as RestorationBase;
			if (record != null)
			{
				if (record.Model() != this)
				{
					throw new InvalidOperationException("Trying to restore an object to a different definition than it was removed from");
				}

				if (record.IsRestored())
				{
					throw new InvalidOperationException("Trying to restore an object twice");
				}
				using (this.SuspendScope())
				{
					using (record.Root().GetUpdateLock().Begin())
					{
						// Nodes, links and other objects are each registered through their own
						// method, and nodes and other objects receive the depth stored in the
						// record.
						if (record.Root() is FacilityNode)
						{
							this.RegisterNode(record.Root() as FacilityNode, false, record.Depth());
						}
						else
						{
							var link = record.Root() as NetworkLink;
							if (link != null)
							{
								this.RegisterConnector(link);
							}
							else
							{
								this.RegisterObject(record.Root(), false, record.Depth());
							}
						}

						this.RaiseElementSelected(record.Root(), record.Records());
						this.RaiseElementActivated(record.Root());

						if (record.Root() is FacilityNode)
						{
							this.NotifyNodeInserted(record.Root() as FacilityNode, record.Depth());
						}
						else
						{
							this.NotifyElementInserted(record.Root(), record.Depth());
						}
						record.Root().propertyGroup.Bz();

						// The record is marked restored before the children are handled, so
						// restoring it a second time throws.
						record.MarkRestored();

						if (record.ChildRecords() != null)
						{
							// Children go back in reverse of their removal order. Each position
							// captured at removal was taken against lists already shortened by
							// earlier removals, so the last removed child must return first for
							// those positions to hold.
							foreach (var childRecord in Enumerable.Reverse(record.ChildRecords()))
							{
								this.RestoreObjectInstance(childRecord);
							}
						}
					}
				}

				record.DoAdditionalRestoration();

				record.Root().GetAttachmentParent()?.AttachedObjects.Add(record.Root());
				record.Root().GetContainer()?.OnObjectRestored(record.Root());
				return record.Root();
			}
			return null;
		}

		/// <summary>
		/// Whether the object may be cut from the model's view: only an object of this model that
		/// stands on its own, as RemoveObjectInstance removes one (a node attached to another object
		/// goes only with that object).
		/// </summary>
		public bool CanExportObject(AttachedObjectType element)
		{
			return element != null && element.Parent == this && !(element is FacilityNode node && node.AttachedTo != null);
		}

		/// <summary>Whether the object may be copied from the model's view; the same objects as may be cut.</summary>
		public bool IsExportableObject(AttachedObjectType element) => CanExportObject(element);

		/// <summary>
		/// Removes the given object from the model
		/// </summary>
		/// <param name="element">The object to remove</param>
		public virtual RemovalRecord RemoveObjectInstance(AttachedObjectType element)
		{
			// A structure update is requested for every object of this model, even an attached
			// node that then returns null.
			if (element.Parent != this)
			{
				return null;
			}
			this.Update(ChangeKind.Structure);
			var node = element as FacilityNode;
			if (node != null)
			{
				if (node.AttachedTo != null)
				{
					return null;
				}
				// A node that stands alone is removed together with its links, and the link
				// records become children of its record.
				return this.RemoveNodeWithLinks(node);
			}
			var link = element as NetworkLink;
			if (link != null)
			{
				return this.RemoveLink(link, LinkRemovalMode.Default);
			}
			return this.RemoveIntelligentObjectTree(element);
		}

		/// <summary>
		/// Remove the item from the list, using its stored index when it is still valid
		/// </summary>
		private static int RemoveFromListWithIndex<T>(List<T> items, T item) where T : Element
		{
			// Fast path: the stored RunSpaceIndex is used when it is in range and that slot holds
			// this very item. Example: an item at stored index 3 in a five-item list is removed
			// with RemoveAt(3) and 3 is returned. Otherwise a linear Remove runs and -1 is
			// returned, even when the item was absent.
			if (item.RunSpaceIndex >= 0 && item.RunSpaceIndex < items.Count && items[item.RunSpaceIndex] == item)
			{
				items.RemoveAt(item.RunSpaceIndex);
				return item.RunSpaceIndex;
			}
			items.Remove(item);
			return -1;
		}

		/// <summary>
		/// Math.Max turns a -1 start into 0, so a fallback removal renumbers the whole list.
		/// </summary>
		private static void ReindexList<T>(List<T> items, int startIndex) where T : Element
		{
			for (var index = Math.Max(0, startIndex); index < items.Count; index++)
			{
				items[index].RunSpaceIndex = index;
			}
		}

		/// <summary>
		/// Same stored-index removal as RemoveFromListWithIndex, for Collection&lt;T&gt; instead of
		/// List&lt;T&gt;.
		/// </summary>
		private static int RemoveFromCollectionWithIndex<T>(System.Collections.ObjectModel.Collection<T> items, T item) where T : Element
		{
			if (item.RunSpaceIndex >= 0 && item.RunSpaceIndex < items.Count && items[item.RunSpaceIndex] == item)
			{
				items.RemoveAt(item.RunSpaceIndex);
				return item.RunSpaceIndex;
			}
			items.Remove(item);
			return -1;
		}

		private static void ReindexCollection<T>(System.Collections.ObjectModel.Collection<T> items, int startIndex) where T : Element
		{
			for (var index = Math.Max(0, startIndex); index < items.Count; index++)
			{
				items[index].RunSpaceIndex = index;
			}
		}

		/// <summary>
		/// Removes the given object and the objects attached to it from the model
		/// </summary>
		/// <param name="element">The object to remove</param>
		private RemovalRecord RemoveIntelligentObjectTree(AttachedObjectType element)
		{
			// Attached nodes are passed to the collector, and attached objects are removed
			// recursively in ascending RunSpaceIndex order, with each result kept as a child
			// record. The object itself is removed afterwards, and its previous index goes into
			// the returned record.
			var collector = new LocalObjectCollector();
			collector.Model = this;
			collector.Results = new List<RemovalRecord>();

			element.AttachedNodes.ForEach(new Action<FacilityNode>(collector.Collect));

			// ToArray takes a snapshot because each recursive removal takes the child out of this
			// element's AttachedObjects, which would break a live enumeration.
			foreach (var child in element.AttachedObjects.ToArray().OrderBy(child => child.RunSpaceIndex))
			{
				var childNode = child as FacilityNode;
				if (childNode != null)
				{
					collector.Results.Add(this.RemoveNodeWithLinks(childNode));
				}
				else
				{
					collector.Results.Add(this.RemoveIntelligentObjectTree(child));
				}
			}

			this.NotifyElementRemoved(element);

			var previousIndex = element.RunSpaceIndex;
			var removedIndex = RemoveFromListWithIndex<AttachedObjectType>(this.Elements2, element);

			((ObjectInstance)element).Parent = null;
			this.GetNameRegistry().Remove(element.InstanceName, element);

			ReindexList<AttachedObjectType>(this.Elements2, removedIndex);

			this.AnnounceElement(element);

			this.RaiseElementDeactivated(element);
			// Values are captured before FinishElementRemoval runs, so the record holds the object
			// as it was while still registered with the model.
			var values = this.CaptureValues(element, ValueCaptureMode.Removal);
			this.FinishElementRemoval(element);

			// Detaching from the attachment parent comes last; RestoreObjectInstance adds the
			// object back there after restoring it.
			element.GetAttachmentParent()?.AttachedObjects.Remove(element);
			return new RestorationBase(this, element, values, collector.Results, previousIndex);
		}

		/// <summary>
		/// Nodes go through RemoveNodeIfUnused, so an attached node is left in place. Links go
		/// through DestroyLink. Other objects first destroy their attached nodes and then their
		/// attached objects recursively.
		/// </summary>
		public virtual void DestroyObjectInstance(AttachedObjectType element, bool announce = true)
		{
			if (element.Parent != this)
			{
				return;
			}
			this.Update(ChangeKind.Structure);
			var node = element as FacilityNode;
			if (node != null)
			{
				this.RemoveNodeIfUnused(node);
				return;
			}
			var link = element as NetworkLink;
			if (link != null)
			{
				this.DestroyLink(link);
				return;
			}

			element.AttachedNodes.ForEach(this.DestroyNode);
			// Children are always destroyed with announce left at true, whatever the caller
			// passed.
			element.AttachedObjects.ForEach(child => this.DestroyObjectInstance(child));
			element.DestroyInstance();

			this.NotifyElementRemoved(element);

			var index = RemoveFromListWithIndex<AttachedObjectType>(this.Elements2, element);

			element.definition.DestroyInstance(element);
			((ObjectInstance)element).Parent = null;
			this.GetNameRegistry().Remove(element.InstanceName, element);

			ReindexList<AttachedObjectType>(this.Elements2, index);

			if (announce)
			{
				this.AnnounceElement(element);
			}
			this.RaiseElementDeactivated(element);
			this.QueryElementData(element);
			this.FinishElementRemoval(element);
		}

		/// <summary>
		/// Each linked element is told first and marked changed. The same set of instances is kept
		/// in the returned record so the link can be restored later.
		/// </summary>
		public RemovalRecord RemoveLink(NetworkLink link, LinkRemovalMode mode = LinkRemovalMode.Default)
		{
			if (link.Parent != this)
			{
				return null;
			}

			var instances = link.LinkedElementsWithRunSpace(true);

			foreach (var instance in instances)
			{
				instance.OnLinkRemoved(link);
				this.NotifyIntelligentObjectChanged(instance);
			}

			this.NotifyElementRemoved(link);
			var previousIndex = link.RunSpaceIndex;

			var index = RemoveFromListWithIndex<AttachedObjectType>(this.Elements2, link);
			this.Links.Remove(link);
			((ObjectInstance)link).Parent = null;
			this.GetNameRegistry().Remove(link.InstanceName, link);
			// A link without a begin node has no node link lists to detach from.
			if (link.BeginNode != null)
			{
				link.BeginNode.OutboundLinkList.Remove(link);
				link.EndNode.InboundLinkList.Remove(link);
			}
			ReindexList<AttachedObjectType>(this.Elements2, index);

			this.AnnounceElement(link);

			// The container hears of the removal with the given mode after the link has been
			// announced, and before it is deactivated and its values captured.
			link.GetContainer()?.OnLinkRemoved(link, mode, this);
			this.RaiseElementDeactivated(link);
			var values = this.CaptureValues(link, ValueCaptureMode.Removal);
			this.FinishElementRemoval(link);
			return new AdditionalRestoration(this, link, values, null, instances, previousIndex);
		}

		/// <summary>
		/// Follows RemoveLink, but destroys the instance and its definition, queries element data
		/// instead of capturing values, does not tell the container and returns no record.
		/// </summary>
		public void DestroyLink(NetworkLink link)
		{
			if (link.Parent != this)
			{
				return;
			}

			foreach (var instance in link.LinkedElementsWithRunSpace(true))
			{
				instance.OnLinkRemoved(link);
				this.NotifyIntelligentObjectChanged(instance);
			}

			link.DestroyInstance();

			this.NotifyElementRemoved(link);

			var index = RemoveFromListWithIndex<AttachedObjectType>(this.Elements2, link);
			this.Links.Remove(link);
			link.definition.DestroyInstance(link);
			((ObjectInstance)link).Parent = null;
			this.GetNameRegistry().Remove(link.InstanceName, link);
			if (link.BeginNode != null)
			{
				link.BeginNode.OutboundLinkList.Remove(link);
				link.EndNode.InboundLinkList.Remove(link);
			}
			ReindexList<AttachedObjectType>(this.Elements2, index);

			this.AnnounceElement(link);
			this.RaiseElementDeactivated(link);
			this.QueryElementData(link);
			this.FinishElementRemoval(link);
		}

		/// <summary>
		/// Each of these Reindex methods renumbers its whole list from 0, unlike ReindexList, which
		/// starts at the removed position.
		/// </summary>
		private void ReindexConnectors()
		{
			var index = 0;
			foreach (var process in this.Experiments2)
			{
				process.RunSpaceIndex = index++;
			}
		}

		private void ReindexElements()
		{
			var index = 0;
			foreach (var element in this.Elements3)
			{
				element.RunSpaceIndex = index++;
			}
		}

		private void ReindexNodes()
		{
			var index = 0;
			foreach (var node in this.Connectors)
			{
				node.RunSpaceIndex = index++;
			}
		}

		private void ReindexIntelligentObjects()
		{
			var index = 0;
			foreach (var element in this.Elements2)
			{
				element.RunSpaceIndex = index++;
			}
		}

		private void ReindexSegments()
		{
			var index = 0;
			// The foreach casts every entry of Nodes to ExternalNode, and any other type throws
			// InvalidCastException.
			foreach (ExternalNode node in this.Nodes)
			{
				node.elementIndex = index++;
			}
		}

		/// <summary>
		/// Remove the process from the index only, do not touch any extension
		/// </summary>
		private void RemoveConnector(ProcessElement process, bool destroy)
		{
			// The process's stored index must be within Experiments2, or the indexer throws. The
			// removal acts on whatever process sits in that slot, while objectRemovedHandler and
			// SetObjectEnabled receive the process that was passed in.
			var existing = this.Experiments2[process.RunSpaceIndex];
			if (existing != process)
			{
				this.DisposeConnector(existing, destroy);
			}
			var index = RemoveFromListWithIndex<ProcessElement>(this.Experiments2, existing);

			this.UnregisterName(existing.InstanceName, existing);
			ReindexList<ProcessElement>(this.Experiments2, index);
			this.AnnounceElement(existing);

			if (this.objectRemovedHandler != null)
			{
				this.objectRemovedHandler(this, new CommitArgs(process));
			}

			this.SetObjectEnabled(process, destroy);
		}

		/// <summary>
		/// Detach the process from the model, extensions not notified
		/// </summary>
		private void DisposeConnector(ProcessElement process, bool destroy)
		{
			// Only acts when this model is the parent. Without destroy, the process is reported
			// removed and unparented but kept intact for a later restore.
			if (process.Parent == this)
			{
				if (destroy)
				{
					process.DestroyInstance();
				}
				this.NotifyElementRemoved(process);
				if (destroy)
				{
					process.definition.DestroyInstance(process);
				}
				((ObjectInstance)process).Parent = null;
			}
		}

		public void RemoveConnectorOrDestroy(ProcessElement process)
		{
			// Processes that are not overrides are disposed and removed with destruction. An
			// override is reverted only when it has an interface process index, and an override
			// without one is left as it is.
			if (process.Parent == this)
			{
				if (!process.isOverride)
				{
					this.DisposeConnector(process, true);
					this.RemoveConnector(process, true);
					return;
				}
				else
				{
					if (process.interfaceProcessIndex != -1)
					{
						this.RevertProcessWithUndo(process);
					}
				}
			}
		}

		/// <summary>
		/// Determines if the given process belongs to this model and can be removed.
		/// </summary>
		/// <param name="process">The process being inspected</param>
		/// <returns><see langword="true"/> if the given process can be removed</returns>
		public bool IsConnectorActive(ProcessElement process)
		{
			// Example: an owned override with interfaceProcessIndex -1 is inactive, while an owned
			// non-override is active whatever its index.
			if (process.Parent == this && (!process.isOverride || !(process.interfaceProcessIndex == -1)))
				return true;
			return false;
		}

		public ElementHandle PrepareConnectorRemoval(ProcessElement process)
		{
			if (this.IsConnectorActive(process))
			{
				var children = new List<ProcessUndo>();
				ProcessUndo parent = null;

				// The branch depends on interfaceProcessIndex alone. A revert yields the parent
				// undo, while the other path records the reset overrides as children and removes
				// the process without destroying it.
				if (process.interfaceProcessIndex != -1)
				{
					parent = this.RevertProcessWithUndo(process);
				}
				else
				{
					this.ResetProcessOverrides(process, children);
					this.DisposeConnector(process, false);
					this.RemoveConnector(process, false);
				}
				return new InstanceRecord(process, this, parent, children, null);
			}
			return null;
		}

		public ProcessElement RestoreConnector(ElementHandle handle)
		{
			var record = handle as InstanceRecord;
			if (record.Model() == this)
			{
				ProcessElement process = null;
				// A record without a parent undo means the process itself was removed. It is
				// re-parented and reinserted at the position stored in the record, and any
				// recorded child reverts are undone in both cases.
				if (record.Parent() == null)
				{
					process = record.Instance() as ProcessElement;
					((ObjectInstance)process).Parent = this;

					this.NotifyElementChanged(process);
					this.InsertConnector(process, record.InstanceId());
				}
				else
				{
					process = this.UndoProcessRevert(record.Parent());
				}
				this.UndoProcessReverts(record.Children());

				return process;
			}
			return null;
		}

		public void RemoveNodeIfUnused(FacilityNode node)
		{
			if (node.Parent != this)
			{
				return;
			}
			// Nodes attached to another object are skipped and stay with that object.
			if (node.AttachedTo != null)
			{
				return;
			}
			this.DestroyNode(node);
		}

		private void DestroyNode(FacilityNode node)
		{
			// Each link list is copied first because DestroyLink takes the link out of the node's
			// inbound and outbound lists while they are being walked.
			var inbound = new List<NetworkLink>(node.InboundLinkList);
			inbound.ForEach(this.DestroyLink);
			var outbound = new List<NetworkLink>(node.OutboundLinkList);
			outbound.ForEach(this.DestroyLink);
			node.DestroyInstance();

			this.NotifyElementRemoved(node);
			var index = RemoveFromListWithIndex<FacilityNode>(this.Connectors, node);
			node.definition.DestroyInstance(node);
			((ObjectInstance)node).Parent = null;
			this.GetNameRegistry().Remove(node.InstanceName, node);

			ReindexList<FacilityNode>(this.Connectors, index);

			this.AnnounceElement(node);
			this.RaiseElementDeactivated(node);
			this.QueryElementData(node);
			this.NotifyNodeRemoved(node);
		}

		/// <summary>
		/// Links are handed to the collector from copies, so any change to the node's link lists
		/// does not disturb the walk. The collected results become child records of the returned
		/// RestorationBase, together with the node's previous index.
		/// </summary>
		private RemovalRecord RemoveNodeWithLinks(FacilityNode node)
		{
			var collector = new SignalCollector();
			collector.Model = this;
			collector.Results = new List<RemovalRecord>();

			var inbound = new List<NetworkLink>(node.InboundLinkList);
			inbound.ForEach(new Action<NetworkLink>(collector.Collect));

			var outbound = new List<NetworkLink>(node.OutboundLinkList);
			outbound.ForEach(new Action<NetworkLink>(collector.CollectAlt));

			this.NotifyElementRemoved(node);
			var previousIndex = node.RunSpaceIndex;
			var removedIndex = RemoveFromListWithIndex<FacilityNode>(this.Connectors, node);

			((ObjectInstance)node).Parent = null;
			this.GetNameRegistry().Remove(node.InstanceName, node);

			ReindexList<FacilityNode>(this.Connectors, removedIndex);
			this.AnnounceElement(node);
			this.RaiseElementDeactivated(node);
			var values = this.CaptureValues(node, ValueCaptureMode.Removal);
			this.NotifyNodeRemoved(node);
			return new RestorationBase(this, node, values, collector.Results, previousIndex);
		}
	}

	/// <summary>
	/// An object that holds others of a model and is told when one of them comes back (an undone
	/// removal) or a link it holds is removed (FacilityModel's restore and RemoveLink).
	/// </summary>
	internal interface IObjectContainer
	{
		/// <summary>
		/// RestoreObjectInstance calls this last, after the restored object has been re-registered
		/// and re-attached to its attachment parent.
		/// </summary>
		void OnObjectRestored(AttachedObjectType restored);

		/// <summary>
		/// RemoveLink calls this after the link has left the model's lists and been announced,
		/// passing the removal mode and the model.
		/// </summary>
		void OnLinkRemoved(App.Containers.NetworkLink link, LinkRemovalMode mode, FacilityModel model);
	}
}
