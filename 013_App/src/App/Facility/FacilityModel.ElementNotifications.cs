using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AldaLix;
using DataQueryKind = App.Facility.DataQueryKind;
namespace App.Facility
{
    internal partial class FacilityModel :
        global::App.Elements.ElementDefinitionBase,
        IModel,
        IElementObjects,
        INamedDorvetecCollection<IElementObject>,
        IDorvetecCollection<IElementObject>,
        IEnumerable<IElementObject>,
        System.Collections.IEnumerable,
        IMutableDorvetecCollection<IElementObject>,
        IFacility,
        IIntelligentObjects,
        INamedDorvetecCollection<IIntelligentObject>,
        IDorvetecCollection<IIntelligentObject>,
        IEnumerable<IIntelligentObject>,
        IExperiments,
        INamedDorvetecCollection<IExperiment>,
        IDorvetecCollection<IExperiment>,
        IEnumerable<IExperiment>,
        INamedMutableDorvetecCollection<IExperiment>,
        IMutableDorvetecCollection<IExperiment>,
        IRunSetup,
        IGenericQuery
    {
        #region Override Element Layer

        /// <summary>
        /// The change object is built first so that the same event and index are passed on to every
        /// object. The base runs before the name is registered, and the objects are told after
        /// that. A Structure update is raised only when the collection names this model as its
        /// ReferencedChild. Any other collection gets only the RequestUpdate.
        /// </summary>
        public override void NotifyEventAdded(global::App.Support.EventCollection collection, global::App.FunctionBases.EventDefinition eventObj, int index)
        {
            var notifier = new EventInsertNotifier { index = index, eventDefinition = eventObj };
            base.NotifyEventAdded(collection, eventObj, index);
            this.RegisterName(eventObj.Name, eventObj);
            this.ForEachObject(notifier.Apply);
            this.RequestUpdate();
            if (collection != null && ReferenceEquals(collection.ReferencedChild, this))
            {
                this.Update(ChangeKind.Structure);
            }
        }

        /// <summary>
        /// This runs in the reverse order to NotifyEventAdded. The name is unregistered and the
        /// listeners and objects are told before the base removes the event, while NotifyEventAdded
        /// calls the base first.
        /// </summary>
        public override void NotifyEventRemoved(global::App.Support.EventCollection collection, global::App.FunctionBases.EventDefinition eventObj)
        {
            var notifier = new EventRemoveNotifier { eventDefinition = eventObj };
            this.UnregisterName(eventObj.Name, eventObj);
            // Listeners of every scope and filter get the removal through notifier.NotifyListener
            // before any object sees it.
            this.ProcessListeners(notifier.NotifyListener, ListenerScope.All, true, null, null, ListenerFilter.Any);
            this.ForEachObject(notifier.Apply);
            base.NotifyEventRemoved(collection, eventObj);
            if (collection != null && ReferenceEquals(collection.ReferencedChild, this))
            {
                this.Update(ChangeKind.Structure);
            }
        }

        /// <summary>
        /// A move changes no names and raises no Update. Only the objects get the from/to pair, and
        /// after them the base.
        /// </summary>
        public override void NotifyEventMoved(global::App.Support.EventCollection collection, global::App.FunctionBases.EventDefinition eventObj, int from, int to)
        {
            var pair = new ElementIndexPair { FromIndex = from, ToIndex = to };
            this.ForEachObject(pair.Apply);
            base.NotifyEventMoved(collection, eventObj, from, to);
        }

        /// <summary>
        /// The old name is dropped and the new one is registered before the listeners and objects
        /// run, so the registry already holds newEvent under its name while they are told.
        /// </summary>
        public override void NotifyEventReplaced(global::App.Support.EventCollection collection, int index, global::App.FunctionBases.EventDefinition oldEvent, global::App.FunctionBases.EventDefinition newEvent)
        {
            var change = new ParentObjectChange { Previous = oldEvent, Index = index, Replacement = newEvent };
            this.UnregisterName(oldEvent.Name, oldEvent);
            this.RegisterName(newEvent.Name, newEvent);
            this.ProcessListeners(change.Notify, ListenerScope.All, true, null, null, ListenerFilter.Any);
            this.RequestUpdate();
            this.ForEachObject(change.Apply);
            base.NotifyEventReplaced(collection, index, oldEvent, newEvent);
        }
        #endregion

        #region Facility-Wide Notification

        /// <summary>
        /// The object's InstanceName is registered before the objects hear of the insert, and a
        /// RequestUpdate is followed by a Structure update.
        /// </summary>
        private void AddObjectAt(ProcessElement obj, int index)
        {
            var notifier = new InsertElementAt { Element = obj, Index = index };
            this.RegisterName(obj.InstanceName, obj);
            this.ForEachObject(notifier.Apply);
            this.RequestUpdate();
            this.Update(ChangeKind.Structure);
        }

        /// <summary>
        /// Unregisters obj's instance name, passes obj and fireRemovedOnSelf to each object through
        /// RemoveElementFlag, and then raises a Structure update.
        /// </summary>
        private void SetObjectEnabled(ProcessElement obj, bool fireRemovedOnSelf)
        {
            var notifier = new RemoveElementFlag { Element = obj, Flag = fireRemovedOnSelf };
            this.UnregisterName(obj.InstanceName, obj);
            this.ForEachObject(notifier.Apply);
            this.Update(ChangeKind.Structure);
        }

        /// <summary>
        /// Moves an entry of Experiments2 and renumbers RunSpaceIndex. Example: [A,B,C] with from 0
        /// and to 2 removes A to give [B,C], then inserts it at 2 to give [B,C,A], so B=0, C=1 and
        /// A=2. The insert works on the shortened list, so to may be at most Count-1 of the
        /// original list, or the list throws.
        /// </summary>
        private void MoveObject(int from, int to)
        {
            var pair = new MoveElementPair { FromIndex = from, ToIndex = to };
            var obj = this.Experiments2[from];
            this.Experiments2.RemoveAt(from);
            this.Experiments2.Insert(to, obj);
            // Every entry is renumbered, not only those between from and to, so after each move
            // RunSpaceIndex equals the entry's position in the list.
            for (var i = 0; i < this.Experiments2.Count; i++)
            {
                this.Experiments2[i].RunSpaceIndex = i;
            }
            this.ForEachObject(pair.Apply);
        }

        /// <summary>
        /// The group goes into the definitions' group list first, and then the objects are told of
        /// it at the same index through AddItemAt.
        /// </summary>
        private void InsertItem(global::ValueProviders.PropertyGroup property, int index)
        {
            this.GetPropertyDefinitions().GetGroups().Insert(index, property);
            this.AddItemAt(property, index);
        }

        /// <summary>
        /// After the group leaves the list, the objects are told through AddItem, which sends each
        /// of them a RemoveCommand for the group.
        /// </summary>
        private void RemoveItem(global::ValueProviders.PropertyGroup property)
        {
            this.GetPropertyDefinitions().GetGroups().Remove(property);
            this.AddItem(property);
        }

        /// <summary>
        /// Overwrites the slot in place, so index must already lie inside the group list or the
        /// List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        private void ReplaceItem(int index, global::ValueProviders.PropertyGroup property)
        {
            this.GetPropertyDefinitions().GetGroups()[index] = property;
            this.NotifyItemChanged(index, property);
        }

        /// <summary>
        /// Only sends notice: it does not touch the group list, so the caller must already have put
        /// the group at index, as InsertItem does.
        /// </summary>
        public void AddItemAt(global::ValueProviders.PropertyGroup property, int index)
        {
            var command = new SetCommandPair { Group = property, Index = index };
            this.ForEachObject(command.Apply);
            this.Update(ChangeKind.Structure);
        }

        public void AddItem(global::ValueProviders.PropertyGroup property)
        {
            var command = new RemoveCommand { Group = property };
            this.ForEachObject(command.Apply);
            this.Update(ChangeKind.Structure);
        }

        /// <summary>
        /// Sends the group and its index to each object through InsertCommandAt, then raises a
        /// Structure update.
        /// </summary>
        private void NotifyItemChanged(int index, global::ValueProviders.PropertyGroup property)
        {
            var command = new InsertCommandAt { Index = index, Group = property };
            this.ForEachObject(command.Apply);
            this.Update(ChangeKind.Structure);
        }

        /// <summary>
        /// Removes and then reinserts the item. Example: [g0,g1,g2] with from 2 and to 0 becomes
        /// [g0,g1] and then [g2,g0,g1]. As in MoveObject, to is an index into the list after the
        /// removal.
        /// </summary>
        private void MoveListItem(System.Collections.Generic.List<global::ValueProviders.PropertyGroup> list, int from, int to)
        {
            var property = list[from];
            list.RemoveAt(from);
            list.Insert(to, property);
        }

        /// <summary>
        /// The group list is reordered before the objects get the pair. Unlike the add, remove and
        /// replace paths, no Update is raised.
        /// </summary>
        private void NotifyItemMoved(int from, int to)
        {
            var pair = new SwapElementPair { FromIndex = from, ToIndex = to };
            this.MoveListItem(this.GetPropertyDefinitions().GetGroups(), from, to);
            this.ForEachObject(pair.Apply);
        }

        /// <summary>
        /// Adds a handler to disposeHandlers without a lock. The current delegate is read and
        /// combined with the handler. CompareExchange publishes the result only if the field still
        /// holds what was read; otherwise the loop runs again with the newer value, so a handler
        /// attached at the same time on another thread is not lost.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void AttachListenerSource(Action<System.Collections.Generic.List<IDisposable>> handler)
        {
            Action<System.Collections.Generic.List<IDisposable>> s1, s2 = disposeHandlers;
            do
            {
                s1 = s2;
                var s = (Action<System.Collections.Generic.List<IDisposable>>)System.Delegate.Combine(s1, handler);
                s2 = System.Threading.Interlocked.CompareExchange(ref disposeHandlers, s, s1);
            }
            while (s2 != s1);
        }

        /// <summary>
        /// The same compare-and-swap loop as AttachListenerSource, using Delegate.Remove. Removing
        /// a handler that is not present leaves the field as it was. Removing the last handler sets
        /// the field to null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void DetachListenerSource(Action<System.Collections.Generic.List<IDisposable>> handler)
        {
            Action<System.Collections.Generic.List<IDisposable>> s1, s2 = disposeHandlers;
            do
            {
                s1 = s2;
                var s = (Action<System.Collections.Generic.List<IDisposable>>)System.Delegate.Remove(s1, handler);
                s2 = System.Threading.Interlocked.CompareExchange(ref disposeHandlers, s, s1);
            }
            while (s2 != s1);
        }

        /// <summary>The provider adds its own suspensions to each batch CreateDisposable opens.</summary>
        public void AddSuspensionProvider(Action<System.Collections.Generic.List<IDisposable>> handler) => AttachListenerSource(handler);

        /// <summary>
        /// The batch from BeginBatch is always the first entry. Each registered provider then
        /// appends its own disposables to the same list. With no providers disposeHandlers is null,
        /// and the group holds only the batch.
        /// </summary>
        public IDisposable CreateDisposable()
        {
            var buffer = new List<IDisposable> { BeginBatch() };
            disposeHandlers?.Invoke(buffer);
            return new global::Csv.DisposableGroup(buffer.ToArray());
        }

        #endregion

        #region Notification Infrastructure

        /// <summary>
        /// Raises a Properties update with false, then sends each object the shared
        /// DelegateCache.Instance.ResetFlags delegate.
        /// </summary>
        private void RaiseChanged()
        {
            this.ApplyUpdate(ChangeKind.Properties, false);
            this.ForEachObject(DelegateCache.Instance.ResetFlags);
        }

        /// <summary>
        /// Reads whether the registry holds model before and after the listeners run. Only when the
        /// listeners have just made it present (absent before, present after) does the method
        /// return without RaiseChanged. For example, absent-absent, present-present and
        /// present-absent all still raise.
        /// </summary>
        public void UpdateFacilityLink(FacilityModel model)
        {
            var notifier = new LibraryChangeNotifier { Model = model };
            var wasReferenced = this.GetDefinitionRegistry().ContainsInternal(model);
            this.ProcessListeners(notifier.Notify, ListenerScope.All, true, null, null, ListenerFilter.Any);
            var isReferenced = this.GetDefinitionRegistry().ContainsInternal(model);
            if (!wasReferenced && isReferenced)
            {
                return;
            }
            this.RaiseChanged();
        }

        /// <summary>
        /// Only requests an update.
        /// </summary>
        public void HandleFacilityChanged(FacilityModel model)
        {
            this.RequestUpdate();
        }

        /// <summary>
        /// Raises the change only when this model's definition registry holds model.
        /// </summary>
        public void NotifyIfConnected(FacilityModel model)
        {
            if (this.GetDefinitionRegistry().ContainsInternal(model))
            {
                this.RaiseChanged();
            }
        }

        /// <summary>
        /// The child list is changed only when it already holds oldModel. When updateReferences is
        /// set, each enumerated child model's registry swaps old for new, and a child without a
        /// registry is skipped. A change is raised only when the two models do not share identity.
        /// The listeners, RequestUpdate and revalidation of the data store always run.
        /// </summary>
        public void ReplaceFacility(FacilityModel oldModel, FacilityModel newModel, bool updateReferences)
        {
            var notifier = new LibraryDefinitionNotifier2 { Model = oldModel };
            if (this.childModels.Contains(oldModel))
            {
                this.childModels.Remove(oldModel);
                this.childModels.Add(newModel);
            }

            if (updateReferences)
            {
                foreach (var current in this.EnumerateChildModels())
                {
                    var store = current.GetDefinitionRegistry();
                    if (store != null)
                    {
                        store.ReplaceDefinition(oldModel, newModel);
                    }
                }
            }
            if (!oldModel.HasSameIdentity(newModel))
            {
                this.RaiseChanged();
            }
            this.ProcessListeners(notifier.Notify, ListenerScope.All, true, null, null, ListenerFilter.Any);
            this.RequestUpdate();
            this.GetDataStore().RevalidateWithContext(null);
        }

        /// <summary>
        /// Returns true only for the default value of ValidObjectType. Every other value gives
        /// false unless a derived class overrides this.
        /// </summary>
        public virtual bool IsValidObjectType(ValidObjectType objectType)
        {
            if (objectType == default(ValidObjectType))
            {
                return true;
            }
            return false;
        }
        #endregion


        /// <summary>
        /// Groups are added before properties so that properties can find their parent groups among
        /// the items. A group finds its parent only if that parent was added earlier, because
        /// FindByName searches only the items added so far; a child group listed before its parent
        /// gets a null parent.
        /// </summary>
        public override global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList items, global::App.Model.PropertyGridContext context)
        {
            foreach (var current in this.GetPropertyDefinitions().GetGroups())
            {
                global::PropertyGrid.PropertyGridItem parent = null;
                if (current.GetParentGroup() != null)
                {
                    parent = items.FindByName(current.GetParentGroup().Name);
                }
                items.Add(global::PropertyGrid.PropertyGridItem.Create(current.Name, current.GetDisplayName(), parent, current.Description, current.InitiallyExpanded));
            }
            foreach (var current in this.GetPropertyDefinitions().GetProperties())
            {
                // Properties not visible in this model's PropertyDefinitions are left out of the
                // grid.
                if (current.IsVisibleIn(this.PropertyDefinitions))
                {
                    // Any property not named LogResourceUsage passes this check. LogResourceUsage
                    // is shown only when there is no runtime model or when that model has resource
                    // usage logging enabled. Example: with a runtime model whose
                    // IsResourceUsageLogEnabled is false, LogResourceUsage is skipped.
                    if (!global::Csv.NameComparer.AreEqual(current.Name, "LogResourceUsage") || (this.Runtime.Model == null || this.Runtime.Model.IsResourceUsageLogEnabled()))
                    {
                        var gridItemProperties = current.GetGridItemProperties(this.GetPropertyDefinitions());
                        gridItemProperties.SetExpanded(current.Expanded);
                        // An explicit ParentProperty is matched against each item's category name.
                        // Otherwise the category name is looked up by name, and the item is marked
                        // nested only when that lookup found a parent.
                        if (current.ParentProperty != null)
                        {
                            gridItemProperties.SetParent(items.Find((global::PropertyGrid.PropertyGridItem item) => current.ParentProperty.Equals(item.GetCategoryName())));
                        }
                        else
                        {
                            gridItemProperties.SetParent(items.FindByName(gridItemProperties.GetCategoryName()));
                            gridItemProperties.SetIsNested(gridItemProperties.GetParent() != null);
                        }
                        gridItemProperties.SetReadOnly(current.IsReadOnly);
                        items.Add(gridItemProperties);
                    }
                }
            }
            return items;
        }

