/*
 * Builds the menus and keeps the enabled, visible and available flags of a project controller's
 * commands for its model views: states, properties, events, expression functions, input
 * parameters, schedules and tables. Most commands come as a pair: an update method that narrows a
 * CommandItem's flags through a chain of checks, each run only while the item is still enabled,
 * and an execute method that repeats that check or tests the active view for null before acting.
 * The menu builders return List<IMenuItem> values whose CommandMenuItem entries carry a factory,
 * element definition or model as their parameter. The execute handlers read that value back
 * through GetCurrentValue and cast it to the type they expect. Table property menus are built on
 * first request and kept in fields, while state, element and object menus are rebuilt on every
 * call. Small nested classes hold the values that the filtering and matching delegates need.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AgentModel;
using App.Adapters2;
using App.Caching;
using App.Collections;
using App.Commands;
using App.Commands.Tables;
using App.Containers;
using App.Definitions;
using App.Edits;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.ListViews;
using App.Model;
using App.Properties;
using App.ResourceLogs;
using App.Storage;
using App.Tables;
using App.Tokens;
using App.Transporters;
using AutoCompleteProviders;
using Constraints;
using Editing;
using PropertyGrid;
using Targets;
using ValueProviders;
using Dorvetec.Engine.Libraries;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using App.Links;
using App.Support2;

namespace Commands
{
    internal sealed partial class ProjectController : IDisposable
    {
        /// <summary>
        /// Builds the fixed list of state types for a change menu, in the order of the table's
        /// add-state commands; every item carries the given command and a factory of that state
        /// type as the value.
        /// </summary>
        private object BuildStateTypeItems(DorvetecCommand command)
        {
            // The ten entries match the ten named cases of AddModelState's switch one for one, in
            // the same order. The same kinds of state can therefore be added directly by command
            // or picked from this menu. Every call creates fresh factory instances, so no factory
            // is shared between two builds of the menu.
            return new List<IMenuItem>
            {
                new CommandMenuItem("Discrete", command, new DiscreteStateFactory()),
                new CommandMenuItem("Integer", command, new IntegerStateFactory()),
                new CommandMenuItem("Boolean", command, new BooleanStateFactory()),
                new CommandMenuItem("Date Time", command, new DateTimeStateFactory()),
                new CommandMenuItem("Level", command, new LevelStateFactory()),
                new CommandMenuItem("Level With Acceleration", command, new LevelWithAccelerationStateFactory()),
                new CommandMenuItem("List", command, new ListStateFactory()),
                new CommandMenuItem("String", command, new StringStateFactory()),
                new CommandMenuItem("List Reference", command, new ListReferenceStateFactory()),
                new CommandMenuItem("Stock Reservation Reference", command, new StockReservationReferenceStateFactory()),
            };
        }

        /// <summary>
        /// The standard property types a table can add or change a column to (the table's
        /// standard-property menu); every item carries the command and a factory of that type.
        /// </summary>
        private void AddCompositeReferencePropertyTypes(List<IMenuItem> items, DorvetecCommand command)
        {
            // Each PropertyTypeFactory pairs a base name with a lambda that builds the definition.
            // The base name is not used as it stands: Create first passes it through GetUniqueName
            // of the scope or definition, and only then runs the lambda. Items are appended to the
            // caller's list, so the caller decides whether the list is fresh or cached.
            items.Add(new CommandMenuItem("Integer", command, new PropertyTypeFactory("IntegerProperty", name => new NumericPropertyDefinition(name, NumericDataType.Integer))));
            // Integer and Real build the same definition class and differ only in the
            // NumericDataType they pass.
            items.Add(new CommandMenuItem("Real", command, new PropertyTypeFactory("RealProperty", name => new NumericPropertyDefinition(name, NumericDataType.Real))));
            items.Add(new CommandMenuItem("Expression", command, new PropertyTypeFactory("ExpressionProperty", name => new ExpressionPropertyDefinition(name))));
            items.Add(new CommandMenuItem("Boolean", command, new PropertyTypeFactory("BooleanProperty", name => new BooleanPropertyDefinition(name))));
            items.Add(new CommandMenuItem("Date Time", command, new PropertyTypeFactory("DateTimeProperty", name => new DateTimePropertyDefinition(name))));
            items.Add(new CommandMenuItem("List", command, new PropertyTypeFactory("ListProperty", name => new ListPropertyDefinition(name))));
            items.Add(new CommandMenuItem("Color", command, new PropertyTypeFactory("ColorProperty", name => new ColorProperty(name))));
            items.Add(new CommandMenuItem("Changeover Matrix", command, new PropertyTypeFactory("ChangeoverMatrixProperty", name => new ChangeoverMatrixPropertyDefinition(name))));
            items.Add(new CommandMenuItem("Rate Table", command, new PropertyTypeFactory("RateTableProperty", name => new Dorvetec.SMX.PropertyDefinitions.RateTablePropertyDefinition(name))));
            items.Add(new CommandMenuItem("Day Pattern", command, new PropertyTypeFactory("DayPatternProperty", name => new DayPatternPropertyDefinition(name))));
        }

        /// <summary>
        /// The element reference property types (the table's element-reference menu): one per
        /// element type of the element menu, referring to elements of that type ("Element": any).
        /// </summary>
        private void AddRowReferencePropertyTypes(List<IMenuItem> items, DorvetecCommand command)
        {
            // Rebuilds the whole element-type menu and reuses its texts and definitions. The
            // reference menu therefore lists exactly the element types the element menu would list
            // at the moment of the call, including the entries that depend on settings and engine
            // capabilities. The cast to List<IMenuItem> holds because BuildElementTypeItems always
            // returns that type.
            foreach (CommandMenuItem elementItem in ((List<IMenuItem>)this.BuildElementTypeItems(command)).OfType<CommandMenuItem>())
            {
                // The "Element" entry carries a null parameter, so the null-conditional access
                // yields a null elementType for it, and ElementReferenceProperty receives null.
                // Any parameter that is not an ElementDefinitionBase also gives null.
                Type elementType = (elementItem.CommandParameter as ElementDefinitionBase)?.ElementType;
                // elementType is declared inside the loop body, so each lambda captures its own
                // copy. Every factory therefore keeps the type of its own entry rather than the
                // type of the last entry in the loop.
                items.Add(new CommandMenuItem(elementItem.Text, command, new PropertyTypeFactory("ElementProperty", name => new ElementReferenceProperty(name, elementType))));
            }
        }

        /// <summary>
        /// The object reference property types (the table's object-reference menu): a reference to
        /// any object, or to a node, link, entity or transporter.
        /// </summary>
        private void AddScenarioPropertyTypes(List<IMenuItem> items, DorvetecCommand command)
        {
            // The menu text does not decide the created class. "Node" builds a ContainerElement
            // and "Entity" builds an ObjectInstanceReferenceProperty, so renaming a text leaves
            // the created type unchanged.
            items.Add(new CommandMenuItem("Object", command, new PropertyTypeFactory("ObjectProperty", name => new App.Properties.ObjectReferenceProperty(name))));
            items.Add(new CommandMenuItem("Node", command, new PropertyTypeFactory("NodeProperty", name => new ContainerElement(name))));
            items.Add(new CommandMenuItem("Link", command, new PropertyTypeFactory("LinkProperty", name => new LinkPropertyDefinition(name))));
            items.Add(new CommandMenuItem("Entity", command, new PropertyTypeFactory("EntityProperty", name => new ObjectInstanceReferenceProperty(name))));
            items.Add(new CommandMenuItem("Transporter", command, new PropertyTypeFactory("TransporterProperty", name => new TransporterPropertyDefinition(name))));
        }

        private object BuildElementTypeItems(DorvetecCommand command)
        {
            // The list order is the menu order: entries sorted by text, with the conditional
            // entries inserted at their sorted places. The list always holds 27 entries and gains
            // up to four more, one for each condition below.
            List<IMenuItem> activeObjects = new List<IMenuItem>();
            // This entry carries null instead of a definition. ApplyNewItem then hands a null
            // definition to ObjectCreationRequest, and AddRowReferencePropertyTypes turns it into
            // a null element type.
            activeObjects.Add(new CommandMenuItem("Element", command, (object)null));
            // The setting is read on every build, so switching it on or off takes effect the next
            // time a menu is requested. It gates Activity here and Operation further down.
            if (this.GetHostWindow().AppSettingsStorage.DisplayDeprecatedObjectOrElementTypes)
            {
                // Each entry's parameter is the definition object returned by GetDefinition for
                // that type and the controller's services. Handlers later read it back as an
                // ElementDefinitionBase.
                activeObjects.Add(new CommandMenuItem("Activity", command, ElementDefinitionBase.GetDefinition<ActivityDefinition>(this.GetServices())));
            }
            activeObjects.Add(new CommandMenuItem("Batch Logic", command, ElementDefinitionBase.GetDefinition<BatchLogicDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Bill Of Materials", command, ElementDefinitionBase.GetDefinition<BillOfMaterialsDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Bill Of Materials Group", command, ElementDefinitionBase.GetDefinition<BillOfMaterialsGroupDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Changeover Logic", command, ElementDefinitionBase.GetDefinition<ChangeoverLogicDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Constraint Logic", command, ElementDefinitionBase.GetDefinition<ConstraintLogicDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Container", command, ElementDefinitionBase.GetDefinition<ContainerDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Cost Center", command, ElementDefinitionBase.GetDefinition<CostCenterDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Counter", command, ElementDefinitionBase.GetDefinition<CounterElement>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Failure", command, ElementDefinitionBase.GetDefinition<FailureDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Inventory", command, ElementDefinitionBase.GetDefinition<InventoryElement2>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Material", command, ElementDefinitionBase.GetDefinition<MaterialElement>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Monitor", command, ElementDefinitionBase.GetDefinition<MonitorDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Network", command, ElementDefinitionBase.GetDefinition<NetworkElementDefinition>(this.GetServices())));
            // Gated by a static flag rather than by a user setting.
            if (NeuralTrainerConstants.EnableTraining)
            {
                activeObjects.Add(new CommandMenuItem("Neural Network", command, ElementDefinitionBase.GetDefinition<NeuralNetworkDefinition>(this.GetServices())));
            }
            if (this.GetHostWindow().AppSettingsStorage.DisplayDeprecatedObjectOrElementTypes)
            {
                activeObjects.Add(new CommandMenuItem("Operation", command, ElementDefinitionBase.GetDefinition<SeizeDefinition>(this.GetServices())));
            }
            activeObjects.Add(new CommandMenuItem("Output Statistic", command, ElementDefinitionBase.GetDefinition<OutputStatisticDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Path Planner", command, ElementDefinitionBase.GetDefinition<PathPlannerDefinition>(this.GetServices())));
            // Periodic Statistic is listed only when the engine reports that capability.
            if (this.GetEngine().HasPeriodicStatisticCapabilities())
            {
                activeObjects.Add(new CommandMenuItem("Periodic Statistic", command, ElementDefinitionBase.GetDefinition<PeriodicStatisticDefinition>(this.GetServices())));
            }
            activeObjects.Add(new CommandMenuItem("Process", command, ElementDefinitionBase.GetDefinition<ProcessElement2>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Regulator", command, ElementDefinitionBase.GetDefinition<RegulatorDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Routing Group", command, ElementDefinitionBase.GetDefinition<RoutingGroupDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("State Statistic", command, ElementDefinitionBase.GetDefinition<StateStatisticDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Station", command, ElementDefinitionBase.GetDefinition<StationDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Storage", command, ElementDefinitionBase.GetDefinition<StorageDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Storage Area", command, ElementDefinitionBase.GetDefinition<StorageAreaElement>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Storage Bin", command, ElementDefinitionBase.GetDefinition<StorageBinElement>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Tally Statistic", command, ElementDefinitionBase.GetDefinition<TallyStatisticDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Task Sequence", command, ElementDefinitionBase.GetDefinition<TaskSequenceDefinition>(this.GetServices())));
            activeObjects.Add(new CommandMenuItem("Timer", command, ElementDefinitionBase.GetDefinition<TimerElement>(this.GetServices())));
            return activeObjects;
        }
        /// <summary>
        /// The six built-in object and link types are always listed. When a run with a model and
        /// external libraries is active, the menu also gets a separator followed by two sorted
        /// groups. The first group holds the definitions of external libraries other than the
        /// model's own. The second holds the model's registry entries that come from its own
        /// library.
        /// </summary>
        private object BuildObjectAndLinkItems(DorvetecCommand command)
        {
            // The filter holds the model that both predicates compare libraries against. It is an
            // object rather than a captured local so its methods can be passed as Func delegates.
            ExternalLibraryFilter filter = new ExternalLibraryFilter();
            List<IMenuItem> activeObjects =
            [
                new CommandMenuItem("Object", command, FacilityModel.Get(this.GetServices())),
                new CommandMenuItem("Fixed", command, FixedDefinition.GetFromContext(this.GetServices())),
                new CommandMenuItem("Link", command, LinkElement.GetFromContext(this.GetServices())),
                new CommandMenuItem("Node", command, NodeObject.GetFromContext(this.GetServices())),
                new CommandMenuItem("Entity", command, EntityDefinition.GetFromContext(this.GetServices())),
                new CommandMenuItem("Transporter", command, TransporterDefinition.GetFromContext(this.GetServices())),
            ];
            ILibraryCollection externalLibraries;
            // With no active run, both values end up null, the block below is skipped, and the
            // menu holds only the six built-in entries.
            filter.Model = ActiveRun?.GetFacilityModel();
            externalLibraries = ActiveRun?.Project?.GetExternalLibraries();
            if (filter.Model != null && externalLibraries != null)
            {
                LibraryCollector collector = new LibraryCollector();
                bool separatorAdded = false;
                // Libraries must be assigned before ForEachExternalLibrary runs, because
                // LibraryCollector.Add appends to it without creating the list.
                collector.Libraries = new List<ILibrary2>();
                // The callback gathers every external library into collector.Libraries so they can
                // be flattened with LINQ below.
                externalLibraries.ForEachExternalLibrary(new Action<ILibrary2>(collector.Add));
                // SelectMany flattens each library into its FacilityModel definitions through the
                // cached selector.
                IEnumerable<FacilityModel> externalModels = Enumerable.SelectMany<ILibrary2, FacilityModel>(collector.Libraries, new Func<ILibrary2, IEnumerable<FacilityModel>>(DelegateCache.Instance.SelectObjectDefinitions));
                // Keeps only non-null definitions whose library is a different object from the
                // model's library, and sorts them by the key GetExpressionIdentifier returns.
                foreach (FacilityModel model in Enumerable.OrderBy<FacilityModel, string>(Enumerable.Where<FacilityModel>(externalModels, new Func<FacilityModel, bool>(filter.IsExternalCandidate)), new Func<FacilityModel, string>(DelegateCache.Instance.GetExpressionIdentifier)))
                {
                    // separatorAdded is shared by both loops, so at most one separator is added
                    // and only before the first extra entry. For example, with two external
                    // definitions and one local one, the menu gets the six built-ins, one
                    // separator, then three entries. With none of either, no separator is added.
                    if (!separatorAdded)
                    {
                        // The CommandMenuItem built without arguments is the entry that
                        // separatorAdded tracks.
                        activeObjects.Add(new CommandMenuItem());
                        separatorAdded = true;
                    }
                    // The text is the definition's ExpressionIdentifier, and the parameter is the
                    // FacilityModel itself.
                    activeObjects.Add(new CommandMenuItem(model.ExpressionIdentifier, command, model));
                }
                // Maps each registry entry to a definition through the cached
                // GetDefinitionFromTable. IsReferenceCandidate then keeps only non-null
                // definitions whose library is the model's own, the complement of the external
                // filter.
                IEnumerable<FacilityModel> referencedModels = Enumerable.Select<ReferenceStore.ReferenceEntry, FacilityModel>(filter.Model.GetDefinitionRegistry().AllReferences, new Func<ReferenceStore.ReferenceEntry, FacilityModel>(DelegateCache.Instance.GetDefinitionFromTable));
                // This group is sorted with GetExpressionKey, a different key selector from the
                // external group's.
                foreach (FacilityModel model in Enumerable.OrderBy<FacilityModel, string>(Enumerable.Where<FacilityModel>(referencedModels, new Func<FacilityModel, bool>(filter.IsReferenceCandidate)), new Func<FacilityModel, string>(DelegateCache.Instance.GetExpressionKey)))
                {
                    if (!separatorAdded)
                    {
                        activeObjects.Add(new CommandMenuItem());
                        separatorAdded = true;
                    }
                    activeObjects.Add(new CommandMenuItem(model.ExpressionIdentifier, command, model));
                }
            }
            return activeObjects;
        }
        private void ApplyNewItem(CommandItem state)
        {
            // The chosen value is cast with "as", so a null value or one that is not an
            // ElementDefinitionBase reaches ObjectCreationRequest as null. Creation goes through
            // CreateDataItem, so nothing happens unless a states view controller is present.
            this.CreateDataItem(new ObjectCreationRequest(state.GetCurrentValue() as ElementDefinitionBase, ActiveRun?.GetFacilityModel()));
        }
        /// <summary>
        /// Adds the state the factory makes to the model through its states view, when that is
        /// the active view.
        /// </summary>
        private void CreateDataItem(IDataItemFactory factory) => this.GetStatesViewController()?.AddNewState(factory);

        /// <summary>
        /// Adds a state of the command's kind to the model (the kinds of the table's add-state
        /// commands, in their order; a stock quant reference of the model).
        /// </summary>
        private void AddModelState(CommandItem state)
        {
            // Every command not among the ten named cases falls to the default arm, which requests
            // an object of the definition StockQuantDefinition.Resolve returns. The cast in that
            // arm gives the switch expression a common type. Without it, the differing factory
            // classes would have no best common type and the expression would not compile.
            this.CreateDataItem(state.GetCommand() switch
            {
                DorvetecCommand.AddDiscreteState => new DiscreteStateFactory(),
                DorvetecCommand.AddIntegerState => new IntegerStateFactory(),
                DorvetecCommand.AddBooleanState => new BooleanStateFactory(),
                DorvetecCommand.AddDateTimeState => new DateTimeStateFactory(),
                DorvetecCommand.AddLevelState => new LevelStateFactory(),
                DorvetecCommand.AddContinuousState => new LevelWithAccelerationStateFactory(),
                DorvetecCommand.AddListState => new ListStateFactory(),
                DorvetecCommand.AddStringState => new StringStateFactory(),
                DorvetecCommand.AddListReferenceState => new ListReferenceStateFactory(),
                DorvetecCommand.AddStockReservationReferenceState => new StockReservationReferenceStateFactory(),
                _ => (IDataItemFactory)new ObjectCreationRequest(StockQuantDefinition.Resolve(GetServices()), ActiveRun?.GetFacilityModel()),
            });
        }

        /// <summary>
        /// A registry entry whose definition comes from the active model's own library: a local
        /// schema, listed once from the registry and left out of the external objects.
        /// </summary>
        private bool ContainsLocalSchema(ReferenceStore.ReferenceEntry entry)
        {
            // Casting both libraries to object forces a reference comparison, so any overloaded ==
            // on the library type is bypassed. Entries without a definition are rejected.
            // ActiveRun is dereferenced without a null test, so this predicate is valid only while
            // a run is active.
            return entry.Definition != null && (object)entry.Definition.GetLibrary() == (object)ActiveRun.GetFacilityModel().GetLibrary();
        }
        private object GetElementTypeItems(CommandItem state)
        {
            // Whatever element type is picked, the item carries AddReferenceState. The handler of
            // that command reads the chosen definition from the item's value.
            return this.BuildElementTypeItems(DorvetecCommand.AddReferenceState);
        }
        private object GetObjectAndLinkItems(CommandItem state)
        {
            return this.BuildObjectAndLinkItems(DorvetecCommand.AddReferenceState);
        }
        private void SetStatesViewEnabled(CommandItem state)
        {
            // Enabled only while CurrentStatesView returns a view.
            state.SetEnabled(this.CurrentStatesView() != null);
        }
        private void UpdateOwnershipState(CommandItem state)
        {
            SetStatesViewEnabled(state);
            if (state.IsEnabled())
            {
                Dorvetec.IItemDescriptor selectedItem = this.GetModelViewContainer().StatesView.GetSelectedItem();
                state.SetEnabled(selectedItem != null);
                if (state.IsEnabled())
                {
                    IOwnershipCheck item = (selectedItem != null ? selectedItem.Item : null) as IOwnershipCheck;
                    if (item != null)
                    {
                        // ActiveRun is dereferenced here. The earlier steps only ensure a view and
                        // a selection, not a run.
                        state.SetEnabled(item.IsOwnedBy(ActiveRun.GetFacilityModel()));
                    }
                    else
                    {
                        state.SetEnabled(false);
                    }
                }
            }
            // Visibility mirrors the final enabled state, so an unavailable ownership command is
            // hidden rather than greyed out.
            state.SetVisible(state.IsEnabled());
        }
        private void BeginRenameSelectedItem(CommandItem state)
        {
            // The execute handler repeats the ownership check itself instead of trusting the flags
            // from the last update. Rename therefore never starts on an item that is not owned by
            // the model.
            UpdateOwnershipState(state);
            if (!state.IsEnabled())
            {
                return;
            }
            this.GetModelViewContainer().StatesView.GetViewState().BeginRenameItemInPlace();
        }
        private void ExecuteSelectedPrimaryAction(CommandItem state)
        {
            UpdateOwnershipState(state);
            if (!state.IsEnabled())
            {
                return;
            }
            // The controller is tested again because the ownership check used CurrentStatesView, a
            // different accessor from GetStatesViewController.
            if (GetStatesViewController() != null)
            {
                GetStatesViewController().RunPrimaryAction();
            }
        }
        private void SetSelectedPrimaryState(CommandItem state)
        {
            // Only the enabled flag is narrowed here, by CanRunPrimaryAction. Visibility stays as
            // UpdateOwnershipState set it, so the command can show while disabled.
            UpdateOwnershipState(state);
            if (state.IsEnabled() && GetStatesViewController() != null)
            {
                state.SetEnabled(GetStatesViewController().CanRunPrimaryAction());
            }
        }
        private void ExecuteSelectedSecondaryAction(CommandItem state)
        {
            // Same order as the primary action: ownership first, then the controller's secondary
            // action.
            UpdateOwnershipState(state);
            if (!state.IsEnabled())
            {
                return;
            }
            if (GetStatesViewController() != null)
            {
                GetStatesViewController().RunSecondaryAction();
            }
        }
        private void SetSelectedSecondaryState(CommandItem state)
        {
            // Visible when the item is owned, and enabled only if the controller also says the
            // secondary action can run.
            UpdateOwnershipState(state);
            if (state.IsEnabled() && GetStatesViewController() != null)
            {
                state.SetEnabled(GetStatesViewController().CanRunSecondaryAction());
            }
        }
        private void ExecuteSelectedTertiaryAction(CommandItem state)
        {
            // Tertiary counterpart of the two handlers above, guarded by the same ownership chain.
            UpdateOwnershipState(state);
            if (!state.IsEnabled())
            {
                return;
            }
            if (GetStatesViewController() != null)
            {
                GetStatesViewController().RunTertiaryAction();
            }
        }
        /// <summary>
        /// The properties view's rename and delete: enabled and shown while it is the active view
        /// and its selected property is the model's own (the one its cut may remove).
        /// </summary>
        private void UpdatePropertyOwnership(CommandItem state)
        {
            // CanCut of the active properties view decides both flags, and visibility mirrors
            // enabled, so rename and delete are hidden whenever cutting is not possible.
            state.SetEnabled(GetActivePropertiesView() != null && GetActivePropertiesView().CanCut());
            state.SetVisible(state.IsEnabled());
        }
        private void RenameProperty(CommandItem state)
        {
            // The check is repeated before the in-place rename starts, so a stale enabled flag
            // cannot start a rename.
            UpdatePropertyOwnership(state);
            if (state.IsEnabled())
            {
                GetActivePropertiesView().GetViewState().BeginRenameItemInPlace();
            }
        }
        private void DeleteProperty(CommandItem state)
        {
            // Deletion goes through the view's DeleteSelectedProperty only after the same CanCut
            // check passes.
            UpdatePropertyOwnership(state);
            if (state.IsEnabled())
            {
                GetActivePropertiesView().DeleteSelectedProperty();
            }
        }
        /// <summary>
        /// The properties view's add commands, on while it is the active view: AddProperty adds a
        /// property of the type its menu item carries (the standard, element reference and object
        /// reference menus list the table's property types), AddRepeatingProperty a repeat group.
        /// </summary>
        private void SetPropertiesViewEnabled(CommandItem state)
        {
            // Only the presence of an active properties view is tested. No selection or ownership
            // is required for adding.
            state.SetEnabled(GetActivePropertiesView() != null);
        }
        private void AddModelProperty(CommandItem state)
        {
            // Only PropertyTypeFactory values are used. Any other value, or a missing properties
            // view, leaves the model unchanged without notice.
            if (state.GetCurrentValue() is PropertyTypeFactory type)
            {
                GetActivePropertiesView()?.AddProperty(type);
            }
        }
        private void AddModelRepeatingProperty(CommandItem state)
        {
            // The lambda reads ActiveRun when the factory's Create runs, not when this command
            // fires. The repeating property is therefore bound to the model that is active at
            // creation time.
            GetActivePropertiesView()?.AddProperty(new PropertyTypeFactory("RepeatingProperty", name => new RepeatingPropertyDefinition(name, ActiveRun.GetFacilityModel())));
        }
        private object GetStandardPropertyItems(CommandItem state)
        {
            // The three properties-view menus are built fresh on every call, unlike the table
            // menus, which are cached in fields.
            List<IMenuItem> items = new List<IMenuItem>();
            this.AddCompositeReferencePropertyTypes(items, DorvetecCommand.AddProperty);
            return items;
        }
        private object GetElementReferencePropertyItems(CommandItem state)
        {
            List<IMenuItem> items = new List<IMenuItem>();
            // All element-reference items carry AddProperty, so AddModelProperty receives their
            // PropertyTypeFactory through the item's value.
            this.AddRowReferencePropertyTypes(items, DorvetecCommand.AddProperty);
            return items;
        }
        private object GetObjectReferencePropertyItems(CommandItem state)
        {
            List<IMenuItem> items = new List<IMenuItem>();
            this.AddScenarioPropertyTypes(items, DorvetecCommand.AddProperty);
            return items;
        }
        /// <summary>
        /// Move up and down: on while the selected property of the properties view is the model's
        /// own and has a place above (below) it among the model's properties.
        /// </summary>
        private void SetMovePropertyUpEnabled(CommandItem state)
        {
            // The offsets -1 and 1 are the same ones MovePropertyUp and MovePropertyDown pass to
            // MoveSelectedProperty.
            state.SetEnabled(GetActivePropertiesView() != null && GetActivePropertiesView().CanMoveSelectedProperty(-1));
        }
        private void SetMovePropertyDownEnabled(CommandItem state)
        {
            state.SetEnabled(GetActivePropertiesView() != null && GetActivePropertiesView().CanMoveSelectedProperty(1));
        }
        private void MovePropertyUp(CommandItem state)
        {
            // No CanMove test is made here. The null-conditional only skips the call when no
            // properties view is active.
            GetActivePropertiesView()?.MoveSelectedProperty(-1);
        }
        private void MovePropertyDown(CommandItem state)
        {
            GetActivePropertiesView()?.MoveSelectedProperty(1);
        }
        private EventsView GetPrimaryViewController()
        {
            // Returns the events view only when activeViewKey equals the container's Event view.
            // The null tests come first so the container is never dereferenced while missing.
            if (activeViewKey != null && this.GetModelViewContainer() != null && activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).GetView(ModelViewType.Event))
            {
                return this.GetModelViewContainer().EventsView;
            }
            return null;
        }
        private void SetPrimaryViewEnabled(CommandItem state)
        {
            // The enabled flag uses IsModelViewActive, while the handlers use
            // GetPrimaryViewController. This is why RefreshPrimaryView tests the controller for
            // null again.
            state.SetEnabled(this.IsModelViewActive(ModelViewType.Event));
        }
        private void RefreshPrimaryView(CommandItem state)
        {
            if (GetPrimaryViewController() != null)
            {
                // Adds a new event to the events view.
                GetPrimaryViewController().AddEvent();
            }
        }
        private void UpdatePrimaryViewOwnership(CommandItem state)
        {
            // Same ownership chain as UpdateOwnershipState, applied to the events view's
            // selection.
            SetPrimaryViewEnabled(state);
            if (state.IsEnabled())
            {
                Dorvetec.IItemDescriptor selectedItem = this.GetModelViewContainer().EventsView.GetSelectedItem();
                state.SetEnabled(selectedItem != null);
                if (state.IsEnabled())
                {
                    IOwnershipCheck item = (selectedItem != null ? selectedItem.Item : null) as IOwnershipCheck;
                    if (item != null)
                    {
                        state.SetEnabled(item.IsOwnedBy(ActiveRun.GetFacilityModel()));
                    }
                    else
                    {
                        state.SetEnabled(false);
                    }
                }
            }
            state.SetVisible(state.IsEnabled());
        }
        private void BeginRenamePrimaryItem(CommandItem state)
        {
            UpdatePrimaryViewOwnership(state);
            if (!state.IsEnabled())
            {
                return;
            }
            // Starts the in-place rename through the events view's view state, after the ownership
            // check passed.
            this.GetModelViewContainer().EventsView.GetViewState().BeginRenameItemInPlace();
        }
        private void ExecutePrimaryViewAction(CommandItem state)
        {
            UpdatePrimaryViewOwnership(state);
            if (!state.IsEnabled())
            {
                return;
            }
            if (GetPrimaryViewController() != null)
            {
                // Deletes the selected event only after the ownership chain has confirmed that it
                // belongs to the active model.
                GetPrimaryViewController().DeleteSelectedEvent();
            }
        }
        private ExpressionFunctionSource GetTertiaryViewController()
        {
            // Returns the expression functions view only when it is the active view. Otherwise it
            // returns null, which disables every command below.
            if (activeViewKey != null && this.GetModelViewContainer() != null && activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).GetView(ModelViewType.ExpressionFunction))
            {
                return this.GetModelViewContainer().ExpressionFunctionsView;
            }
            return null;
        }
        private void SetTertiaryViewEnabled(CommandItem state)
        {
            state.SetEnabled(GetTertiaryViewController() != null);
        }
        private void RefreshTertiaryView(CommandItem state)
        {
            if (GetTertiaryViewController() != null)
            {
                // Adds a new function to the expression functions view.
                GetTertiaryViewController().AddFunction();
            }
        }
        private void UpdateTertiaryViewOwnership(CommandItem state)
        {
            // Ownership chain for the expression functions view's selection. Visibility follows
            // the final enabled state.
            SetTertiaryViewEnabled(state);
            if (state.IsEnabled())
            {
                Dorvetec.IItemDescriptor selectedItem = this.GetModelViewContainer().ExpressionFunctionsView.GetSelectedItem();
                state.SetEnabled(selectedItem != null);
                if (state.IsEnabled())
                {
                    IOwnershipCheck item = (selectedItem != null ? selectedItem.Item : null) as IOwnershipCheck;
                    if (item != null)
                    {
                        state.SetEnabled(item.IsOwnedBy(ActiveRun.GetFacilityModel()));
                    }
                    else
                    {
                        state.SetEnabled(false);
                    }
                }
            }
            state.SetVisible(state.IsEnabled());
        }
        private void BeginRenameTertiaryItem(CommandItem state)
        {
            UpdateTertiaryViewOwnership(state);
            if (!state.IsEnabled())
            {
                return;
            }
            // Renaming happens in place through the functions view's view state.
            this.GetModelViewContainer().ExpressionFunctionsView.GetViewState().BeginRenameItemInPlace();
        }
        private void ExecuteTertiaryViewAction(CommandItem state)
        {
            UpdateTertiaryViewOwnership(state);
            if (!state.IsEnabled())
            {
                return;
            }
            if (GetTertiaryViewController() != null)
            {
                // Deletes the selected function only after the ownership chain passed.
                GetTertiaryViewController().DeleteSelectedFunction();
            }
        }
        private InputParameterSource GetSecondaryViewController()
        {
            // Returns the input parameters view only when it is the active view.
            if (activeViewKey != null && this.GetModelViewContainer() != null && activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).GetView(ModelViewType.InputParameter))
            {
                return this.GetModelViewContainer().InputParametersView;
            }
            return null;
        }
        private void SetSecondaryViewEnabled(CommandItem state)
        {
            state.SetEnabled(GetSecondaryViewController() != null);
        }
        private void RefreshSecondaryView(CommandItem state)
        {
            if (GetSecondaryViewController() != null)
            {
                // Adds a new parameter to the input parameters view.
                GetSecondaryViewController().AddParameter();
            }
        }
        private void ExportSecondaryView(CommandItem state)
        {
            if (GetSecondaryViewController() != null)
            {
                // Runs the parameters view's secondary action when that view is active.
                GetSecondaryViewController().RunSecondaryAction();
            }
        }
        private void ResetSecondaryView(CommandItem state)
        {
            if (GetSecondaryViewController() != null)
            {
                // Runs the parameters view's tertiary action when that view is active.
                GetSecondaryViewController().RunTertiaryAction();
            }
        }
        private void UpdateSecondaryViewOwnership(CommandItem state)
        {
            // Ownership chain for the input parameters view's selection.
            SetSecondaryViewEnabled(state);
            if (state.IsEnabled())
            {
                Dorvetec.IItemDescriptor selectedItem = this.GetModelViewContainer().InputParametersView.GetSelectedItem();
                state.SetEnabled(selectedItem != null);
                if (state.IsEnabled())
                {
                    IOwnershipCheck item = (selectedItem != null ? selectedItem.Item : null) as IOwnershipCheck;
                    if (item != null)
                    {
                        state.SetEnabled(item.IsOwnedBy(ActiveRun.GetFacilityModel()));
                    }
                    else
                    {
                        state.SetEnabled(false);
                    }
                }
            }
            state.SetVisible(state.IsEnabled());
        }
        private void BeginRenameSecondaryItem(CommandItem state)
        {
            UpdateSecondaryViewOwnership(state);
            if (!state.IsEnabled())
            {
                return;
            }
            // Unlike the other views, rename here goes through GetSelectionControl rather than
            // GetViewState.
            this.GetModelViewContainer().InputParametersView.GetSelectionControl().BeginRenameItemInPlace();
        }
        private void ExecuteSecondaryViewAction(CommandItem state)
        {
            UpdateSecondaryViewOwnership(state);
            if (!state.IsEnabled())
            {
                return;
            }
            if (GetSecondaryViewController() != null)
            {
                // Deletes the selected parameter only after the ownership chain passed.
                GetSecondaryViewController().DeleteSelectedParameter();
            }
        }
        /// <summary>
        /// Two view kinds share one controller type. The schedules view is returned when the
        /// Schedule view is active, and the planning schedules view when PlanningSchedule is
        /// active. Any other view gives null.
        /// </summary>
        private ScheduleSelectionProvider GetGridViewController()
        {
            if (activeViewKey != null && this.GetModelViewContainer() != null)
            {
                if (activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).GetView(ModelViewType.Schedule))
                {
                    return this.GetModelViewContainer().SchedulesView;
                }
                if (activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).GetView(ModelViewType.PlanningSchedule))
                {
                    return this.GetModelViewContainer().PlanningSchedulesView;
                }
            }
            return null;
        }
        private void SetGridViewEnabled(CommandItem state)
        {
            // Enabled when either of the two schedule views is active, the same pair
            // GetGridViewController recognises.
            state.SetEnabled(this.IsModelViewActive(ModelViewType.Schedule) || this.IsModelViewActive(ModelViewType.PlanningSchedule));
        }
        private void AddGridRowForElement(CommandItem state)
        {
            // The controller is used without a null test, so this handler expects one of the
            // schedule views to be active.
            ScheduleSelectionProvider context = GetGridViewController();
            IBindingList scheduleList = context.WorkScheduleList;
            // AddNew creates the pending row. The cast with "as" yields null if the list hands
            // back another type, and SelectObject then receives null.
            App.Experimentation.WorkSchedule schedule = scheduleList.AddNew() as App.Experimentation.WorkSchedule;
            ICancelAddNew cancelAddNew = (object)scheduleList as ICancelAddNew;
            if (cancelAddNew != null)
            {
                // EndNew commits the pending row so a later CancelNew cannot discard it. It
                // assumes AddNew appended at the end. For example, with three schedules, AddNew
                // makes four and EndNew(3) commits the row at index 3.
                cancelAddNew.EndNew(scheduleList.Count - 1);
            }
            // The newly committed schedule becomes the selection.
            context.SelectObject(schedule, null);
        }
        private void AddGridRowForObject(CommandItem state)
        {
            ScheduleSelectionProvider context = GetGridViewController();
            IBindingList dayPatternList = context.DayPatternList;
            // Same add, commit and select sequence as for work schedules, applied to the day
            // pattern list.
            DayPattern2 dayPattern = dayPatternList.AddNew() as DayPattern2;
            ICancelAddNew cancelAddNew = (object)dayPatternList as ICancelAddNew;
            if (cancelAddNew != null)
            {
                cancelAddNew.EndNew(dayPatternList.Count - 1);
            }
            context.SelectObject(dayPattern, null);
        }
        private void SetGridSelectionState(CommandItem state)
        {
            SetGridViewEnabled(state);
            if (state.IsEnabled())
            {
                // Narrowed by CanRemoveSelected only after a schedule view is confirmed, so
                // GetGridViewController is not null here.
                state.SetEnabled(GetGridViewController().CanRemoveSelected());
            }
        }
        private void RefreshGridView(CommandItem state)
        {
            // Removes the selected entries without a null test, so it relies on a schedule view
            // being active.
            GetGridViewController().RemoveSelected();
        }
        private void UpdateGridSelectionEnabled(CommandItem state)
        {
            SetGridViewEnabled(state);
            // Available follows only the view test. Enabled is then narrowed further by ownership,
            // so the command can be available but disabled.
            state.SetAvailable(state.IsEnabled());
            SetGridEditState(state);
        }
        private void SetGridEditState(CommandItem state)
        {
            if (state.IsEnabled())
            {
                // Narrows only an already enabled item, to whether the selected table schedule is
                // owned.
                state.SetEnabled(GetGridViewController().IsSelectedTableScheduleOwned());
            }
        }
        private void DeleteGridRow(CommandItem state)
        {
            if (GetGridViewController() != null)
            {
                // Deletes the selected table schedule of the active schedule view.
                GetGridViewController().TableSchedules.DeleteSelectedTableSchedule();
            }
        }
        private void CopyGridRow(CommandItem state)
        {
            if (GetGridViewController() != null)
            {
                // Copies the selected table schedule.
                GetGridViewController().TableSchedules.CopySelected();
            }
        }
        private void BeginRenameGridRow(CommandItem state)
        {
            if (GetGridViewController() != null)
            {
                // Starts an in-place rename of the selected table schedule.
                GetGridViewController().TableSchedules.GetViewState().BeginRenameItemInPlace();
            }
        }
        private void AddTableWorkSchedule(CommandItem state)
        {
            if (GetGridViewController() != null)
            {
                // Creates a new table schedule in the active schedule view.
                GetGridViewController().TableSchedules.CreateTableSchedule();
            }
        }
        private void SetSelectionActionsEnabled(CommandItem state)
        {
            // Enabled when either of the two views returned by these accessors exists.
            state.SetEnabled(GetGridDataViewForType9() != null || GetViewForType42() != null);
        }
        private void SetCurrentItemEnabled(CommandItem state)
        {
            // Most table commands below start from this gate and only narrow it.
            state.SetEnabled(GetGridDataViewForType9() != null);
        }
        private void SetCurrentItemEditable(CommandItem state)
        {
            // Sets the available flag, not enabled, from the table view's presence and whether the
            // engine allows editing.
            state.SetAvailable(GetGridDataViewForType9() != null && this.GetEngine().IsEditingAllowed());
        }
        private void SetSelectionFlagState(CommandItem state)
        {
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                // Enabled needs both the table view and an engine selection.
                state.SetEnabled(HasSelectedItems());
            }
        }
        private void SetSelectionEditState(CommandItem state)
        {
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                state.SetEnabled(IsSelectionEditable());
            }
        }
        private void SetSelectionFlagValue(CommandItem state)
        {
            // The visibility counterparts set only the visible flag, leaving the enabled flag to
            // the methods above.
            state.SetVisible(HasSelectedItems());
        }
        private void SetSelectionEditValue(CommandItem state)
        {
            state.SetVisible(IsSelectionEditable());
        }
        private bool HasSelectedItems()
        {
            // HasSelectedItems and HasActiveSelection both return the engine's HasSelection, so
            // they always agree.
            return this.GetEngine().HasSelection();
        }
        private bool IsSelectionEditable()
        {
            return this.GetEngine().IsEditable();
        }
        private bool HasActiveSelection()
        {
            return this.GetEngine().HasSelection();
        }
        private void SetSelectionEnabled(CommandItem state)
        {
            SetCurrentItemEnabled(state);
        }
        private void SetDeleteEnabled(CommandItem state)
        {
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                // ActiveRun?.IsInstancesObjectContext() is a nullable bool. Comparing it with
                // false yields true only for a real false, so a missing run disables the command
                // just as an instances context does.
                state.SetEnabled(ActiveRun?.IsInstancesObjectContext() == false);
            }
        }
        private void SetDefaultSelectionState(CommandItem state)
        {
            // Available is set first and then cleared with the other two flags when the engine has
            // no selection. For example, with no selection all three flags end false and the last
            // check is skipped.
            state.SetAvailable(true);
            SetCurrentItemEnabled(state);
            if (!HasActiveSelection())
            {
                state.SetEnabled(false);
                state.SetVisible(false);
                state.SetAvailable(false);
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(ActiveRun?.IsInstancesObjectContext() == false);
            }
        }
        private void SetOwnedItemEnabled(CommandItem state)
        {
            // Each step runs only while the item is still enabled. GetSelectedItem is therefore
            // known to be non-null before IsOwnedBy is called on it, and the instances-context
            // test comes last.
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem() != null);
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem().IsOwnedBy(this.GetModelViewContainer().TablesView.SelectionContext));
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(ActiveRun?.IsInstancesObjectContext() == false);
            }
        }
        private void ExecuteCurrentActionA(CommandItem state)
        {
            if (GetGridDataViewForType9() != null)
            {
                // Each ExecuteCurrentAction handler forwards to the matching action of the view,
                // only when that view exists.
                GetGridDataViewForType9().ExecuteActionA();
            }
        }
        private void ExecuteCurrentActionB(CommandItem state)
        {
            if (GetGridDataViewForType9() != null)
            {
                GetGridDataViewForType9().ExecuteActionB();
            }
        }
        private void ExecuteCurrentActionC(CommandItem state)
        {
            if (GetGridDataViewForType9() != null)
            {
                GetGridDataViewForType9().ExecuteActionC();
            }
        }
        private void ExecuteCurrentActionD(CommandItem state)
        {
            if (GetGridDataViewForType9() != null)
            {
                GetGridDataViewForType9().ExecuteActionD();
            }
        }
        private void SetOwnedItemEnabledAlt(CommandItem state)
        {
            // Same chain as SetOwnedItemEnabled: table view, selected table, ownership by the
            // selection context, then no instances context.
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem() != null);
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem().IsOwnedBy(this.GetModelViewContainer().TablesView.SelectionContext));
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(ActiveRun?.IsInstancesObjectContext() == false);
            }
        }
        private void ExecuteCurrentActionE(CommandItem state)
        {
            if (GetGridDataViewForType9() != null)
            {
                GetGridDataViewForType9().ExecuteActionE();
            }
        }
        private void SetSelectionEnabledAlt(CommandItem state)
        {
            SetCurrentItemEnabled(state);
        }
        private void ExecuteCurrentCommand(CommandItem state)
        {
            // Runs the view's ExecuteCommand through a null-conditional call.
            GetGridDataViewForType9()?.ExecuteCommand();
        }
        private object BuildDataTableMenuItems(CommandItem state)
        {
            // The menu has three groups: built-in definitions, a separator followed by local and
            // external schemas sorted together by text, and a further separator with user
            // definitions when there are any. Every item carries AddDataTableFromSchema with a
            // definition as its value.
            List<IMenuItem> activeObjects = new List<IMenuItem>();
            // All element definitions, sorted by the key the cached GetNodeName selector returns.
            IOrderedEnumerable<ElementDefinitionBase> definitions = Enumerable.OrderBy<ElementDefinitionBase, string>(ElementDefinitionBase.GetAllDefinitions(this.GetServices()), new Func<ElementDefinitionBase, string>(DelegateCache.Instance.GetNodeName));
            List<IMenuItem> batchingList;
            IEnumerable<ReferenceStore.ReferenceEntry> projectObjects;
            ILibraryCollection externalLibraries;
            IDefinitionRegistry userDefinitions;
            if (definitions != null)
            {
                foreach (ElementDefinitionBase definition in definitions)
                {
                    // GetCustomAttributes with inherit set to true also finds the attribute on
                    // base classes. Any definition class marked with DeprecatedAttribute, directly
                    // or through inheritance, is left out.
                    if (definition.GetType().GetCustomAttributes(typeof(Dorvetec.Utils.DeprecatedAttribute), true).Length == 0)
                    {
                        activeObjects.Add(new CommandMenuItem(definition.Name, DorvetecCommand.AddDataTableFromSchema, definition));
                    }
                }
            }
            activeObjects.Add(new CommandMenuItem());
            batchingList = new List<IMenuItem>();
            // Registry entries whose definition comes from the model's own library. ActiveRun is
            // dereferenced directly, so the menu needs an active run.
            projectObjects = Enumerable.Where<ReferenceStore.ReferenceEntry>(ActiveRun.GetFacilityModel().GetDefinitionRegistry().AllReferences, new Func<ReferenceStore.ReferenceEntry, bool>(this.ContainsLocalSchema));
            if (projectObjects != null)
            {
                // Each local entry becomes an AddDataTableFromSchema item through the cached
                // CreateAddDataTableCommand.
                batchingList.AddRange(Enumerable.Select<ReferenceStore.ReferenceEntry, CommandMenuItem>(projectObjects, new Func<ReferenceStore.ReferenceEntry, CommandMenuItem>(DelegateCache.Instance.CreateAddDataTableCommand)));
            }
            // Libraries are read from the project context rather than from ActiveRun.Project and
            // are walked by index.
            externalLibraries = this.GetProjectContext().GetProject().GetExternalLibraries();
            for (int libraryIndex = 0; libraryIndex < externalLibraries.NumberOfLibraries; libraryIndex++)
            {
                // The using block disposes each enumerator even if building an item throws.
                using (IEnumerator<IExternalObject> externalObjects = externalLibraries[libraryIndex].Objects.GetEnumerator())
                {
                    while (externalObjects.MoveNext())
                    {
                        // A new checker per object gives Matches that object's definition to
                        // compare against.
                        ObjectExistenceChecker checker = new ObjectExistenceChecker();
                        checker.ExternalObject = externalObjects.Current;
                        // An external object is added only if four conditions hold. No item yet
                        // carries its definition, checked against local and earlier external
                        // items. It is available. It is not marked deprecated. Its definition's
                        // library differs from the model's. For example, two libraries exposing
                        // the same definition object give one item, from the first library.
                        if (!batchingList.Exists(new Predicate<IMenuItem>(checker.Matches)) && checker.ExternalObject.Available && checker.ExternalObject.ObjectDefinitionLibraryVisibility != Dorvetec.Containers.LibraryVisibility.Deprecated && (object)checker.ExternalObject.ObjectDefinition.GetLibrary() != (object)ActiveRun.GetFacilityModel().GetLibrary())
                        {
                            batchingList.Add(new CommandMenuItem(checker.ExternalObject.Name, DorvetecCommand.AddDataTableFromSchema, checker.ExternalObject.ObjectDefinition));
                        }
                    }
                }
            }
            // Local and external schemas are sorted together by the text the cached GetTextValue
            // selector returns, so the two sources interleave alphabetically.
            activeObjects.AddRange(Enumerable.OrderBy<IMenuItem, string>(batchingList, new Func<IMenuItem, string>(DelegateCache.Instance.GetTextValue)));
            // User definitions get their own separator only when at least one exists. Each is
            // wrapped in a new UserElementDefinition built with the controller's services.
            userDefinitions = UserElementDefinition.GetStoredDefinition(this.GetServices());
            if (userDefinitions.Count > 0)
            {
                activeObjects.Add(new CommandMenuItem());
                for (int definitionIndex = 0; definitionIndex < userDefinitions.Count; definitionIndex++)
                {
                    ElementDefinitionInfo definitionInfo = userDefinitions[definitionIndex];
                    UserElementDefinition userDefinition = new UserElementDefinition(definitionInfo, this.GetServices());
                    activeObjects.Add(new CommandMenuItem(definitionInfo.Definition.Name, DorvetecCommand.AddDataTableFromSchema, userDefinition));
                }
            }
            // The fallback entry uses DorvetecCommand.None so that choosing it does nothing.
            if (activeObjects.Count == 0)
            {
                activeObjects.Add(new CommandMenuItem(LocalizedStrings.NoAvailableSchemas(), DorvetecCommand.None, (object)null));
            }
            return activeObjects;
        }
        private void SetCurrentContext(CommandItem state)
        {
            if (GetGridDataViewForType9() != null)
            {
                // The chosen value is passed as a PropertyGridContext. Any other type becomes
                // null.
                GetGridDataViewForType9().SetContext(state.GetCurrentValue() as PropertyGridContext);
            }
        }
        private void SetReferenceEnabled(CommandItem state)
        {
            // Like SetOwnedItemEnabled, with one more step before the instances test: the selected
            // table's scope must allow adding a row reference.
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem() != null);
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem().IsOwnedBy(this.GetModelViewContainer().TablesView.SelectionContext));
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem().GetScopeContext().CanAddRowReference());
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(ActiveRun?.IsInstancesObjectContext() == false);
            }
        }
        private void SetReferenceEmptyState(CommandItem state)
        {
            SetReferenceEnabled(state);
            ModelViewManager views;
            // The && short-circuit runs the lookup only while the item is still enabled, which
            // already requires a non-null ActiveRun. Without a matching entry, the flags stay as
            // SetReferenceEnabled left them.
            if (state.IsEnabled() && elementStates.TryGetValue(ActiveRun, out views))
            {
                Table2 table = views.TablesView.GetSelectedItem();
                // Enabled only when the selected table's scope reports level -1.
                state.SetEnabled(table.GetScopeContext().GetLevel() == -1);
            }
        }
        private object GetAddTablePropertyItems(CommandItem state)
        {
            // Built on first request with AddTableProperty and returned as the same list, items
            // and factories on every later call while the field holds it.
            if (addTablePropertyItems == null)
            {
                addTablePropertyItems = new List<IMenuItem>();
                this.AddCompositeReferencePropertyTypes(addTablePropertyItems, DorvetecCommand.AddTableProperty);
            }
            return addTablePropertyItems;
        }
        private object GetAddTablePropertyItemsAlt(CommandItem state)
        {
            if (addTablePropertyItemsAlt == null)
            {
                addTablePropertyItemsAlt = new List<IMenuItem>();
                // The cached element-reference list reflects the settings and engine capabilities
                // at its first build. It does not follow later changes while the field holds the
                // list.
                this.AddRowReferencePropertyTypes(addTablePropertyItemsAlt, DorvetecCommand.AddTableProperty);
            }
            return addTablePropertyItemsAlt;
        }
        private object GetAddTablePropertyItemsOther(CommandItem state)
        {
            if (addTablePropertyItemsOther == null)
            {
                // The object-reference types for adding a table property, cached the same way.
                addTablePropertyItemsOther = new List<IMenuItem>();
                this.AddScenarioPropertyTypes(addTablePropertyItemsOther, DorvetecCommand.AddTableProperty);
            }
            return addTablePropertyItemsOther;
        }
        private void CreateTableReference(CommandItem state)
        {
            ModelViewManager views;
            // Nothing happens unless elementStates has an entry for the active run.
            if (elementStates.TryGetValue(ActiveRun, out views))
            {
                Table2 table = views.TablesView.GetSelectedItem();
                IPropertyFactory referenceType = state.GetCurrentValue() as IPropertyFactory;
                if (referenceType == null)
                {
                    // With no factory among the chosen value, TablePropertyFactory supplies a
                    // foreign key property.
                    referenceType = new TablePropertyFactory();
                }
                PropertyDefinition element = referenceType.Create(table.GetScopeContext());
                // The category is cleared on the new property before it is assigned.
                element.CategoryName = null;
                // The property is attached through AppActions.Do with a ParentAssignCommand
                // instead of changing the scope directly.
                this.GetProjectContext().AppActions.Do(new ParentAssignCommand(this, ActiveRun, table.GetScopeContext(), element));
            }
        }
        private void CreateTableReferenceNamed(CommandItem state)
        {
            ModelViewManager views;
            if (elementStates.TryGetValue(ActiveRun, out views))
            {
                Table2 table = views.TablesView.GetSelectedItem();
                // Always creates a ForeignKeyProperty, named by the scope's GetUniqueName from the
                // base "TableReference".
                this.GetProjectContext().AppActions.Do(new ParentAssignCommand(this, ActiveRun, table.GetScopeContext(),
                 new ForeignKeyProperty(table.GetScopeContext().GetUniqueName("TableReference"))));
            }
        }
        private void SetTableBindingEnabled(CommandItem state)
        {
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem() != null);
            }
            if (state.IsEnabled())
            {
                // With a selected property, that property must allow modification. Without one, a
                // selected state must exist instead.
                if (this.GetModelViewContainer().TablesView.SelectedProperty != null)
                {
                    state.SetEnabled(this.GetModelViewContainer().TablesView.SelectedProperty.CanBeModified());
                }
                else
                {
                    state.SetEnabled(((TableSelectionControllerBase)this.GetModelViewContainer().TablesView).SelectedState != null);
                }
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem().IsOwnedBy(this.GetModelViewContainer().TablesView.SelectionContext));
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(ActiveRun?.IsInstancesObjectContext() == false);
            }
        }
        private void SetTableSelectionEnabled(CommandItem state)
        {
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem() != null);
            }
            if (state.IsEnabled())
            {
                PropertyDefinition property = this.GetModelViewContainer().TablesView.SelectedProperty;
                // Requires a selected property that can be modified. A selected state alone does
                // not enable this command.
                state.SetEnabled(property != null && property.CanBeModified());
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem().IsOwnedBy(this.GetModelViewContainer().TablesView.SelectionContext));
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(ActiveRun?.IsInstancesObjectContext() == false);
            }
            // Available mirrors the final enabled flag.
            state.SetAvailable(state.IsEnabled());
        }
        private void SetTableEmptyState(CommandItem state)
        {
            SetTableSelectionEnabled(state);
            ModelViewManager views;
            if (state.IsEnabled() && elementStates.TryGetValue(ActiveRun, out views))
            {
                Table2 table = views.TablesView.GetSelectedItem();
                // Adds the same level -1 requirement on the selected table's scope as
                // SetReferenceEmptyState.
                state.SetEnabled(table.GetScopeContext().GetLevel() == -1);
            }
        }
        /// <summary>
        /// The explicit cast lets null through to the null-conditional call, but throws if the view
        /// is of another type. A value that is not an IPropertyFactory is passed as null.
        /// </summary>
        private void AssignTableReference(CommandItem state)
        {
            ((TableSelectionControllerBase)GetGridDataViewForType9())?.CreateAndAddProperty(state.GetCurrentValue() as IPropertyFactory);
        }
        private void ClearTableReference(CommandItem state)
        {
            ((TableSelectionControllerBase)GetGridDataViewForType9())?.ReplaceSelectedPropertyType();
        }
        private object GetChangeToTablePropertyItems(CommandItem state)
        {
            // The change-to menus are cached in their own fields and carry ChangeToTableProperty
            // instead of AddTableProperty.
            if (changeToTablePropertyItems == null)
            {
                changeToTablePropertyItems = new List<IMenuItem>();
                this.AddCompositeReferencePropertyTypes(changeToTablePropertyItems, DorvetecCommand.ChangeToTableProperty);
            }
            return changeToTablePropertyItems;
        }
        private object GetChangeToTablePropertyItemsAlt(CommandItem state)
        {
            if (changeToTablePropertyItemsAlt == null)
            {
                changeToTablePropertyItemsAlt = new List<IMenuItem>();
                this.AddRowReferencePropertyTypes(changeToTablePropertyItemsAlt, DorvetecCommand.ChangeToTableProperty);
            }
            return changeToTablePropertyItemsAlt;
        }
        private object GetChangeToTablePropertyItemsOther(CommandItem state)
        {
            // bufferedActions caches the object-reference types of the change-to menu.
            if (bufferedActions == null)
            {
                bufferedActions = new List<IMenuItem>();
                this.AddScenarioPropertyTypes(bufferedActions, DorvetecCommand.ChangeToTableProperty);
            }
            return bufferedActions;
        }
        private void SetChangeToTableEnabled(CommandItem state)
        {
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem() != null);
            }
            if (state.IsEnabled())
            {
                // Unlike the property commands, this one requires a selected state.
                state.SetEnabled(((TableSelectionControllerBase)this.GetModelViewContainer().TablesView).SelectedState != null);
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem().IsOwnedBy(this.GetModelViewContainer().TablesView.SelectionContext));
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(ActiveRun?.IsInstancesObjectContext() == false);
            }
            state.SetAvailable(state.IsEnabled());
        }
        private void ApplyChangeToTable(CommandItem state)
        {
            // Values from the state menu are IDataItemFactory and are used as they are. Any other
            // value is taken as an element definition and wrapped in an ObjectCreationRequest, or
            // passed as null if it is not an ElementDefinitionBase.
            IDataItemFactory newItem = state.GetCurrentValue() as IDataItemFactory;
            if (newItem == null)
            {
                newItem = new ObjectCreationRequest(state.GetCurrentValue() as ElementDefinitionBase, ActiveRun?.GetFacilityModel());
            }
            ((TableSelectionControllerBase)GetGridDataViewForType9())?.CreateAndAddDataItem(newItem);
        }
        private object GetChangeToTableStateItems(CommandItem state)
        {
            // The three change-to menus all carry ChangeToTableState, differing only in the kind
            // of value their items hold.
            return this.BuildStateTypeItems(DorvetecCommand.ChangeToTableState);
        }
        private object GetChangeToTableElementItems(CommandItem state)
        {
            return this.BuildElementTypeItems(DorvetecCommand.ChangeToTableState);
        }
        private object GetChangeToTableObjectItems(CommandItem state)
        {
            return this.BuildObjectAndLinkItems(DorvetecCommand.ChangeToTableState);
        }
        /// <summary>
        /// Uses a DefaultCreationRequest instead of a value from a menu.
        /// </summary>
        private void ChangeToNewTableState(CommandItem state)
        {
            ((TableSelectionControllerBase)GetGridDataViewForType9())?.CreateAndAddDataItem(new DefaultCreationRequest());
        }
        private void ExecuteTableAction(CommandItem state)
        {
            if (GetGridDataViewForType9() != null)
            {
                // Runs the view's table action when that view exists.
                GetGridDataViewForType9().RunTableAction();
            }
        }
        private void SetTablePropertyState(CommandItem state)
        {
            // The value is reset to false first, so every path that does not set it explicitly
            // reports false.
            state.SetCurrentValue(false);
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                state.SetEnabled(GetGridDataViewForType9().GetSelectedItem() != null);
                if (state.IsEnabled())
                {
                    if (GetGridDataViewForType9().SelectedProperty != null)
                    {
                        // With a property selected, the value tells whether the table's scope has
                        // that property, and the enabled flag is left as it was.
                        state.SetCurrentValue(GetGridDataViewForType9().GetSelectedItem().GetScopeContext().HasProperty(GetGridDataViewForType9().SelectedProperty));
                    }
                    else if (((TableSelectionControllerBase)GetGridDataViewForType9()).SelectedState != null)
                    {
                        // With a state selected, the command is disabled whenever the scope can
                        // add a row reference.
                        state.SetEnabled(!GetGridDataViewForType9().GetSelectedItem().GetScopeContext().CanAddRowReference());
                        if (state.IsEnabled())
                        {
                            // The engine must support table states, and ElementCollection must
                            // support the selected state.
                            state.SetEnabled(this.GetEngine().SupportsTableStates() && ElementCollection.Supports(((TableSelectionControllerBase)GetGridDataViewForType9()).SelectedState));
                        }
                        if (state.IsEnabled())
                        {
                            StateVariable2 boundState = GetGridDataViewForType9().GetSelectedItem().GetScopeContext().GetBoundState();
                            // The table may bind at most one state. The command stays enabled only
                            // if none is bound or the selected state is the bound one. For
                            // example, with S1 bound, selecting S2 disables the command and the
                            // value stays false.
                            state.SetEnabled(boundState == null || (object)boundState == (object)((TableSelectionControllerBase)GetGridDataViewForType9()).SelectedState);
                        }
                        if (state.IsEnabled())
                        {
                            // The value becomes whether the scope can add a type property for the
                            // selected state.
                            state.SetCurrentValue(GetGridDataViewForType9().GetSelectedItem().GetScopeContext().CanAddTypeProperty(((TableSelectionControllerBase)GetGridDataViewForType9()).SelectedState));
                        }
                        else
                        {
                            state.SetCurrentValue(false);
                        }
                    }
                    else
                    {
                        // With neither a property nor a state selected, the command is disabled.
                        state.SetEnabled(false);
                    }
                }
                if (state.IsEnabled())
                {
                    // Finally the selected table must be owned by the tables view's selection
                    // context.
                    state.SetEnabled(GetGridDataViewForType9().GetSelectedItem().IsOwnedBy(this.GetModelViewContainer().TablesView.SelectionContext));
                }
            }
        }
        private void SetTableMoveEnabled(CommandItem state)
        {
            // Same chain as SetTableSelectionEnabled, but without setting the available flag.
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem() != null);
            }
            if (state.IsEnabled())
            {
                PropertyDefinition property = this.GetModelViewContainer().TablesView.SelectedProperty;
                state.SetEnabled(property != null && property.CanBeModified());
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem().IsOwnedBy(this.GetModelViewContainer().TablesView.SelectionContext));
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(ActiveRun?.IsInstancesObjectContext() == false);
            }
        }
        private void ExecuteTableMove(CommandItem state)
        {
            if (GetGridDataViewForType9() != null)
            {
                // Runs the view's table move when that view exists.
                GetGridDataViewForType9().RunTableMove();
            }
        }
        /// <summary>
        /// One update method serves both directions and picks the check by the command: left for
        /// MoveTablePropertyLeft, right for any other command.
        /// </summary>
        private void SetTableMoveLeftEnabled(CommandItem state)
        {
            SetCurrentItemEnabled(state);
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem() != null);
            }
            if (state.IsEnabled())
            {
                PropertyDefinition property = this.GetModelViewContainer().TablesView.SelectedProperty;
                state.SetEnabled(property != null && property.CanBeModified());
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(this.GetModelViewContainer().TablesView.GetSelectedItem().IsOwnedBy(this.GetModelViewContainer().TablesView.SelectionContext));
            }
            if (state.IsEnabled())
            {
                state.SetEnabled(ActiveRun?.IsInstancesObjectContext() == false);
            }
            if (state.IsEnabled())
            {
                if (state.GetCommand() == DorvetecCommand.MoveTablePropertyLeft)
                {
                    state.SetEnabled(GetGridDataViewForType9().CanMoveSelectedPropertyLeft());
                }
                else
                {
                    state.SetEnabled(GetGridDataViewForType9().CanMoveSelectedPropertyRight());
                }
            }
        }
        private void ExecuteTableMoveLeft(CommandItem state)
        {
            if (GetGridDataViewForType9() != null)
            {
                // The direction is chosen the same way as in SetTableMoveLeftEnabled, so any
                // command other than MoveTablePropertyLeft moves right.
                if (state.GetCommand() == DorvetecCommand.MoveTablePropertyLeft)
                {
                    GetGridDataViewForType9().MoveSelectedPropertyLeft();
                }
                else
                {
                    GetGridDataViewForType9().MoveSelectedPropertyRight();
                }
            }
        }

        /// <summary>Gathers the project's external libraries, one by one, into Libraries.</summary>
        /// <summary>
        /// Splits the object types of BuildObjectAndLinkItems as BuildDataTableMenuItems splits
        /// the schemas: an external library's object is offered unless its definition comes from
        /// the active model's own library, and the model's registry entries are offered only for
        /// those local definitions, so no definition is listed twice.
        /// </summary>
        private sealed class ExternalLibraryFilter
        {
            /// <summary>
            /// Must be set before either predicate runs, since both dereference it.
            /// BuildObjectAndLinkItems calls them only after confirming it is not null.
            /// </summary>
            public FacilityModel Model;

            /// <summary>
            /// Complement of IsReferenceCandidate for non-null definitions, using a reference
            /// comparison of libraries.
            /// </summary>
            internal bool IsExternalCandidate(FacilityModel definition)
            {
                return definition != null && (object)definition.GetLibrary() != (object)Model.GetLibrary();
            }

            /// <summary>
            /// Both predicates reject null definitions, so a definition with no value appears in
            /// neither group.
            /// </summary>
            internal bool IsReferenceCandidate(FacilityModel definition)
            {
                return definition != null && (object)definition.GetLibrary() == (object)Model.GetLibrary();
            }
        }

        private sealed class LibraryCollector
        {
            public List<ILibrary2> Libraries;

            internal void Add(ILibrary2 library)
            {
                // Appends without creating the list, so Libraries must already be assigned.
                Libraries.Add(library);
            }
        }

        /// <summary>Finds a schema item that already carries the external object's definition.</summary>
        private sealed class ObjectExistenceChecker
        {
            public IExternalObject ExternalObject;

            internal bool Matches(IMenuItem item)
            {
                // Both operands are typed object, so == compares references. A different
                // definition object that is equal by value does not match.
                return item.CommandParameter == (object)ExternalObject.ObjectDefinition;
            }
        }
    }

    /// <summary>
    /// One property type of the table's add and change-to menus: creates a property of that type,
    /// named by its base name made unique in the table's scope.
    /// </summary>
    internal sealed class PropertyTypeFactory : IPropertyFactory
    {
        /// <summary>
        /// The unique-name base and the constructor of the property definition, kept for every
        /// later Create.
        /// </summary>
        private readonly string baseName;
        private readonly Func<string, PropertyDefinition> creator;

        public PropertyTypeFactory(string baseName, Func<string, PropertyDefinition> creator)
        {
            this.baseName = baseName;
            this.creator = creator;
        }

        public PropertyDefinition Create(ElementCollection scope)
        {
            // The unique name is taken first and then given to the creator, so the lambda never
            // sees the raw base name.
            return creator(scope.GetUniqueName(baseName));
        }

        /// <summary>The same type as a property of a definition (a model), named uniquely among its names.</summary>
        public PropertyDefinition Create(PropertyGridContext definition)
        {
            // Same creator, but the name comes from the definition's two-argument GetUniqueName.
            return creator(definition.GetUniqueName(baseName, false));
        }
    }

    /// <summary>
    /// The table property the add command creates when no type is chosen: a column without a
    /// type of its own, the foreign key property (the type ReplaceSelectedPropertyType gives a
    /// column whose type is taken away).
    /// </summary>
    internal sealed class TablePropertyFactory : IPropertyFactory
    {
        public PropertyDefinition Create(ElementCollection scope)
        {
            // Named from the base "ForeignKeyProperty", made unique in the scope.
            // CreateTableReference uses this factory when the chosen value is not an
            // IPropertyFactory.
            return new ForeignKeyProperty(scope.GetUniqueName("ForeignKeyProperty"));
        }
    }
}
