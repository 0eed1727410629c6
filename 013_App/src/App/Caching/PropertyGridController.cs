/*
 * Connects a property grid view to one selected grid object and turns grid edits into undoable
 * actions. SetCurrentObject builds a tree of PropertyGridItem objects from the selected object and
 * adds them to the grid. It records each item in two dictionaries so that later grid callbacks
 * such as SetValue, ValidateValue, PropertySelected and button clicks can find the item behind a
 * grid handle. New values go through CommitValue, which runs them as edits on the project's undo
 * stack while refreshGuard keeps the object's own change notifications from causing a second
 * refresh. While deferredRefreshGuard is active, selection requests are only stored, and
 * ApplyPendingSelection, the callback given to that lock, replays the latest one. Child items from
 * list-provider properties are generated recursively and rebuilt on each RefreshPresentation, and
 * categories with no visible descendant property are hidden.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using AddInRegistry;
using AgentModel;
using App.Bindings;
using App.Commands;
using App.Definitions;
using App.EditHelpers;
using App.Edits;
using App.Elements;
using App.Experimentation;
using App.Facility;
using ListProperty = App.Facility.ListProperty;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.ResourceLocations;
using App.ResourceLogs;
using App.Storage;
using App.Support2;
using ChartSettings = AgentModel.ChartSettings;
using App.Tables;
using App.Tokens;
using Commands;
using Csv;
using Parsing;
using PropertyGrid;
using ValueProviders;
using Libraries;
using Properties;
using DorvetecCommand = Dorvetec.Subdermal.DorvetecCommand;

namespace App.Caching
{
    /// <summary>
    /// Connects the property grid to the selected object and turns grid edits into undoable actions.
    /// </summary>
    internal class PropertyGridController : App.ResourceLogs.IPropertySource
    {
        /// <summary>
        /// Sentinel text shown first in the dropdown of object-creating properties. CommitValue
        /// compares a committed string with it to start creating an object instead of storing the
        /// text as a value.
        /// </summary>
        public static readonly string CreateNewItemText = LocalizedStrings.CreateNewValuePrompt();

        /// <summary>
        /// Maps a property definition's exact runtime type to a factory that builds a new, empty
        /// definition of the same kind under another name. The lookup uses the exact type, so an
        /// unlisted subclass does not fall back to its base class's entry.
        /// </summary>
        public static readonly ReadOnlyDictionary<Type, Func<PropertyDefinition, string, FacilityModel, PropertyDefinition>> ValueFactories = CreateValueFactories();

        private readonly ProjectController projectController;
        /// <summary>
        /// When true, engaging an object-creating property whose referenced object exists asks the
        /// project controller to find a view for that object.
        /// </summary>
        private readonly bool navigatesToReferences;
        /// <summary>
        /// Set after construction by AttachPropertyGrid. Every grid call in this class checks it
        /// for null, so items, edits and commands still work with no view attached.
        /// </summary>
        private IPropertyGrid propertyGrid;
        /// <summary>
        /// Selection requested while deferredRefreshGuard was active. A newer request overwrites an
        /// older one, so only the most recent survives until ApplyPendingSelection uses it and
        /// clears it.
        /// </summary>
        private Tuple<IGridObject, PropertyGridContext> pendingSelection;
        /// <summary>
        /// While this lock is active, SetCurrentObject only records its request and
        /// IsRefreshSuppressed returns true.
        /// </summary>
        internal readonly UpdateLock deferredRefreshGuard;
        private IGridObject currentObject;
        /// <summary>
        /// Set by PropertySelected from the grid's selection. All context menu commands act on this
        /// item, and it becomes null when the grid reports an unknown handle.
        /// </summary>
        private PropertyGridItem focusedItem;
        private PropertyGridContext currentContext;
        /// <summary>
        /// Read-only flag of the current selection. It disables every editor and is passed into
        /// each edit that the undo stack executes.
        /// </summary>
        private bool isReadOnly;

        private readonly CommandManager commandManager = new CommandManager(null);
        /// <summary>
        /// Handle-to-item map used by all grid callbacks. It mirrors handlesByItem: every add and
        /// remove touches both maps, and both are cleared on a new selection.
        /// </summary>
        private readonly Dictionary<object, PropertyGridItem> itemsByHandle = new Dictionary<object, PropertyGridItem>();
        /// <summary>
        /// Item-to-handle map. Lookups by Name, Identifier or Path walk it and use the first match,
        /// and PopulateGrid uses it to find the parent's handle.
        /// </summary>
        private readonly Dictionary<PropertyGridItem, object> handlesByItem = new Dictionary<PropertyGridItem, object>();
        /// <summary>
        /// Grid states keyed by grid object class name. Leaving an object replaces the entry stored
        /// for its class name.
        /// </summary>
        private readonly Dictionary<string, object> savedStates = new Dictionary<string, object>();
        /// <summary>
        /// Held by CommitValue while an edit runs, so PropertyChanged events raised by the edited
        /// object during that time are ignored by OnCurrentObjectPropertyChanged.
        /// </summary>
        internal readonly UpdateLock refreshGuard = new UpdateLock(null);

        /// <summary>
        /// Raised after each CommitValue call, including calls that executed nothing because no
        /// object was selected.
        /// </summary>
        private event EventHandler StateChanged;

        /// <summary>
        /// Raised only when a property-changed notification pushed a value into at least one
        /// displayed item and no guard was active afterwards.
        /// </summary>
        private event EventHandler Refreshed;

        /// <summary>
        /// Hands this controller's CommandManager to the project controller, then registers ten
        /// command items. Entries with a null execute handler only update their state or, through a
        /// value handler, build a submenu whose items carry a value to the Set...Reference
        /// commands.
        /// </summary>
        internal PropertyGridController(ProjectController projectController, bool navigatesToReferences = false)
        {
            this.projectController = projectController;
            this.navigatesToReferences = navigatesToReferences;
            // The lock is created here rather than in its field initializer because its callback,
            // ApplyPendingSelection, is an instance method.
            deferredRefreshGuard = new UpdateLock(ApplyPendingSelection);
            projectController.InvokeCommandHandler(CommandManager);
            CommandManager.GetCommands().Add(new CommandItem(DorvetecCommand.ClearCurrentPropertyValue, ClearCurrentValue, UpdateClearCurrentValue, (CommandItem.ExecutedHandler)null));
            CommandManager.GetCommands().Add(new CommandItem(DorvetecCommand.BuildPropertyReferenceMenu, (CommandItem.ExecuteHandler)null, UpdateBuildPropertyReferenceMenu, new CommandItem.ValueHandler(BuildPropertyReferenceMenu)));
            CommandManager.GetCommands().Add(new CommandItem(DorvetecCommand.SetPropertyReference, SetPropertyReference, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            CommandManager.GetCommands().Add(new CommandItem(DorvetecCommand.NoPropertiesToReference, (CommandItem.ExecuteAsyncHandler)null, UpdateNoPropertiesToReference, (CommandItem.ExecutedHandler)null));
            CommandManager.GetCommands().Add(new CommandItem(DorvetecCommand.QuickAddNewReferencedProperty, QuickAddNewReferencedProperty, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            CommandManager.GetCommands().Add(new CommandItem(DorvetecCommand.BuildInputParameterReferenceMenu, (CommandItem.ExecuteHandler)null, UpdateBuildInputParameterReferenceMenu, new CommandItem.ValueHandler(BuildInputParameterReferenceMenu)));
            CommandManager.GetCommands().Add(new CommandItem(DorvetecCommand.SetInputParameterReference, SetInputParameterReference, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            CommandManager.GetCommands().Add(new CommandItem(DorvetecCommand.NoInputParametersToReference, (CommandItem.ExecuteAsyncHandler)null, UpdateNoInputParametersToReference, (CommandItem.ExecutedHandler)null));
            CommandManager.GetCommands().Add(new CommandItem(DorvetecCommand.QuickAddNewInputParameter, QuickAddNewInputParameter, (CommandItem.UpdateHandler)null, (CommandItem.ExecutedHandler)null));
            CommandManager.GetCommands().Add(new CommandItem(DorvetecCommand.SaveAllCurrentValuesAsDefault, SaveAllCurrentValuesAsDefault, UpdateSaveAllCurrentValuesAsDefault, (CommandItem.ExecutedHandler)null));
        }

        private bool NavigatesToReferences
        {
            get { return navigatesToReferences; }
        }

        /// <summary>
        /// Only stores the grid. The grid shows content once SetCurrentObject or Refresh populates
        /// it.
        /// </summary>
        internal void AttachPropertyGrid(IPropertyGrid grid)
        {
            propertyGrid = grid;
        }

        public CommandManager CommandManager
        {
            get { return commandManager; }
        }

        internal void AddStateChangedHandler(EventHandler handler)
        {
            StateChanged += handler;
        }

        internal void RemoveStateChangedHandler(EventHandler handler)
        {
            StateChanged -= handler;
        }

        private void RaiseStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// True while either a commit (refreshGuard) or a deferred selection (deferredRefreshGuard)
        /// is in progress.
        /// </summary>
        private bool IsRefreshSuppressed()
        {
            return refreshGuard.IsActive() || deferredRefreshGuard.IsActive();
        }

        /// <summary>
        /// Handles PropertyChanged of the current object. For a named property it pushes the
        /// property's current value into every displayed item whose Name matches, so items with
        /// that name in different categories all update. A null PropertyName skips that step but
        /// still refreshes the presentation. For example, a change to a property named Rate updates
        /// the items named Rate, reruns RefreshPresentation, and then raises Refreshed.
        /// </summary>
        private void OnCurrentObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsRefreshSuppressed())
            {
                return;
            }

            bool updated = false;
            if (e.PropertyName != null)
            {
                foreach (PropertyGridItem item in handlesByItem.Keys.ToArray())
                {
                    if (item.Name == e.PropertyName && item.GetGridProperty() != null)
                    {
                        UpdatePropertyValue(item, item.GetGridProperty().GetProperty());
                        updated = true;
                    }
                }
            }

            // Runs even when no item matched, so visibility, enablement and generated children
            // also follow changes to properties that the grid does not show under that name.
            RefreshPresentation(null);
            if (updated && !IsRefreshSuppressed())
            {
                Refreshed?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void AddRefreshedHandler(EventHandler handler)
        {
            Refreshed += handler;
        }

        internal void RemoveRefreshedHandler(EventHandler handler)
        {
            Refreshed -= handler;
        }

        /// <summary>
        /// A missing setting from the project controller counts as visible.
        /// </summary>
        private bool ResolveGanttVisibility()
        {
            return projectController.ResolveGanttVisibility().GetValueOrDefault(true);
        }

        /// <summary>
        /// Replays the stored selection without force and as not read-only, then clears it. The
        /// stored read-only flag is not part of the pending request.
        /// </summary>
        private void ApplyPendingSelection()
        {
            if (pendingSelection != null)
            {
                SetCurrentObject(pendingSelection.Item1, pendingSelection.Item2, false, false);
            }
            pendingSelection = null;
        }

        /// <summary>
        /// Makes gridObject the displayed object and rebuilds the grid. While deferredRefreshGuard
        /// is active it only stores the request. It then returns true when no earlier request was
        /// pending or the earlier one had the same object and context, and false when it replaces a
        /// different pending request. Otherwise it returns false when nothing changed and force is
        /// false. It returns true after a rebuild, even when gridObject is null or no grid is
        /// attached and the grid therefore stays empty.
        /// </summary>
        public bool SetCurrentObject(IGridObject gridObject, PropertyGridContext context, bool force = false, bool readOnly = false)
        {
            if (deferredRefreshGuard.IsActive())
            {
                Tuple<IGridObject, PropertyGridContext> previous = pendingSelection;
                pendingSelection = Tuple.Create(gridObject, context);
                return previous == null
                       || ReferenceEquals(previous.Item1, pendingSelection.Item1) && ReferenceEquals(previous.Item2, pendingSelection.Item2);
            }

            // Commits the value being edited before anything changes, so it goes to the old object
            // while its handle is still in itemsByHandle. The maps are cleared further down.
            propertyGrid?.CommitPendingEdit();
            SaveGridState();
            // Identity checks on object and context plus an equal read-only flag skip the rebuild.
            // Refresh passes force to rebuild anyway.
            if (ReferenceEquals(currentObject, gridObject) && ReferenceEquals(currentContext, context) && isReadOnly == readOnly && !force)
            {
                return false;
            }

            // Must run before the fields are replaced, because it detaches the handlers from the
            // object currently stored in currentObject.
            Unsubscribe();
            currentObject = gridObject;
            currentContext = context;
            isReadOnly = readOnly;
            Subscribe();
            if (propertyGrid != null)
            {
                propertyGrid.Clear();
            }
            itemsByHandle.Clear();
            handlesByItem.Clear();

            if (currentObject != null && propertyGrid != null)
            {
                var items = new GridItemList();
                // Objects implementing IGridPropertyProvider also receive the Gantt visibility
                // flag when they build their item list.
                if (currentObject is IGridPropertyProvider provider)
                {
                    provider.GetGridPropertyItemList(items, context, ResolveGanttVisibility());
                }
                else
                {
                    currentObject.GetGridPropertyItemList(items, context);
                }
                items.Arrange();
                // Grid additions are batched between BeginUpdate and EndUpdate.
                // GetInitialGridStates returns null here, so EndUpdate receives no states.
                using (BeginGridUpdate(GetInitialGridStates()))
                {
                    PopulateGrid(items);
                }
            }
            return true;
        }

        internal void GetCurrentObjectAndContext(out IGridObject gridObject, out PropertyGridContext context)
        {
            gridObject = currentObject;
            context = currentContext;
        }

        /// <summary>
        /// Skipped when there is no grid, no object, or the object reports no class name.
        /// </summary>
        private void SaveGridState()
        {
            if (propertyGrid != null && currentObject != null && currentObject.GetGridObjectClassName() != null)
            {
                savedStates[currentObject.GetGridObjectClassName()] = propertyGrid.GetStates();
            }
        }

        private object GetInitialGridStates()
        {
            return null;
        }

        private void PopulateGrid(GridItemList items)
        {
            PopulateGrid(items, null);
        }

        /// <summary>
        /// Adds items to the grid in list order, so a parent must come before its children for them
        /// to find its handle. A property whose parent handle cannot be resolved gets no handle and
        /// is not registered. visibleChildren counts visible properties below each ancestor and is
        /// shared with the recursive calls, so generated grandchildren also keep outer categories
        /// visible. After the list is added, the method generates children of list-provider
        /// properties, and then hides each category of this list that is not always visible and has
        /// a count of zero.
        /// </summary>
        private void PopulateGrid(GridItemList items, Dictionary<PropertyGridItem, int> visibleChildren)
        {
            bool notOwned = false;
            // When the object is not owned by the current context, its properties become read-only
            // unless an item is marked editable when not owned.
            if (currentContext != null && currentObject is IOwnershipCheck ownership)
            {
                notOwned = !ownership.IsOwnedBy(currentContext);
            }

            var pendingChildren = new List<PendingChildItem>();
            if (visibleChildren == null)
            {
                visibleChildren = new Dictionary<PropertyGridItem, int>();
            }

            // When the app setting hides deprecated properties, each deprecated item is either
            // removed or flagged to show as deprecated. The index advances only when the item
            // stays, because Remove shifts the next item into the current slot.
            if (projectController.GetHostWindow()?.AppSettingsStorage != null
                && !projectController.GetHostWindow().AppSettingsStorage.DisplayDeprecatedProperties)
            {
                int index = 0;
                while (index < items.Count)
                {
                    PropertyGridItem candidate = items[index];
                    if (candidate.IsDeprecated())
                    {
                        if (candidate.HideWhenDeprecated())
                        {
                            items.Remove(candidate);
                        }
                        else
                        {
                            candidate.SetShowAsDeprecated(true);
                            index++;
                        }
                    }
                    else
                    {
                        index++;
                    }
                }
            }

            foreach (PropertyGridItem item in items)
            {
                object handle = null;
                object parentHandle = null;
                // If the parent item has no registered handle, the code falls back to an item in
                // this same list whose Name equals the parent's category name.
                if (item.GetParent() != null && !handlesByItem.TryGetValue(item.GetParent(), out parentHandle))
                {
                    string parentName = item.GetParent().GetCategoryName();
                    PropertyGridItem namedParent = items.FirstOrDefault(candidate => candidate.Name == parentName);
                    if (namedParent != null)
                    {
                        handlesByItem.TryGetValue(namedParent, out parentHandle);
                    }
                }

                bool expand = false;
                // A null ValueType marks a category. A category without its own description uses
                // the object's description.
                if (item.ValueType == null)
                {
                    string description = item.Description;
                    if (description == null)
                    {
                        description = currentObject?.GetGridObjectDescription();
                    }
                    if (propertyGrid != null)
                    {
                        handle = propertyGrid.AddCategory(item.Name, description, parentHandle, item.IsExpanded());
                    }
                    expand = item.IsExpanded();
                }
                else
                {
                    // Tri-state default marker passed to the grid. It is null when the property
                    // cannot tell, as described in GetDefaultValueState.
                    bool? isDefault = GetDefaultValueState(item);
                    if (parentHandle != null && propertyGrid != null)
                    {
                        // The editor is read-only if the item itself is read-only, the whole
                        // selection is read-only, or the object is not owned and the item does not
                        // allow editing when not owned.
                        handle = propertyGrid.AddProperty(item.Name, item.Description, parentHandle, item.ValueType, item.Editor, item.InitialValue,
                            item.GetGridFeel(), item.IsReadOnly() || isReadOnly || notOwned && !item.IsEditableWhenNotOwned(), item.IsExpanded(), isDefault);
                    }
                }

                IGridProperty gridProperty = item.GetGridProperty();
                if (gridProperty != null)
                {
                    bool visible = gridProperty.IsVisible();
                    bool enabled = gridProperty.IsEnabled();
                    Color color = gridProperty.GetColor();
                    bool hasError = gridProperty.ErrorText != null;
                    int imageIndex = gridProperty.ImageIndex();
                    // Enabled is also forced off in read-only mode. Only items that received a
                    // handle get this presentation.
                    if (propertyGrid != null && handle != null)
                    {
                        propertyGrid.SetPresentation(handle, visible, enabled && !isReadOnly, expand, hasError, imageIndex, color);
                    }
                    // Raises the count of every ancestor up the chain. For a visible property
                    // under category B, which sits inside category A, both visibleChildren[B] and
                    // visibleChildren[A] become 1, so neither category is hidden later.
                    if (item.GetParent() != null & visible)
                    {
                        for (PropertyGridItem ancestor = item.GetParent(); ancestor != null; ancestor = ancestor.GetParent())
                        {
                            visibleChildren.TryGetValue(ancestor, out int count);
                            visibleChildren[ancestor] = count + 1;
                        }
                    }
                }

                if (handle != null)
                {
                    // Children of list-provider properties are collected and added after the whole
                    // list. By then the provider's handle is registered, so the children can
                    // resolve it as their parent.
                    if (item.GetGridProperty() is IGridItemListProvider childSource)
                    {
                        pendingChildren.Add(new PendingChildItem { childSource = childSource, childItem = item });
                    }
                    itemsByHandle.Add(handle, item);
                    handlesByItem.Add(item, handle);
                }
            }

            // The provider may return a different list than the one passed in. Null or empty means
            // no children. Children with no parent, or whose inherited parent is not always
            // visible, are moved under the provider item. All children are marked as generated so
            // that RefreshPresentation can find and remove them later.
            foreach (PendingChildItem pending in pendingChildren)
            {
                var children = new GridItemList();
                children = pending.childSource.GetGridPropertyItemList(children, currentContext);
                if (children != null && children.Count > 0)
                {
                    children.ForEach(child =>
                    {
                        if (child.GetParent() == null)
                        {
                            child.SetParent(pending.childItem);
                        }
                        else if (child.InheritsParent() && !child.GetParent().IsAlwaysVisible())
                        {
                            child.SetParent(pending.childItem);
                        }
                        child.SetGeneratedChild(true);
                    });
                    // The recursive call shares visibleChildren, so generated properties count
                    // toward every enclosing category.
                    PopulateGrid(children, visibleChildren);
                }
            }

            // Runs after the generated children are added, so their counts are included. Only
            // categories in this list are handled here; nested lists handle theirs in their own
            // recursive call.
            foreach (PropertyGridItem category in items)
            {
                if (category.ValueType == null && !category.IsAlwaysVisible())
                {
                    handlesByItem.TryGetValue(category, out object handle);
                    visibleChildren.TryGetValue(category, out int count);
                    bool visible = true;
                    if (count == 0)
                    {
                        visible = false;
                    }
                    if (propertyGrid != null && handle != null)
                    {
                        propertyGrid.SetPresentation(handle, visible, !isReadOnly, false, false, -1, Color.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null unless the item's property implements both IDefaultValueCheck and
        /// IPropertyProvider and its container has an owning instance. In that case the check runs
        /// against the property definitions of the owner's definition.
        /// </summary>
        public bool? GetDefaultValueState(PropertyGridItem item)
        {
            if (item.GetGridProperty() is IDefaultValueCheck defaultCheck)
            {
                if (!(item.GetGridProperty() is IPropertyProvider provider))
                {
                    return null;
                }
                ObjectInstance owner = provider.GetProperty2().GetContainer().Instance;
                if (owner != null)
                {
                    return defaultCheck.IsDefaultValue(owner.definition.GetPropertyDefinitions());
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on Identifier and selects only the first match. Nothing happens when no item
        /// matches or no grid is attached.
        /// </summary>
        public void SelectPropertyByName(string name, bool focus)
        {
            foreach (KeyValuePair<PropertyGridItem, object> pair in handlesByItem)
            {
                if (pair.Key.Identifier == name)
                {
                    if (propertyGrid == null)
                    {
                        break;
                    }
                    propertyGrid.SelectProperty(pair.Value, focus);
                    return;
                }
            }
        }

        /// <summary>
        /// Matches on Path rather than on the item object, so an item built in an earlier rebuild
        /// still finds its current handle when its path is unchanged.
        /// </summary>
        public void SelectProperty(PropertyGridItem item, bool focus)
        {
            foreach (KeyValuePair<PropertyGridItem, object> pair in handlesByItem)
            {
                if (pair.Key.Path == item.Path)
                {
                    if (propertyGrid == null)
                    {
                        break;
                    }
                    propertyGrid.SelectProperty(pair.Value, focus);
                    return;
                }
            }
        }

        /// <summary>
        /// Path-based lookup as in SelectProperty. Only the first registered item with that path
        /// receives the value.
        /// </summary>
        internal void UpdatePropertyValue(PropertyGridItem item, object newValue)
        {
            foreach (KeyValuePair<PropertyGridItem, object> pair in handlesByItem)
            {
                if (pair.Key.Path == item.Path)
                {
                    if (propertyGrid == null)
                    {
                        break;
                    }
                    propertyGrid.UpdateProperty(pair.Value, newValue);
                    return;
                }
            }
        }

        /// <summary>
        /// For every registered item, re-reads visibility, enablement, colour, error and image, and
        /// pushes the current value into visible items. It then revalidates and regenerates the
        /// generated children of list providers. Last, it recomputes category visibility over all
        /// registered items. Only an item whose Path equals changedItem's path, and which is
        /// visible, is expanded; passing null expands nothing.
        /// </summary>
        internal void RefreshPresentation(PropertyGridItem changedItem)
        {
            var listProviders = new GridItemList();
            var visibleChildren = new Dictionary<PropertyGridItem, int>();

            foreach (KeyValuePair<object, PropertyGridItem> pair in itemsByHandle)
            {
                IGridProperty gridProperty = pair.Value.GetGridProperty();
                if (gridProperty == null)
                {
                    continue;
                }

                bool visible = gridProperty.IsVisible();
                bool enabled = gridProperty.IsEnabled();
                Color color = gridProperty.GetColor();
                bool expand = visible && changedItem != null && pair.Value.Path == changedItem.Path;
                bool hasError = pair.Value.GetError() != null;
                int imageIndex = gridProperty.ImageIndex();
                if (propertyGrid != null)
                {
                    propertyGrid.SetPresentation(pair.Key, visible, enabled && !isReadOnly, expand, hasError, imageIndex, color);
                }
                if (visible && pair.Value.GetParent() != null)
                {
                    for (PropertyGridItem ancestor = pair.Value.GetParent(); ancestor != null; ancestor = ancestor.GetParent())
                    {
                        visibleChildren.TryGetValue(ancestor, out int count);
                        visibleChildren[ancestor] = count + 1;
                    }
                }
                if (visible && propertyGrid != null)
                {
                    propertyGrid.UpdateProperty(pair.Key, gridProperty.GetProperty());
                }
                // Providers are collected and regenerated after this loop. Regenerating inside it
                // would add to and remove from itemsByHandle while it is being enumerated, which a
                // Dictionary does not allow.
                if (gridProperty is IGridItemListProvider)
                {
                    listProviders.Add(pair.Value);
                }
            }

            // When a run exists, validation is redone for each object a reference source points
            // to, or otherwise for the current object.
            ExperimentRunner run = projectController.GetCurrentRun();
            if (run != null)
            {
                if (currentObject is IReferenceSource referenceSource)
                {
                    foreach (IGridObject referenced in referenceSource.ReferencedObjects)
                    {
                        run.GetValidationErrors().Revalidate(referenced, true, true);
                    }
                }
                else
                {
                    run.GetValidationErrors().Revalidate(currentObject, true, true);
                }
            }

            // Captures the grid's current states before the changes and hands them to EndUpdate
            // when the batch closes.
            using (BeginGridUpdate(propertyGrid != null ? propertyGrid.GetStates() : null))
            {
                // Providers with the longest Path are handled first. A nested provider's children
                // are therefore rebuilt before an enclosing provider removes and regenerates its
                // whole generated subtree.
                foreach (PropertyGridItem parent in listProviders.OrderByDescending(provider => provider.Path.Length))
                {
                    var childSource = parent.GetGridProperty() as IGridItemListProvider;
                    var children = new GridItemList();
                    children = childSource == null ? null : childSource.GetGridPropertyItemList(children, currentContext);
                    if (children == null)
                    {
                        continue;
                    }

                    // Stale entries are generated items that have this provider among their
                    // ancestors. They are removed deepest first from the grid and from both maps,
                    // so the maps stay mirrored.
                    KeyValuePair<object, PropertyGridItem>[] staleChildren = itemsByHandle
                        .Where(pair => pair.Value.Ancestors.Contains(parent) && pair.Value.IsGeneratedChild())
                        .OrderByDescending(pair => pair.Value.Path.Length)
                        .ToArray();
                    foreach (KeyValuePair<object, PropertyGridItem> stale in staleChildren)
                    {
                        if (propertyGrid != null)
                        {
                            propertyGrid.RemoveProperty(stale.Key);
                        }
                        handlesByItem.Remove(stale.Value);
                        itemsByHandle.Remove(stale.Key);
                    }

                    // Uses the same reparenting rule as PopulateGrid. Children are marked
                    // generated so the next refresh removes them again.
                    foreach (PropertyGridItem child in children)
                    {
                        if (child.GetParent() == null)
                        {
                            child.SetParent(parent);
                        }
                        else if (child.InheritsParent() && !child.GetParent().IsAlwaysVisible())
                        {
                            child.SetParent(parent);
                        }
                        child.SetGeneratedChild(true);
                    }
                    // Shares visibleChildren, so the regenerated properties count toward category
                    // visibility in the final pass.
                    PopulateGrid(children, visibleChildren);
                }
            }

            // Recomputes category visibility over every registered item, including those just
            // added. Categories that are always visible are left alone.
            foreach (KeyValuePair<object, PropertyGridItem> pair in itemsByHandle)
            {
                if (pair.Value.ValueType == null && !pair.Value.IsAlwaysVisible())
                {
                    visibleChildren.TryGetValue(pair.Value, out int count);
                    bool visible = true;
                    if (count == 0)
                    {
                        visible = false;
                    }
                    if (propertyGrid != null)
                    {
                        propertyGrid.SetPresentation(pair.Key, visible, !isReadOnly, false, false, -1, Color.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new object for an object-creating property that reports CanCreate. With a host
        /// window and a proposed NextName, the user is asked for a name, which is checked by
        /// ValidateNewName. A cancelled prompt (null) creates nothing and pushes the property's
        /// current value back into the grid, replacing the sentinel choice shown in the editor.
        /// Without a window or a proposed name, creation proceeds with that name as it is. The
        /// creation runs as an undoable edit and only when an object is selected.
        /// </summary>
        internal void CreateNewItem(PropertyGridItem item)
        {
            var creator = item.GetGridProperty() as IObjectCreator;
            if (creator == null || !creator.CanCreate)
            {
                return;
            }

            string name = creator.NextName;
            bool create = true;
            if (projectController.GetHostWindow() != null && name != null)
            {
                name = projectController.GetHostWindow().PromptForString(
                    string.Format(LocalizedStrings.CreateNewTitleFormat(), creator.CreationType),
                    string.Format(LocalizedStrings.EnterNameForNewFormat(), creator.CreationType),
                    name,
                    new StringTransform(newName => ValidateNewName(newName, creator.ValidatingDefinition)));
                if (name == null)
                {
                    create = false;
                }
            }

            if (create)
            {
                if (currentObject != null)
                {
                    projectController.GetProjectContext().UndoStack.Execute(
                        new CreateReferencedObjectEdit(creator, this, projectController.GetCurrentRun(), currentObject, currentContext, item, name, isReadOnly));
                }
            }
            else if (item != null && item.GetGridProperty() != null)
            {
                UpdatePropertyValue(item, item.GetGridProperty().GetProperty());
            }
        }

        /// <summary>
        /// Returns null when the name is acceptable, otherwise a message. It checks, in order: a
        /// blank name, the general name rules, and the identifier rules of the given definition, or
        /// of the active run's model when no definition is given.
        /// </summary>
        private string ValidateNewName(string newName, ElementDefinitionBase definition)
        {
            if (newName.Trim().Length == 0)
            {
                return LocalizedStrings.NameMustHaveCharacters();
            }
            // Starts empty because the validators fill it through the ref parameter only on
            // failure.
            string error = string.Empty;
            if (!NameValidator.TryValidateName(newName, ref error))
            {
                return error;
            }
            if (definition == null)
            {
                definition = projectController.ActiveRun?.GetModel();
            }
            if (definition != null && !definition.IsValidIdentifier(newName, ref error))
            {
                return error;
            }
            return null;
        }

        /// <summary>
        /// Applies a value from the grid. The sentinel string on an object-creating property starts
        /// CreateNewItem; any other value runs a PropertyValueEdit on the undo stack. The edit is
        /// flagged when the item's grid feel is credentialEdit. refreshGuard stays held until
        /// StateChanged has been raised, so notifications during the edit do not refresh the grid.
        /// </summary>
        internal void CommitValue(PropertyGridItem item, object value)
        {
            using (refreshGuard.Acquire())
            {
                if (item.GetGridProperty() is IObjectCreator && value is string text && text == CreateNewItemText)
                {
                    CreateNewItem(item);
                }
                else if (currentObject != null)
                {
                    projectController.GetProjectContext().UndoStack.Execute(
                        new PropertyValueEdit(this, projectController.GetCurrentRun(), currentObject, currentContext, item, value, isReadOnly,
                            item.GetGridFeel() == Dorvetec.PropertyGridFeel.credentialEdit));
                }
                RaiseStateChanged();
            }
        }

        /// <summary>
        /// Returns null when the property has no validator or accepts the value, otherwise the
        /// validator's message.
        /// </summary>
        private string ValidatePropertyValue(PropertyGridItem item, object value)
        {
            if (item.GetGridProperty() != null && item.GetGridProperty().HasValidator())
            {
                string error = string.Empty;
                if (!item.GetGridProperty().ValidateProperty(value, ref error))
                {
                    return error;
                }
            }
            return null;
        }

        private void SetItemEnabled(PropertyGridItem item, bool enabled)
        {
            if (item.GetGridProperty() != null)
            {
                item.GetGridProperty().SetEnabled(enabled);
            }
        }

        /// <summary>
        /// Detaches exactly the two handlers that Subscribe attaches, for whichever of the two
        /// interfaces the object implements.
        /// </summary>
        private void Unsubscribe()
        {
            if (currentObject is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged -= OnCurrentObjectPropertyChanged;
            }
            if (currentObject is IReselectNotifier reselectNotifier)
            {
                reselectNotifier.Reselect -= OnReselect;
            }
        }

        private void Subscribe()
        {
            if (currentObject is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += OnCurrentObjectPropertyChanged;
            }
            if (currentObject is IReselectNotifier reselectNotifier)
            {
                reselectNotifier.Reselect += OnReselect;
            }
        }

        /// <summary>
        /// A reselect request rebuilds the whole grid for the same object through Refresh.
        /// </summary>
        private void OnReselect(IGridObject gridObject)
        {
            Refresh();
        }

        /// <summary>
        /// Forces a rebuild with the same object, context and read-only flag. While
        /// deferredRefreshGuard is active it only records a pending request.
        /// </summary>
        public void Refresh()
        {
            SetCurrentObject(currentObject, currentContext, true, isReadOnly);
        }

        internal IGridObject CurrentObject
        {
            get { return currentObject; }
        }

        internal PropertyGridItem FocusedItem
        {
            get { return focusedItem; }
        }

        internal bool HasReadOnlyContext()
        {
            return isReadOnly;
        }

        /// <summary>
        /// Grid callback for a new value. Handles that are not registered are ignored.
        /// </summary>
        public void SetValue(object handle, object value)
        {
            itemsByHandle.TryGetValue(handle, out PropertyGridItem item);
            if (item == null)
            {
                return;
            }
            CommitValue(item, value);
        }

        /// <summary>
        /// Grid callback. A null result means the value is accepted, including for unknown handles.
        /// </summary>
        public string ValidateValue(object handle, object value)
        {
            itemsByHandle.TryGetValue(handle, out PropertyGridItem item);
            if (item == null)
            {
                return null;
            }
            return ValidatePropertyValue(item, value);
        }

        public bool? IsDefaultValue(object handle)
        {
            itemsByHandle.TryGetValue(handle, out PropertyGridItem item);
            if (item == null)
            {
                return null;
            }
            return GetDefaultValueState(item);
        }

        /// <summary>
        /// Passes the grid's enabled state down to the item's property. Unknown handles are
        /// ignored.
        /// </summary>
        public void SetEnabled(object handle, bool enabled)
        {
            itemsByHandle.TryGetValue(handle, out PropertyGridItem item);
            if (item == null)
            {
                return;
            }
            SetItemEnabled(item, enabled);
        }

        /// <summary>
        /// TryGetValue writes straight into focusedItem. An unknown handle therefore clears the
        /// focused item and returns before any state change is raised.
        /// </summary>
        public void PropertySelected(object handle)
        {
            if (!itemsByHandle.TryGetValue(handle, out focusedItem))
            {
                return;
            }
            ExperimentRunner run = projectController.GetCurrentRun();
            if (run != null && currentObject != null)
            {
                // A result of -1 means the validation list has no error for this object and item.
                int errorIndex = run.GetValidationErrors().FindErrorIndex(currentObject, focusedItem);
                if (errorIndex != -1)
                {
                    projectController.ShowValidationError(errorIndex);
                }
            }
            projectController.RaiseStateChanged();
        }

        /// <summary>
        /// When an object-creating property has no referenced object yet, it first tries to create
        /// one. It returns true once an object is referenced, which the second check reads after
        /// CreateNewItem. It navigates to that object only when NavigatesToReferences is set, and
        /// returns false for every other property.
        /// </summary>
        public bool PropertyEngaged(object handle)
        {
            if (!itemsByHandle.TryGetValue(handle, out PropertyGridItem item))
            {
                return false;
            }
            if (item == null)
            {
                return false;
            }
            if (item.GetGridProperty() is IObjectCreator creator)
            {
                if (creator.ObjectReferenced == null)
                {
                    CreateNewItem(item);
                }
                if (creator.ObjectReferenced != null)
                {
                    if (NavigatesToReferences)
                    {
                        projectController.FindViewForKey(creator.ObjectReferenced);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Dispatches a button click to the first editor that applies: the child collection editor,
        /// a file or folder dialog, the text editor when the flag is set, and last the XSLT editor.
        /// </summary>
        public void PropertyButtonClicked(object handle)
        {
            PropertyGridItem item = itemsByHandle[handle];
            if (item == null)
            {
                return;
            }

            IObjectCollection children = null;
            if (item.GetGridProperty() != null)
            {
                children = item.GetGridProperty().GetChildren();
            }
            if (children != null)
            {
                EditChildren(item, children);
                return;
            }

            // The default ReferenceRole means no dialog. Roles other than Secondary and Tertiary
            // open nothing and also stop the later checks.
            if (item.GetGridProperty() is IFileDialogInfo dialogInfo && dialogInfo.Type != default(ReferenceRole))
            {
                switch (dialogInfo.Type)
                {
                    case ReferenceRole.Secondary:
                        BrowseForFile(item, dialogInfo);
                        return;
                    case ReferenceRole.Tertiary:
                        BrowseForFolder(item, dialogInfo);
                        return;
                }
                return;
            }

            if (item.GetGridProperty() is IFlagSource flagSource && flagSource.Flag)
            {
                EditText(item);
                return;
            }

            if (item.GetGridProperty() is IXmlSchemaSource schemaSource)
            {
                EditXslt(item, schemaSource);
            }
        }

        /// <summary>
        /// Opens the collection editor. Its callback finishes the child edits, revalidates as
        /// RefreshPresentation does, refreshes with this item expanded, shows the property's new
        /// value, and marks the run dirty and invalidates its model.
        /// </summary>
        private void EditChildren(PropertyGridItem item, IObjectCollection children)
        {
            projectController.EditCollection(children, () =>
            {
                children.FinishEdits();
                ExperimentRunner run = projectController.GetCurrentRun();
                if (run != null)
                {
                    if (currentObject is IReferenceSource referenceSource)
                    {
                        foreach (IGridObject referenced in referenceSource.ReferencedObjects)
                        {
                            run.GetValidationErrors().Revalidate(referenced, true, true);
                        }
                    }
                    else if (currentObject != null)
                    {
                        run.GetValidationErrors().Revalidate(currentObject, true, true);
                    }
                }
                RefreshPresentation(item);
                if (item.GetGridProperty() != null)
                {
                    UpdatePropertyValue(item, item.GetGridProperty().GetProperty());
                }
                if (run != null)
                {
                    run.MarkDirty();
                    run.Model?.Invalidate();
                }
            });
        }

        /// <summary>
        /// A null initial directory becomes empty before normalizing. A chosen file inside the
        /// initial directory is stored relative to it by removing that prefix, compared without
        /// regard to case. For example, with the directory normalized to X:\Data\ and the choice
        /// X:\Data\in\a.csv, the stored value is in\a.csv. A cancelled dialog or missing window
        /// commits nothing.
        /// </summary>
        private void BrowseForFile(PropertyGridItem item, IFileDialogInfo dialogInfo)
        {
            string initialDirectory = dialogInfo.InitialDirectory ?? string.Empty;
            string filter = dialogInfo.Filter;
            initialDirectory = FolderAccessChecker.NormalizePath(initialDirectory);
            string fileName = projectController.GetHostWindow()?.GetFileName(initialDirectory, filter);
            if (fileName == null)
            {
                return;
            }
            if (initialDirectory != null && fileName.StartsWith(initialDirectory, StringComparison.OrdinalIgnoreCase) && fileName != initialDirectory)
            {
                fileName = fileName.Substring(initialDirectory.Length);
            }
            CommitValue(item, fileName);
        }

        /// <summary>
        /// Normalizes both the initial directory and the chosen folder before comparing them. A
        /// chosen folder equal to the initial directory is stored unchanged; one inside it is
        /// stored relative to it.
        /// </summary>
        private void BrowseForFolder(PropertyGridItem item, IFileDialogInfo dialogInfo)
        {
            string initialDirectory = dialogInfo.InitialDirectory;
            initialDirectory = FolderAccessChecker.NormalizePath(initialDirectory);
            string folderName = projectController.GetHostWindow()?.GetFolderName(initialDirectory);
            if (folderName == null)
            {
                return;
            }
            folderName = FolderAccessChecker.NormalizePath(folderName);
            if (initialDirectory != null && folderName.StartsWith(initialDirectory, StringComparison.OrdinalIgnoreCase) && folderName != initialDirectory)
            {
                folderName = folderName.Substring(initialDirectory.Length);
            }
            CommitValue(item, folderName);
        }

        /// <summary>
        /// Reads the XML and target schema texts while the host window shows a long operation. With
        /// no window, using on null disposes nothing. An empty primary text ends the edit. The
        /// prompt receives the property's current value and fallback texts, and a null result
        /// (cancel) commits nothing.
        /// </summary>
        private void EditXslt(PropertyGridItem item, IXmlSchemaSource schemaSource)
        {
            var texts = new GridTextSet();
            using (projectController.GetHostWindow()?.NotifyInLongOperation())
            {
                texts = schemaSource.GetXmlAndTargetXsd();
                if (string.IsNullOrEmpty(texts.GetPrimaryText()))
                {
                    return;
                }
            }
            string xslt = projectController.GetHostWindow()?.PromptForXSLT(
                texts.GetPrimaryText(),
                item.GetGridProperty()?.GetProperty()?.ToString() ?? string.Empty,
                texts.GetSecondaryText() ?? "Unable to create XSD for given XML.",
                texts.GetTertiaryText() ?? "TargetTable");
            if (xslt != null)
            {
                CommitValue(item, xslt);
            }
        }

        private void EditText(PropertyGridItem item)
        {
            string text = string.Empty;
            // The prompt opens with the property's current value as text. A null result leaves the
            // value unchanged.
            text = projectController.GetHostWindow()?.PromptForText("Edit", string.Empty, item.GetGridProperty()?.GetProperty()?.ToString());
            if (text != null)
            {
                CommitValue(item, text);
            }
        }

        /// <summary>
        /// Returns the property's list of choices. An object-creating property that CanCreate gets
        /// the sentinel inserted first, so ["A","B"] becomes [CreateNewItemText,"A","B"]. Unknown
        /// handles return null.
        /// </summary>
        public object[] GetDisplayedValues(object handle)
        {
            if (!itemsByHandle.TryGetValue(handle, out PropertyGridItem item))
            {
                return null;
            }
            string[] values = item.GetGridProperty()?.DisplayedValuesNeeded();
            if (item.GetGridProperty() is IObjectCreator creator)
            {
                List<string> valueList = values == null ? new List<string>() : new List<string>(values);
                if (creator.CanCreate)
                {
                    valueList.Insert(0, CreateNewItemText);
                }
                values = valueList.ToArray();
            }
            return values;
        }

        /// <summary>
        /// Takes the error from the item's Source when that is a PropertyInstance, otherwise from
        /// the property provider's instance. Returns null when neither exists.
        /// </summary>
        public string GetErrorText(object handle)
        {
            PropertyGridItem item = itemsByHandle[handle];
            if (item == null)
            {
                return null;
            }
            var instance = item.Source as PropertyInstance;
            if (instance == null && item.GetGridProperty() is IPropertyProvider provider)
            {
                instance = provider.GetProperty2();
            }
            if (instance != null)
            {
                return instance.ErrorText;
            }
            return null;
        }

        /// <summary>
        /// Dispose of the returned scope ends the batch, which a using block guarantees even when
        /// the body throws.
        /// </summary>
        private IDisposable BeginGridUpdate(object states)
        {
            return new GridStateScope(propertyGrid, states);
        }

        /// <summary>
        /// Starts disabled and stays disabled for a locked object. Otherwise the focused property's
        /// reference provider decides through CanReferenceParent.
        /// </summary>
        private void UpdateBuildPropertyReferenceMenu(CommandItem command)
        {
            command.SetEnabled(false);
            if (projectController.IsLockedObject(CurrentObject))
            {
                return;
            }
            if (FocusedItem?.GetGridProperty() is IReferenceProvider provider)
            {
                command.SetEnabled(provider.CanReferenceParent);
            }
        }

        /// <summary>
        /// Builds the reference submenu for the focused property. A reference with an empty name
        /// becomes a separator. For a qualified reference, the label is the full name and the value
        /// is its last dotted segment: Model.Rate is shown as Model.Rate and sets Rate. When the
        /// list is empty, a disabled placeholder is added. Property providers also get a separator
        /// and a create-new entry at the end.
        /// </summary>
        private object BuildPropertyReferenceMenu(CommandItem command)
        {
            var menuItems = new List<IMenuItem>();
            PropertyGridItem item = FocusedItem;
            bool canAddProperty = item?.GetGridProperty() is IPropertyProvider;
            if (item?.GetGridProperty() is IReferenceProvider provider)
            {
                PropertyReference[] references = provider.ReferenceValuesNeeded();
                if (references != null)
                {
                    foreach (PropertyReference reference in references)
                    {
                        if (string.IsNullOrEmpty(reference.ReferenceName))
                        {
                            menuItems.Add(new CommandMenuItem());
                        }
                        else
                        {
                            string value = reference.ReferenceName;
                            if (reference.ReferenceKindValue == EditState.Qualified)
                            {
                                string[] parts = reference.ReferenceName.Split('.');
                                value = parts[parts.Length - 1];
                            }
                            menuItems.Add(new CommandMenuItem(reference.ReferenceName, DorvetecCommand.SetPropertyReference, value));
                        }
                    }
                }
            }
            if (menuItems.Count == 0)
            {
                menuItems.Add(new CommandMenuItem(LocalizedStrings.NothingToReferenceMenuPlaceholder(), DorvetecCommand.NoPropertiesToReference, null));
            }
            if (canAddProperty)
            {
                menuItems.Add(new CommandMenuItem());
                menuItems.Add(new CommandMenuItem(LocalizedStrings.CreateNewReferencedPropertyMenuItem(), DorvetecCommand.QuickAddNewReferencedProperty, null));
            }
            return menuItems;
        }

        /// <summary>
        /// The value is the one stored in the chosen menu entry by BuildPropertyReferenceMenu. It
        /// goes through the normal commit path, so it can be undone.
        /// </summary>
        private void SetPropertyReference(CommandItem command)
        {
            PropertyGridItem item = FocusedItem;
            if (item != null)
            {
                CommitValue(item, command.GetCurrentValue());
            }
        }

        /// <summary>
        /// Creates a new model property of the same kind as the focused one and references it from
        /// this property. The base name joins the owner's instance name and the definition name; an
        /// attached object's name has each '@' turned into '_', and a step uses its parent's name
        /// when it has one. Taken names get a number from 2 upward: if Box_Rate exists, the next
        /// tries are Box_Rate2, then Box_Rate3. The user confirms the name, settings are copied
        /// from the definition and then from the instance, and placement runs on the undo stack.
        /// </summary>
        private void QuickAddNewReferencedProperty(CommandItem command)
        {
            PropertyGridItem item = FocusedItem;
            if (!(item?.GetGridProperty() is IPropertyProvider provider))
            {
                return;
            }

            PropertyInstance instance = provider.GetProperty2();
            PropertyDefinition definition = instance.GetDefinition();
            string baseName = definition.Name;
            ObjectInstance owner = instance.GetContainer()?.Instance;
            if (owner is AttachedObjectType attached)
            {
                baseName = string.Concat(attached.InstanceName.Replace('@', '_'), "_", definition.Name);
            }
            else if (owner is StepBase step)
            {
                baseName = string.Concat(step.Parent?.Name ?? step.InstanceName, "_", definition.Name);
            }
            else if (owner is Element element)
            {
                baseName = string.Concat(element.InstanceName, "_", definition.Name);
            }

            int suffix = 2;
            string candidate = baseName;
            // With no active run, the null-conditional result is null, so the loop ends at once
            // and the base name stays as proposed.
            while (projectController.ActiveRun?.GetModel().GetPropertyDefinitions().Find(candidate, RuleOrigin.Any) != null)
            {
                candidate = string.Concat(baseName, suffix.ToString());
                suffix++;
            }
            baseName = candidate;

            string newName = projectController.GetHostWindow().PromptForString(LocalizedStrings.CreateNewPropertyTitle(), LocalizedStrings.CreateNewPropertyPrompt(), baseName, new StringTransform(ValidatePropertyName));
            if (newName == null)
            {
                return;
            }
            if (projectController.ActiveRun == null)
            {
                return;
            }

            PropertyDefinition newDefinition = CreatePropertyDefinition(definition, newName, projectController.ActiveRun.GetModel());
            if (newDefinition == null)
            {
                return;
            }
            newDefinition.CopyFrom(definition);
            newDefinition.CopyFrom(instance);
            PropertyDefinitionSet definitions = projectController.ActiveRun.GetModel().GetPropertyDefinitions();
            TableRow propertyGroup = projectController.ActiveRun.GetModel().ParentElement.propertyGroup;
            if (CurrentObject != null && item != null)
            {
                projectController.GetProjectContext().UndoStack.Execute(
                    new ElementPlacementCommand(projectController, definitions, propertyGroup, newDefinition, this, CurrentObject, item, projectController.ActiveRun.Name));
            }
        }

        /// <summary>
        /// Same checks as ValidateNewName, but always against the active run's model. Comparing
        /// with false lets a missing run, which yields null, pass.
        /// </summary>
        private string ValidatePropertyName(string name)
        {
            if (name.Trim().Length == 0)
            {
                return LocalizedStrings.NameMustHaveCharacters();
            }
            string error = string.Empty;
            if (!NameValidator.TryValidateName(name, ref error))
            {
                return error;
            }
            if (projectController.ActiveRun?.GetModel().IsValidIdentifier(name, ref error) == false)
            {
                return error;
            }
            return null;
        }

        /// <summary>
        /// Uses the factory registered for the exact type. A definition whose type is exactly
        /// PropertyDefinition gets a plain PropertyDefinition. Any other unmapped subclass yields
        /// null, and the caller then stops without creating anything.
        /// </summary>
        private PropertyDefinition CreatePropertyDefinition(PropertyDefinition definition, string name, FacilityModel model)
        {
            if (ValueFactories.TryGetValue(definition.GetType(), out Func<PropertyDefinition, string, FacilityModel, PropertyDefinition> factory))
            {
                return factory(definition, name, model);
            }
            if (definition != null && !definition.GetType().IsSubclassOf(typeof(PropertyDefinition)))
            {
                return new PropertyDefinition(name);
            }
            return null;
        }

        /// <summary>
        /// Runs once for the static field. Most factories pass only the name; a few copy one
        /// setting from the source definition (enum type, list name, element class type, numeric
        /// data type, schedule type) or take the model.
        /// </summary>
        private static ReadOnlyDictionary<Type, Func<PropertyDefinition, string, FacilityModel, PropertyDefinition>> CreateValueFactories()
        {
            var factories = new Dictionary<Type, Func<PropertyDefinition, string, FacilityModel, PropertyDefinition>>();
            factories[typeof(BooleanPropertyDefinition)] = (definition, name, model) => new BooleanPropertyDefinition(name);
            factories[typeof(DateTimePropertyDefinition)] = (definition, name, model) => new DateTimePropertyDefinition(name);
            // The cast cannot fail here, because this entry is found only when the source's exact
            // type is EnumPropertyDefinition. The same holds for the other casts below.
            factories[typeof(EnumPropertyDefinition)] = (definition, name, model) => new EnumPropertyDefinition(name, ((EnumPropertyDefinition)definition).GetEnumType());
            factories[typeof(ExpressionPropertyDefinition)] = (definition, name, model) => new ExpressionPropertyDefinition(name);
            factories[typeof(ColorProperty)] = (definition, name, model) => new ColorProperty(name);
            // The list name is copied only when the source definition is linked to a list.
            factories[typeof(ListPropertyDefinition)] = (definition, name, model) =>
            {
                var listDefinition = new ListPropertyDefinition(name);
                if (((ListPropertyDefinition)definition).GetList() != null)
                {
                    listDefinition.ListName = ((ListPropertyDefinition)definition).GetList().Name;
                }
                return listDefinition;
            };
            factories[typeof(ListProperty)] = (definition, name, model) => new ListProperty(name, Dorvetec.ListType.Object);
            factories[typeof(ElementEventDefinition)] = (definition, name, model) => new ElementEventDefinition(name);
            factories[typeof(ElementReferenceProperty)] = (definition, name, model) => new ElementReferenceProperty(name, ((ElementReferenceProperty)definition).GetElementClassType());
            factories[typeof(SequenceDefinition)] = (definition, name, model) => new SequenceDefinition(name);
            factories[typeof(ContainerElement)] = (definition, name, model) => new ContainerElement(name);
            factories[typeof(DocumentModel)] = (definition, name, model) => new DocumentModel(name);
            factories[typeof(TransporterPropertyDefinition)] = (definition, name, model) => new TransporterPropertyDefinition(name);
            factories[typeof(TransporterListPropertyDefinition)] = (definition, name, model) => new TransporterListPropertyDefinition(name);
            factories[typeof(ExternalNodePropertyDefinition)] = (definition, name, model) => new ExternalNodePropertyDefinition(name);
            factories[typeof(ChangeoverMatrixPropertyDefinition)] = (definition, name, model) => new ChangeoverMatrixPropertyDefinition(name);
            factories[typeof(StateReferenceProperty)] = (definition, name, model) => new StateReferenceProperty(name);
            factories[typeof(ObjectInstanceReferenceProperty)] = (definition, name, model) => new ObjectInstanceReferenceProperty(name);
            factories[typeof(ObjectReferenceProperty)] = (definition, name, model) => new ObjectReferenceProperty(name);
            factories[typeof(NumericPropertyDefinition)] = (definition, name, model) => new NumericPropertyDefinition(name, ((NumericPropertyDefinition)definition).GetDataType());
            factories[typeof(App.Tables.TableProperty)] = (definition, name, model) => new App.Tables.TableProperty(name);
            factories[typeof(TokenClassProperty)] = (definition, name, model) => new TokenClassProperty(name);
            factories[typeof(ScheduleProperty)] = (definition, name, model) => new ScheduleProperty(name, ((ScheduleProperty)definition).TypeOfSchedule);
            factories[typeof(DayPatternPropertyDefinition)] = (definition, name, model) => new DayPatternPropertyDefinition(name);
            factories[typeof(TravelSteeringBehaviorPropertyDefinition)] = (definition, name, model) => new TravelSteeringBehaviorPropertyDefinition(name);
            factories[typeof(RepeatingPropertyDefinition)] = (definition, name, model) => new RepeatingPropertyDefinition(name, model);
            factories[typeof(TableAndColumnProperty)] = (definition, name, model) => new TableAndColumnProperty(name);
            factories[typeof(SelectionRulePropertyDefinition)] = (definition, name, model) => new SelectionRulePropertyDefinition(name);
            factories[typeof(SequenceNumberDefinition)] = (definition, name, model) => new SequenceNumberDefinition(name);
            factories[typeof(TaskListDefinition)] = (definition, name, model) => new TaskListDefinition(name);
            factories[typeof(ArgumentNameProperty)] = (definition, name, model) => new ArgumentNameProperty(name);
            factories[typeof(LinkPropertyDefinition)] = (definition, name, model) => new LinkPropertyDefinition(name);
            factories[typeof(TransferNodeClassProperty)] = (definition, name, model) => new TransferNodeClassProperty(name);
            factories[typeof(ObjectTypePropertyDefinition)] = (definition, name, model) => new ObjectTypePropertyDefinition(name);
            factories[typeof(ReplenishmentPolicyDefinition)] = (definition, name, model) => new ReplenishmentPolicyDefinition(name);
            factories[typeof(SequenceDestinationDefinition)] = (definition, name, model) => new SequenceDestinationDefinition(name);
            factories[typeof(StringProperty)] = (definition, name, model) => new StringProperty(name);
            factories[typeof(ContextEntry)] = (definition, name, model) => new ContextEntry(name);
            return new ReadOnlyDictionary<Type, Func<PropertyDefinition, string, FacilityModel, PropertyDefinition>>(factories);
        }

        /// <summary>
        /// Keeps the placeholder entry visible but never clickable.
        /// </summary>
        private void UpdateNoPropertiesToReference(CommandItem command)
        {
            command.SetVisible(true);
            command.SetEnabled(false);
        }

        /// <summary>
        /// Available only for chart settings, path segments, elements, steps and table rows that
        /// are not locked. The focused property's definition must also allow references to input
        /// parameters.
        /// </summary>
        private void UpdateBuildInputParameterReferenceMenu(CommandItem command)
        {
            command.SetEnabled(false);
            command.SetAvailable(false);
            object current = CurrentObject;
            if (projectController.IsLockedObject(current as IGridObject))
            {
                return;
            }
            if (current is ChartSettings || current is IPathSegment || current is Element || current is StepBase || current is TableRow)
            {
                if (FocusedItem?.GetGridProperty() is IPropertyProvider provider && provider.GetProperty2().GetDefinition().CanReferenceInputParameter)
                {
                    command.SetEnabled(true);
                    command.SetAvailable(true);
                }
            }
        }

        /// <summary>
        /// Adds one entry per input parameter, using its name as both label and value. A separator
        /// and the create-new entry are always appended, even with no parameters.
        /// </summary>
        private object BuildInputParameterReferenceMenu(CommandItem command)
        {
            var menuItems = new List<IMenuItem>();
            if (FocusedItem?.GetGridProperty() is IPropertyProvider && projectController.ActiveRun != null)
            {
                foreach (InputParameter2 parameter in projectController.ActiveRun.GetModel().GetInputParameters())
                {
                    menuItems.Add(new CommandMenuItem(parameter.Name, DorvetecCommand.SetInputParameterReference, parameter.Name));
                }
            }
            if (menuItems.Count == 0)
            {
                menuItems.Add(new CommandMenuItem(LocalizedStrings.NothingToReferenceMenuPlaceholder(), DorvetecCommand.NoInputParametersToReference, null));
            }
            menuItems.Add(new CommandMenuItem());
            menuItems.Add(new CommandMenuItem(LocalizedStrings.CreateNewInputParameterMenuItem(), DorvetecCommand.QuickAddNewInputParameter, null));
            return menuItems;
        }

        private void SetInputParameterReference(CommandItem command)
        {
            PropertyGridItem item = FocusedItem;
            if (item != null)
            {
                CommitValue(item, command.GetCurrentValue());
            }
        }

        /// <summary>
        /// Works only on expression properties with an expression definition. The new input
        /// parameter takes the expression text, unit type and units index of the focused property.
        /// It is created under the name the user confirms and is added through one composite
        /// undoable edit.
        /// </summary>
        private void QuickAddNewInputParameter(CommandItem command)
        {
            PropertyGridItem item = FocusedItem;
            if (!(item?.GetGridProperty() is IPropertyProvider provider))
            {
                return;
            }

            var expression = provider.GetProperty2() as App.Storage.ExpressionProperty;
            var expressionDefinition = expression?.GetDefinition() as ExpressionPropertyDefinition;
            if (expression == null || expressionDefinition == null)
            {
                return;
            }

            string name = projectController.GetHostWindow().PromptForString(LocalizedStrings.CreateNewInputParameterTitle(), LocalizedStrings.CreateNewInputParameterPrompt(), expressionDefinition.Name, new StringTransform(ValidateInputParameterName));
            if (name == null)
            {
                return;
            }
            if (projectController.ActiveRun == null)
            {
                return;
            }

            PropertyDefinitionSet definitions = projectController.ActiveRun.GetModel().GetPropertyDefinitions();
            var parameter = new App.Properties.ExpressionProperty(projectController.ActiveRun.GetModel());
            parameter.Name = name;
            parameter.ExpressionTextValue = expression.ExpressionText;
            parameter.UnitType = expression.GetUnitType();
            parameter.SetUnitsIndex(expression.GetUnitsIndex());
            if (CurrentObject == null)
            {
                return;
            }
            if (item != null)
            {
                projectController.GetProjectContext().UndoStack.Execute(
                    new CompositeEditUndoable(projectController, projectController.ActiveRun.GetModel(), parameter, definitions, this, CurrentObject, item));
            }
        }

        /// <summary>
        /// Same rules as ValidatePropertyName. A missing active run skips only the identifier
        /// check.
        /// </summary>
        private string ValidateInputParameterName(string name)
        {
            if (name.Trim().Length == 0)
            {
                return LocalizedStrings.NameMustHaveCharacters();
            }
            string error = string.Empty;
            if (!NameValidator.TryValidateName(name, ref error))
            {
                return error;
            }
            if (projectController.ActiveRun?.GetModel().IsValidIdentifier(name, ref error) == false)
            {
                return error;
            }
            return null;
        }

        /// <summary>
        /// Keeps the placeholder entry visible but never clickable.
        /// </summary>
        private void UpdateNoInputParametersToReference(CommandItem command)
        {
            command.SetVisible(true);
            command.SetEnabled(false);
        }

        /// <summary>
        /// Shows the command only outside read-only mode and when the focused item's Path contains
        /// Controls. The check is a case-sensitive substring match, so the word may appear in any
        /// part of the path.
        /// </summary>
        private void UpdateSaveAllCurrentValuesAsDefault(CommandItem command)
        {
            PropertyGridItem item = FocusedItem;
            if (!HasReadOnlyContext() && item != null && item.Path.Contains("Controls"))
            {
                command.SetEnabled(true);
                command.SetAvailable(true);
                command.SetVisible(true);
                return;
            }
            command.SetEnabled(false);
            command.SetAvailable(false);
            command.SetVisible(false);
        }

        /// <summary>
        /// Runs on the undo stack for the active model's parent element. Nothing happens when there
        /// is no active run or parent element.
        /// </summary>
        private void SaveAllCurrentValuesAsDefault(CommandItem command)
        {
            AttachedObjectType parentElement = projectController.ActiveRun?.GetModel().ParentElement;
            if (parentElement != null)
            {
                projectController.GetProjectContext().UndoStack.Execute(new RunWithSessionCommand(projectController, this, parentElement));
            }
        }

        /// <summary>
        /// Hidden by default. It is shown only for button-style items with non-empty string text
        /// that are not read-only and whose property is enabled; an item without a grid property
        /// counts as enabled.
        /// </summary>
        private void UpdateClearCurrentValue(CommandItem command)
        {
            command.SetEnabled(false);
            command.SetAvailable(false);
            command.SetVisible(false);
            PropertyGridItem item = FocusedItem;
            if (item != null && item.GetGridFeel() == Dorvetec.PropertyGridFeel.button)
            {
                if (item.InitialValue is string buttonText && !string.IsNullOrEmpty(buttonText) && !item.IsReadOnly())
                {
                    if (item.GetGridProperty()?.IsEnabled() ?? true)
                    {
                        command.SetEnabled(true);
                        command.SetAvailable(true);
                        command.SetVisible(true);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the value by committing an empty string through CommitValue, so the clear can be
        /// undone like any other edit.
        /// </summary>
        private void ClearCurrentValue(CommandItem command)
        {
            PropertyGridItem item = FocusedItem;
            if (item != null)
            {
                CommitValue(item, string.Empty);
            }
        }

        /// <summary>
        /// Brackets grid changes: BeginUpdate on construction and EndUpdate with the captured
        /// states on dispose. It does nothing when no grid is attached.
        /// </summary>
        private class GridStateScope : IDisposable
        {
            private readonly IPropertyGrid grid;
            private readonly object states;

            internal GridStateScope(IPropertyGrid grid, object states)
            {
                this.grid = grid;
                this.states = states;
                if (this.grid != null)
                {
                    this.grid.BeginUpdate();
                }
            }

            public void Dispose()
            {
                if (grid != null)
                {
                    grid.EndUpdate(states);
                }
            }
        }

        /// <summary>
        /// Pairs a list provider with the item its generated children are attached under.
        /// </summary>
        private struct PendingChildItem
        {
            public IGridItemListProvider childSource;
            public PropertyGridItem childItem;
        }
    }
}
