/*
 * Command handlers for a project controller covering model elements, breakpoints, network
 * visibility, drawing layers, object lists, lookup tables and rate tables. Update handlers set a
 * CommandItem's enabled, visible, available and current value. Execute handlers act on whichever
 * view is active. Build handlers return the menu entries for a submenu. The view accessors compare
 * activeViewKey with the container's key for one view type and return null when another view is
 * showing, which makes most execute handlers do nothing there. Model edits go through the
 * project's UndoStack, and multi-step edits run inside BeginBatch so a single undo reverses all of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddInRegistry;
using AgentPopulations;
using AgentStatistics;
using App.Adapters2;
using App.Collections;
using App.Commands;
using App.Definitions;
using App.Drawing;
using App.EditHelpers;
using App.Edits;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.ListViews;
using App.Memory;
using App.Properties;
using App.ResourceLocations;
using App.ResourceLogs;
using App.Storage;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Editing;
using PropertyGrid;
using Resources;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using ValueProviders;
using App.Support2;
using NodeListElement = App.Facility.NodeListObject;
using ObjectListElement = App.Facility.ObjectListObject;
using TransporterListElement = App.Facility.TransporterListObject;
using IResourceFile = Publishing.IResourceFile;
using ChangeKind = AgentPopulations.ChangeKind;

namespace Commands
{
    internal sealed partial class ProjectController : IDisposable
    {
        /// <summary>
        /// Raw numbers cast to ModelViewType. The accessors and IsModelViewActive use them to pick
        /// a view, so changing one retargets every command that relies on it.
        /// </summary>
        private const ModelViewType ElementsViewType = (ModelViewType)23;
        private const ModelViewType ListsViewType = (ModelViewType)7;
        private const ModelViewType LookupTablesViewType = (ModelViewType)12;
        private const ModelViewType RateTablesViewType = (ModelViewType)13;
        /// <summary>
        /// The two network view modes. The update handlers compare GetViewNetworksMode against them
        /// to check a menu entry, and the set handlers pass them to SetViewNetworksMode.
        /// </summary>
        private const ViewNetworksMode ViewAllNetworks = (ViewNetworksMode)0;
        private const ViewNetworksMode ViewSelectedNetworks = (ViewNetworksMode)1;

        /// <summary>
        /// Clears a breakpoint through the undo stack, so the clear can be undone. An object with
        /// no Breakpoint is left alone, and a null argument throws on the property read.
        /// </summary>
        internal void HandleBreakpoint(IBreakpointable breakpointable)
        {
            if (breakpointable.Breakpoint != null)
            {
                GetProjectContext().UndoStack.Execute((IUndoableAction)new ClearBreakpointCommand(breakpointable));
            }
        }

        /// <summary>
        /// Needs an active run with at least one binding item. All clears go into one batch, so a
        /// single undo restores every breakpoint.
        /// </summary>
        internal void ProcessBreakpointsInReverse()
        {
            if (ActiveRun != null && ActiveRun.GetBindingItems().Count > 0)
            {
                using (GetProjectContext().UndoStack.BeginBatch((Func<IDisposable>)null, (string)null))
                {
                    // The explicit type argument binds to LINQ's Enumerable.Reverse, which buffers
                    // the whole sequence before it yields. The loop therefore walks a snapshot
                    // taken before the first clear runs.
                    foreach (Breakpoint breakpoint in ActiveRun.GetBindingItems().Reverse<Breakpoint>())
                    {
                        HandleBreakpoint(breakpoint.Manager);
                    }
                }
            }
        }

        /// <summary>
        /// Starts disabled, hidden and unchecked, then turns on only when breakpoint targets exist.
        /// The current value is tri-state: true or false when every target agrees, and null when
        /// they differ. For example, two targets with only one active breakpoint give
        /// hasCommonValue false and a null value.
        /// </summary>
        private void UpdateStateFlags(CommandItem command)
        {
            command.SetEnabled(false);
            command.SetVisible(false);
            command.SetCurrentValue(false);
            if (HasBreakpointTargets())
            {
                command.SetEnabled(true);
                command.SetVisible(true);
                bool hasCommonValue;
                bool commonValue = CommonValueFinder.GetCommonValue<bool, IBreakpointable>(GetBreakpointTargets(), DelegateCache.Instance.HasActiveBreakpoint, false, out hasCommonValue);
                if (hasCommonValue)
                {
                    command.SetCurrentValue(commonValue);
                }
                else
                {
                    command.SetCurrentValue(null);
                }
            }
            // The facility description is set first and then overwritten whenever a process view
            // is active, so the process text wins in that case.
            command.SetLongDescription(LocalizedStrings.BreakpointSetFacilityLongDescription());
            if (GetActiveProcessView() != null)
            {
                command.SetLongDescription(LocalizedStrings.BreakpointSetProcessLongDescription());
            }
        }

        /// <summary>
        /// Returns null when there is no model view container, thanks to the null-conditional
        /// access.
        /// </summary>
        public ContainerItemsSynchronizer PrimaryDataContext()
        {
            return GetModelViewContainer()?.ItemsSynchronizer;
        }

        public SelectionSynchronizer SecondaryDataContext()
        {
            return GetModelViewContainer()?.SelectionSynchronizer;
        }

        /// <summary>
        /// Delegates to the host field. A null host would throw here.
        /// </summary>
        private IResourceFile GetResource(string name)
        {
            return host.CreateResourceFor(name);
        }

        /// <summary>
        /// Enabled only when there is an active link. An engine that disallows editing then hides,
        /// unsets and disables the command whatever the link state.
        /// </summary>
        private void UpdateSelectionState2(CommandItem command)
        {
            command.SetEnabled(false);
            if (GetActiveLink() != null)
            {
                command.SetEnabled(true);
            }
            command.SetAvailable(true);
            command.SetVisible(true);
            if (!GetEngine().AllowsEditing())
            {
                command.SetVisible(false);
                command.SetAvailable(false);
                command.SetEnabled(false);
            }
        }

        /// <summary>
        /// Returns true when the run ends up unlocked. An already unlocked run returns true with no
        /// prompt, and a null run returns false. For a locked run, the user is prompted only if a
        /// host exists and the idle indicator is not already held. The prompt runs while the scope
        /// holds the indicator, so a nested call during the prompt skips prompting.
        /// </summary>
        public bool TryPromptForName(ExperimentRunner run)
        {
            bool flag = true;
            if (run != null)
            {
                if (run.IsLocked2())
                {
                    if (host != null && !idleIndicator.IsHeld())
                    {
                        using (UpdateLock.UpdateScope scope = idleIndicator.Acquire())
                        {
                            string enteredText = host.PromptForString(LocalizedStrings.UnlockModelPromptTitle(), LocalizedStrings.UnlockModelPromptText(), string.Empty, null);
                            // A null result means the user cancelled, so no error is shown. Only
                            // text that TryRename rejects reports the error.
                            if (enteredText != null && !run.TryRename(enteredText))
                            {
                                host.NotifyError(LocalizedStrings.WrongPasswordError(), false);
                            }
                        }
                    }
                    // The result is re-read from the run's lock state instead of relying on
                    // TryRename's return value.
                    flag = run.IsLocked2();
                }
                else
                {
                    flag = false;
                }
            }
            return !flag;
        }

        /// <summary>
        /// True when the facility model's pending path is not null, empty or whitespace. A null run
        /// throws.
        /// </summary>
        public bool HasNonEmptyName(ExperimentRunner run)
        {
            if (!string.IsNullOrWhiteSpace(run.GetFacilityModel().GetPendingPath()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enabled only while the elements view is active. AddNeuralNetwork has the further
        /// condition that NeuralTrainerConstants.EnableTraining is set; otherwise it falls through
        /// to disabled.
        /// </summary>
        private void UpdateViewModeFlag(CommandItem command)
        {
            if (IsModelViewActive(ElementsViewType))
            {
                if (command.GetCommand() != DorvetecCommand.AddNeuralNetwork || NeuralTrainerConstants.EnableTraining)
                {
                    command.SetEnabled(true);
                    return;
                }
            }
            command.SetEnabled(false);
        }

        /// <summary>
        /// Enabled comes from the view check and available from the engine capability, set
        /// independently. A command can therefore be enabled yet unavailable.
        /// </summary>
        private void UpdateVisibleCount(CommandItem command)
        {
            UpdateViewModeFlag(command);
            command.SetAvailable(GetEngine().SupportsAdvancedElements());
        }

        private void UpdateAvailableCount(CommandItem command)
        {
            UpdateViewModeFlag(command);
            command.SetAvailable(GetEngine().SupportsPeriodicStatistics());
        }

        /// <summary>
        /// Returns the elements view only when the active key equals the container's key for
        /// ElementsViewType. Callers invoke it once to test and again to use the result, assuming
        /// the view does not change in between.
        /// </summary>
        private ElementsView ModelViewAccessor()
        {
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == ((EnumSelectorBase<ModelViewType>)GetModelViewContainer()).GetViewKey(ElementsViewType))
            {
                return GetModelViewContainer()?.ElementsView;
            }
            return null;
        }

        /// <summary>
        /// Each Apply handler from here to ApplyAIP fetches the definition for one element type
        /// with GetDefinition and hands it to ExecuteCommand, which adds it only while the elements
        /// view is active.
        /// </summary>
        private void ApplyAIh(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<BatchLogicDefinition>(GetServices()));
        }

        private void ApplyAIt(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<MonitorDefinition>(GetServices()));
        }

        private void ApplyAIz(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<OutputStatisticDefinition>(GetServices()));
        }

        private void ApplyAif(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<StateStatisticDefinition>(GetServices()));
        }

        private void ApplyAil(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<TallyStatisticDefinition>(GetServices()));
        }

        /// <summary>
        /// The only Apply handler with a guard: it does nothing unless the engine supports periodic
        /// statistics, the same check UpdateAvailableCount uses for availability.
        /// </summary>
        private void ApplyAic(CommandItem command)
        {
            if (GetEngine().SupportsPeriodicStatistics())
            {
                ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<PeriodicStatisticDefinition>(GetServices()));
            }
        }

        private void ApplyAio(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<TimerElement>(GetServices()));
        }

        private void ApplyAIG(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<ActivityDefinition>(GetServices()));
        }

        private void ApplyAIS(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<MaterialElement>(GetServices()));
        }

        private void ApplyAIq(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<InventoryElement2>(GetServices()));
        }

        private void ApplyAiH(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<StorageAreaElement>(GetServices()));
        }

        private void ApplyAii(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<StorageBinElement>(GetServices()));
        }

        private void ApplyAIJ(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<BillOfMaterialsDefinition>(GetServices()));
        }

        private void ApplyAIk(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<BillOfMaterialsGroupDefinition>(GetServices()));
        }

        private void ApplyAJu(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<StationDefinition>(GetServices()));
        }

        private void ApplyAIY(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<SeizeDefinition>(GetServices()));
        }

        private void ApplyAJA(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<FailureDefinition>(GetServices()));
        }

        private void ApplyAiE(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<RoutingGroupDefinition>(GetServices()));
        }

        private void ApplyAIV(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<NetworkElementDefinition>(GetServices()));
        }

        private void ApplyAiK(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<StorageDefinition>(GetServices()));
        }

        private void ApplyAit(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<CostCenterDefinition>(GetServices()));
        }

        private void ApplyAiS(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<ContainerDefinition>(GetServices()));
        }

        private void ApplyAJq(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<RegulatorDefinition>(GetServices()));
        }

        private void ApplyAiN(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<TaskSequenceDefinition>(GetServices()));
        }

        private void ApplyAIM(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<ChangeoverLogicDefinition>(GetServices()));
        }

        private void ApplyAIn(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<ConstraintLogicDefinition>(GetServices()));
        }

        /// <summary>
        /// This handler does not consult NeuralTrainerConstants.EnableTraining itself; that check
        /// lives in UpdateViewModeFlag.
        /// </summary>
        private void ApplyAIw(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<NeuralNetworkDefinition>(GetServices()));
        }

        private void ApplyAiB(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<PathPlannerDefinition>(GetServices()));
        }

        private void ApplyAIP(CommandItem command)
        {
            ExecuteCommand((ElementDefinitionBase)ElementDefinitionBase.GetDefinition<CounterElement>(GetServices()));
        }

        /// <summary>
        /// Opens a batch update scope and adds the definition to the elements view. When that view
        /// is not active, the scope opens and closes with nothing added.
        /// </summary>
        private void ExecuteCommand(ElementDefinitionBase definition)
        {
            using (BeginBatchUpdate())
            {
                if (ModelViewAccessor() != null)
                {
                    ModelViewAccessor().AddElement(definition);
                }
            }
        }

        /// <summary>
        /// Returns null, meaning no submenu, when the elements view is inactive or the registry is
        /// null or empty. Otherwise each stored definition becomes one AddUserDefinedElement entry.
        /// That entry carries a new UserElementDefinition as its value, which the executing handler
        /// later reads back through GetCurrentValue.
        /// </summary>
        private object BuildUserDefinedElementItems(CommandItem command)
        {
            IDefinitionRegistry registry = UserElementDefinition.GetStoredDefinition(GetServices());
            if (IsModelViewActive(ElementsViewType) && registry != null && registry.Count > 0)
            {
                List<IMenuItem> items = new List<IMenuItem>();
                for (int index = 0; index < registry.Count; index++)
                {
                    ElementDefinitionInfo info = registry[index];
                    items.Add((IMenuItem)new CommandMenuItem(info.Definition.Name, DorvetecCommand.AddUserDefinedElement, (object)new UserElementDefinition(info, GetServices()), info.Definition.Description, info.Definition.Icon));
                }
                return items;
            }
            return null;
        }

        /// <summary>
        /// The current value is the UserElementDefinition attached by BuildUserDefinedElementItems.
        /// A value of another type makes the cast throw. Its DefaultDefinition is what gets added.
        /// </summary>
        private void OpenDefaultDefinition(CommandItem command)
        {
            UserElementDefinition definition = ((UserElementDefinition)command.GetCurrentValue()).DefaultDefinition as UserElementDefinition;
            ExecuteCommand((ElementDefinitionBase)definition);
        }

        /// <summary>
        /// Deletes the elements view's selected element. Outside that view this does nothing.
        /// </summary>
        private void ExecuteCurrent(CommandItem command)
        {
            if (ModelViewAccessor() != null)
            {
                ModelViewAccessor().DeleteSelectedElement();
            }
        }

        /// <summary>
        /// Enabled only when the elements view is active and reports that its selected element can
        /// be deleted.
        /// </summary>
        private void UpdateHasItemsState(CommandItem command)
        {
            GetSelectedGridObject();
            command.SetEnabled(ModelViewAccessor() != null && ModelViewAccessor().CanDeleteSelectedElement());
        }

        /// <summary>
        /// Starts an in-place rename in the elements view's grid. Outside that view this does
        /// nothing.
        /// </summary>
        private void BeginRenameCurrentItem(CommandItem command)
        {
            if (ModelViewAccessor() != null)
            {
                ModelViewAccessor().GetItemsGrid().BeginRenameItemInPlace();
            }
        }

        /// <summary>
        /// Enabled only when the elements view is active and reports a selection it owns.
        /// </summary>
        private void UpdateIsEnabledState(CommandItem command)
        {
            GetSelectedGridObject();
            command.SetEnabled(ModelViewAccessor() != null && ModelViewAccessor().HasOwnedSelection());
        }

        /// <summary>
        /// Enabled whenever resolved view content exists, whatever its state.
        /// </summary>
        private void UpdateHasSelectionState(CommandItem command)
        {
            command.SetEnabled(ResolvedViewContent != null);
        }

        /// <summary>
        /// Builds one checkable entry for each network instance in the active run's facility that
        /// is not a links reference. An entry is checked when the object view already shows that
        /// network. The view is used without a null check, so this depends on the content having
        /// resolved.
        /// </summary>
        private object BuildNetworkViewItems(CommandItem command)
        {
            ObjectView view = ResolvedViewContent?.GetObjectView();
            List<IMenuItem> items = new List<IMenuItem>();
            foreach (Element element in ActiveRun.GetFacilityModel().Elements3)
            {
                NetworkElementInstance network = element as NetworkElementInstance;
                if (network != null && !network.IsLinksReference())
                {
                    bool shown = view.HasView(network);
                    // The network itself is the entry's value, which ToggleNetworkViewItem reads
                    // back.
                    items.Add((IMenuItem)new CommandMenuItem(network.InstanceName, DorvetecCommand.SetNetworkViewState, (object)network, shown, network.Description, false));
                }
            }
            return items;
        }

        /// <summary>
        /// Flips whether the chosen network is shown: it removes the network when present and adds
        /// it when absent. A value that is not a network instance does nothing.
        /// </summary>
        private void ToggleNetworkViewItem(CommandItem command)
        {
            NetworkElementInstance network = command.GetCurrentValue() as NetworkElementInstance;
            if (network != null)
            {
                ObjectView view = ResolvedViewContent?.GetObjectView();
                if (view.HasView(network))
                {
                    view.RemoveView(network);
                }
                else
                {
                    view.AddView(network);
                }
            }
        }

        /// <summary>
        /// Has an empty body, so any command routed here changes nothing.
        /// </summary>
        private void DoNothing(CommandItem command)
        {
        }

        /// <summary>
        /// The entry is checked when the object view is in the all-networks mode. The mode is read
        /// only after the enabled check has confirmed the view content exists.
        /// </summary>
        private void UpdateViewNetworksModeAll(CommandItem command)
        {
            command.SetEnabled(ResolvedViewContent != null);
            if (command.IsEnabled())
            {
                command.SetCurrentValue(ResolvedViewContent.GetObjectView().GetViewNetworksMode() == ViewAllNetworks);
            }
        }

        /// <summary>
        /// Needs an active run as well as view content, while the matching update handler checks
        /// only the content.
        /// </summary>
        private void SetViewNetworksModeAll(CommandItem command)
        {
            if (ActiveRun != null && ResolvedViewContent != null)
            {
                ResolvedViewContent.GetObjectView().SetViewNetworksMode(ViewAllNetworks);
            }
        }

        /// <summary>
        /// The counterpart of the all-networks handler: the entry is checked when the mode equals
        /// ViewSelectedNetworks.
        /// </summary>
        private void UpdateViewNetworksModeOther(CommandItem command)
        {
            command.SetEnabled(ResolvedViewContent != null);
            if (command.IsEnabled())
            {
                command.SetCurrentValue(ResolvedViewContent.GetObjectView().GetViewNetworksMode() == ViewSelectedNetworks);
            }
        }

        private void SetViewNetworksModeOther(CommandItem command)
        {
            if (ActiveRun != null && ResolvedViewContent != null)
            {
                ResolvedViewContent.GetObjectView().SetViewNetworksMode(ViewSelectedNetworks);
            }
        }

        /// <summary>
        /// Prefers the active link as a scene view and falls back to PrimaryViewTarget. The result
        /// is null when both are null.
        /// </summary>
        private SceneView ActiveViewContext()
        {
            return (SceneView)GetActiveLink() ?? PrimaryViewTarget;
        }

        /// <summary>
        /// Applies the layer gate first. If that leaves the command enabled, an engine without
        /// layer editing then makes it unavailable and disabled. If the command is already
        /// disabled, the editing check is skipped and availability stays as the gate set it.
        /// </summary>
        private void UpdateDependentState(CommandItem command)
        {
            UpdateEnabledStateChecked(command);
            if (command.IsEnabled() && !GetEngine().AllowsLayerEditing())
            {
                command.SetAvailable(false);
                command.SetEnabled(false);
            }
        }

        /// <summary>
        /// The base layer gate. An engine without layers makes the command unavailable and
        /// disabled; otherwise it is enabled exactly when a scene view context exists.
        /// </summary>
        private void UpdateEnabledStateChecked(CommandItem command)
        {
            command.SetAvailable(true);
            if (!GetEngine().AllowsLayers())
            {
                command.SetAvailable(false);
                command.SetEnabled(false);
            }
            else
            {
                command.SetEnabled(ActiveViewContext() != null);
            }
        }

        private void RefreshDependentState(CommandItem command)
        {
            UpdateDependentState(command);
        }

        /// <summary>
        /// Re-runs the update logic before acting, so the execute path enforces the same conditions
        /// as the menu. An enabled result guarantees a non-null view context for RenameLayer.
        /// </summary>
        private void CompleteCurrentAction(CommandItem command)
        {
            RefreshDependentState(command);
            if (!command.IsEnabled())
            {
                return;
            }
            ActiveViewContext().RenameLayer();
        }

        /// <summary>
        /// Adds a further condition to the editing gate: the project must have an active layer
        /// name.
        /// </summary>
        private void UpdateHasValueState(CommandItem command)
        {
            UpdateDependentState(command);
            if (!command.IsEnabled())
            {
                return;
            }
            command.SetEnabled(ActiveViewContext().GetProject().GetActiveLayerName() != null);
        }

        /// <summary>
        /// The gate is checked against ActiveViewContext, but the layer is added through
        /// GetActiveView.
        /// </summary>
        private void ExecuteAl(CommandItem command)
        {
            UpdateHasValueState(command);
            if (!command.IsEnabled())
            {
                return;
            }
            GetActiveView().AddLayer();
        }

        /// <summary>
        /// The same checks as UpdateHasValueState, used as the gate for deleting a layer.
        /// </summary>
        private void UpdateHasValueOnly(CommandItem command)
        {
            UpdateDependentState(command);
            if (!command.IsEnabled())
            {
                return;
            }
            command.SetEnabled(ActiveViewContext().GetProject().GetActiveLayerName() != null);
        }

        /// <summary>
        /// Deletes through GetActiveView after the gate passes against ActiveViewContext.
        /// </summary>
        private void ExecuteAM(CommandItem command)
        {
            UpdateHasValueOnly(command);
            if (!command.IsEnabled())
            {
                return;
            }
            GetActiveView().DeleteLayer();
        }

        /// <summary>
        /// Shows the active layer's name. It falls back to "[Default]" when layers are off, there
        /// is no view, the active layer cannot change, or the name is null or empty. For example,
        /// an empty name has Length 0, so the display reads "[Default]".
        /// </summary>
        private void UpdateDisplayName(CommandItem command)
        {
            UpdateEnabledStateChecked(command);
            if (command.IsEnabled())
            {
                SceneView view = ActiveViewContext();
                command.SetEnabled(view.GetProject().CanChangeActiveLayer());
                if (command.IsEnabled())
                {
                    string layerName = view.GetProject().GetActiveLayerName();
                    if (layerName?.Length > 0)
                    {
                        command.SetCurrentValue(layerName);
                        return;
                    }
                }
            }
            command.SetCurrentValue("[Default]");
        }

        /// <summary>
        /// Returns early only when a view context exists and reports that the active layer cannot
        /// change. The chosen name, including "[Default]" from the list, is then passed to
        /// ChangeDefaultView.
        /// </summary>
        private void SetCurrentName(CommandItem command)
        {
            if (ActiveViewContext()?.GetProject().CanChangeActiveLayer() == false)
            {
                return;
            }
            string name = command.GetCurrentValue() as string;
            ActiveViewContext().ChangeDefaultView(name);
        }

        /// <summary>
        /// Returns null when there is no view context. Otherwise the layer names are ordered by the
        /// PassThroughName key and "[Default]" is inserted at index 0, so it stays first whatever
        /// the sort does.
        /// </summary>
        private object BuildSortedNameList(CommandItem command)
        {
            ChangeKind layers = ActiveViewContext()?.GetProject();
            if (layers == null)
            {
                return null;
            }
            List<string> names = layers.GetLayerNames().OrderBy(DelegateCache.Instance.PassThroughName).ToList();
            names.Insert(0, "[Default]");
            return names;
        }

        /// <summary>
        /// Drives the visibility checkbox. It uses only the layer gate, not the editing gate, so
        /// visibility can be toggled where editing is disallowed. With no active layer, the command
        /// is disabled and shown as checked.
        /// </summary>
        private void UpdateFlagFromValue(CommandItem command)
        {
            UpdateEnabledStateChecked(command);
            if (!command.IsEnabled())
            {
                return;
            }
            ChangeKind layers = ActiveViewContext().GetProject();
            command.SetEnabled(layers.GetActiveLayerName() != null);
            if (!command.IsEnabled())
            {
                command.SetCurrentValue(true);
                return;
            }
            bool flag;
            // The boolean return of TryGetLayerVisible is not examined; the displayed value is
            // whatever the out parameter receives.
            layers.TryGetLayerVisible(layers.GetActiveLayerName(), out flag);
            command.SetCurrentValue(flag);
        }

        /// <summary>
        /// Toggles visibility on the current view context and does nothing when there is none.
        /// </summary>
        private void ClearCurrent(CommandItem command)
        {
            ActiveViewContext()?.ToggleLayerVisibility();
        }

        /// <summary>
        /// Drives the lock checkbox. Unlike the visibility handler, it needs the editing gate. With
        /// no active layer, the command is disabled and shown as unchecked.
        /// </summary>
        private void UpdateFlagFromValueInverse(CommandItem command)
        {
            UpdateDependentState(command);
            if (!command.IsEnabled())
            {
                return;
            }
            ChangeKind layers = ActiveViewContext().GetProject();
            command.SetEnabled(layers.GetActiveLayerName() != null);
            if (!command.IsEnabled())
            {
                command.SetCurrentValue(false);
                return;
            }
            bool flag;
            layers.TryGetLayerLocked(layers.GetActiveLayerName(), out flag);
            command.SetCurrentValue(flag);
        }

        /// <summary>
        /// Toggles the lock on the current view context and does nothing when there is none.
        /// </summary>
        private void CommitCurrent(CommandItem command)
        {
            ActiveViewContext()?.ToggleLayerLock();
        }

        /// <summary>
        /// Enabled and visible together, only when layer editing is allowed and the project
        /// selection holds at least one object. The short-circuit skips the view lookup when
        /// editing is off.
        /// </summary>
        private void UpdateHasCountState(CommandItem command)
        {
            bool flag = GetEngine().AllowsLayerEditing() && ((ActiveViewContext() != null) ? (ActiveViewContext().GetProject().GetSelection().GetCount() > 0) : false);
            command.SetEnabled(flag);
            command.SetVisible(flag);
        }

        /// <summary>
        /// Returns null when the project selection is empty. Otherwise the menu is "[Default]"
        /// first, then the layer names sorted by the PassThroughTitle key, a separator (the
        /// parameterless item), and finally a create-new entry with a null value that routes to a
        /// different command.
        /// </summary>
        private object BuildLayerItems(CommandItem command)
        {
            ChangeKind layers = ActiveViewContext()?.GetProject();
            if (layers?.GetSelection().GetCount() == 0)
            {
                return null;
            }
            List<IMenuItem> items = new List<IMenuItem>();
            // The value is the literal "[Default]", so SetCurrentLayerName receives that string
            // and not null.
            items.Add((IMenuItem)new CommandMenuItem("[Default]", DorvetecCommand.MoveSelectedObjectsToSpecificLayer, (object)"[Default]"));
            foreach (string name in layers.GetLayerNames().OrderBy(DelegateCache.Instance.PassThroughTitle))
            {
                items.Add((IMenuItem)new CommandMenuItem(name, DorvetecCommand.MoveSelectedObjectsToSpecificLayer, (object)name));
            }
            items.Add((IMenuItem)new CommandMenuItem());
            items.Add((IMenuItem)new CommandMenuItem(LocalizedStrings.CreateNewLayerMenuItem(), DorvetecCommand.MoveSelectedObjectsToNewLayer, (object)null));
            return items;
        }

        /// <summary>
        /// Three gates in sequence: layer editing, a non-empty selection, and an active layer that
        /// can change. Each later check runs only if the earlier ones left the command enabled.
        /// </summary>
        private void UpdateCountAndCheck(CommandItem command)
        {
            UpdateDependentState(command);
            if (command.IsEnabled())
            {
                command.SetEnabled((ActiveViewContext().GetProject().GetSelection().GetCount() > 0));
            }
            if (command.IsEnabled())
            {
                command.SetEnabled(ActiveViewContext().GetProject().CanChangeActiveLayer());
            }
        }

        /// <summary>
        /// Repeats the update gate before moving anything. A null value falls back to the active
        /// layer name, and then to "[Default]". For example, null with active layer "Walls" moves
        /// the selection to "Walls", and null with no active layer moves it to "[Default]".
        /// </summary>
        private void SetCurrentLayerName(CommandItem command)
        {
            UpdateDependentState(command);
            if (!command.IsEnabled())
            {
                return;
            }
            string layerName = command.GetCurrentValue() as string;
            if (layerName == null)
            {
                layerName = (ActiveViewContext().GetProject().GetActiveLayerName() ?? "[Default]");
            }
            ActiveViewContext().MoveSelectedToLayer(layerName);
        }

        /// <summary>
        /// Editing gate plus a non-empty selection, without the can-change check used by
        /// UpdateCountAndCheck.
        /// </summary>
        private void UpdateCountState(CommandItem command)
        {
            UpdateDependentState(command);
            if (command.IsEnabled())
            {
                command.SetEnabled((ActiveViewContext().GetProject().GetSelection().GetCount() > 0));
            }
        }

        /// <summary>
        /// Re-checks the editing gate only, then moves all objects, with no selection requirement.
        /// </summary>
        private void ExecuteAn(CommandItem command)
        {
            UpdateDependentState(command);
            if (!command.IsEnabled())
            {
                return;
            }
            ActiveViewContext().MoveAllObjectsToLayer();
        }

        /// <summary>
        /// Returns the lists view only while the active key matches ListsViewType; otherwise it
        /// returns null.
        /// </summary>
        private ListsView ActiveLayerCollection()
        {
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == ((EnumSelectorBase<ModelViewType>)GetModelViewContainer()).GetViewKey(ListsViewType))
            {
                return GetModelViewContainer()?.ListsView;
            }
            return null;
        }

        private void UpdateIsLayerMode(CommandItem command)
        {
            command.SetEnabled(IsModelViewActive(ListsViewType));
        }

        /// <summary>
        /// These four handlers differ only in the factory delegate from DelegateCache that they
        /// pass to ExecuteLayerAction.
        /// </summary>
        private void SetLayerListAll(CommandItem command)
        {
            ExecuteLayerAction(DelegateCache.Instance.CreateDefaultUnitExpression);
        }

        private void SetLayerListByName(CommandItem command)
        {
            ExecuteLayerAction(DelegateCache.Instance.CreateDefaultExpression);
        }

        private void SetLayerListFiltered(CommandItem command)
        {
            ExecuteLayerAction(DelegateCache.Instance.CreateDefaultTypedExpression);
        }

        private void SetLayerListByCount(CommandItem command)
        {
            ExecuteLayerAction(DelegateCache.Instance.CreateDefaultValueExpression);
        }

        /// <summary>
        /// Adds an item built by the factory to the lists view. Nothing happens when the lists view
        /// is not active.
        /// </summary>
        private void ExecuteLayerAction(ListsView.ItemFactory factory)
        {
            if (ActiveLayerCollection() != null)
            {
                ActiveLayerCollection().AddFromFactory(factory);
            }
        }

        /// <summary>
        /// Removes the lists view's selection. Outside that view this does nothing.
        /// </summary>
        private void InvokeLayerAction(CommandItem command)
        {
            if (ActiveLayerCollection() != null)
            {
                ActiveLayerCollection().RemoveSelected();
            }
        }

        /// <summary>
        /// Enabled only when the selected grid object is a ListDefinition whose Parent is the lists
        /// view's SelectionContext. Lists belonging elsewhere leave the command disabled.
        /// </summary>
        private void UpdateLayerSelected(CommandItem command)
        {
            UpdateIsLayerMode(command);
            if (command.IsEnabled())
            {
                IGridObject selected = GetSelectedGridObject();
                command.SetEnabled((IsModelViewActive(ListsViewType) && ActiveLayerCollection() != null && selected != null && selected is ListDefinition && ((ListDefinition)selected).Parent == ActiveLayerCollection().SelectionContext));
            }
        }

        /// <summary>
        /// Starts an in-place rename in the lists view's grid. Outside that view this does nothing.
        /// </summary>
        private void BeginRenameLayer(CommandItem command)
        {
            if (ActiveLayerCollection() != null)
            {
                ActiveLayerCollection().GetItemsGrid().BeginRenameItemInPlace();
            }
        }

        /// <summary>
        /// Both available and enabled only when at least one selected object passes the
        /// IsLinkedInstance predicate; otherwise the command is hidden as well as disabled.
        /// </summary>
        private void UpdateNodeListState(CommandItem command)
        {
            command.SetAvailable(false);
            command.SetEnabled(false);
            if (GetActiveLink() != null && SequenceHelper.Exists<AttachedObjectType>(GetActiveLink().GetSelectedObjects(), DelegateCache.Instance.IsLinkedInstance))
            {
                command.SetAvailable(true);
                command.SetEnabled(true);
            }
        }

        /// <summary>
        /// One entry per node list in the facility, each carrying its list as the value. The
        /// separator is added only when at least one list exists, so the menu never opens with a
        /// separator. The create-new entry is always last. Needs a non-null active link whose host
        /// is an ObjectHost.
        /// </summary>
        private object BuildNodeListItems(CommandItem command)
        {
            List<IMenuItem> items = new List<IMenuItem>();
            foreach (NodeListElement nodeList in ((ObjectHost)GetActiveLink().GetObjectHost()).GetFacility().GetAllElements().OfType<NodeListElement>())
            {
                items.Add((IMenuItem)new CommandMenuItem(nodeList.InstanceName, DorvetecCommand.AddToNodeList, (object)nodeList));
            }
            if (items.Count > 0)
            {
                items.Add((IMenuItem)new CommandMenuItem());
            }
            items.Add((IMenuItem)new CommandMenuItem(LocalizedStrings.CreateNewNodeListMenuItem(), DorvetecCommand.AddToCreatedNodeList, (object)null));
            return items;
        }

        /// <summary>
        /// Available whenever a link exists, but enabled only when some selected object passes
        /// IsLinkedInstanceFlag.
        /// </summary>
        private void UpdateNodeListEnabled(CommandItem command)
        {
            command.SetAvailable(false);
            command.SetEnabled(false);
            if (GetActiveLink() != null)
            {
                command.SetAvailable(true);
                if (SequenceHelper.Exists<AttachedObjectType>(GetActiveLink().GetSelectedObjects(), DelegateCache.Instance.IsLinkedInstanceFlag))
                {
                    command.SetEnabled(true);
                }
            }
        }

        /// <summary>
        /// Adds the name of each selected object that passes the predicate to the node list as a
        /// separate NamedEntryCommand inside one batch, so one undo removes them all. A null list
        /// does nothing, and a selection with no matches gives an empty batch.
        /// </summary>
        private void AddNodeListItems(NodeListElement nodeList)
        {
            if (nodeList != null)
            {
                using (GetProjectContext().UndoStack.BeginBatch((Func<IDisposable>)null, (string)null))
                {
                    foreach (string name in GetActiveLink().GetSelectedObjects().Where(DelegateCache.Instance.IsLinkedInstanceCheck).Select(DelegateCache.Instance.GetLinkedInstanceName))
                    {
                        GetProjectContext().UndoStack.Execute((IUndoableAction)new NamedEntryCommand(nodeList, name));
                    }
                }
            }
        }

        /// <summary>
        /// The as-cast gives null for the create-new entry's null value, and AddNodeListItems then
        /// does nothing.
        /// </summary>
        private void ExecuteNodeList(CommandItem command)
        {
            AddNodeListItems(command.GetCurrentValue() as NodeListElement);
        }

        /// <summary>
        /// Prompts with a name suggested by GetUniqueName("NodeList"). Cancelling returns null and
        /// stops before anything is created. The list is created and named outside the batch, then
        /// added by AddListCommand inside the same batch as its entries, so one undo removes the
        /// list and its contents together.
        /// </summary>
        private void CreateNodeList(CommandItem command)
        {
            if (host != null)
            {
                FacilityModel facility = ((ObjectHost)GetActiveLink().GetObjectHost()).GetFacility();
                string text = host.PromptForString(LocalizedStrings.CreateNewNodeListTitle(), LocalizedStrings.CreateNewNodeListPrompt(), facility.GetUniqueName("NodeList"), null);
                if (text != null)
                {
                    NodeListElement nodeList = facility.CreateNodeList((string)null);
                    nodeList.InstanceName = text;
                    using (GetProjectContext().UndoStack.BeginBatch((Func<IDisposable>)null, (string)null))
                    {
                        GetProjectContext().UndoStack.Execute((IUndoableAction)new ListsView.AddListCommand(facility, nodeList), null, null);
                        foreach (string name in GetActiveLink().GetSelectedObjects().Where(DelegateCache.Instance.IsLinkedInstanceState).Select(DelegateCache.Instance.GetLinkedInstanceLabel))
                        {
                            GetProjectContext().UndoStack.Execute((IUndoableAction)new NamedEntryCommand(nodeList, name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs a non-empty selection that does not consist entirely of objects passing
        /// IsLinkedInstanceActive, nor entirely of objects passing IsMonitorInstance. The Any check
        /// comes first because All is true for an empty sequence. For example, two selected objects
        /// where only one passes the first predicate make All false, so the check continues.
        /// </summary>
        private void UpdateNodeListAvailability(CommandItem command)
        {
            command.SetAvailable(false);
            command.SetEnabled(false);
            if (GetActiveLink() != null && GetActiveLink().GetSelectedObjects().Any())
            {
                if (!GetActiveLink().GetSelectedObjects().All(DelegateCache.Instance.IsLinkedInstanceActive))
                {
                    if (!GetActiveLink().GetSelectedObjects().All(DelegateCache.Instance.IsMonitorInstance))
                    {
                        command.SetAvailable(true);
                        command.SetEnabled(true);
                    }
                }
            }
        }

        /// <summary>
        /// The same menu shape as BuildNodeListItems: existing object lists, a separator only if
        /// any exist, then the create-new entry.
        /// </summary>
        private object BuildObjectListItems2(CommandItem command)
        {
            List<IMenuItem> items = new List<IMenuItem>();
            foreach (ObjectListElement objectList in ((ObjectHost)GetActiveLink().GetObjectHost()).GetFacility().GetAllElements().OfType<ObjectListElement>())
            {
                items.Add((IMenuItem)new CommandMenuItem(objectList.InstanceName, DorvetecCommand.AddToObjectList, (object)objectList));
            }
            if (items.Count > 0)
            {
                items.Add((IMenuItem)new CommandMenuItem());
            }
            items.Add((IMenuItem)new CommandMenuItem(LocalizedStrings.CreateNewObjectListMenuItem(), DorvetecCommand.AddToCreatedObjectList, (object)null));
            return items;
        }

        /// <summary>
        /// Available whenever a link exists. Enabled under the same three conditions used by
        /// UpdateNodeListAvailability.
        /// </summary>
        private void UpdateObjectListAvailability(CommandItem command)
        {
            command.SetAvailable(false);
            command.SetEnabled(false);
            if (GetActiveLink() != null)
            {
                command.SetAvailable(true);
                if (GetActiveLink().GetSelectedObjects().Any() && !GetActiveLink().GetSelectedObjects().All(DelegateCache.Instance.IsLinkedInstanceEnabled) && !GetActiveLink().GetSelectedObjects().All(DelegateCache.Instance.IsMonitorInstanceFlag))
                {
                    command.SetEnabled(true);
                }
            }
        }

        /// <summary>
        /// Unlike the node and transporter versions, there is no Where filter: every selected
        /// object contributes a name through GetMonitorInstanceName, all in one batch.
        /// </summary>
        private void AddObjectListItems(ObjectListElement objectList)
        {
            if (objectList != null)
            {
                using (GetProjectContext().UndoStack.BeginBatch((Func<IDisposable>)null, (string)null))
                {
                    foreach (string name in GetActiveLink().GetSelectedObjects().Select(DelegateCache.Instance.GetMonitorInstanceName))
                    {
                        GetProjectContext().UndoStack.Execute((IUndoableAction)new NamedEntryCommand(objectList, name));
                    }
                }
            }
        }

        private void ExecuteObjectList(CommandItem command)
        {
            AddObjectListItems(command.GetCurrentValue() as ObjectListElement);
        }

        /// <summary>
        /// Mirrors CreateNodeList for object lists. Again there is no filter, so every selected
        /// object is added after the list's AddListCommand in the same batch.
        /// </summary>
        private void CreateObjectList(CommandItem command)
        {
            if (host != null)
            {
                FacilityModel facility = ((ObjectHost)GetActiveLink().GetObjectHost()).GetFacility();
                string text = host.PromptForString(LocalizedStrings.CreateNewObjectListTitle(), LocalizedStrings.CreateNewObjectListPrompt(), facility.GetUniqueName("ObjectList"), null);
                if (text != null)
                {
                    ObjectListElement objectList = facility.CreateObjectList((string)null);
                    objectList.InstanceName = text;
                    using (GetProjectContext().UndoStack.BeginBatch((Func<IDisposable>)null, (string)null))
                    {
                        GetProjectContext().UndoStack.Execute((IUndoableAction)new ListsView.AddListCommand(facility, objectList), null, null);
                        foreach (string name in GetActiveLink().GetSelectedObjects().Select(DelegateCache.Instance.GetMonitorInstanceLabel))
                        {
                            GetProjectContext().UndoStack.Execute((IUndoableAction)new NamedEntryCommand(objectList, name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Available and enabled only when some selected object passes IsMonitorInstanceReady;
        /// otherwise the command is hidden and disabled.
        /// </summary>
        private void UpdateSelectedItemsState(CommandItem command)
        {
            command.SetAvailable(false);
            command.SetEnabled(false);
            if (GetActiveLink() != null && SequenceHelper.Exists<AttachedObjectType>(GetActiveLink().GetSelectedObjects(), DelegateCache.Instance.IsMonitorInstanceReady))
            {
                command.SetAvailable(true);
                command.SetEnabled(true);
            }
        }

        /// <summary>
        /// The same menu shape for transporter lists: existing lists, a conditional separator, then
        /// the create-new entry with a null value.
        /// </summary>
        private object BuildTransporterListItems(CommandItem command)
        {
            List<IMenuItem> items = new List<IMenuItem>();
            foreach (TransporterListElement transporterList in ((ObjectHost)GetActiveLink().GetObjectHost()).GetFacility().GetAllElements().OfType<TransporterListElement>())
            {
                items.Add((IMenuItem)new CommandMenuItem(transporterList.InstanceName, DorvetecCommand.AddToTransporterList, (object)transporterList));
            }
            if (items.Count > 0)
            {
                items.Add((IMenuItem)new CommandMenuItem());
            }
            items.Add((IMenuItem)new CommandMenuItem(LocalizedStrings.CreateNewTransporterListMenuItem(), DorvetecCommand.AddToCreatedTransporterList, (object)null));
            return items;
        }

        /// <summary>
        /// Available whenever a link exists. Enabled only when some selected object passes
        /// IsMonitorInstanceVisible.
        /// </summary>
        private void UpdateTransporterListEnabled(CommandItem command)
        {
            command.SetAvailable(false);
            command.SetEnabled(false);
            if (GetActiveLink() != null)
            {
                command.SetAvailable(true);
                if (SequenceHelper.Exists<AttachedObjectType>(GetActiveLink().GetSelectedObjects(), DelegateCache.Instance.IsMonitorInstanceVisible))
                {
                    command.SetEnabled(true);
                }
            }
        }

        /// <summary>
        /// Adds the names of selected objects that pass IsMonitorInstanceActive, one undoable
        /// command each, in one batch. A null list does nothing.
        /// </summary>
        private void AddTransporterListItems(TransporterListElement transporterList)
        {
            if (transporterList != null)
            {
                using (GetProjectContext().UndoStack.BeginBatch((Func<IDisposable>)null, (string)null))
                {
                    foreach (string name in GetActiveLink().GetSelectedObjects().Where(DelegateCache.Instance.IsMonitorInstanceActive).Select(DelegateCache.Instance.GetMonitorInstanceCaption))
                    {
                        GetProjectContext().UndoStack.Execute((IUndoableAction)new NamedEntryCommand(transporterList, name));
                    }
                }
            }
        }

        private void ExecuteTransporterList(CommandItem command)
        {
            AddTransporterListItems(command.GetCurrentValue() as TransporterListElement);
        }

        /// <summary>
        /// Mirrors CreateNodeList for transporter lists: a cancelled prompt creates nothing, and
        /// the list plus its filtered entries share one batch.
        /// </summary>
        private void CreateTransporterList(CommandItem command)
        {
            if (host != null)
            {
                FacilityModel facility = ((ObjectHost)GetActiveLink().GetObjectHost()).GetFacility();
                string text = host.PromptForString(LocalizedStrings.CreateNewTransporterListTitle(), LocalizedStrings.CreateNewTransporterListPrompt(), facility.GetUniqueName("TransporterList"), null);
                if (text != null)
                {
                    TransporterListElement transporterList = facility.CreateTransporterList((string)null);
                    transporterList.InstanceName = text;
                    using (GetProjectContext().UndoStack.BeginBatch((Func<IDisposable>)null, (string)null))
                    {
                        GetProjectContext().UndoStack.Execute((IUndoableAction)new ListsView.AddListCommand(facility, transporterList), null, null);
                        foreach (string name in GetActiveLink().GetSelectedObjects().Where(DelegateCache.Instance.IsMonitorInstanceEnabled).Select(DelegateCache.Instance.GetMonitorInstanceTitle))
                        {
                            GetProjectContext().UndoStack.Execute((IUndoableAction)new NamedEntryCommand(transporterList, name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Available and enabled only when the active link reports at least one selected list.
        /// </summary>
        private void UpdateRemoveState(CommandItem command)
        {
            command.SetAvailable(false);
            command.SetEnabled(false);
            if (GetActiveLink() != null && GetActiveLink().GetSelectedLists().Any())
            {
                command.SetAvailable(true);
                command.SetEnabled(true);
            }
        }

        /// <summary>
        /// One entry per selected list, with that list as the value. Without an active link it
        /// returns an empty list, not null.
        /// </summary>
        private object BuildRemoveItems(CommandItem command)
        {
            List<IMenuItem> items = new List<IMenuItem>();
            if (GetActiveLink() != null)
            {
                foreach (ListDefinition list in GetActiveLink().GetSelectedLists())
                {
                    items.Add((IMenuItem)new CommandMenuItem(list.InstanceName, DorvetecCommand.RemoveFromList, (object)list));
                }
            }
            return items;
        }

        /// <summary>
        /// Sets only the enabled flag, from the same condition as UpdateRemoveState; availability
        /// is left untouched.
        /// </summary>
        private void UpdateHasRemovable(CommandItem command)
        {
            command.SetEnabled(false);
            if (GetActiveLink() != null && GetActiveLink().GetSelectedLists().Any())
            {
                command.SetEnabled(true);
            }
        }

        /// <summary>
        /// Reads the target list from the command's value once per selected object and removes that
        /// object's instance name from it. Each removal is its own undoable command within one
        /// batch.
        /// </summary>
        private void RemoveFromListItems(CommandItem command)
        {
            if (GetActiveLink() != null)
            {
                using (GetProjectContext().UndoStack.BeginBatch((Func<IDisposable>)null, (string)null))
                {
                    foreach (AttachedObjectType selected in GetActiveLink().GetSelectedObjects())
                    {
                        GetProjectContext().UndoStack.Execute((IUndoableAction)new FindAndRemoveItemCommand(command.GetCurrentValue() as ListDefinition, selected.InstanceName));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the lookup tables view only while the active key matches LookupTablesViewType;
        /// otherwise it returns null.
        /// </summary>
        private LookupTablesView ActiveTrackSet()
        {
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == ((EnumSelectorBase<ModelViewType>)GetModelViewContainer()).GetViewKey(LookupTablesViewType))
            {
                return GetModelViewContainer()?.LookupTablesView;
            }
            return null;
        }

        /// <summary>
        /// Enabled exactly when the lookup tables view is active.
        /// </summary>
        private void UpdateTypeTwelveState(CommandItem command)
        {
            command.SetEnabled(IsModelViewActive(LookupTablesViewType));
        }

        /// <summary>
        /// Adds a table in the lookup tables view. Outside that view this does nothing.
        /// </summary>
        private void ExecuteTypeTwelve(CommandItem command)
        {
            if (ActiveTrackSet() != null)
            {
                ActiveTrackSet().AddTable();
            }
        }

        /// <summary>
        /// Enabled only when the selected grid object is a UserFunctionTable owned by the view's
        /// SelectionContext.
        /// </summary>
        private void UpdateTypeTwelveSelected(CommandItem command)
        {
            UpdateTypeTwelveState(command);
            if (command.IsEnabled())
            {
                IGridObject selected = GetSelectedGridObject();
                command.SetEnabled((IsModelViewActive(LookupTablesViewType) && ActiveTrackSet() != null && selected != null && selected is UserFunctionTable && ((UserFunctionTable)selected).GetOwner() == ActiveTrackSet().SelectionContext));
            }
        }

        /// <summary>
        /// Removes the selection in the lookup tables view. Outside that view this does nothing.
        /// </summary>
        private void ExecuteTypeTwelveAlt(CommandItem command)
        {
            if (ActiveTrackSet() != null)
            {
                ActiveTrackSet().RemoveSelected();
            }
        }

        /// <summary>
        /// Starts an in-place rename in the lookup tables view's grid. Outside that view this does
        /// nothing.
        /// </summary>
        private void BeginRenameTypeTwelve(CommandItem command)
        {
            if (ActiveTrackSet() != null)
            {
                ActiveTrackSet().GetItemsGrid().BeginRenameItemInPlace();
            }
        }

        /// <summary>
        /// Returns the rate tables source only while the active key matches RateTablesViewType;
        /// otherwise it returns null.
        /// </summary>
        private RateTableSource ActiveTypeThirteen()
        {
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == ((EnumSelectorBase<ModelViewType>)GetModelViewContainer()).GetViewKey(RateTablesViewType))
            {
                return GetModelViewContainer()?.RateTables;
            }
            return null;
        }

        /// <summary>
        /// Enabled exactly when the rate tables view is active.
        /// </summary>
        private void UpdateTypeThirteenState(CommandItem command)
        {
            command.SetEnabled(IsModelViewActive(RateTablesViewType));
        }

        /// <summary>
        /// Adds a rate table through the active source. Outside that view this does nothing.
        /// </summary>
        private void ExecuteTypeThirteen(CommandItem command)
        {
            if (ActiveTypeThirteen() != null)
            {
                ActiveTypeThirteen().AddRateTable();
            }
        }
    }
}
