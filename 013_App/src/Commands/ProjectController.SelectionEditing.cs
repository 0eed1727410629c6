/*
 * Supplies the update and execute handlers for commands: update handlers set a CommandItem's
 * enabled, available, visible or current value, and execute handlers act on the active view or its
 * selection. Caption handlers build window, property-grid, header and browse titles from the
 * project, active run, experiment or scenario. The active view is found by matching activeViewKey
 * against keys from the model view container and symbol views, falling back to the result cache's
 * active entry, and is then cast to SymbolEditor and narrower types. Each selection-editing group
 * pairs a selection predicate, a ForEachSelected that runs inside a project-context scope, and
 * CommonValueFinder for one shared value.
 */
using App.Support2;
using ChartSettings = AgentModel.ChartSettings;
namespace Commands
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using AgentModel;
    using AgentPopulations;
    using App.Adapters2;
    using App.Commands;
    using App.Containers;
    using App.Drawing;
    using App.Gauges;
    using App.ListViews;
    using App.Memory;
    using App.ResourceLogs;
    using Csv;
    using ExperimentRunner = AddInRegistry.ExperimentRunner;
    using AddInDataSource = AddInRegistry.AddInDataSource;
    using Displays;
    using Editing;
    using Dorvetec.DorvetecEnums;

    internal sealed partial class ProjectController : IDisposable
    {
        #region ControlHosts

        /// <summary>Main Form caption.</summary>
        private void ComposeWindowTitle(CommandItem commandEventArgs)
        {
            // Stays empty unless the project context's A() is non-null, because only that branch
            // reads or extends it.
            string docName = string.Empty;
            // The caption is built left to right: localized title text, then an optional version,
            // then the engine part, and finally the document part is prefixed with " - " between
            // them.
            string mainForm = LocalizedStrings.TitleBarContent();
            // Any null along the host window and settings chain makes the whole test false, so the
            // version is left out rather than throwing.
            if (this.GetHostWindow()?.AppSettingsStorage?.ShowVersionInTitleBar ?? false)
            {
                mainForm = mainForm + " " + this.GetShortVersion();
            }

            // The engine's C result for its own f value is always appended after a space, whether
            // or not a project is open.
            mainForm = mainForm + " " + this.GetEngine().C(this.GetEngine().f());
            // With no A() the caption is just the application part, set in the else branch; every
            // document-name rule below applies only here.
            if (this.GetProjectContext().A() != null)
            {
                docName = this.GetProjectContext().A().Name;

                // An empty or null name falls back to the file name of the path a(); a path equal
                // to string.Empty means there is no file yet, so the localized new-project title
                // is used. Example: name "" and path "C:\work\plant.sim" gives "plant.sim".
                if (string.IsNullOrEmpty(docName))
                {
                    if (this.GetProjectContext().a() == string.Empty)
                    {
                        docName = LocalizedStrings.NewProjectTitleBar();
                    }
                    else
                    {
                        // Path.GetFileName keeps only the last path segment, so folders never
                        // reach the title bar.
                        docName = Path.GetFileName(this.GetProjectContext().a());
                    }
                }
                // The HWl file name is added in parentheses only when HWl is set and
                // AddInDataSource.l of it differs from the document name. Example: name "Plant"
                // and HWl "D:\data\line2.csv" whose l result is not "Plant" gives "Plant
                // (line2.csv)".
                if (this.GetProjectContext().A().HWl != null && AddInDataSource.l(this.GetProjectContext().A().HWl) != this.GetProjectContext().A().Name)
                {
                    docName = docName + " (" + Path.GetFileName(this.GetProjectContext().A().HWl) + ")";
                }

                // HWM, when non-null, is appended after any HWl suffix, so both can appear: "Plant
                // (line2.csv) (Main)".
                string modelName = this.GetProjectContext().A().HWM;
                if (modelName != null)
                {
                    docName = docName + " (" + modelName + ")";
                }

                // Document part first, then " - ", then the application part built above.
                commandEventArgs.SetCurrentValue(docName + " - " + mainForm);
            }
            else
            {
                commandEventArgs.SetCurrentValue(mainForm);
            }
        }

        /// <summary>Object Properties caption.</summary>
        private void ComposeGridObjectLabel(CommandItem commandEventArgs)
        {
            // With nothing current, the fixed Kd text is shown instead of any class or instance
            // name.
            if (this.GetCurrentObject() == null)
            {
                commandEventArgs.SetCurrentValue(LocalizedStrings.Kd());
            }
            else
            {
                // Both names are read from the same current object; the instance name decides
                // which format string is used.
                var gridClassName = this.GetCurrentObject().GetGridObjectClassName();
                var gridInstanceName = this.GetCurrentObject().GetGridObjectInstanceName();
                // An empty or null instance name uses the one-placeholder KD format with the class
                // name only; otherwise Kc receives class then instance, in that order.
                if (string.IsNullOrEmpty(gridInstanceName) == true)
                {
                    commandEventArgs.SetCurrentValue(string.Format(LocalizedStrings.KD(), gridClassName));
                }
                else
                {
                    commandEventArgs.SetCurrentValue(string.Format(LocalizedStrings.Kc(), gridClassName, gridInstanceName));
                }
            }
        }

        /// <summary>Sets the header text from the project, run, experiment or scenario name.</summary>
        private void ComposeHeaderText(CommandItem commandEventArgs)
        {
            // Starts from the no-project text and lets each later step overwrite it, so the last
            // matching rule wins.
            commandEventArgs.SetCurrentValue(LocalizedStrings.NoProjectActiveProjectItem());
            // A non-empty project name replaces the default, but any active run, experiment or
            // scenario below replaces it again.
            if (!String.IsNullOrEmpty(this.ProjectName()))
            {
                commandEventArgs.SetCurrentValue(this.ProjectName());
            }

            // Run beats experiment and experiment beats scenario; only the first non-null of the
            // three is used. Example: with a run "Run 3" active the header is "Run 3" whatever the
            // project name.
            if (this.ActiveRun != null)
            {
                commandEventArgs.SetCurrentValue(string.Format("{0}", this.ActiveRun.Name));
            }
            else if (this.GetActiveExperiment() != null)
            {
                // Experiments show their model name and own name separated by " : ", for example
                // "Factory : Baseline".
                commandEventArgs.SetCurrentValue(string.Format("{0} : {1}", this.GetActiveExperiment().GetModelName(), this.GetActiveExperiment().Name));
            }
            else if (this.GetActiveScenario() != null)
            {
                commandEventArgs.SetCurrentValue(string.Format("{0}", this.GetActiveScenario().Name));
            }
        }

        /// <summary>Compute possible model name from current UI edit context, if does not exist returns null.</summary>
        private string GetSelectionName()
        {
            // Null is the only signal to callers that there is no context at all; it survives only
            // when the project name is empty and no run, experiment or scenario is active.
            string implicitHostName = null;
            if (string.IsNullOrEmpty(this.ProjectName()) == false)
            {
                implicitHostName = this.ProjectName();
            }

            // Same precedence as ComposeHeaderText: run, then experiment, then scenario, each
            // overriding the project name.
            if (this.ActiveRun != null)
            {
                implicitHostName = this.ActiveRun.Name;
            }
            else if (this.GetActiveExperiment() != null)
            {
                // Unlike the header, the experiment form joins model and experiment names with a
                // backslash, for example "Factory\Baseline".
                implicitHostName = this.GetActiveExperiment().GetModelName() + @"\" + this.GetActiveExperiment().Name;
            }
            else if (this.GetActiveScenario() != null)
            {
                implicitHostName = this.GetActiveScenario().Name;
            }

            return implicitHostName;
        }

        /// <summary>Try to set the title by getting the model name.</summary>
        private void ComposeSelectionLabel(CommandItem commandEventArgs)
        {
            // Computed once here and reused for the format, so the name shown matches the null
            // test.
            string name = this.GetSelectionName();
            if (name != null)
            {
                // The name fills the single placeholder of the with-project-item navigation
                // format.
                commandEventArgs.SetCurrentValue(string.Format(LocalizedStrings.NavigationTitleWithProjectItem(), name));
            }
            else
            {
                commandEventArgs.SetCurrentValue(LocalizedStrings.NavigationTitle());
            }
        }

        /// <summary>Try to set the detail title by getting the model name.</summary>
        private void ComposeDetailLabel(CommandItem commandEventArgs)
        {
            // GetSelectionName is called again for each use below, so the name is recomputed from
            // the current run, experiment or scenario each time.
            if (this.GetSelectionName() == null)
            {
                commandEventArgs.SetCurrentValue(LocalizedStrings.BrowseTitle());
            }
            else
            {
                if (this.GetCurrentObject() == null)
                {
                    // With context but no current object, only the context name fills the format.
                    commandEventArgs.SetCurrentValue(string.Format(LocalizedStrings.BrowseTitleWithProjectItem(), this.GetSelectionName()));
                }
                else
                {
                    // The instance name, not the class name, of the current object is the second
                    // format argument, so an object with no instance name still takes this branch.
                    commandEventArgs.SetCurrentValue(string.Format(LocalizedStrings.BrowseTitleWithProjectItemAndSelectedObject(), this.GetSelectionName(), this.GetCurrentObject().GetGridObjectInstanceName()));
                }
            }
        }

        #endregion

        #region EditCommand

        /// <summary>Queries the command's availability.</summary>
        /// <param name="commandEventArgs">The command that receives the query response.</param>
        private void ComposeSelectionState(CommandItem commandEventArgs)
        {
            // UpdateProjectLoadedState sets the base enabled state first; the read-only check can
            // only turn it off, never on.
            this.UpdateProjectLoadedState(commandEventArgs);
            // Read-only projects force the command disabled regardless of what
            // UpdateProjectLoadedState decided.
            if (this.GetReadOnly() == true)
            {
                commandEventArgs.SetEnabled(false);
            }

            // Availability and visibility both copy the final enabled flag, so a disabled command
            // is also hidden and unavailable.
            commandEventArgs.SetAvailable(commandEventArgs.IsEnabled());
            commandEventArgs.SetVisible(commandEventArgs.IsEnabled());

            // Runs last so the browse title is set as the current value after the state flags are
            // settled.
            this.ComposeDetailLabel(commandEventArgs);
        }

        #endregion

        #region FormsCommand

        /// <summary>Check if the active view is the model view of the given type.</summary>
        /// <param name="viewType">The model view type to check.</param>
        /// <returns>True if the active view is of that type.</returns>
        internal bool IsModelViewActive(ModelViewType viewType)
        {
            // Short-circuit order matters: the key and container are checked for null before the
            // container is cast to EnumSelectorBase<ModelViewType> and asked for the key of
            // viewType, which is then compared with activeViewKey using ==.
            return this.activeViewKey != null && this.GetModelViewContainer() != null && ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).A(viewType) == this.activeViewKey;
        }

        /// <summary>Check if the active view is the experiment view of the given type.</summary>
        /// <param name="viewType">The experiment view type to check.</param>
        /// <returns>True if the active view is of that type.</returns>
        private bool IsExperimentViewActive(ExperimentViewType viewType)
        {
            // Same test as IsModelViewActive but against the experiment view container, which
            // needs no cast.
            return this.activeViewKey != null && this.GetExperimentViewContainer() != null && this.GetExperimentViewContainer().A(viewType) == this.activeViewKey;
        }

        /// <summary>Queries the Draw command's availability.</summary>
        /// <param name="commandEventArgs">The command that receives the query response.</param>
        private void SetCanDrawState(CommandItem commandEventArgs)
        {
            // Drawing is allowed only when the active view is a SymbolEditor that reports
            // CanStartDrawing; any other view, or none, disables the command.
            if (this.GetActiveObject() != null && this.GetActiveObject().CanStartDrawing == true)
            {
                commandEventArgs.SetEnabled(true);
            }
            else
            {
                commandEventArgs.SetEnabled(false);
            }
        }

        /// <summary>Enables the command when a model view is active.</summary>
        /// <param name="commandEventArgs">The command that receives the query response.</param>
        private void SetHasSelectionState(CommandItem commandEventArgs)
        {
            // Enabled exactly when ActiveModelView returns something; no other flag is touched.
            commandEventArgs.SetEnabled(this.ActiveModelView() != null);
        }

        /// <summary>Enables and shows the command when a link view is active.</summary>
        /// <param name="commandEventArgs">The command that receives the query response.</param>
        private void SetEnabledPair(CommandItem commandEventArgs)
        {
            // Resets both flags first so a command left enabled by an earlier query is disabled
            // and hidden unless a facility view is active now.
            commandEventArgs.SetEnabled(false);
            commandEventArgs.SetVisible(false);

            if (this.GetActiveLink() != null)
            {
                commandEventArgs.SetEnabled(true);
                commandEventArgs.SetVisible(true);
            }
        }

        /// <summary>Enables the command when view content can be resolved.</summary>
        /// <param name="commandEventArgs">The command that receives the query response.</param>
        private void SetHasLinkState(CommandItem commandEventArgs)
        {
            // Disabled by default; enabled when either the facility view's helper or the facility
            // runtime's named views can be obtained.
            commandEventArgs.SetEnabled(false);

            if (this.ResolvedViewContent != null)
            {
                commandEventArgs.SetEnabled(true);
            }
        }

        /// <summary>Enables the command when the matching model view is active.</summary>
        /// <param name="commandEventArgs">The command that receives the query response.</param>
        private void SetModelViewState(CommandItem commandEventArgs)
        {
            // Despite its general name, this enables the command only for the dashboard model
            // view.
            if (this.IsModelViewActive(ModelViewType.Dashboard) == true)
            {
                // Enabled only for ModelViewType.Dashboard; every other active view disables the
                // command.
                commandEventArgs.SetEnabled(true);
            }
            else
            {
                commandEventArgs.SetEnabled(false);
            }
        }

        #endregion

        #region ModelTreeCommand

        /// <summary>Enables the command when the active object is a symbol editor.</summary>
        /// <param name="commandEventArgs">The command that receives the query response.</param>
        private void SetIsNodeState(CommandItem commandEventArgs)
        {
            // GetActiveObject is typed as AgentModel.SymbolEditor, so this enables the command
            // only when that object is also an App.Containers.SymbolEditor.
            commandEventArgs.SetEnabled(this.GetActiveObject() != null && this.GetActiveObject() is App.Containers.SymbolEditor);
        }

        #endregion

        #region RunCommand

        /// <summary>Get the current view</summary>
        /// <returns>The active view, or null</returns>
        private DrawingViewBase GetActiveView2()
        {
            // Without an active key there is no active view, and null is returned at once.
            if (this.activeViewKey != null)
            {
                // Model views are tried first, in the order External, Facility, Dashboard,
                // ExternalAdditionalSymbols; a key matching none of them falls through to the
                // symbol views.
                if (this.GetModelViewContainer() != null)
                {
                    // Each branch casts to EnumSelectorBase<ModelViewType> and compares the key
                    // for one view type; FacilityRuntime is not matched here and is handled by
                    // PrimaryViewTarget instead.
                    if (this.activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).A(ModelViewType.External))
                    {
                        return this.GetModelViewContainer().ExternalView;
                    }
                    else if (this.activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).A(ModelViewType.Facility))
                    {
                        return this.GetModelViewContainer().FacilityModelView;
                    }
                    else if (this.activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).A(ModelViewType.Dashboard))
                    {
                        // The dashboard view type maps to ConsoleView.
                        return this.GetModelViewContainer().ConsoleView;
                    }
                    else if (this.activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).A(ModelViewType.ExternalAdditionalSymbols))
                    {
                        return this.GetModelViewContainer().cJG;
                    }
                }

                // Design maps to editingContent and Looks maps to looksContent; other symbol view
                // types fall through.
                if (this.GetSymbolViews() != null)
                {
                    if (this.activeViewKey == this.GetSymbolViews().A(SymbolViewType.Design))
                    {
                        return this.GetSymbolViews().editingContent;
                    }
                    else if (this.activeViewKey == this.GetSymbolViews().A(SymbolViewType.Looks))
                    {
                        return this.GetSymbolViews().looksContent;
                    }
                }

                // Used for any key not matched above; the entry is taken as the cache's active
                // one, with no key comparison at this step.
                ViewTracker<PathDecorator, PathDecoratorEditor>.TrackedView selectedControl = this.resultCache.ActiveEntry;

                if (selectedControl != null)
                {
                    // The view comes from the list view of the entry's ui, through its K result.
                    return selectedControl.ui.GetListView().K();
                }
            }

            // Reached when the key is null or nothing above produced a view.
            return null;
        }

        /// <summary>Try active symbol editor extraction.</summary>
        /// <returns>Possible editor of the active view.</returns>
        private AgentModel.SymbolEditor GetActiveObject()
        {
            // Every selection and editor helper in this file starts from here; null when there is
            // no active view or it is not a SymbolEditor.
            return this.GetActiveView2() as AgentModel.SymbolEditor;
        }

        /// <summary>The looks presenter of the active view, or null when the active view is not one.</summary>
        private AgentModel.SymbolLooksPresenter GetSymbolLooksPresenter()
        {
            // Same resolution as GetActiveObject, cast to the looks presenter type instead.
            return this.GetActiveView2() as AgentModel.SymbolLooksPresenter;
        }

        /// <summary>Try active node of the active editor.</summary>
        /// <returns>Possible node if a strongly-typed node.</returns>
        private App.Containers.DashboardElementBase GetActiveNode()
        {
            // Narrows the active SymbolEditor to a DashboardElementBase; null when it is not one.
            return this.GetActiveObject() as App.Containers.DashboardElementBase;
        }

        /// <summary>Get the facility runtime of the active model view</summary>
        private FacilityRuntime PrimaryViewTarget
        {
            get
            {
                // Only the FacilityRuntime model view key selects the runtime view; any other
                // active view yields null.
                if (this.activeViewKey != null && this.GetModelViewContainer() != null && this.activeViewKey == ((EnumSelectorBase<ModelViewType>)this.GetModelViewContainer()).A(ModelViewType.FacilityRuntime))
                {
                    return this.GetModelViewContainer().FacilityRuntimeView;
                }

                return null;
            }
        }

        /// <summary>Resolve the named views of the active link view or facility runtime.</summary>
        private NamedViewsFactory ResolvedViewContent
        {
            get
            {
                // A facility view's own view helper takes priority; the facility runtime's named
                // views are used only when there is no helper.
                NamedViewsFactory factory = this.GetActiveLink()?.GetViewHelper();
                if (factory == null)
                {
                    FacilityRuntime layoutView = this.PrimaryViewTarget;
                    // No facility view helper and no active runtime view means there is nothing to
                    // resolve, which SetHasLinkState reads as disabled.
                    if (layoutView == null)
                    {
                        return null;
                    }

                    factory = layoutView.GetNamedViews();
                }

                return factory;
            }
        }

        /// <summary>Try active facility view from current context.</summary>
        /// <returns>Possible facility view if a strongly-typed view.</returns>
        private FacilityView GetActiveLink()
        {
            // Null unless the active SymbolEditor is a FacilityView; all link commands below
            // depend on this.
            return this.GetActiveObject() as FacilityView;
        }

        /// <summary>The active view when it draws over a facility model's graphics (facility or dashboard view).</summary>
        private App.Containers.DashboardElementBase GetActiveDashboardElement()
        {
            // Same cast as GetActiveNode, through GetActiveObject.
            return this.GetActiveObject() as App.Containers.DashboardElementBase;
        }

        /// <summary>Try to get the scene view of a run.</summary>
        /// <returns>Possible scene view of the run.</returns>
        internal SceneView FindViewForKey(ExperimentRunner run)
        {
            // elementStates is keyed by run, so only runs registered there can yield a view.
            ModelViewManager container = null;
            if (this.elementStates.TryGetValue(run, out container))
            {
                // The runtime view is preferred; the facility model view is the fallback when the
                // runtime view is null, and the result can still be null if both are.
                SceneView renderer = container.FacilityRuntimeView;
                if (renderer == null)
                {
                    renderer = container.FacilityModelView;
                }

                return renderer;
            }

            // An unregistered run gives null.
            return null;
        }

        /// <summary>
        /// Forwards to the active SymbolEditor with no null check, so it expects a SymbolEditor
        /// view to be active when invoked; the action handlers below follow the same pattern.
        /// </summary>
        private void RunPrimaryAction(CommandItem commandEventArgs)
        {
            this.GetActiveObject().MoveAllObjectsToLayer();
        }

        /// <summary>
        /// Calls ResetDefaults on the active SymbolEditor.
        /// </summary>
        private void RunSecondaryAction(CommandItem commandEventArgs)
        {
            this.GetActiveObject().ResetDefaults();
        }

        /// <summary>
        /// Calls GetLicenseInfo on the active SymbolEditor; the command argument is not used.
        /// </summary>
        private void RunTertiaryAction(CommandItem commandEventArgs)
        {
            this.GetActiveObject().GetLicenseInfo();
        }

        private void RunQuaternaryAction(CommandItem commandEventArgs)
        {
            this.GetActiveObject().CanCopySelection();
        }

        private void RunQuinaryAction(CommandItem commandEventArgs)
        {
            this.GetActiveObject().CanCutSelection();
        }

        /// <summary>
        /// Adds a text symbol through the active SymbolEditor.
        /// </summary>
        private void RunSenaryAction(CommandItem commandEventArgs)
        {
            this.GetActiveObject().AddTextSymbol();
        }

        /// <summary>
        /// Adds a link symbol through the active SymbolEditor.
        /// </summary>
        private void RunSeptenaryAction(CommandItem commandEventArgs)
        {
            this.GetActiveObject().AddLinkSymbol();
        }

        /// <summary>
        /// Adds a connector symbol through the active SymbolEditor.
        /// </summary>
        private void RunOctonaryAction(CommandItem commandEventArgs)
        {
            this.GetActiveObject().AddConnectorSymbol();
        }

        #endregion

        #region StatusChart2

        /// <summary>Returns if any selected object is of the matching kind.</summary>
        internal bool HasAnyViewObject()
        {
            // Gates every StatusChart2 handler below; without an active SymbolEditor it is false,
            // so those commands stay disabled.
            if (this.GetActiveObject() != null)
            {
                // The result of the selection's A for the IsTextBoxItem predicate is returned as
                // is.
                return this.GetActiveObject().V().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsTextBoxItem));
            }

            return false;
        }

        /// <summary>Runs the action on each matching selected object.</summary>
        /// <param name="act">The function to be executed.</param>
        internal void ForEachSelected(Action<StatusChart2> act)
        {
            // The closure carries the caller's action so its Invoke3 can be handed to the
            // selection's ForEach as an IPositionedObject action.
            AkcHandlerClosure local = new AkcHandlerClosure();
            local.Handler = act;
            // The scope from HUX.CreateScope wraps the whole pass over the selection and is
            // disposed by using even if the action throws; reads through CommonValueFinder and
            // writes both pass through here.
            using (this.GetProjectContext().HUX.CreateScope((Func<IDisposable>)null, (string)null))
            {
                // Checked inside the scope, so a missing editor still opens and closes a scope but
                // visits nothing.
                if (this.GetActiveObject() != null)
                {
                    this.GetActiveObject().V().GetSelection().ForEach(new Action<IPositionedObject>(local.Invoke3));
                }
            }
        }

        /// <summary>Command OnUpdate.</summary>
        internal void SetHasObjectsState(CommandItem commandEventArgs)
        {
            // Starts disabled so a stale enabled state from an earlier query never survives.
            commandEventArgs.SetEnabled(false);
            if (this.HasAnyViewObject() == true)
            {
                commandEventArgs.SetEnabled(true);
            }
        }

        private void ApplyObjectName(CommandItem commandEventArgs)
        {
            // The enabled state is settled first and the value is read only when enabled, so the
            // selection is never read for an unusable command.
            this.SetHasObjectsState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                // The ItemProducer delegate binds to the ForEachSelected overload taking
                // Action<StatusChart2>, chosen by C# from the delegate type; GetTextBoxValue picks
                // each item's string.
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<string, StatusChart2>(new CommonValueFinder.ItemProducer<StatusChart2>(this.ForEachSelected), new CommonValueFinder.ValueSelector<string, StatusChart2>(DelegateCache.Instance.GetTextBoxValue)));
            }
        }

        private void SetObjectVisibleState(CommandItem commandEventArgs)
        {
            // The closure holds the controller and this command so its Apply can use both for each
            // selected StatusChart2.
            TitleBindingClosure local = new TitleBindingClosure();
            local.Owner = this;
            local.Source = commandEventArgs;
            // With no matching item in the selection nothing is applied.
            if (this.HasAnyViewObject() == true)
            {
                this.ForEachSelected(new Action<StatusChart2>(local.Apply));
            }
        }

        private void SetObjectLockedState(CommandItem commandEventArgs)
        {
            // Same pattern as SetObjectVisibleState, with the style closure's A applied to each
            // selected item.
            StyleBindingClosure local = new StyleBindingClosure();
            local.ebu = this;
            local.ebV = commandEventArgs;
            if (this.HasAnyViewObject() == true)
            {
                this.ForEachSelected(new Action<StatusChart2>(local.A));
            }
        }

        private void ApplyObjectBoolValue(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common IsTextBoxEnabled value across the selection
            // becomes the command's current value.
            this.SetHasObjectsState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<bool, StatusChart2>(new CommonValueFinder.ItemProducer<StatusChart2>(this.ForEachSelected), new CommonValueFinder.ValueSelector<bool, StatusChart2>(DelegateCache.Instance.IsTextBoxEnabled)));
            }
        }

        private void ApplyObjectBoolToggle(CommandItem commandEventArgs)
        {
            // The closure's ebW holds the value applied to every selected item, so all items end
            // up with the same setting.
            LegendVisibilityClosure local = new LegendVisibilityClosure();
            local.ebv = this;
            if (this.HasAnyViewObject() == true)
            {
                // Defaults to true, so a selection reporting no common value is set to true
                // throughout.
                local.ebW = true;
                bool hasResult = false;
                // When a common value is reported it is inverted. Example: every selected item
                // visible gives current true, and false is applied; with no common value, true is
                // applied.
                bool current = CommonValueFinder.GetCommonValue<bool, StatusChart2>(new CommonValueFinder.ItemProducer<StatusChart2>(this.ForEachSelected), new CommonValueFinder.ValueSelector<bool, StatusChart2>(DelegateCache.Instance.IsTextBoxVisible), out hasResult);
                if (hasResult == true)
                {
                    local.ebW = !current;
                }

                this.ForEachSelected(new Action<StatusChart2>(local.A));
            }
        }

        private void ApplyObjectBoolFlag(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common IsTextBoxReadOnly value becomes the current
            // value.
            this.SetHasObjectsState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<bool, StatusChart2>(new CommonValueFinder.ItemProducer<StatusChart2>(this.ForEachSelected), new CommonValueFinder.ValueSelector<bool, StatusChart2>(DelegateCache.Instance.IsTextBoxReadOnly)));
            }
        }

        private void ApplyObjectBoolFlagToggle(CommandItem commandEventArgs)
        {
            // Same toggle rule as ApplyObjectBoolToggle, using the IsTextBoxLocked value: default
            // true, inverted when a common value is reported.
            ShowZeroLegendClosure local = new ShowZeroLegendClosure();
            local.ebw = this;
            if (this.HasAnyViewObject() == true)
            {
                local.ebX = true;
                bool hasResult = false;
                bool current = CommonValueFinder.GetCommonValue<bool, StatusChart2>(new CommonValueFinder.ItemProducer<StatusChart2>(this.ForEachSelected), new CommonValueFinder.ValueSelector<bool, StatusChart2>(DelegateCache.Instance.IsTextBoxLocked), out hasResult);
                if (hasResult == true)
                {
                    local.ebX = !current;
                }

                this.ForEachSelected(new Action<StatusChart2>(local.A));
            }
        }

        private void ApplyObjectFloatValue(CommandItem commandEventArgs)
        {
            this.SetHasObjectsState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                // The overload with an out flag lets an absent common value be told apart from a
                // real 0.
                bool hasResult = false;
                float value = CommonValueFinder.GetCommonValue<float, StatusChart2>(new CommonValueFinder.ItemProducer<StatusChart2>(this.ForEachSelected), new CommonValueFinder.ValueSelector<float, StatusChart2>(DelegateCache.Instance.GetTextBoxScale), out hasResult);
                if (hasResult == true)
                {
                    commandEventArgs.SetCurrentValue(value);
                }
                else
                {
                    // Without a common scale the current value is cleared to null rather than
                    // showing a misleading number.
                    commandEventArgs.SetCurrentValue(null);
                }
            }
        }

        private void ApplyObjectParsedFloat(CommandItem commandEventArgs)
        {
            // ebY is the value applied to each item; it is filled by TryParse below, so its 0
            // start is only used if parsing fails, and then nothing is applied.
            TextScaleClosure local = new TextScaleClosure();
            local.ebx = this;
            local.ebY = 0f;
            // The command value is turned to text and parsed with float.TryParse using the current
            // culture. Example: "1.5" applies 1.5 to each selected item; "abc", "" or a null value
            // applies nothing.
            if (this.HasAnyViewObject() == true && float.TryParse(this.ToStringOrEmpty(commandEventArgs.GetCurrentValue()), out local.ebY) == true)
            {
                this.ForEachSelected(new Action<StatusChart2>(local.A));
            }
        }

        #endregion

        #region StatusChartBar

        /// <summary>Returns if any selected object is of the matching kind.</summary>
        internal bool HasLinkEditPredicate()
        {
            if (this.GetActiveObject() != null)
            {
                // Same gate as HasAnyViewObject but with the IsLabelItem predicate; drives every
                // StatusChartBar handler below.
                return this.GetActiveObject().V().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsLabelItem));
            }

            return false;
        }

        /// <summary>Runs the action on each matching selected object.</summary>
        /// <param name="act">The function to be executed.</param>
        internal void ForEachSelected(Action<StatusChartBar> act)
        {
            // The closure stores the typed action in ebz so its A can be passed to the selection's
            // ForEach.
            AkaHandlerClosure local = new AkaHandlerClosure();
            local.ebz = act;
            // Scoped like the StatusChart2 overload; the scope spans the whole pass and is
            // disposed afterward.
            using (this.GetProjectContext().HUX.CreateScope((Func<IDisposable>)null, (string)null))
            {
                if (this.GetActiveObject() != null)
                {
                    this.GetActiveObject().V().GetSelection().ForEach(new Action<IPositionedObject>(local.A));
                }
            }
        }

        /// <summary>Command OnUpdate.</summary>
        internal void SetLinkEditState(CommandItem commandEventArgs)
        {
            // Disabled first, then enabled only if the label predicate holds.
            commandEventArgs.SetEnabled(false);
            if (this.HasLinkEditPredicate() == true)
            {
                commandEventArgs.SetEnabled(true);
            }
        }

        private void ApplyLinkNameValue(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common GetLabelText value across selected items
            // becomes the current value.
            this.SetLinkEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<string, StatusChartBar>(new CommonValueFinder.ItemProducer<StatusChartBar>(this.ForEachSelected), new CommonValueFinder.ValueSelector<string, StatusChartBar>(DelegateCache.Instance.GetLabelText)));
            }
        }

        private void ApplyLinkNameHandler(CommandItem commandEventArgs)
        {
            // The closure gets the controller and the command so its A can use the command for
            // each selected StatusChartBar.
            AkaTitleBindingClosure local = new AkaTitleBindingClosure();
            local.eCA = this;
            local.eCa = commandEventArgs;
            if (this.HasLinkEditPredicate() == true)
            {
                this.ForEachSelected(new Action<StatusChartBar>(local.A));
            }
        }

        private void ApplyLinkNameFlag(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common GetLabelAlternateText value is shown.
            this.SetLinkEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<string, StatusChartBar>(new CommonValueFinder.ItemProducer<StatusChartBar>(this.ForEachSelected), new CommonValueFinder.ValueSelector<string, StatusChartBar>(DelegateCache.Instance.GetLabelAlternateText)));
            }
        }

        private void ApplyLinkLabel(CommandItem commandEventArgs)
        {
            // Controller and command are handed to the closure, whose A runs once per selected
            // item.
            AkaXAxisLabelClosure local = new AkaXAxisLabelClosure();
            local.eCB = this;
            local.eCb = commandEventArgs;
            if (this.HasLinkEditPredicate() == true)
            {
                this.ForEachSelected(new Action<StatusChartBar>(local.A));
            }
        }

        private void ApplyLinkNameAlt(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common GetLabelFlagText value is shown.
            this.SetLinkEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<string, StatusChartBar>(new CommonValueFinder.ItemProducer<StatusChartBar>(this.ForEachSelected), new CommonValueFinder.ValueSelector<string, StatusChartBar>(DelegateCache.Instance.GetLabelFlagText)));
            }
        }

        private void ApplyLinkTextHandler(CommandItem commandEventArgs)
        {
            // Same closure pattern, applied through the selection only when the label predicate
            // holds.
            AkaYAxisLabelClosure local = new AkaYAxisLabelClosure();
            local.eCC = this;
            local.eCc = commandEventArgs;
            if (this.HasLinkEditPredicate() == true)
            {
                this.ForEachSelected(new Action<StatusChartBar>(local.A));
            }
        }

        private void ApplyLinkTextAlt(CommandItem commandEventArgs)
        {
            // Same closure pattern again, with the style closure's A applied per selected item.
            AkaStyleBindingClosure local = new AkaStyleBindingClosure();
            local.eCD = this;
            local.eCd = commandEventArgs;
            if (this.HasLinkEditPredicate() == true)
            {
                this.ForEachSelected(new Action<StatusChartBar>(local.A));
            }
        }

        private void ApplyLinkBoolValue(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common IsLabelEnabled value becomes the current value.
            this.SetLinkEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<bool, StatusChartBar>(new CommonValueFinder.ItemProducer<StatusChartBar>(this.ForEachSelected), new CommonValueFinder.ValueSelector<bool, StatusChartBar>(DelegateCache.Instance.IsLabelEnabled)));
            }
        }

        private void ApplyLinkBoolToggle(CommandItem commandEventArgs)
        {
            // eCe is the single value applied to every selected item.
            AkaLegendVisibilityClosure local = new AkaLegendVisibilityClosure();
            local.eCE = this;
            if (this.HasLinkEditPredicate() == true)
            {
                // Defaults to true; a reported common IsLabelVisible value is inverted. Example:
                // all hidden gives current false, so true is applied.
                local.eCe = true;
                bool hasResult = false;
                bool current = CommonValueFinder.GetCommonValue<bool, StatusChartBar>(new CommonValueFinder.ItemProducer<StatusChartBar>(this.ForEachSelected), new CommonValueFinder.ValueSelector<bool, StatusChartBar>(DelegateCache.Instance.IsLabelVisible), out hasResult);
                if (hasResult == true)
                {
                    local.eCe = !current;
                }

                this.ForEachSelected(new Action<StatusChartBar>(local.A));
            }
        }

        private void ApplyLinkFloatValue(CommandItem commandEventArgs)
        {
            this.SetLinkEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                // The out flag separates no common scale from a real 0.
                bool hasResult = false;
                float value = CommonValueFinder.GetCommonValue<float, StatusChartBar>(new CommonValueFinder.ItemProducer<StatusChartBar>(this.ForEachSelected), new CommonValueFinder.ValueSelector<float, StatusChartBar>(DelegateCache.Instance.GetLabelScale), out hasResult);
                if (hasResult == true)
                {
                    commandEventArgs.SetCurrentValue(value);
                }
                else
                {
                    // No common scale across the selection clears the current value to null.
                    commandEventArgs.SetCurrentValue(null);
                }
            }
        }

        private void ApplyLinkParsedFloat(CommandItem commandEventArgs)
        {
            // eCf is filled by TryParse; a failed parse leaves nothing applied.
            AkaTextScaleClosure local = new AkaTextScaleClosure();
            local.eCF = this;
            local.eCf = 0f;
            // Text from ToStringOrEmpty is parsed with the current culture; a null command value
            // becomes "" and fails to parse, so nothing is applied.
            if (this.HasLinkEditPredicate() == true && float.TryParse(this.ToStringOrEmpty(commandEventArgs.GetCurrentValue()), out local.eCf) == true)
            {
                this.ForEachSelected(new Action<StatusChartBar>(local.A));
            }
        }

        #endregion

        #region StatusChart

        /// <summary>Returns if any selected object is of the matching kind.</summary>
        internal bool HasNodeEditPredicate()
        {
            if (this.GetActiveObject() != null)
            {
                // Same gate with the IsRichTextItem predicate; drives every StatusChart handler
                // below.
                return this.GetActiveObject().V().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsRichTextItem));
            }

            return false;
        }

        /// <summary>Runs the action on each matching selected object.</summary>
        /// <param name="act">The function to be executed.</param>
        internal void ForEachSelected(Action<StatusChart> act)
        {
            // The closure keeps the typed action in eCG and exposes A for the selection's ForEach.
            AkDHandlerClosure local = new AkDHandlerClosure();
            local.eCG = act;
            // The scope covers the full pass over the selection and is disposed by using.
            using (this.GetProjectContext().HUX.CreateScope((Func<IDisposable>)null, (string)null))
            {
                if (this.GetActiveObject() != null)
                {
                    this.GetActiveObject().V().GetSelection().ForEach(new Action<IPositionedObject>(local.A));
                }
            }
        }

        /// <summary>Command OnUpdate.</summary>
        internal void SetNodeEditState(CommandItem commandEventArgs)
        {
            // Disabled first, then enabled only if the rich-text predicate holds.
            commandEventArgs.SetEnabled(false);
            if (this.HasNodeEditPredicate() == true)
            {
                commandEventArgs.SetEnabled(true);
            }
        }

        /// <summary>Returns the text of a value, or an empty string for null.</summary>
        private string ToStringOrEmpty(object value)
        {
            // Lets the parse handlers pass a null command value to TryParse as "" instead of null;
            // any other value uses its own ToString.
            if (value != null)
            {
                return value.ToString();
            }

            return string.Empty;
        }

        private void ApplyNodeNameHandler(CommandItem commandEventArgs)
        {
            // Controller and command are handed to the closure, whose A runs per selected
            // StatusChart.
            AkDStyleBindingClosure local = new AkDStyleBindingClosure();
            local.eCg = this;
            local.eCH = commandEventArgs;
            if (this.HasNodeEditPredicate() == true)
            {
                this.ForEachSelected(new Action<StatusChart>(local.A));
            }
        }

        private void ApplyNodeNameValue(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common GetRichTextValue string is shown.
            this.SetNodeEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<string, StatusChart>(new CommonValueFinder.ItemProducer<StatusChart>(this.ForEachSelected), new CommonValueFinder.ValueSelector<string, StatusChart>(DelegateCache.Instance.GetRichTextValue)));
            }
        }

        private void ApplyNodeNameLabelHandler(CommandItem commandEventArgs)
        {
            // Same closure pattern with the title-binding closure.
            AkDTitleBindingClosure local = new AkDTitleBindingClosure();
            local.eCh = this;
            local.eCI = commandEventArgs;
            if (this.HasNodeEditPredicate() == true)
            {
                this.ForEachSelected(new Action<StatusChart>(local.A));
            }
        }

        private void ApplyNodeNameAlt(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common GetRichTextAlternate string is shown.
            this.SetNodeEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<string, StatusChart>(new CommonValueFinder.ItemProducer<StatusChart>(this.ForEachSelected), new CommonValueFinder.ValueSelector<string, StatusChart>(DelegateCache.Instance.GetRichTextAlternate)));
            }
        }

        private void ApplyNodeNameLabel(CommandItem commandEventArgs)
        {
            // Same closure pattern with the X-axis label closure.
            AkDXAxisLabelClosure local = new AkDXAxisLabelClosure();
            local.eCi = this;
            local.eCJ = commandEventArgs;
            if (this.HasNodeEditPredicate() == true)
            {
                this.ForEachSelected(new Action<StatusChart>(local.A));
            }
        }

        private void ApplyNodeTextValue(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common GetRichTextFlag string is shown.
            this.SetNodeEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<string, StatusChart>(new CommonValueFinder.ItemProducer<StatusChart>(this.ForEachSelected), new CommonValueFinder.ValueSelector<string, StatusChart>(DelegateCache.Instance.GetRichTextFlag)));
            }
        }

        private void ApplyNodeTextLabel(CommandItem commandEventArgs)
        {
            // Same closure pattern with the Y-axis label closure.
            AkDYAxisLabelClosure local = new AkDYAxisLabelClosure();
            local.eCj = this;
            local.eCK = commandEventArgs;
            if (this.HasNodeEditPredicate() == true)
            {
                this.ForEachSelected(new Action<StatusChart>(local.A));
            }
        }

        private void ApplyNodeIntValue(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common GetRichTextIndex integer is shown; this
            // overload has no out flag.
            this.SetNodeEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<int, StatusChart>(new CommonValueFinder.ItemProducer<StatusChart>(this.ForEachSelected), new CommonValueFinder.ValueSelector<int, StatusChart>(DelegateCache.Instance.GetRichTextIndex)));
            }
        }

        private void ApplyNodeIntLabel(CommandItem commandEventArgs)
        {
            // Same closure pattern with the time-range closure.
            AkDTimeRangeClosure local = new AkDTimeRangeClosure();
            local.eCk = this;
            local.eCL = commandEventArgs;
            if (this.HasNodeEditPredicate() == true)
            {
                this.ForEachSelected(new Action<StatusChart>(local.A));
            }
        }

        private void ApplyNodeCodeValue(CommandItem commandEventArgs)
        {
            // Enabled state first, then the common FormatUnitText string is shown.
            this.SetNodeEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                commandEventArgs.SetCurrentValue(CommonValueFinder.GetCommonValue<string, StatusChart>(new CommonValueFinder.ItemProducer<StatusChart>(this.ForEachSelected), new CommonValueFinder.ValueSelector<string, StatusChart>(DelegateCache.Instance.FormatUnitText)));
            }
        }

        private void ApplyNodeCodeLabel(CommandItem commandEventArgs)
        {
            // Same closure pattern with the time-scale closure.
            AkDTimeScaleClosure local = new AkDTimeScaleClosure();
            local.eCl = this;
            local.eCM = commandEventArgs;
            if (this.HasNodeEditPredicate() == true)
            {
                this.ForEachSelected(new Action<StatusChart>(local.A));
            }
        }

        /// <summary>Returns the time unit names for the active run.</summary>
        private object GetNodeTypeNames(CommandItem commandEventArgs)
        {
            // The time-unit names come from UnitConverter.A; the active run's currency options are
            // passed as the filter holder when a run is active, otherwise null. The names are
            // copied into a new List<string> returned as object.
            return new List<string>(UnitConverter.A(UnitType.Time, (IUnitFilterHolder)(this.ActiveRun != null ? this.ActiveRun.GetCurrencyOptions() : null), UnitConverter.lxo.eTW));
        }

        private void ApplyNodeFloatValue(CommandItem commandEventArgs)
        {
            this.SetNodeEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                // The out flag separates no common scale from a real 0.
                bool hasResult = false;
                float value = CommonValueFinder.GetCommonValue<float, StatusChart>(new CommonValueFinder.ItemProducer<StatusChart>(this.ForEachSelected), new CommonValueFinder.ValueSelector<float, StatusChart>(DelegateCache.Instance.GetRichTextScale), out hasResult);
                if (hasResult == true)
                {
                    commandEventArgs.SetCurrentValue(value);
                }
                else
                {
                    // No common scale clears the current value to null.
                    commandEventArgs.SetCurrentValue(null);
                }
            }
        }

        private void ApplyNodeParsedFloat(CommandItem commandEventArgs)
        {
            // eCO is filled by TryParse; on failure nothing is applied.
            AkDTextScaleClosure local = new AkDTextScaleClosure();
            local.eCn = this;
            local.eCO = 0f;
            // Both conditions must hold: a rich-text item in the selection and command text that
            // parses as a float in the current culture.
            if (this.HasNodeEditPredicate() == true && float.TryParse(this.ToStringOrEmpty(commandEventArgs.GetCurrentValue()), out local.eCO) == true)
            {
                this.ForEachSelected(new Action<StatusChart>(local.A));
            }
        }

        #endregion

        #region StackedBar

        /// <summary>Returns if any selected object is a stacked bar.</summary>
        private bool HasLinkCommandPredicate()
        {
            if (this.GetActiveObject() != null)
            {
                // Gates all stacked-bar handlers through the IsStackedBarItem predicate; false
                // without an active SymbolEditor.
                return this.GetActiveObject().V().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsStackedBarItem));
            }

            return false;
        }

        /// <summary>Runs the action on each selected stacked bar.</summary>
        /// <param name="act">The function to be executed.</param>
        private void ForEachSelected(Action<StackedBarObject> act)
        {
            // The closure stores the typed action in eCo for the selection's ForEach.
            AkEHandlerClosure local = new AkEHandlerClosure();
            local.eCo = act;
            // The scope covers the full pass over the selection and is disposed by using.
            using (this.GetProjectContext().HUX.CreateScope((Func<IDisposable>)null, (string)null))
            {
                if (this.GetActiveObject() != null)
                {
                    this.GetActiveObject().V().GetSelection().ForEach(new Action<IPositionedObject>(local.A));
                }
            }
        }

        /// <summary>Command OnUpdate.</summary>
        private void SetShapeEditState(CommandItem commandEventArgs)
        {
            // Disabled first, then enabled only if a stacked bar is selected.
            commandEventArgs.SetEnabled(false);
            if (this.HasLinkCommandPredicate() == true)
            {
                commandEventArgs.SetEnabled(true);
            }
        }

        /// <summary>Get stacked bar shape</summary>
        /// <param name="commandEventArgs">The Command argument</param>
        /// <returns>Returns the shape of the stacked bar that the command stands for</returns>
        private EvlaRex.StackedBarShape ReadBarShape(CommandItem commandEventArgs)
        {
            // Rectangle is the default, so any command other than the two below also reads as
            // Rectangle.
            EvlaRex.StackedBarShape stackedBarShape = EvlaRex.StackedBarShape.Rectangle;
            switch (commandEventArgs.GetCommand())
            {
                case Dorvetec.Subdermal.DorvetecCommand.StackedBarShapeSquare:
                    // The Square command maps to Rectangle.
                    stackedBarShape = EvlaRex.StackedBarShape.Rectangle;
                    break;

                case Dorvetec.Subdermal.DorvetecCommand.StackedBarShapeCircle:
                    // The Circle command maps to Ellipse.
                    stackedBarShape = EvlaRex.StackedBarShape.Ellipse;
                    break;
            }

            return stackedBarShape;
        }

        /// <summary>Check the stacked bar shape</summary>
        /// <param name="commandEventArgs">The Command argument</param>
        private void UpdateBarShapeChecked(CommandItem commandEventArgs)
        {
            // The command's own shape is read first, then compared with the selection's common
            // shape to decide the check mark.
            EvlaRex.StackedBarShape commandStackedBarShape = this.ReadBarShape(commandEventArgs);

            // get the stacked bar shape from the selected object
            this.SetShapeEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                bool hasResult = false;
                // A check is shown only when a common shape is reported and equals the command's
                // shape. Example: all bars Ellipse and the Circle command gives true; the Square
                // command gives false.
                EvlaRex.StackedBarShape stackedBarShapeType = CommonValueFinder.GetCommonValue<EvlaRex.StackedBarShape, StackedBarObject>(new CommonValueFinder.ItemProducer<StackedBarObject>(this.ForEachSelected), new CommonValueFinder.ValueSelector<EvlaRex.StackedBarShape, StackedBarObject>(DelegateCache.Instance.GetStackedBarShape), out hasResult);
                if (hasResult == true)
                {
                    commandEventArgs.SetCurrentValue(stackedBarShapeType == commandStackedBarShape);
                }
                else
                {
                    // No common shape leaves every shape command unchecked.
                    commandEventArgs.SetCurrentValue(false);
                }
            }
        }

        /// <summary>Set the shape of the command on the selected stacked bars</summary>
        /// <param name="commandEventArgs">The Command argument</param>
        private void ApplyBarShape(CommandItem commandEventArgs)
        {
            // The shape is read from the command once and stored in eCp, so every selected bar
            // receives the same shape.
            StackedBarShapeClosure local = new StackedBarShapeClosure();
            local.eCP = this;
            local.eCp = this.ReadBarShape(commandEventArgs);
            if (this.HasLinkCommandPredicate() == true)
            {
                this.ForEachSelected(new Action<StackedBarObject>(local.A));
            }
        }

        /// <summary>Get the stacked bar scale</summary>
        /// <param name="commandEventArgs">The Command argument</param>
        /// <returns>Returns the scale type that the command stands for</returns>
        private EvlaRex.StackedBarScaleType ReadBarScaleType(CommandItem commandEventArgs)
        {
            // None is the default, so commands other than the two below read as None.
            EvlaRex.StackedBarScaleType scaleType = EvlaRex.StackedBarScaleType.None;
            switch (commandEventArgs.GetCommand())
            {
                case Dorvetec.Subdermal.DorvetecCommand.StackedBarScaleTypeNone:
                    scaleType = EvlaRex.StackedBarScaleType.None;
                    break;

                case Dorvetec.Subdermal.DorvetecCommand.StackedBarScaleTypeVolume:
                    scaleType = EvlaRex.StackedBarScaleType.Volume;
                    break;
            }
            return scaleType;
        }

        /// <summary>Check the stacked bar scale</summary>
        /// <param name="commandEventArgs">The Command argument</param>
        private void ApplyBarScaleType(CommandItem commandEventArgs)
        {
            // Sets a check mark rather than applying anything: true only when the selection shares
            // a scale type equal to the command's.
            EvlaRex.StackedBarScaleType commandScale = this.ReadBarScaleType(commandEventArgs);

            // get the stacked bar scale from the selected object
            this.SetShapeEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                bool hasResult = false;
                // Example: all selected bars Volume and the Volume command gives true; mixed scale
                // types report no common value and give false.
                EvlaRex.StackedBarScaleType scaleType = CommonValueFinder.GetCommonValue<EvlaRex.StackedBarScaleType, StackedBarObject>(new CommonValueFinder.ItemProducer<StackedBarObject>(this.ForEachSelected), new CommonValueFinder.ValueSelector<EvlaRex.StackedBarScaleType, StackedBarObject>(DelegateCache.Instance.GetStackedBarScaleType), out hasResult);
                if (hasResult == true)
                {
                    commandEventArgs.SetCurrentValue(scaleType == commandScale);
                }
                else
                {
                    commandEventArgs.SetCurrentValue(false);
                }
            }
        }

        /// <summary>Set the scale of the command on the selected stacked bars</summary>
        /// <param name="commandEventArgs">The Command argument</param>
        private void ApplyBarScaleLabel(CommandItem commandEventArgs)
        {
            // Applies the command's scale type, held in eCq, to each selected stacked bar.
            StackedBarScaleTypeClosure local = new StackedBarScaleTypeClosure();
            local.eCQ = this;
            local.eCq = this.ReadBarScaleType(commandEventArgs);
            if (this.HasLinkCommandPredicate() == true)
            {
                this.ForEachSelected(new Action<StackedBarObject>(local.A));
            }
        }

        /// <summary>Get the stacked bar Floor display</summary>
        /// <param name="commandEventArgs">The Command argument</param>
        /// <returns>Returns the display type that the command stands for</returns>
        private EvlaRex.StackedBarFloorDisplayType ReadFloorDisplayType(CommandItem commandEventArgs)
        {
            // None is the default; None, Left and Right each map to the matching display type.
            EvlaRex.StackedBarFloorDisplayType displayType = EvlaRex.StackedBarFloorDisplayType.None;
            switch (commandEventArgs.GetCommand())
            {
                case Dorvetec.Subdermal.DorvetecCommand.StackedBarFloorDisplayTypeNone:
                    displayType = EvlaRex.StackedBarFloorDisplayType.None;
                    break;

                case Dorvetec.Subdermal.DorvetecCommand.StackedBarFloorDisplayTypeLeft:
                    displayType = EvlaRex.StackedBarFloorDisplayType.Left;
                    break;

                case Dorvetec.Subdermal.DorvetecCommand.StackedBarFloorDisplayTypeRight:
                    displayType = EvlaRex.StackedBarFloorDisplayType.Right;
                    break;
            }

            return displayType;
        }

        /// <summary>Check the stacked bar display mode</summary>
        /// <param name="commandEventArgs">The Command argument</param>
        private void ApplyFloorDisplayType(CommandItem commandEventArgs)
        {
            // Sets a check mark: true only when the selection shares a floor display type equal to
            // the command's.
            EvlaRex.StackedBarFloorDisplayType commandDisplay = this.ReadFloorDisplayType(commandEventArgs);

            // get the display mode from the selected object
            this.SetShapeEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                bool hasResult = false;
                // Example: all bars Left and the Left command gives true; the Right command or
                // mixed types give false.
                EvlaRex.StackedBarFloorDisplayType displayType = CommonValueFinder.GetCommonValue<EvlaRex.StackedBarFloorDisplayType, StackedBarObject>(new CommonValueFinder.ItemProducer<StackedBarObject>(this.ForEachSelected), new CommonValueFinder.ValueSelector<EvlaRex.StackedBarFloorDisplayType, StackedBarObject>(DelegateCache.Instance.GetStackedBarFloorDisplay), out hasResult);
                if (hasResult == true)
                {
                    commandEventArgs.SetCurrentValue(displayType == commandDisplay);
                }
                else
                {
                    commandEventArgs.SetCurrentValue(false);
                }
            }
        }

        /// <summary>Set the display mode of the command on the selected stacked bars</summary>
        /// <param name="commandEventArgs">The Command argument</param>
        private void ApplyFloorDisplayLabel(CommandItem commandEventArgs)
        {
            // The floor display type read from the command is held in eCr and applied to each
            // selected bar.
            StackedBarFloorDisplayClosure local = new StackedBarFloorDisplayClosure();
            local.eCR = this;
            local.eCr = this.ReadFloorDisplayType(commandEventArgs);
            if (this.HasLinkCommandPredicate() == true)
            {
                this.ForEachSelected(new Action<StackedBarObject>(local.A));
            }
        }

        #endregion

        #region NumericItems

        /// <summary>Returns if any selected object is a numeric item.</summary>
        private bool HasDoubleEditPredicate()
        {
            if (this.GetActiveObject() != null)
            {
                // Gates the numeric-item handlers through the IsNumericItem predicate.
                return this.GetActiveObject().V().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsNumericItem));
            }

            return false;
        }

        /// <summary>Runs the action on each selected numeric item.</summary>
        /// <param name="act">The function to be executed.</param>
        private void ForEachSelected(Action<AgentModel.NumericDisplay> act)
        {
            // The closure stores the typed action in eCS for the selection's ForEach.
            AKyHandlerClosure local = new AKyHandlerClosure();
            local.eCS = act;
            // The scope covers the full pass over the selection and is disposed by using.
            using (this.GetProjectContext().HUX.CreateScope((Func<IDisposable>)null, (string)null))
            {
                if (this.GetActiveObject() != null)
                {
                    this.GetActiveObject().V().GetSelection().ForEach(new Action<IPositionedObject>(local.A));
                }
            }
        }

        /// <summary>Command OnUpdate.</summary>
        private void SetDoubleEditState(CommandItem commandEventArgs)
        {
            // Disabled first, then enabled only if a numeric item is selected.
            commandEventArgs.SetEnabled(false);
            if (this.HasDoubleEditPredicate() == true)
            {
                commandEventArgs.SetEnabled(true);
            }
        }

        private void ApplyDoubleValue(CommandItem commandEventArgs)
        {
            this.SetDoubleEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                bool hasResult = false;
                // The out flag separates no common value from a real 0.
                double value = CommonValueFinder.GetCommonValue<double, AgentModel.NumericDisplay>(new CommonValueFinder.ItemProducer<AgentModel.NumericDisplay>(this.ForEachSelected), new CommonValueFinder.ValueSelector<double, AgentModel.NumericDisplay>(DelegateCache.Instance.GetNumericValue), out hasResult);
                if (hasResult == true)
                {
                    commandEventArgs.SetCurrentValue(value);
                }
                else
                {
                    // No common value across selected numeric items clears the current value to
                    // null.
                    commandEventArgs.SetCurrentValue(null);
                }
            }
        }

        private void ApplyParsedDouble(CommandItem commandEventArgs)
        {
            // eCT is filled by TryParse; a failed parse leaves nothing applied.
            AKyTextScaleClosure local = new AKyTextScaleClosure();
            local.eCs = this;
            local.eCT = 0d;
            // Parsed with double.TryParse in the current culture. Example: "2.25" sets 2.25 on
            // each selected numeric item; "" from a null value sets nothing.
            if (this.HasDoubleEditPredicate() == true && double.TryParse(this.ToStringOrEmpty(commandEventArgs.GetCurrentValue()), out local.eCT) == true)
            {
                this.ForEachSelected(new Action<AgentModel.NumericDisplay>(local.A));
            }
        }

        #endregion

        #region EditableItems

        /// <summary>Returns if any selected object is editable.</summary>
        private bool HasRecordPredicate()
        {
            if (this.GetActiveObject() != null)
            {
                // Gates the editable-item commands through the IsEditableItem predicate.
                return this.GetActiveObject().V().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsEditableItem));
            }

            return false;
        }

        private void SetRecordEditState(CommandItem commandEventArgs)
        {
            // Disabled first, then enabled only if an editable item is selected.
            commandEventArgs.SetEnabled(false);
            if (this.HasRecordPredicate() == true)
            {
                commandEventArgs.SetEnabled(true);
            }
        }

        private void RunRecordAction(CommandItem commandEventArgs)
        {
            // Guarded, so the command does nothing when the active view is not a SymbolEditor.
            if (this.GetActiveObject() != null)
            {
                this.GetActiveObject().AddSubgraphSymbol();
            }
        }

        private void ApplyRecordEnabled(CommandItem commandEventArgs)
        {
            // The predicate runs first; it is true only with an active SymbolEditor, which is what
            // allows the unchecked call below.
            this.SetRecordEditState(commandEventArgs);
            if (commandEventArgs.IsEnabled() == true)
            {
                // Narrows the enabled state further: the editor must also report that the selected
                // point can be removed.
                commandEventArgs.SetEnabled(this.GetActiveObject().CanRemoveSelectedPoint());
            }
        }

        private void RunRecordStop(CommandItem commandEventArgs)
        {
            // Guarded like RunRecordAction.
            if (this.GetActiveObject() != null)
            {
                this.GetActiveObject().RemoveSelectedPoint();
            }
        }

        #endregion

        #region LinkCommands

        /// <summary>Returns if any selected object in the facility view is not auto-created.</summary>
        private bool HasLinkRunPredicate()
        {
            // Link predicates read the facility host's selection, not the editor selection used
            // above; the IsNonAutoCreatedObject predicate is tested there.
            if (this.GetActiveLink() != null)
            {
                return this.GetActiveLink().GetFacilityHost().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsNonAutoCreatedObject));
            }

            return false;
        }

        private void SetLinkRunState(CommandItem commandEventArgs)
        {
            // Enabled and available are reset together and raised together, so they never differ
            // after this handler.
            commandEventArgs.SetEnabled(false);
            commandEventArgs.SetAvailable(false);
            if (this.HasLinkRunPredicate() == true)
            {
                commandEventArgs.SetEnabled(true);
                commandEventArgs.SetAvailable(true);
            }
        }

        private void RunLinkReset(CommandItem commandEventArgs)
        {
            // Arranges horizontally through the facility view; nothing happens without an active
            // facility view.
            if (this.GetActiveLink() != null)
            {
                this.GetActiveLink().ArrangeHorizontally();
            }
        }

        private void RunLinkClear(CommandItem commandEventArgs)
        {
            // Arranges vertically through the facility view; guarded the same way.
            if (this.GetActiveLink() != null)
            {
                this.GetActiveLink().ArrangeVertically();
            }
        }

        /// <summary>Determine if the Insert Node into Link command is enabled.</summary>
        /// <returns>True if the Insert Node into Link command is enabled</returns>
        private bool HasLinkCheckPredicate()
        {
            // Requires exactly one selected object before the IsNonAutoCreatedInstance predicate
            // is tested; the null check comes first so the selection is read only on a facility
            // view.
            if (this.GetActiveLink() != null && this.GetActiveLink().GetFacilityHost().GetSelection().IsSingle())
            {
                return this.GetActiveLink().GetFacilityHost().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsNonAutoCreatedInstance));
            }

            return false;
        }

        /// <summary>Update method for the Insert Node into Link command</summary>
        /// <param name="commandEventArgs">The command request to insert a node into a link</param>
        private void SetLinkCheckState(CommandItem commandEventArgs)
        {
            // Disabled first; availability then copies the final enabled state.
            commandEventArgs.SetEnabled(false);
            if (this.HasLinkCheckPredicate() == true)
            {
                commandEventArgs.SetEnabled(true);
            }

            commandEventArgs.SetAvailable(commandEventArgs.IsEnabled());
        }

        /// <summary>Lists the nodes that can be inserted into a link.</summary>
        private object GetInsertNodeChoices(CommandItem commandEventArgs)
        {
            List<IMenuItem> items = new List<IMenuItem>();
            // Not null-guarded; it relies on the command being available only while a facility
            // view is active. Root classes are left out, as the replace menu leaves them out.
            foreach (NodeObject node in this.GetActiveLink().GetLibraryManager().GetLibraries().ListOfAll<NodeObject>(false, false))
            {
                if (!node.IsRootClass())
                {
                    // Each menu item carries its node as the value, which ApplyInsertNodeChoice
                    // reads back from the command's current value.
                    items.Add(new CommandMenuItem(node.Name, Dorvetec.Subdermal.DorvetecCommand.InsertNodeIntoLink, node));
                }
            }

            return items;
        }

        /// <summary>Exec method for the Insert Node into Link command</summary>
        /// <param name="commandEventArgs">The command request to insert a node into a link</param>
        private void ApplyInsertNodeChoice(CommandItem commandEventArgs)
        {
            if (this.GetActiveLink() != null)
            {
                // A value that is not a NodeObject becomes null through the as cast and is
                // ignored.
                NodeObject node = commandEventArgs.GetCurrentValue() as NodeObject;
                if (node != null)
                {
                    this.GetActiveLink().EditLinkGeometry(node);
                }
            }
        }

        /// <summary>Determine if the Remove Node and Join Links command is enabled.</summary>
        /// <returns>True if the Remove Node and Join Links command is enabled</returns>
        private bool HasRemoveNodePredicate()
        {
            // Same single-selection gate, tested with the AllChildrenNotAutoCreated predicate.
            if (this.GetActiveLink() != null && this.GetActiveLink().GetFacilityHost().GetSelection().IsSingle())
            {
                return this.GetActiveLink().GetFacilityHost().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.AllChildrenNotAutoCreated));
            }

            return false;
        }

        /// <summary>Update method for the Remove Node and Join Links command</summary>
        /// <param name="commandEventArgs">The command request to remove node and join links</param>
        private void SetRemoveNodeState(CommandItem commandEventArgs)
        {
            // Disabled first; availability then copies the final enabled state.
            commandEventArgs.SetEnabled(false);
            if (this.HasRemoveNodePredicate() == true)
            {
                commandEventArgs.SetEnabled(true);
            }

            commandEventArgs.SetAvailable(commandEventArgs.IsEnabled());
        }

        /// <summary>Lists the links that the selected node can be joined into.</summary>
        private object GetRemoveNodeChoices(CommandItem commandEventArgs)
        {
            List<IMenuItem> items = new List<IMenuItem>();
            // The null-conditional with ?? false yields an empty list when no facility view is
            // active or the selection is not a single object.
            if (this.GetActiveLink()?.GetFacilityHost().GetSelection().IsSingle() ?? false)
            {
                // Only a ChartSettings first selection is used; its ObjectInstance must be a
                // FacilityNode.
                ChartSettings settings = this.GetActiveLink().GetFacilityHost().GetSelection().GetFirst() as ChartSettings;
                if (settings != null)
                {
                    FacilityNode node = settings.ObjectInstance as FacilityNode;
                    // Choices are offered only for a node with exactly two links; one menu item
                    // per link, each carrying the node and that link as a tuple. Example: a node
                    // joining L1 and L2 gives two items built from the kC format with each link's
                    // instance name.
                    if (node != null && node.CountLinks() == 2)
                    {
                        foreach (NetworkLink link in node.EnumerateLinks())
                        {
                            items.Add(new CommandMenuItem(string.Format(LocalizedStrings.kC(), link.InstanceName), Dorvetec.Subdermal.DorvetecCommand.RemoveNodeAndJoinLinks, Tuple.Create<FacilityNode, NetworkLink>(node, link)));
                        }
                    }
                }
            }

            // Empty when any condition above fails, so the menu shows no choices.
            return items;
        }

        /// <summary>Exec method for the Remove Node and Join Links command</summary>
        /// <param name="commandEventArgs">The command request to remove node and join links</param>
        private void ApplyRemoveNodeChoice(CommandItem commandEventArgs)
        {
            if (this.GetActiveLink() != null)
            {
                // The tuple built in GetRemoveNodeChoices comes back as the current value;
                // anything else casts to null and is ignored.
                Tuple<FacilityNode, NetworkLink> choice = commandEventArgs.GetCurrentValue() as Tuple<FacilityNode, NetworkLink>;
                if (choice != null)
                {
                    // Passes the node and the chosen link, in that order, to ConnectLinkToNode.
                    this.GetActiveLink().ConnectLinkToNode(choice.Item1, choice.Item2);
                }
            }
        }

        #endregion
    }
}