        #region ResourceLogic
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool ResourceLogic
        {
            // Below a parent that is not the root class, the parent's value is returned, and that
            // parent may in turn return its own parent's value; the field of this model is then
            // not read.
            get
            {
                if (this.ParentFacility != null && !this.ParentFacility.IsRootClass())
                {
                    return this.ParentFacility != null && this.ParentFacility.ResourceLogic;
                }
                return this.resourceLogicEnabled;
            }
            set
            {
                // Under a non-root parent the assignment does nothing. Otherwise the resource
                // properties are shown or hidden on every set, even when the value is unchanged.
                if (this.ParentFacility == null || this.ParentFacility.IsRootClass())
                {
                    // The change is measured before the field is written. Only a real change
                    // refreshes the derived models and raises a Structure update.
                    var flag = !Equals(this.resourceLogicEnabled, value);
                    this.resourceLogicEnabled = value;
                    if (this.resourceLogicEnabled)
                    {
                        this.ShowResourceProperties();
                    }
                    else
                    {
                        this.HideResourceProperties();
                    }
                    if (flag)
                    {
                        this.RefreshResourceLogic();
                        this.Update(ChangeKind.Structure);
                    }
                }
            }
        }

        /// <summary>
        /// The models derived from this one take its resource logic (the getter reads the parent's
        /// value below a non-root parent), so each of them, and each derived from them in turn,
        /// shows or hides its resource properties as the new value says.
        /// </summary>
        private void RefreshResourceLogic()
        {
            foreach (FacilityModel child in this.EnumerateSubFacilities())
            {
                if (child.ResourceLogic)
                {
                    child.ShowResourceProperties();
                }
                else
                {
                    child.HideResourceProperties();
                }
            }
        }
        #endregion

        protected override void OnDescriptionChanged()
        {
            // The Properties update is raised before the base handles the changed description.
            this.ApplyUpdate(ChangeKind.Properties, false);
            base.OnDescriptionChanged();
        }

        private global::Engine.ExportSettings CreateDefaultAuthor()
        {
            return global::Engine.ExportSettings.For(this.Host);
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public string Author
        {
            // A null or empty stored name falls back to the user name of the export settings for
            // Host. Setting null or an empty string therefore brings the default back, and the
            // getter never returns an empty stored value.
            get { return string.IsNullOrEmpty(authorName) ? CreateDefaultAuthor().GetUserName() : authorName; }
            set
            {
                authorName = value;
                this.ApplyUpdate(ChangeKind.Properties, false);
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public double Version
        {
            // Version reads and writes Scale directly. Setting it also raises a Properties update.
            get { return Scale; }
            set
            {
                Scale = value;
                this.ApplyUpdate(ChangeKind.Properties, false);
            }
        }
        #region Model Entity 移动之类的
        /// <summary>
        /// ElementMoved handlers are raised before the attached nodes and elements are shifted by
        /// offset, and ElementMoving handlers are raised in NotifyElementMoved after the shift. The
        /// element's own position is not shifted here. The runtime model is marked modified and the
        /// modification count is raised before the notice goes out.
        /// </summary>
        public void TransferElement(AttachedObjectType element, global::Engine.Location2 location, global::App.Memory.DoubleVector3 offset, global::PropertyGrid.ValueMode mode)
        {
            var scaler = new TimeUnitScaler { Offset = offset };
            this.RaiseElementMoving(element, location, offset);
            element.AttachedNodes.ForEach(scaler.Shift);
            element.AttachedElements.ForEach(scaler.Shift);
            if (this.Runtime != null && this.Runtime.Model != null)
            {
                this.Runtime.Model.MarkModified();
            }
            this.IncrementModificationCount();
            this.NotifyElementMoved(element, location, offset, mode);
        }

        private void RaiseElementMoving(AttachedObjectType element, global::Engine.Location2 location, global::App.Memory.DoubleVector3 offset)
        {
            if (this.ElementMoved != null)
            {
                this.ElementMoved(this, new ObjectSettingEventArgs(element, location, offset));
            }
        }

        /// <summary>
        /// A Structure update is raised only for a nonzero offset. A BreakpointElement also
        /// triggers NotifyImportedChanged. Object name properties of the element's parent instance
        /// hear of the move, and then every object gets the change.
        /// </summary>
        private void NotifyElementMoved(AttachedObjectType element, global::Engine.Location2 location, global::App.Memory.DoubleVector3 offset, global::PropertyGrid.ValueMode mode)
        {
            var change = new AddMemberElement { Element = element, Location = location, Offset = offset, Mode = mode };
            if (offset != global::App.Memory.DoubleVector3.Zero)
            {
                this.Update(ChangeKind.Structure);
            }
            var current = element as global::AgentModel.BreakpointElement;
            if (current != null)
            {
                this.NotifyImportedChanged(current);
            }
            if (this.ElementMoving != null)
            {
                this.ElementMoving(this, new ObjectSettingEventArgs(element, location, offset));
            }
            if (element.GetParentInstance() != null)
            {
                foreach (var current2 in element.GetParentInstance().GetPropertyValues().GetItems())
                {
                    (current2 as global::App.Properties.ObjectNameProperty)?.OnElementMoved(element);
                }
            }
            else
            {
                // An element without a parent instance reaches the name properties only when it is
                // a FacilityNode whose parent element has a parent instance, and only when the
                // mode is not Standard.
                var node = element as global::App.Containers.FacilityNode;
                if (node != null)
                {
                    if (node.ParentElement?.GetParentInstance() != null && mode != global::PropertyGrid.ValueMode.Standard)
                    {
                        foreach (var current2 in node.ParentElement.GetParentInstance().GetPropertyValues().GetItems())
                        {
                            (current2 as global::App.Properties.ObjectNameProperty)?.OnNodeMoved(node);
                        }
                    }
                }
            }
            this.ForEachObject(change.Apply);
        }

        public static bool IsRotatable(AttachedObjectType element, global::App.Containers.FacilityNode node)
        {
            return node.GetInputConstraintSource();
        }

        /// <summary>
        /// The angle is in degrees and becomes radians for the quaternion about the negative Y
        /// axis. Example: 90 gives 90·π/180 ≈ 1.5708. Attached elements are always turned, in
        /// Alternate mode. Attached nodes are turned, in Standard mode, only when turning the
        /// element does not change its location and IsRotatable passes.
        /// </summary>
        public void RotateElements(AttachedObjectType element, double angle)
        {
            if (this.Runtime != null && this.Runtime.Model != null)
            {
                this.Runtime.Model.MarkModified();
            }
            var rotation = new Quaternion(angle * 3.141592653589793 / 180.0, Vector3.NEGATIVE_UNIT_Y);
            foreach (var current in element.AttachedElements)
            {
                this.RotateElement(element, current, angle, rotation, global::PropertyGrid.ValueMode.Alternate);
            }
            if (!element.GetRotationChangesLocation())
            {
                foreach (var current2 in element.AttachedNodes)
                {
                    if (IsRotatable(element, current2))
                    {
                        this.RotateElement(element, current2, angle, rotation, global::PropertyGrid.ValueMode.Standard);
                    }
                }
            }
            this.IncrementModificationCount();
            this.NotifyRotated(element, angle);
        }

        /// <summary>
        /// Adds angle to the yaw, rotates the offset from the center and moves the element to
        /// center plus the rotated offset. Example: center (0,0,0), element at (1,0,0), angle 180:
        /// the yaw rises by 180 and the element moves to about (-1,0,0). The center itself is not
        /// moved.
        /// </summary>
        private void RotateElement(AttachedObjectType center, AttachedObjectType element, double angle, Quaternion rotation, global::PropertyGrid.ValueMode mode)
        {
            element.SetYaw(element.Yaw + angle);
            var offset = element.Position - center.Position;
            var location = center.Position.ToVector3() + rotation * new Vector3(offset.X, offset.Y, offset.Z);
            element.MoveTo(global::Engine.Location2.FromVector(new global::App.Memory.DoubleVector3(location)), mode);
        }

        /// <summary>
        /// A Structure update is raised only for a nonzero angle. ElementRotated handlers and the
        /// name properties of the parent instance are told before the objects.
        /// </summary>
        private void NotifyRotated(AttachedObjectType element, double angle)
        {
            var change = new SetElementValue { Element = element, Angle = angle };
            if (angle != 0.0)
            {
                this.Update(ChangeKind.Structure);
            }
            if (this.ElementRotated != null)
            {
                this.ElementRotated(this, new ObjectValueEventArgs(element, angle));
            }
            if (element.GetParentInstance() != null)
            {
                foreach (var current in element.GetParentInstance().GetPropertyValues().GetItems())
                {
                    (current as global::App.Properties.ObjectNameProperty)?.OnElementRotated(element);
                }
            }
            this.ForEachObject(change.Apply);
        }

        /// <summary>
        /// ElementRemoving is always raised. When ExecutionGate is locked the method stops there,
        /// so neither the listeners nor the objects hear of the removal.
        /// </summary>
        public void DetachElement(AttachedObjectType element)
        {
            var change = new MemberElementChange { Element = element };
            this.RaiseElementRemoving(element);
            if (this.ExecutionGate.IsLocked())
            {
                return;
            }
            this.ProcessListeners(change.Notify, ListenerScope.All, true, null, null, ListenerFilter.Any);
            this.ForEachObject(change.Apply);
        }

        private void RaiseElementRemoving(AttachedObjectType element)
        {
            if (this.ElementRemoving != null)
            {
                this.ElementRemoving(this, new ObjectOnlyEventArgs(element));
            }
        }

        private void RaiseElementRemoved(AttachedObjectType element)
        {
            if (this.ElementRemoved2 != null)
            {
                this.ElementRemoved2(this, new ChangeArgs(element));
            }
        }

        /// <summary>
        /// After the link is announced, each element returned by LinkedElementsWithRunSpace(true)
        /// is reported as changed. A null result skips that step.
        /// </summary>
        public void AddLink(global::App.Containers.NetworkLink link)
        {
            if (this.Runtime != null && this.Runtime.Model != null)
            {
                this.Runtime.Model.MarkModified();
            }
            this.NotifyLinkAdded(link);
            var linked = link.LinkedElementsWithRunSpace(true);
            if (linked != null)
            {
                foreach (var current in linked)
                {
                    this.NotifyIntelligentObjectChanged(current);
                }
            }
        }

        private void NotifyLinkAdded(global::App.Containers.NetworkLink link)
        {
            // A Structure update is raised before the LinkAdded handlers run, and the objects get
            // the change after them.
            var change = new AddItemLookup { Link = link };
            link.IsInHierarchyOf(this);
            this.Update(ChangeKind.Structure);
            if (this.LinkAdded != null)
            {
                this.LinkAdded(this, new ChangeArgs(link));
            }
            this.ForEachObject(change.Apply);
        }

        private void NotifyLinkRemoved(global::App.Containers.NetworkLink link)
        {
            var change = new RemoveItemLookup { Link = link };
            link.IsInHierarchyOf(this);
            this.Update(ChangeKind.Structure);
            this.ForEachObject(change.Apply);
        }

        /// <summary>
        /// Removal goes through RaiseLinkChanged: a Structure update, then the LinkRemoved
        /// handlers, then a ClearItemLookup sent to each object.
        /// </summary>
        public void RemoveLink(global::App.Containers.NetworkLink link)
        {
            this.RaiseLinkChanged(link);
        }

        private void RaiseLinkChanged(global::App.Containers.NetworkLink link)
        {
            var change = new ClearItemLookup { Link = link };
            this.Update(ChangeKind.Structure);
            if (this.LinkRemoved != null)
            {
                this.LinkRemoved(this, new ChangeArgs(link));
            }
            this.ForEachObject(change.Apply);
        }
        #endregion
        #region Link Node的移动
        public void MoveNode(global::App.Elements.ExternalNode node, global::Engine.Location2 location)
        {
            if (this.Runtime != null && this.Runtime.Model != null)
            {
                this.Runtime.Model.MarkModified();
            }
            this.NotifyNodeMoved(node, location);
        }

        private void NotifyNodeMoved(global::App.Elements.ExternalNode node, global::Engine.Location2 location)
        {
            // Every instance from GetInstances is cast to AttachedObjectType, so an instance of
            // another type throws InvalidCastException before the objects get the change.
            var change = new AddTaggedElement { Node = node, Location = location };
            this.Update(ChangeKind.Structure);
            if (this.NodeMoved != null)
            {
                this.NodeMoved(this, new ExpressionEventArgs(node));
            }
            foreach (var item in GetInstances())
            {
                ((AttachedObjectType)item).OnNodeMoved(node, location);
            }
            this.ForEachObject(change.Apply);
        }

        /// <summary>
        /// Unlike the other node notices, this one also requests an update after the NodeAdded
        /// handlers and before the objects are told.
        /// </summary>
        private void AddNode(global::App.Elements.ExternalNode node)
        {
            var change = new AddElementEntry { Node = node };
            this.Update(ChangeKind.Structure);
            if (this.NodeAdded != null)
            {
                this.NodeAdded(this, new ExpressionEventArgs(node));
            }
            this.RequestUpdate();
            this.ForEachObject(change.Apply);
        }

        private void NotifyNodeAdded(global::App.Elements.ExternalNode node)
        {
            var change = new TransferPointChange { Node = node };
            this.Update(ChangeKind.Structure);
            if (this.NodeRemoved != null)
            {
                this.NodeRemoved(this, new ExpressionEventArgs(node));
            }
            // Listeners of every scope get the change before the objects do.
            this.ProcessListeners(change.Notify, ListenerScope.All, true, null, null, ListenerFilter.Any);
            this.ForEachObject(change.Apply);
        }

        public void RemoveNode(global::App.Elements.ExternalNode node)
        {
            this.NotifyNodeRemoved(node);
        }

        private void NotifyNodeRemoved(global::App.Elements.ExternalNode node)
        {
            var change = new RemoveTransferPoint { Node = node };
            this.Update(ChangeKind.Structure);
            if (this.NodeRefreshed != null)
            {
                this.NodeRefreshed(this, new ExpressionEventArgs(node));
            }
            this.ForEachObject(change.Apply);
        }

        private void RefreshElement(AttachedObjectType element)
        {
            // Passes no values, so ElementSelected handlers receive a null map.
            this.RaiseElementSelected(element, null);
        }

        private void RaiseElementSelected(AttachedObjectType element, System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.List<object>> values)
        {
            // The change sent to the objects carries only the element; the values map reaches only
            // the ElementSelected handlers.
            var change = new AddWithEmptyMap { Element = element };
            if (this.ElementSelected != null)
            {
                this.ElementSelected(this, new CreateArgs(element, values));
            }
            this.ForEachObject(change.Apply);
        }

        private void RaiseElementActivated(AttachedObjectType element)
        {
            var change = new DeleteMember { Element = element };
            this.Update(ChangeKind.Structure);
            if (this.ElementActivated != null)
            {
                this.ElementActivated(this, new ChangeArgs(element));
            }
            this.ForEachObject(change.Apply);
            // When elementListener is set, it starts tracking the element only after the handlers
            // and the objects have been told.
            if (elementListener != null)
            {
                elementListener.Track(element);
            }
        }

        private void RaiseElementDeactivated(AttachedObjectType element)
        {
            var change = new RemoveMember2 { Element = element };
            if (this.ElementDeactivated != null)
            {
                this.ElementDeactivated(this, new ChangeArgs(element));
            }
            this.ForEachObject(change.Apply);
        }
        #endregion

        private Dictionary<Guid, List<object>> QueryElementData(AttachedObjectType element)
        {
            // Uses DataQueryKind.Default.
            return this.QueryElementData(element, DataQueryKind.Default);
        }

        /// <summary>
        /// Asks the handlers for the element's values in a mode that records them, so a removal
        /// can hand them back when the element is restored. The default mode records nothing.
        /// </summary>
        private Dictionary<Guid, List<object>> CaptureValues(AttachedObjectType element, ValueCaptureMode mode)
        {
            // The cast keeps the numeric value, so each ValueCaptureMode member maps to the
            // DataQueryKind member with the same number.
            return this.QueryElementData(element, (DataQueryKind)mode);
        }

        private System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<object>> QueryElementData(AttachedObjectType element, DataQueryKind kind)
        {
            var change = new AddMemberWithType { Element = element, Kind = kind };
            // A Structure update is raised before the handlers are asked, and the objects get the
            // change whatever the handlers return.
            this.Update(ChangeKind.Structure);
            Dictionary<Guid, List<object>> interceptValues = null;
            if (this.ElementDataQuerying != null)
            {
                var args = new DataRecordEventArgs(element, kind);
                this.ElementDataQuerying(this, args);
                // A null or empty map from the handlers gives a null result. Callers therefore get
                // null both when no handler is attached and when nothing was recorded.
                if (args.Object() != null && args.Object().Count > 0)
                {
                    interceptValues = args.Object();
                }
            }
            this.ForEachObject(change.Apply);
            return interceptValues;
        }

        private void RaiseElementConnected(AttachedObjectType element, AttachedObjectType other, bool flag)
        {
            // The pair and flag go to the ElementConnected handlers first and then to each object.
            var change = new AddMemberWithFlag { Source = element, Target = other, Flag = flag };
            if (this.ElementConnected != null)
            {
                this.ElementConnected(this, new ObjectPairEventArgs(element, other, flag));
            }
            this.ForEachObject(change.Apply);
        }

        /// <summary>
        /// Expects the element to be renamed already: the event carries oldName and the element's
        /// current InstanceName. Example: after renaming A to B, call with "A" and handlers get
        /// ("A", "B").
        /// </summary>
        public void RenameElement(AttachedObjectType element, string oldName)
        {
            if (this.Runtime != null && this.Runtime.Model != null)
            {
                this.Runtime.Model.MarkModified();
            }
            this.NotifyRenamed(element, oldName);
        }

        private void NotifyRenamed(AttachedObjectType element, string oldName)
        {
            var change = new SetNamedElement { Element = element, Name = oldName };
            this.Update(ChangeKind.Structure);
            if (this.ElementRenamed != null)
            {
                this.ElementRenamed(this, new ObjectTextEventArgs(element, oldName, element.InstanceName));
            }
            this.ForEachObject(change.Apply);
        }

        public global::App.Elements.Element FindElement(string elementName, Type elementType)
        {
            // Guid.Empty turns off the definition id filter. The result is the first match, or
            // null when nothing matches.
            return this.FindElementById(elementName, elementType, Guid.Empty);
        }

        public global::App.Elements.Element FindElementById(string elementName, Type elementType, Guid id)
        {
            // Returns the first match in the search order of EnumerateElements, or null.
            return this.EnumerateElements(elementName, elementType, id).FirstOrDefault();
        }

        public IEnumerable<global::App.Elements.Element> FindElements(string elementName)
        {
            // Any type and any definition matches. Nothing is searched until the result is
            // enumerated, because EnumerateElements is an iterator.
            return this.EnumerateElements(elementName, null, Guid.Empty);
        }

        /// <summary>
        /// The model's objects, nodes, elements and processes of that name (names compare as the
        /// model compares names), of the given type when one is given, and made from the user
        /// element definition of the given id when the id is not empty.
        /// </summary>
        public IEnumerable<global::App.Elements.Element> EnumerateElements(string elementName, Type elementType, Guid id)
        {
            // Searches Elements2, then Connectors, then Elements3, then Experiments2, and the
            // first two finders depend on this order. Cast<Element> throws when it reaches an item
            // that is not an Element.
            foreach (global::App.Elements.Element element in this.Elements2.Cast<global::App.Elements.Element>().Concat(this.Connectors).Concat(this.Elements3.Cast<global::App.Elements.Element>()).Concat(this.Experiments2))
            {
                if (!global::Csv.NameComparer.AreEqual(element.InstanceName, elementName))
                    continue;
                if (elementType != null && !elementType.IsInstanceOfType(element))
                    continue;
                // With a non-empty id, an element whose definition is not a UserElementDefinition
                // gives null, which never equals the id, so it is skipped.
                if (id != Guid.Empty && (element.definition as global::App.Tokens.UserElementDefinition)?.GetDefinitionId() != id)
                    continue;
                yield return element;
            }
        }

        public void DetachFromParent()
        {
            // Does nothing when there is no parent facility.
            this.ParentFacility?.ChildModels.Remove(this);
        }

        public override global::App.Model.ObjectInstance CreateInstance(string name)
        {
            // Each instance is created with private scope.
            return new AttachedObjectType(this, name, ElementScope.Private);
        }

        public override string GetGridObjectClassName()
        {
            // Example: a model named Line gives "Line Object Definition".
            return this.Name + " Object Definition";
        }

        public bool HasSingleInputNode()
        {
            // Counts the nodes whose input logic type is not the default value. The answer is true
            // only for exactly one such node; zero or two give false.
            var single = Nodes.Where<global::App.Elements.ExternalNode>(x => x.GetInputLogicType() != default(NodeInputLogicType)).Count();
            if (single == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends the source's contents to this model's collections. Nothing already here is
        /// removed first. Property definitions come before groups, states and events, and
        /// experiments come before nodes.
        /// </summary>
        public virtual void CopyFrom(FacilityModel source)
        {
            var definitions = this.GetPropertyDefinitions();
            var states = this.GetStates();
            var events = this.GetEvents();
            foreach (var current in source.GetPropertyDefinitions().GetProperties())
            {
                definitions.Add(current);
            }
            foreach (var current in source.GetPropertyDefinitions().GetGroups())
            {
                definitions.AddGroup(current);
            }
            foreach (var current in source.GetStates())
            {
                states.Add(current);
            }
            foreach (var current in source.GetEvents())
            {
                events.Add(current);
            }
            // Source Elements3 entries go through AddElement rather than a plain Add.
            foreach (var current in source.Elements3)
            {
                AddElement(current);
            }
            foreach (var current in source.GetLists())
            {
                this.GetLists().Add(current);
            }
            foreach (var current in source.GetTables())
            {
                this.GetTables().Add(current);
            }
            foreach (var current in source.GetFileConnections())
            {
                this.GetFileConnections().Add(current);
            }
            foreach (var current in source.GetChangeovers())
            {
                this.GetChangeovers().Add(current);
            }
            foreach (var current in source.GetEnvironment().GetDayPatterns())
            {
                this.GetEnvironment().GetDayPatterns().Add(current);
            }
            foreach (var current in source.GetEnvironment().GetWorkSchedules())
            {
                this.GetEnvironment().GetWorkSchedules().Add(current);
            }
            foreach (var current in source.GetEnvironment().GetTableSchedules())
            {
                this.GetEnvironment().GetTableSchedules().Add(current);
            }
            foreach (var current in source.GetFunctions())
            {
                this.GetFunctions().Add(current);
            }
            foreach (var current in source.GetInputParameters())
            {
                this.GetInputParameters().Add(current);
            }
            foreach (var current in source.GetRateTables())
            {
                this.GetRateTables().Add(current);
            }
            foreach (var current in source.GetNeuralNetworks())
            {
                this.GetNeuralNetworks().Add(current);
            }
            foreach (var current in source.GetResourceUsageLogs())
            {
                this.GetResourceUsageLogs().Add(current);
            }
            foreach (var current in source.GetResourceStateExpressions())
            {
                this.GetResourceStateExpressions().Add(current);
            }
            foreach (var current in source.GetCapacityLogs())
            {
                this.GetCapacityLogs().Add(current);
            }
            foreach (var current in source.GetTaskLogExpressions())
            {
                this.GetTaskLogExpressions().Add(current);
            }
            foreach (var current in source.GetTaskStateLogExpressions())
            {
                this.GetTaskStateLogExpressions().Add(current);
            }
            foreach (var current in source.GetInfoLogExpressions())
            {
                this.GetInfoLogExpressions().Add(current);
            }
            foreach (var current in source.GetConstraintExpressions())
            {
                this.GetConstraintExpressions().Add(current);
            }
            foreach (var current in source.GetTransporterUsageLogExpressions())
            {
                this.GetTransporterUsageLogExpressions().Add(current);
            }
            foreach (var current in source.GetMaterialUsageLogExpressions())
            {
                this.GetMaterialUsageLogExpressions().Add(current);
            }
            foreach (var current in source.GetInventoryReviewExpressions())
            {
                this.GetInventoryReviewExpressions().Add(current);
            }
            foreach (var current in source.GetStateObservationLogExpressions())
            {
                this.GetStateObservationLogExpressions().Add(current);
            }
            foreach (var current in source.GetTallyObservationLogExpressions())
            {
                this.GetTallyObservationLogExpressions().Add(current);
            }
            foreach (var current in source.GetPeriodicOutputStatisticLogExpressions())
            {
                this.GetPeriodicOutputStatisticLogExpressions().Add(current);
            }
            foreach (var current in source.GetPeriodicStateLogExpressions())
            {
                this.GetPeriodicStateLogExpressions().Add(current);
            }
            foreach (var current in source.GetPeriodicTallyLogExpressions())
            {
                this.GetPeriodicTallyLogExpressions().Add(current);
            }
            for (var i = 0; i < source.Experiments2.Count; i++)
            {
                // Each source entry is inserted through InsertConnector at the same index it had
                // in the source.
                this.InsertConnector(source.Experiments2[i], i);
            }
            foreach (var current in source.Nodes)
            {
                // Source nodes are added through AppendNode.
                this.AppendNode(current);
            }
            foreach (var current in source.GetUserFunctions())
            {
                this.GetUserFunctions().Add(current);
            }
            foreach (var current in source.GetTokenDefinitions())
            {
                this.GetTokenDefinitions().Add(current);
            }
            foreach (var current in source.GetElements())
            {
                this.GetElements().Add(current);
                // Elements that are network links are also added to Links, so they sit in both
                // collections.
                var item = current as global::App.Containers.NetworkLink;
                if (item != null)
                {
                    Links.Add(item);
                }
            }
            foreach (var current in source.GetProcesses())
            {
                this.GetProcesses().Add(current);
            }
        }


        /// <summary>
        /// Null and this same instance are never compatible. Otherwise the other model's id and
        /// update count are checked by IsCompatibleScope.
        /// </summary>
        public bool IsCompatibleWith(FacilityModel model, global::Parsing.ExportChoice choice = global::Parsing.ExportChoice.Member0)
        {
            if (model == null)
            {
                return false;
            }
            if (ReferenceEquals(model, this))
            {
                return false;
            }
            var instanceId = model.GetModelId();
            var instanceVersion = model.GetUpdateCount();
            return this.IsCompatibleScope(instanceId, instanceVersion, choice);
        }

        public bool IsCompatibleScope(Guid id, int version, global::Parsing.ExportChoice choice = global::Parsing.ExportChoice.Member0)
        {
            // A different model id is never compatible, whatever the choice.
            if (!(id == this.GetModelId()))
            {
                return false;
            }
            // With Member0, only a strictly newer version passes. Example: own update count 5:
            // version 6 gives true, 5 or 4 gives false. Any other choice gives true only for
            // Member1.
            if (choice == global::Parsing.ExportChoice.Member0)
            {
                return version > this.GetUpdateCount();
            }
            return choice == global::Parsing.ExportChoice.Member1;
        }

        public global::AutoCompleteProviders.UserFunctionTable CreateChildEntry()
        {
            return this.GetUserFunctions().AddNew();
        }

        public void RemoveChildEntry(global::AutoCompleteProviders.UserFunctionTable entry)
        {
            // An entry owned by another model is left alone, with no error.
            if (ReferenceEquals(entry.GetOwner(), this))
            {
                this.GetUserFunctions().Remove(entry);
            }
        }

        internal void InsertChildEntry(global::AutoCompleteProviders.UserFunctionTable entry, int index)
        {
            // Same order as NotifyEventAdded without a base call: register the name, tell the
            // objects, request an update, then raise a Structure update.
            var change = new InsertLookupEntry { Index = index, Item = entry };
            this.RegisterName(entry.Name, entry);
            this.ForEachObject(change.Apply);
            this.RequestUpdate();
            this.Update(ChangeKind.Structure);
        }

        internal void NotifyChildRemoved(global::AutoCompleteProviders.UserFunctionTable entry)
        {
            var change = new LookupTableChange { Item = entry };
            this.UnregisterName(entry.Name, entry);
            // The name is unregistered before listeners and objects are told, and the Structure
            // update comes last.
            this.ProcessListeners(change.Notify, ListenerScope.All, true, null, null, ListenerFilter.Any);
            this.ForEachObject(change.Apply);
            this.Update(ChangeKind.Structure);
        }

        internal void ReplaceChildEntry(int index, global::AutoCompleteProviders.UserFunctionTable oldEntry, global::AutoCompleteProviders.UserFunctionTable newEntry)
        {
            // Swaps the registered names before anyone is told. Unlike insert and remove, this
            // raises only a RequestUpdate and no Structure update.
            var change = new LookupTableReplace { Previous = oldEntry, Index = index, Replacement = newEntry };
            this.UnregisterName(oldEntry.Name, oldEntry);
            this.RegisterName(newEntry.Name, newEntry);
            this.ProcessListeners(change.Notify, ListenerScope.All, true, null, null, ListenerFilter.Any);
            this.RequestUpdate();
            this.ForEachObject(change.Apply);
        }

        public global::ValueProviders.ChangeoverMatrix2 CreateLinkEntry()
        {
            return this.GetChangeovers().AddNew();
        }

        public void RemoveLinkEntry(global::ValueProviders.ChangeoverMatrix2 matrix)
        {
            // Only a matrix owned by this model is removed. Any other matrix is ignored.
            if (ReferenceEquals(matrix.Owner(), this))
            {
                this.GetChangeovers().Remove(matrix);
            }
        }

        internal void InsertLinkEntry(global::ValueProviders.ChangeoverMatrix2 matrix, int index)
        {
            // The name is registered and each object told before the ownership check. A
            // RequestUpdate and a Structure update follow either way.
            var change = new InsertChangeover { Index = index, Item = matrix };
            this.RegisterName(matrix.Name, matrix);
            this.ForEachObject(change.Apply);
            if (matrix.IsOwnedBy(this))
            {
                this.RaiseElementRemoved((global::PropertyGrid.IGridObject)matrix);
            }
            this.RequestUpdate();
            this.Update(ChangeKind.Structure);
        }
    }
}
