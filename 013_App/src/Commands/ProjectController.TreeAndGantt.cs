/*
 * Command handlers of ProjectController that decide whether commands are enabled, shown or
 * checked, and then carry them out, for rate tables, neural network models, data connector
 * bindings, Gantt views and log filters. Each update handler takes a CommandItem and sets its
 * state from the active view returned by accessors such as ActiveHierarchyView, ActiveEditor2,
 * GetActiveTaskGanttView and GetResourceGanttView. The matching execute handler looks that view up
 * again and calls into it, so nothing is cached between the two calls. Running to a selected Gantt
 * item keeps a scheduled breakpoint item in the activeRun field until SelectObjectFromEvent or the
 * caller clears it. The second namespace holds ModelLoader, a neural network model that keeps an
 * ONNX file's bytes, writes them into the project XML as base64 and evaluates them through an ONNX
 * Runtime session.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Adapters2;
using App.Caching;
using App.Collections;
using App.Commands;
using App.Diagnostics;
using App.Drawing;
using App.Edits;
using App.Elements;
using App.Elements2;
using App.Experimentation;
using App.FunctionBases;
using App.ListViews;
using App.Model;
using App.ModelHelper;
using App.Properties;
using App.ResourceLogs;
using App.Support;
using App.Support2;
using App.Tables;
using App.Tokens;
using App.ViewStates;
using AutoCompleteProviders;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using Dorvetec.Subdermal.Commands;
using GalteZa;
using GalteZa.Extensions;
using Timeline;
using ValueProviders;
using ResourceGanttView = Timeline.ResourceGanttView;

namespace Commands
{
    internal sealed partial class ProjectController : IDisposable
    {
        #region Rate Tables

        /// <summary>
        /// Enables the command when the selected rate table belongs to the active selection context.
        /// </summary>
        /// <summary>The brackets trimmed from an indexed name such as "Worker[3]" before its index is parsed.</summary>
        private static readonly char[] BracketChars = { '[', ']' };

        /// <summary>
        /// Starts from the state UpdateTypeThirteenState sets and can only narrow it. When that
        /// call leaves the command disabled, the selection is never inspected. Otherwise the
        /// command stays enabled only if the rate table view is active, ActiveTypeThirteen returns
        /// a view, and the selected grid object is a RateTable whose owner is that view's
        /// SelectionContext.
        /// </summary>
        private void UpdateCanEditSelection(CommandItem cmd)
        {
            this.UpdateTypeThirteenState(cmd);

            if (cmd.IsEnabled())
            {
                IGridObject obj = this.GetSelectedGridObject();

                // The && chain short-circuits left to right, so the null test on
                // ActiveTypeThirteen always runs before its SelectionContext is read in the last
                // term.
                bool enabled = this.IsModelViewActive(ModelViewType.RateTable)
                    && this.ActiveTypeThirteen() != null
                    && obj != null
                    && obj is RateTable rateTable
                    && rateTable.GetOwner() == this.ActiveTypeThirteen().SelectionContext;

                cmd.SetEnabled(enabled);
            }
        }

        /// <summary>
        /// Adds a new item to the active view.
        /// </summary>
        private void RefreshActiveEditor(CommandItem cmd)
        {
            // With no ActiveTypeThirteen view the command does nothing; otherwise AddItem is
            // forwarded to that view unchanged.
            if (this.ActiveTypeThirteen() != null)
            {
                this.ActiveTypeThirteen().AddItem();
            }
        }

        /// <summary>
        /// Begins editing the name of the selected item in place.
        /// </summary>
        private void BeginRenameInPlace(CommandItem cmd)
        {
            // The rename is started on the view's tree, so it acts on whatever item that tree has
            // selected.
            if (this.ActiveTypeThirteen() != null)
            {
                this.ActiveTypeThirteen().GetTreeView().BeginRenameItemInPlace();
            }
        }

        #endregion

        #region Neural Networks

        /// <summary>
        /// Enables the neural network commands.
        /// </summary>
        private void UpdateNeuralNetworkEnabled(CommandItem cmd)
        {
            // Passing Unspecified with both flags false means only the view-active and engine
            // checks decide; the selected object is never looked at.
            cmd.SetEnabled(this.IsNeuralNetworkModelAvailable(NeuralNetworkModelType.Unspecified, false, false));
        }

        /// <summary>
        /// Gets the neural network models view if it is the active view.
        /// </summary>
        public NeuralNetworkModelsView ActiveEditor2()
        {
            // Yields the container's NeuralNetworkModels only when activeViewKey equals the view
            // the container gives for NeuralNetworkModel; a null key, a null container or any
            // other active view gives null.
            if (this.activeViewKey != null)
            {
                if (this.activeViewKey == this.GetModelViewContainer()?.GetView(ModelViewType.NeuralNetworkModel))
                {
                    return this.GetModelViewContainer().NeuralNetworkModels;
                }
            }
            return null;
        }

        /// <summary>
        /// Determines if a neural network model command is valid for the specified model type.
        /// </summary>
        /// <param name="type">The neural network model type.</param>
        /// <param name="designable">Indicates if the model must have inputs.</param>
        /// <param name="trained">Indicates if the model must be trained.</param>
        internal bool IsNeuralNetworkModelAvailable(NeuralNetworkModelType type = NeuralNetworkModelType.Unspecified, bool designable = false, bool trained = false)
        {
            // The checks run cheapest first: the active view, then the engine permission, and only
            // for a specific type the selected object.
            if (!this.IsModelViewActive(ModelViewType.NeuralNetworkModel))
            {
                return false;
            }

            if (!this.GetEngine().AllowsNeuralNetworks())
            {
                return false;
            }

            // Unspecified skips every selection test and answers true once the view and engine
            // checks pass.
            if (type != NeuralNetworkModelType.Unspecified)
            {
                NeuralNetworkModel item = this.GetSelectedGridObject() as NeuralNetworkModel;
                // A selected model owned by a different context is treated the same as having
                // nothing selected.
                if (item?.Owner != this.ActiveEditor2().SelectionContext)
                {
                    item = null;
                }
                if (item == null)
                {
                    return false;
                }
                // Feedforward needs a FeedforwardModel and Onnx needs a ModelLoader; any other
                // requested type passes this test. Because && binds tighter than ||, each type is
                // paired only with its own class test.
                if ((type == NeuralNetworkModelType.Feedforward) && !(item is FeedforwardModel)
                    || (type == NeuralNetworkModelType.Onnx) && !(item is ModelLoader))
                {
                    return false;
                }
                // For designable, a model with zero inputs is rejected, so only models with at
                // least one input qualify.
                if (designable && item.GetInputCount() == 0)
                {
                    return false;
                }
                // For trained, the model's IsTrained decides; a ModelLoader counts as trained
                // whenever it holds ONNX bytes.
                if (trained && !item.IsTrained)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if there is neural network training data to generate.
        /// </summary>
        internal bool HasModelTrainingData()
        {
            if (!this.IsModelViewActive(ModelViewType.NeuralNetworkModel))
            {
                return false;
            }

            if (!this.GetEngine().AllowsNeuralNetworks())
            {
                return false;
            }

            // A busy run reports no data, which keeps the command disabled while it works. A null
            // ActiveRun makes this test false, and the final expression then yields false as well.
            if (this.ActiveRun?.IsBusy() == true)
            {
                return false;
            }

            // The null-conditional chain makes Count a nullable int; a null compared with 0 is
            // false, so a missing run or model gives false instead of throwing.
            return this.ActiveRun?.GetModel()?.GetTrainingData().Count > 0;
        }

        /// <summary>
        /// Generates the training data of the neural network models.
        /// </summary>
        internal void GenerateNeuralNetworkTrainingData()
        {
            // The releaser is created before the resume check. Its Lock is filled only after the
            // log entry is written, and its Finish method is handed to RunWithProgress as the
            // completion callback.
            LockReleaser releaser = new LockReleaser();
            releaser.Owner = this;
            // When the run cannot resume, nothing is logged and no dispatcher scope is opened.
            if (!this.ActiveRun.CanResumeRun())
            {
                return;
            }

            try
            {
                this.WriteLog("Generate neural network model training data");

                // The dispatcher scope spans the whole RunWithProgress call; the inner finally
                // disposes it even when an exception escapes, before any of the outer catch blocks
                // handles that exception.
                releaser.Lock = this.GetCommandDispatcher().CreateScope();
                try
                {
                    NumericUtils.RunWithProgress(this.ActiveRun, new CalendarCore.Callback(releaser.Finish));
                }
                finally
                {
                    if (releaser.Lock is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
            }
            catch (DorvetecGridDataExporterDataNotReadyException ex)
            {
                // Data-not-ready, runtime and planning exceptions are reported through
                // HandleRuntimeError; any other exception goes to HandleUnrecoverableException.
                this.HandleRuntimeError(ex);
            }
            catch (DorvetecRuntimeException ex)
            {
                this.HandleRuntimeError(ex);
            }
            catch (ExperimentRunner.PlanningException ex)
            {
                this.HandleRuntimeError(ex);
            }
            catch (Exception ex)
            {
                this.HandleUnrecoverableException(ex);
            }
        }

        #endregion

        #region Data Connectors

        /// <summary>
        /// Gets the table bindings view if it is the active view.
        /// </summary>
        internal TableBindingsProvider ActiveHierarchyView()
        {
            // Yields TableBindings only when activeViewKey is the container's TableBindings view;
            // a null key, a null container or another active view gives null.
            if (this.activeViewKey != null && this.GetModelViewContainer() != null && this.activeViewKey == this.GetModelViewContainer().GetView(ModelViewType.TableBindings))
            {
                return this.GetModelViewContainer().TableBindings;
            }
            return null;
        }

        /// <summary>
        /// Enables the command when the data connectors view is active.
        /// </summary>
        internal void UpdateTreeCommandState(CommandItem cmd)
        {
            cmd.SetEnabled(this.IsModelViewActive(ModelViewType.TableBindings));
        }

        /// <summary>
        /// Enables the command when the selected item belongs to the active selection context.
        /// </summary>
        internal void UpdateObjectSelectionState(CommandItem cmd)
        {
            // Starts from the view-active rule and then narrows it; a command already disabled
            // there is never re-enabled here.
            this.UpdateTreeCommandState(cmd);

            if (cmd.IsEnabled())
            {
                // The selected item is read once and then tested against the four kinds of object
                // whose owner can be checked.
                IItemDescriptor selectedItem = this.ActiveHierarchyView()?.GetSelectedItem();
                // Enabled only for an editable engine and a selected item that belongs to the
                // view's SelectionContext: a symbol through its data source's parent, an importer
                // through its model context, a file connection through its owner, an import script
                // through ParentObjDef. Any other item kind leaves it disabled.
                cmd.SetEnabled(
                    this.IsModelViewActive(ModelViewType.TableBindings)
                    && this.ActiveHierarchyView() != null
                    && this.GetEngine().IsEditable()
                    && selectedItem != null
                    && (
                        (selectedItem is SymbolItemDescriptor symbol && symbol.GetSymbol().GetDataSource().Parent == this.ActiveHierarchyView().SelectionContext)
                        || (selectedItem is ImporterBase importer && importer.GetModelContext() == this.ActiveHierarchyView().SelectionContext)
                        || (selectedItem is FileConnection connection && connection.GetOwner() == this.ActiveHierarchyView().SelectionContext)
                        || (selectedItem is ImportScriptItem script && script.ParentObjDef == this.ActiveHierarchyView().SelectionContext)
                    )
                );
            }
        }

        private void UpdateSelectionState3(CommandItem cmd)
        {
            // Applies exactly the rules of UpdateObjectSelectionState, with no extra checks of its
            // own.
            this.UpdateObjectSelectionState(cmd);
        }

        /// <summary>
        /// Builds the list of import definitions, with the restricted ones grouped last.
        /// </summary>
        private object GetImportTableMenuItems(CommandItem cmd)
        {
            // Returns an empty list, never null, when no importer collection is available.
            List<IMenuItem> items = new List<IMenuItem>();

            IGridImporterCollection importers = ImporterWrapper.GetImporterDefinitions(this.GetServices());
            if (importers != null)
            {
                List<IMenuItem> restricted = new List<IMenuItem>();
                for (int i = 0; i < importers.Count; ++i)
                {
                    IGridDataImporterDefinition item = importers[i];
                    // Definitions not available for the current services are left out of the menu
                    // entirely.
                    if (ImporterWrapper.IsAvailable(item, this.GetServices()))
                    {
                        Image icon = null;
                        // Reading Icon can throw; the failure is traced and the entry is still
                        // listed, only without an icon.
                        try
                        {
                            icon = item.Icon;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine($"Failed to load icon for '{item.Name}'. Exception: {ex}");
                            icon = null;
                        }

                        // The definition object itself becomes the entry's value, so the handler
                        // of CreateImportTableBinding can read it back through GetCurrentValue.
                        var menuItem = new CommandMenuItem(item.Name, DorvetecCommand.CreateImportTableBinding, item, item.Description, icon);
                        if (ImportDefinitionHelper.IsRestricted(item))
                        {
                            restricted.Add(menuItem);
                        }
                        else
                        {
                            items.Add(menuItem);
                        }
                    }
                }

                // Example: definitions A (restricted), B and C give B, C, then an argument-less
                // CommandMenuItem, then A. With no restricted definitions that extra entry is not
                // added; order within each group follows the collection.
                if (restricted.Count > 0)
                {
                    items.Add(new CommandMenuItem());
                    items.AddRange(restricted);
                }
            }

            return items;
        }

        private void UpdateImportTableEnabled(CommandItem cmd)
        {
            // Needs only a data connectors view and an editable engine; the selection plays no
            // part.
            cmd.SetEnabled(this.ActiveHierarchyView() != null && this.GetEngine().IsEditable());
        }

        /// <summary>
        /// Imports grid data with the chosen import definition.
        /// </summary>
        private void ApplyImportDefinition(CommandItem cmd)
        {
            // Any value that is not an import definition does nothing, and with no data connectors
            // view the call is skipped.
            if (cmd.GetCurrentValue() is IGridDataImporterDefinition importer)
            {
                this.ActiveHierarchyView()?.ImportGridData(importer);
            }
        }

        private void UpdateImportDefinitionState(CommandItem cmd)
        {
            // Applies exactly the rules of UpdateObjectSelectionState, with no extra checks of its
            // own.
            this.UpdateObjectSelectionState(cmd);
        }

        /// <summary>
        /// Builds the list of export definitions.
        /// </summary>
        private object GetExportTableMenuItems(CommandItem cmd)
        {
            // Unlike the import list, every exporter is listed, with no availability filter and no
            // restricted group; like it, an empty list comes back when there is no collection.
            List<IMenuItem> items = new List<IMenuItem>();

            IGridExporterCollection exporters = GridExporterHandle.GetExporterList(this.GetServices());
            if (exporters != null)
            {
                for (int i = 0; i < exporters.Count; i++)
                {
                    IGridDataExporterDefinition item = exporters[i];
                    Image icon = null;
                    try
                    {
                        // As with imports, an icon that fails to load is traced and the entry is
                        // still added without one.
                        icon = item.Icon;
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine($"Failed to load icon for '{item.Name}'. Exception: {ex}");
                        icon = null;
                    }
                    items.Add(new CommandMenuItem(item.Name, DorvetecCommand.CreateExportTableBinding, item, item.Description, icon));
                }
            }

            return items;
        }

        private void UpdateExportTableEnabled(CommandItem cmd)
        {
            // Enabling depends on the export definitions permission, not on the engine being
            // editable.
            cmd.SetEnabled(this.ActiveHierarchyView() != null && this.GetEngine().AllowsExportDefinitions());
        }

        private void UpdateTreeAvailable(CommandItem cmd)
        {
            // Enabled whenever a data connectors view is active, whatever is selected.
            cmd.SetEnabled(this.ActiveHierarchyView() != null);
        }

        /// <summary>
        /// Opens the import or export script data folder.
        /// </summary>
        private void OpenScriptDataFolder(CommandItem cmd)
        {
            // The command identity picks the folder: the import script data folder for one command
            // and the export one for the other. Nothing happens without a model or for any other
            // command.
            if (this.ActiveRun?.GetModel() != null && cmd.GetCommand() == DorvetecCommand.OpenImportScriptDataFolder)
            {
                this.OpenInExplorer(this.ActiveRun.GetModel().GetImportScriptDataFolder());
                return;
            }
            if (this.ActiveRun?.GetModel() != null && cmd.GetCommand() == DorvetecCommand.OpenExportScriptDataFolder)
            {
                this.OpenInExplorer(this.ActiveRun.GetModel().GetExportScriptDataFolder());
            }
        }

        private void UpdateExportDefinitionState(CommandItem cmd)
        {
            // Visibility follows only the script-export permission, while enabling also needs a
            // view and an editable engine; without the permission the command is hidden, and with
            // it but no view it shows disabled.
            cmd.SetEnabled(this.ActiveHierarchyView() != null && this.GetEngine().AllowsScriptExport() && this.GetEngine().IsEditable());
            cmd.SetAvailable(this.GetEngine().AllowsScriptExport());
        }

        /// <summary>
        /// Exports grid data with the chosen export definition.
        /// </summary>
        private void ApplyExportDefinition(CommandItem cmd)
        {
            // The permission is checked again at run time, so a disallowed export does nothing
            // even if the command was invoked.
            if (cmd.GetCurrentValue() is IGridDataExporterDefinition exporter && this.GetEngine().AllowsScriptExport())
            {
                this.ActiveHierarchyView()?.ExportGridData(exporter);
            }
        }

        private void ResetTreeView(CommandItem cmd)
        {
            // Opens the view's selected item; with no data connectors view nothing happens.
            this.ActiveHierarchyView()?.OpenSelectedItem();
        }

        private void BeginRenameTreeItem(CommandItem cmd)
        {
            // Starts an in-place rename on the data connectors tree's selected item.
            if (this.ActiveHierarchyView() != null)
            {
                this.ActiveHierarchyView().GetTreeView().BeginRenameItemInPlace();
            }
        }

        /// <summary>
        /// Applies the chosen binding, or queues it as an undoable command while planning.
        /// </summary>
        private void ApplyBindingSelection(CommandItem cmd)
        {
            // The value must be a Tuple<ImporterBase, Table2>; anything else, including null, does
            // nothing, not even the property window refresh.
            Tuple<ImporterBase, Table2> binding = cmd.GetCurrentValue() as Tuple<ImporterBase, Table2>;
            if (binding != null)
            {
                // The `?.IsPlanning == false` test is true only for an existing target that is not
                // planning. A missing or planning target instead gets an undoable BindingCommand
                // carrying both the importer and its table.
                if (this.FindActiveExpressionTarget()?.IsPlanning == false)
                {
                    this.FindActiveExpressionTarget().ApplyBinding(binding.Item1);
                }
                else
                {
                    this.GetProjectContext().UndoManager.Execute(new BindingCommand(this, binding.Item1, binding.Item2));
                }
                this.RefreshPropertyWindows();
            }
        }

        /// <summary>
        /// Edits the import binding of the chosen import definition and applies it.
        /// </summary>
        private void CreateImportBinding(CommandItem cmd)
        {
            // Without an import definition value or an active run, only RefreshPropertyWindows
            // runs.
            if (cmd.GetCurrentValue() is IGridDataImporterDefinition importer && this.ActiveRun != null)
            {
                PropertyGridController binding = new PropertyGridController(this, false);
                // A new importer of the definition is added to the model's import bindings,
                // edited in the modal grid, and then applied.
                DataImporter savedSetting = this.ActiveRun.GetModel().GetImportBindings().CreateImporter(importer.UniqueID);
                IPropertyEditorHost item = this.CreatePropertyEditorHost(binding);
                // The editor's grid and the controller are linked both ways before
                // SetCurrentObject loads the new importer; the model is cast to
                // PropertyGridContext, so it has to be one.
                binding.AttachPropertyGrid(item.PropertyEditor);
                item.PropertyEditor.PropertySource = binding;
                binding.SetCurrentObject(savedSetting, (PropertyGridContext)this.ActiveRun.GetModel(), true, false);
                string title = string.Format(LocalizedStrings.BindingEditorTitleFormat(), "Import Binding");
                // DoModalEdit is awaited only as a call: how the editor was closed is not checked,
                // and the new importer is applied below either way.
                item.DoModalEdit(title);

                // Same choice as in ApplyBindingSelection, except that the table given to
                // BindingCommand is the selected item of the Type9 grid view, or null when that
                // view is absent.
                if (this.FindActiveExpressionTarget()?.IsPlanning == false)
                {
                    this.FindActiveExpressionTarget().ApplyBinding(savedSetting);
                }
                else
                {
                    this.GetProjectContext().UndoManager.Execute(new BindingCommand(this, savedSetting,
                                                                                this.GetGridDataViewForType9()?.GetSelectedItem()));
                }
            }
            this.RefreshPropertyWindows();
        }

        /// <summary>
        /// Edits the export binding of the chosen export definition and applies it.
        /// </summary>
        private void CreateExportBinding(CommandItem cmd)
        {
            // Without an export definition value or an active run, only RefreshPropertyWindows
            // runs.
            if (cmd.GetCurrentValue() is IGridDataExporterDefinition exporter && this.ActiveRun != null)
            {
                PropertyGridController binding = new PropertyGridController(this, false);
                // A new exporter of the definition is added to the model's export bindings, the
                // same way as for imports.
                GridDataExporter savedSetting = this.ActiveRun.GetModel().GetExportBindings().CreateExporter(exporter.UniqueID);
                IPropertyEditorHost item = this.CreatePropertyEditorHost(binding);
                binding.AttachPropertyGrid(item.PropertyEditor);
                item.PropertyEditor.PropertySource = binding;
                // Follows the same order as the import binding: link grid and controller, load the
                // new exporter, then open the modal editor.
                binding.SetCurrentObject(savedSetting, (PropertyGridContext)this.ActiveRun.GetModel(), true, false);
                string title = string.Format(LocalizedStrings.BindingEditorTitleFormat(), "Export Binding");
                item.DoModalEdit(title);

                if (this.FindActiveExpressionTarget()?.IsPlanning == false)
                {
                    this.FindActiveExpressionTarget().ApplyBinding(savedSetting);
                }
                else
                {
                    // The table given to BindingCommand is again the Type9 view's selected item,
                    // or null when that view is absent.
                    this.GetProjectContext().UndoManager.Execute(new BindingCommand(this, savedSetting,
                                                                                this.GetGridDataViewForType9()?.GetSelectedItem()));
                }
            }
            this.RefreshPropertyWindows();
        }

        private void UpdateTreeFlagState(CommandItem cmd)
        {
            // Defaults to disabled so that with no data connectors view it stays off; otherwise
            // the view's CanEditSelection decides.
            cmd.SetEnabled(false);
            if (this.ActiveHierarchyView() != null)
            {
                cmd.SetEnabled(this.ActiveHierarchyView().CanEditSelection);
            }
        }

        private void ExecuteTreeAction(CommandItem cmd)
        {
            if (this.ActiveHierarchyView() != null)
            {
                // Adds a configuration to the data connectors view; without the view nothing
                // happens.
                this.ActiveHierarchyView().AddConfiguration();
            }
        }

        /// <summary>
        /// Updates the configuration selector with the current configuration.
        /// </summary>
        private void UpdateTreeSelectionValue(CommandItem cmd)
        {
            // Both the enabled state and the shown value are reset first, so no stale
            // configuration name remains when the view goes away.
            cmd.SetEnabled(false);
            cmd.SetCurrentValue(null);
            if (this.ActiveHierarchyView() != null)
            {
                cmd.SetEnabled(this.ActiveHierarchyView().HasConfigurations);
                cmd.SetCurrentValue(this.ActiveHierarchyView().GetConfigurationName());
            }
        }

        private object GetTreeValue(CommandItem cmd)
        {
            // Yields null rather than an empty list when no data connectors view is active.
            return this.ActiveHierarchyView()?.GetConfigurationNames();
        }

        private void SetTreeValueFromText(CommandItem cmd)
        {
            if (this.ActiveHierarchyView() != null)
            {
                // The chosen value is passed on as text through ToString.
                this.ActiveHierarchyView().ApplyConfigurationName(cmd.GetCurrentValue().ToString());
            }
        }

        private void UpdateTreeRState(CommandItem cmd)
        {
            // Defaults to disabled; with a view, CanDeleteConfiguration decides.
            cmd.SetEnabled(false);
            if (this.ActiveHierarchyView() != null)
            {
                cmd.SetEnabled(this.ActiveHierarchyView().CanDeleteConfiguration);
            }
        }

        private void ResetTreeLayout(CommandItem cmd)
        {
            if (this.ActiveHierarchyView() != null)
            {
                // Deletes the view's current configuration; without a view nothing happens.
                this.ActiveHierarchyView().DeleteConfiguration();
            }
        }

        private void UpdateTreeSState(CommandItem cmd)
        {
            // Defaults to disabled; with a view, CanRenameConfiguration decides.
            cmd.SetEnabled(false);
            if (this.ActiveHierarchyView() != null)
            {
                cmd.SetEnabled(this.ActiveHierarchyView().CanRenameConfiguration);
            }
        }

        private void ExecuteTreeCommandS(CommandItem cmd)
        {
            if (this.ActiveHierarchyView() != null)
            {
                // Renames the view's current configuration; without a view nothing happens.
                this.ActiveHierarchyView().RenameConfiguration();
            }
        }

        private void UpdateSetEnabledBM(CommandItem cmd)
        {
            // Shown and enabled unless the engine allows neither import nor export bindings, then
            // hidden and disabled; either permission alone keeps it.
            cmd.SetAvailable(true);
            cmd.SetEnabled(true);
            if (!this.GetEngine().AllowsImportBindings() && !this.GetEngine().AllowsExportBindings())
            {
                cmd.SetEnabled(false);
                cmd.SetAvailable(false);
            }
        }

        private void UpdateTreeUState(CommandItem cmd)
        {
            // Without the import bindings permission the command is hidden and disabled and the
            // view is not consulted.
            cmd.SetAvailable(true);
            if (!this.GetEngine().AllowsImportBindings())
            {
                cmd.SetEnabled(false);
                cmd.SetAvailable(false);
                return;
            }
            // With the permission, enabling needs a view that reports import bindings; no view
            // counts as none.
            cmd.SetEnabled(this.ActiveHierarchyView()?.HasImportBindings ?? false);
        }

        private void ExecuteTreeCommandU(CommandItem cmd)
        {
            // The permission is checked again at run time before ImportBindings is called.
            if (this.GetEngine().AllowsImportBindings())
            {
                this.ActiveHierarchyView()?.ImportBindings();
            }
        }

        private void UpdateExportInteractiveState(CommandItem cmd)
        {
            cmd.SetAvailable(true);
            cmd.SetEnabled(false);
            // The data connector's interactive export needs only the export bindings permission;
            // every other command handled here also needs export on stop, and lacking either hides
            // it.
            if (cmd.GetCommand() == DorvetecCommand.ExportInteractiveForDataConnector)
            {
                if (!this.GetEngine().AllowsExportBindings())
                {
                    cmd.SetAvailable(false);
                    cmd.SetEnabled(false);
                    return;
                }
            }
            else if (!this.GetEngine().AllowsExportBindings() || !this.GetEngine().AllowsExportOnStop())
            {
                cmd.SetAvailable(false);
                cmd.SetEnabled(false);
                return;
            }
            // Past the permission checks, enabling needs a view that reports export bindings; no
            // view counts as none.
            cmd.SetEnabled(this.ActiveHierarchyView()?.HasExportBindings ?? false);
        }

        private void ExecuteTreeCommandV(CommandItem cmd)
        {
            // Exporting at start checks only the export bindings permission.
            if (this.GetEngine().AllowsExportBindings())
            {
                this.ActiveHierarchyView()?.ExportTablesOnStart();
            }
        }

        private void ExecuteTreeCommandW(CommandItem cmd)
        {
            // Exporting at stop needs both the export bindings and the export on stop permissions.
            if (this.GetEngine().AllowsExportBindings() && this.GetEngine().AllowsExportOnStop())
            {
                this.ActiveHierarchyView()?.ExportTablesOnStop();
            }
        }

        #endregion

        #region Gantt

        /// <summary>
        /// Gets the task Gantt view, or else the resource Gantt view.
        /// </summary>
        private GanttControllerBase CurrentGanttView()
        {
            // The task Gantt view wins when both views exist; the resource view is used only when
            // there is no task view.
            GanttControllerBase view = this.GetActiveTaskGanttView();
            if (view == null)
            {
                view = this.GetResourceGanttView();
            }
            return view;
        }

        private void UpdateGanttAvailable(CommandItem cmd)
        {
            // Either Gantt view being present is enough to enable the command.
            cmd.SetEnabled(this.GetActiveTaskGanttView() != null || this.GetResourceGanttView() != null);
        }

        private void UpdateGanttState(CommandItem cmd)
        {
            // No rules of its own beyond UpdateGanttAvailable.
            this.UpdateGanttAvailable(cmd);
        }

        private void UpdateGanttFlag(CommandItem cmd)
        {
            this.UpdateGanttAvailable(cmd);
        }

        private void ExecuteGanttCommandA(CommandItem cmd)
        {
            // The early return means only the task view zooms when both views exist, matching
            // CurrentGanttView's preference.
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().ZoomOut();
                return;
            }
            if (this.GetResourceGanttView() != null)
            {
                this.GetResourceGanttView().ZoomOut();
            }
        }

        private void ExecuteGanttCommandAa(CommandItem cmd)
        {
            // Same preference as zoom out: the task view when present, else the resource view.
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().ZoomIn();
                return;
            }
            if (this.GetResourceGanttView() != null)
            {
                this.GetResourceGanttView().ZoomIn();
            }
        }

        private void ExecuteGanttCommandB(CommandItem cmd)
        {
            // Only one view synchronizes its time range, the task view first.
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().SyncTimeRange();
                return;
            }
            if (this.GetResourceGanttView() != null)
            {
                this.GetResourceGanttView().SyncTimeRange();
            }
        }

        private void SetGanttDisplayMode1(CommandItem cmd)
        {
            // SetGanttDisplayMode1 to SetGanttDisplayMode5 differ only in the scale, Hour through
            // Year, and each applies it to the task view when present, else to the resource view.
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().SetTimeScale(SortOrder2.Hour);
                return;
            }
            if (this.GetResourceGanttView() != null)
            {
                this.GetResourceGanttView().SetTimeScale(SortOrder2.Hour);
            }
        }

        private void SetGanttDisplayMode2(CommandItem cmd)
        {
            // Day scale, with the same task-view-first preference.
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().SetTimeScale(SortOrder2.Day);
                return;
            }
            if (this.GetResourceGanttView() != null)
            {
                this.GetResourceGanttView().SetTimeScale(SortOrder2.Day);
            }
        }

        private void SetGanttDisplayMode3(CommandItem cmd)
        {
            // Week scale, with the same task-view-first preference.
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().SetTimeScale(SortOrder2.Week);
                return;
            }
            if (this.GetResourceGanttView() != null)
            {
                this.GetResourceGanttView().SetTimeScale(SortOrder2.Week);
            }
        }

        private void SetGanttDisplayMode4(CommandItem cmd)
        {
            // Month scale, with the same task-view-first preference.
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().SetTimeScale(SortOrder2.Month);
                return;
            }
            if (this.GetResourceGanttView() != null)
            {
                this.GetResourceGanttView().SetTimeScale(SortOrder2.Month);
            }
        }

        private void SetGanttDisplayMode5(CommandItem cmd)
        {
            // Year scale, with the same task-view-first preference.
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().SetTimeScale(SortOrder2.Year);
                return;
            }
            if (this.GetResourceGanttView() != null)
            {
                this.GetResourceGanttView().SetTimeScale(SortOrder2.Year);
            }
        }

        private void UpdateRiderMainRowState(CommandItem cmd)
        {
            // Enabling comes from UpdateGanttAvailable; the check mark is set only when a resource
            // view exists.
            this.UpdateGanttAvailable(cmd);
            if (this.GetResourceGanttView() != null)
            {
                // Checked only when the rider mode is MainRow, so SubRow and Hidden both show
                // unchecked.
                cmd.SetCurrentValue(this.GetResourceGanttView().GetGanttControl().TransporterRidersMode() == ResourceGanttView.GanttViewTransporterRidersVisibility.MainRow);
            }
        }

        /// <summary>
        /// Shows transporter riders in the main row, or hides them.
        /// </summary>
        private void SetRiderMainRow(CommandItem cmd)
        {
            // A value that is not a bool counts as false, which hides the riders.
            bool show = false;
            if (cmd.GetCurrentValue() is bool value)
            {
                show = value;
            }
            if (this.GetResourceGanttView() != null)
            {
                // Unchecking sets Hidden rather than restoring an earlier mode, and checking
                // replaces SubRow, since both commands drive the same single mode.
                this.GetResourceGanttView().GetGanttControl().SetTransporterRidersMode(show
                    ? ResourceGanttView.GanttViewTransporterRidersVisibility.MainRow
                    : ResourceGanttView.GanttViewTransporterRidersVisibility.Hidden);
            }
        }

        private void UpdateRiderSubRowState(CommandItem cmd)
        {
            this.UpdateGanttAvailable(cmd);
            if (this.GetResourceGanttView() != null)
            {
                // Checked only when the rider mode is SubRow.
                cmd.SetCurrentValue(this.GetResourceGanttView().GetGanttControl().TransporterRidersMode() == ResourceGanttView.GanttViewTransporterRidersVisibility.SubRow);
            }
        }

        /// <summary>
        /// Shows transporter riders in a sub row, or hides them.
        /// </summary>
        private void SetRiderSubRow(CommandItem cmd)
        {
            bool show = false;
            if (cmd.GetCurrentValue() is bool value)
            {
                show = value;
            }
            if (this.GetResourceGanttView() != null)
            {
                // As with the main row, unchecking hides riders entirely.
                this.GetResourceGanttView().GetGanttControl().SetTransporterRidersMode(show
                    ? ResourceGanttView.GanttViewTransporterRidersVisibility.SubRow
                    : ResourceGanttView.GanttViewTransporterRidersVisibility.Hidden);
            }
        }

        private void UpdateGanttViewFlag(CommandItem cmd)
        {
            this.UpdateGanttAvailable(cmd);
            // Checked only when a resource view exists and reports this command's state; with only
            // a task view the command is enabled but unchecked.
            cmd.SetCurrentValue(this.GetResourceGanttView() != null && this.GetResourceGanttView().GetViewCommandState(cmd.GetCommand()));
        }

        private void ToggleGanttViewFlag(CommandItem cmd)
        {
            if (this.GetResourceGanttView() != null)
            {
                // Toggles by reading the view's current state for this command and applying its
                // negation; without a resource view nothing happens.
                this.GetResourceGanttView().ApplyViewCommand(cmd.GetCommand(), !this.GetResourceGanttView().GetViewCommandState(cmd.GetCommand()));
            }
        }

        private void UpdateViewFlagA(CommandItem cmd)
        {
            this.UpdateTaskGanttEnabled(cmd);
            // Same pattern as UpdateGanttViewFlag, but enabling comes from UpdateTaskGanttEnabled
            // and the state from the task view.
            cmd.SetCurrentValue(this.GetActiveTaskGanttView() != null && this.GetActiveTaskGanttView().GetCommandState(cmd.GetCommand()));
        }

        private void ToggleViewFlagA(CommandItem cmd)
        {
            if (this.GetActiveTaskGanttView() != null)
            {
                // Flips the task view's state for this command; without a task view nothing
                // happens.
                this.GetActiveTaskGanttView().SetCommandState(cmd.GetCommand(), !this.GetActiveTaskGanttView().GetCommandState(cmd.GetCommand()));
            }
        }

        private void UpdateAvailableFlag(CommandItem cmd)
        {
            // Only visibility is set here; enabling is left as it was.
            cmd.SetAvailable(this.GetEngine().AllowsPlanning());
        }

        private void UpdateGanttValue(CommandItem cmd)
        {
            this.UpdateGanttAvailable(cmd);
            if (this.GetResourceGanttView() != null)
            {
                // Here the resource view is preferred, the reverse of the zoom and scale commands.
                cmd.SetCurrentValue(this.GetResourceGanttView().RangeMode());
                return;
            }
            if (this.GetActiveTaskGanttView() != null)
            {
                cmd.SetCurrentValue(this.GetActiveTaskGanttView().RangeMode());
            }
        }

        private void ExecuteGanttResetLayout(CommandItem cmd)
        {
            if (this.GetResourceGanttView() != null)
            {
                // Same resource-view-first preference as UpdateGanttValue.
                this.GetResourceGanttView().ApplyRangeMode();
                return;
            }
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().ApplyRangeMode();
            }
        }

        private void UpdateLmxFudState(CommandItem cmd)
        {
            this.UpdateGanttAvailable(cmd);
            if (this.GetResourceGanttView() != null)
            {
                // Checked when the range mode is Day; the return keeps the task view from
                // overriding it.
                cmd.SetCurrentValue(this.GetResourceGanttView().RangeMode() == GanttControllerBase.TimeRangeMode.Day);
                return;
            }
            if (this.GetActiveTaskGanttView() != null)
            {
                cmd.SetCurrentValue(this.GetActiveTaskGanttView().RangeMode() == GanttControllerBase.TimeRangeMode.Day);
            }
        }

        private void ExecuteGanttAction(CommandItem cmd)
        {
            // Both views move to today when both exist, unlike zoom, which acts on one view only.
            if (this.GetResourceGanttView() != null)
            {
                this.GetResourceGanttView().ShowToday();
            }
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().ShowToday();
            }
        }

        private void UpdateLmxFuEState(CommandItem cmd)
        {
            this.UpdateGanttAvailable(cmd);
            if (this.GetResourceGanttView() != null)
            {
                // Both assignments run when both views exist, so the task view's mode decides
                // whether Week is checked.
                cmd.SetCurrentValue(this.GetResourceGanttView().RangeMode() == GanttControllerBase.TimeRangeMode.Week);
            }
            if (this.GetActiveTaskGanttView() != null)
            {
                cmd.SetCurrentValue(this.GetActiveTaskGanttView().RangeMode() == GanttControllerBase.TimeRangeMode.Week);
            }
        }

        private void ExecuteGanttAD(CommandItem cmd)
        {
            if (this.GetResourceGanttView() != null)
            {
                // Both views show this week when both exist.
                this.GetResourceGanttView().ShowThisWeek();
            }
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().ShowThisWeek();
            }
        }

        private void UpdateLmxFueState(CommandItem cmd)
        {
            this.UpdateGanttAvailable(cmd);
            if (this.GetResourceGanttView() != null)
            {
                // As with Week, the task view's mode decides when both views exist.
                cmd.SetCurrentValue(this.GetResourceGanttView().RangeMode() == GanttControllerBase.TimeRangeMode.Month);
            }
            if (this.GetActiveTaskGanttView() != null)
            {
                cmd.SetCurrentValue(this.GetActiveTaskGanttView().RangeMode() == GanttControllerBase.TimeRangeMode.Month);
            }
        }

        private void ExecuteGanttAD2(CommandItem cmd)
        {
            if (this.GetResourceGanttView() != null)
            {
                // Both views show this month when both exist.
                this.GetResourceGanttView().ShowThisMonth();
            }
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().ShowThisMonth();
            }
        }

        private void UpdateGanttStateC(CommandItem cmd)
        {
            // No rules of its own beyond UpdateGanttAvailable.
            this.UpdateGanttAvailable(cmd);
        }

        private void ExecuteGanttAE(CommandItem cmd)
        {
            if (this.GetResourceGanttView() != null)
            {
                // When both views exist, each prompts for a start date in turn.
                this.GetResourceGanttView().PromptForStartDate();
            }
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().PromptForStartDate();
            }
        }

        /// <summary>
        /// Builds the drop down list of recently used Gantt dates.
        /// </summary>
        private object GetDateMenuItems(CommandItem cmd)
        {
            // The resource view's dates are used when it exists, otherwise the task view's.
            GanttDateCollector collector = new GanttDateCollector();
            GanttControllerBase view;
            if (this.GetResourceGanttView() != null)
            {
                view = this.GetResourceGanttView();
            }
            else if (this.GetActiveTaskGanttView() != null)
            {
                view = this.GetActiveTaskGanttView();
            }
            else
            {
                // With no Gantt view the method returns null rather than an empty list.
                return null;
            }

            List<DateTime> dates = view.GetRecentDates();
            collector.Dates = new List<IMenuItem>();

            // With no recent dates a single placeholder entry carries DorvetecCommand.None and a
            // null value.
            if (dates.Count == 0)
            {
                collector.Dates.Add(new CommandMenuItem(LocalizedStrings.GanttGoToMruDatesDefaultText(), DorvetecCommand.None, null));
            }
            else
            {
                // Each date becomes one entry, in the order GetRecentDates returns them.
                dates.ForEach(collector.AddDate);
            }

            return collector.Dates;
        }

        private void UpdateNullDataState(CommandItem cmd)
        {
            // Only ever disables; a non-null value leaves the enabled state as it was.
            if (cmd.GetCurrentValue() == null)
            {
                cmd.SetEnabled(false);
            }
        }

        /// <summary>
        /// Scrolls the Gantt views to the chosen date.
        /// </summary>
        private void SetGanttDate(CommandItem cmd)
        {
            if (this.GetResourceGanttView() != null)
            {
                // The value is unboxed as DateTime, so it must hold one; both views scroll when
                // both exist.
                this.GetResourceGanttView().ScrollToDate((DateTime)cmd.GetCurrentValue());
            }
            if (this.GetActiveTaskGanttView() != null)
            {
                this.GetActiveTaskGanttView().ScrollToDate((DateTime)cmd.GetCurrentValue());
            }
        }

        private void UpdateGanttStateD(CommandItem cmd)
        {
            this.UpdateGanttAvailable(cmd);
        }

        /// <summary>
        /// Enables the command when a single resource record is selected in a Gantt view.
        /// </summary>
        private void UpdateSelectedObjectsState(CommandItem cmd)
        {
            // Enabling from UpdateGanttAvailable is overridden straight away, so the command is
            // off unless the selection test below passes.
            this.UpdateGanttAvailable(cmd);
            cmd.SetEnabled(false);

            List<object> selections = null;
            // The task view's selection is used when it has one; the resource view's only
            // otherwise. It is copied into a list to count it.
            if (this.GetActiveTaskGanttView() != null && this.GetActiveTaskGanttView().SelectedObjects != null)
            {
                selections = new List<object>(this.GetActiveTaskGanttView().SelectedObjects);
            }
            else if (this.GetResourceGanttView() != null && this.GetResourceGanttView().SelectedObjects != null)
            {
                selections = new List<object>(this.GetResourceGanttView().SelectedObjects);
            }

            // Zero or several selected objects keep the command disabled.
            if (selections != null && selections.Count == 1)
            {
                object obj = selections[0];
                // Only resource state, usage, capacity and transporter ride records qualify.
                cmd.SetEnabled(obj is IResourceStateRecordImpl || obj is ResourceUsageRecord || obj is ResourceCapacityRecord || obj is TransporterRideRecord);
            }
        }

        /// <summary>
        /// Runs the simulation up to the time of the selected Gantt item and then shows that item.
        /// </summary>
        private void RunSimulationToSelectedObject(CommandItem cmd)
        {
            // Same task-view-first choice as CurrentGanttView.
            GanttControllerBase view = this.GetActiveTaskGanttView();
            if (view == null)
            {
                view = this.GetResourceGanttView();
            }

            if (view?.SelectedObjects == null)
            {
                return;
            }

            List<object> selections = new List<object>(view.SelectedObjects);
            // Only a single selected object can be run to.
            if (selections.Count != 1)
            {
                return;
            }

            // A selection that is not an IResourceSource gives a null name; the breakpoint is
            // still scheduled, and SelectObjectFromEvent then only cancels the run.
            string resourceName = (selections[0] as IResourceSource)?.ResourceName;

            try
            {
                // The run is prepared in the mode matching the view, interactive or operational
                // planning.
                this.ActiveRun.PrepareRun(view.IsInteractive ? ExperimentRunner.RunMode.InteractiveMode : ExperimentRunner.RunMode.OperationalPlanningMode, true);
                // Example: a view time of 2 hours 30 minutes after the run's StartTime gives 2.5,
                // used as the breakpoint's due time.
                double hours = (view.GetCurrentTime() - this.ActiveRun.GetSettings().StartTime).TotalHours;

                // The breakpoint item comes from the model's pool and is kept in the activeRun
                // field, which is separate from the ActiveRun property.
                this.activeRun = this.ActiveRun.ActiveModel.GetItemPool().Acquire();
                this.activeRun.DueTime(hours);
                this.activeRun.Status(BreakpointKind.Conditional);
                // The resource name rides on the item as its state, and SelectObjectFromEvent is
                // the handler that receives it.
                this.activeRun.State(resourceName);
                this.activeRun.Handler(new BreakpointHandler(this.SelectObjectFromEvent));
                this.ActiveRun.ActiveModel.GetCalendar().Schedule(this.activeRun);

                this.ShowModelView(view.IsInteractive ? ModelViewType.Facility : ModelViewType.OperationalFacility);
                // The facility view matching the mode is shown before fast forward runs the
                // simulation.
                this.ExecuteFastForward(cmd);

                // A still-set field means the breakpoint was not reached; the item is taken off
                // the calendar and returned to the pool. If ActiveModel is gone by then, only the
                // field is cleared.
                if (this.activeRun != null)
                {
                    if (this.ActiveRun.ActiveModel != null)
                    {
                        this.ActiveRun.ActiveModel.GetCalendar().Cancel(this.activeRun);
                        this.ActiveRun.ActiveModel.GetItemPool().Release(this.activeRun);
                    }
                    this.activeRun = null;
                }
            }
            catch (DorvetecRuntimeException ex)
            {
                // Runtime and planning exceptions go to HandleRuntimeError; any other exception
                // goes to HandleUnrecoverableException.
                this.HandleRuntimeError(ex);
            }
            catch (ExperimentRunner.PlanningException ex)
            {
                this.HandleRuntimeError(ex);
            }
            catch (Exception ex)
            {
                this.HandleUnrecoverableException(ex);
            }
        }

        /// <summary>
        /// Stops the run and selects the object named by the reached breakpoint, or moves the camera to the named population member.
        /// </summary>
        private void SelectObjectFromEvent(ScheduledItem item)
        {
            // Clearing the field first tells RunSimulationToSelectedObject not to cancel or
            // release the item itself once fast forward returns.
            this.activeRun = null;
            this.ActiveRun.CancelRun();

            string name = item.State() as string;
            if (name == null)
            {
                return;
            }

            // An exact element name is tried first; only when it fails is the name parsed as a
            // population member.
            Element element = this.ActiveRun.GetModel().FindElement(name, null);
            if (element != null)
            {
                // The scene view falls back from the active link to PrimaryViewTarget to
                // GetViewForType43; with none, nothing is selected.
                SceneView sceneView = this.GetActiveLink();
                sceneView ??= this.PrimaryViewTarget;
                sceneView ??= this.GetViewForType43();
                if (sceneView == null)
                {
                    return;
                }
                sceneView.SelectObject(element, null);
                return;
            }

            // Example: "Worker[3]" gives bracket 6 and base name "Worker". A name with no bracket,
            // or one that starts with '[', stops here.
            int bracket = name.IndexOf('[');
            if (bracket <= 0)
            {
                return;
            }

            string baseName = name.Substring(0, bracket);
            AgentInstance agent = this.ActiveRun.GetModel().FindElement(baseName, null) as AgentInstance;
            if (agent == null)
            {
                return;
            }

            // The element's run space under the root run space must be an Agent2 to have members.
            Agent2 population = agent.GetRunSpace(this.ActiveRun.ActiveModel.GetRootRunSpace()) as Agent2;
            // The trimmed text must parse as an int from 1 to the member count. For "Worker[3]",
            // "[3]" trims to "3", and index 3 passes only if there are at least 3 members.
            if (population?.GetHierarchicalDisplayName() != null
                && int.TryParse(name.Substring(bracket).Trim(BracketChars), out int index)
                && index > 0
                && index <= population.GetHierarchicalDisplayName().Members.Count)
            {
                // Indexes in the name start at 1, so index 3 reads Members[2].
                Agent2 member = population.GetHierarchicalDisplayName().Members[index - 1];
                if (member != null)
                {
                    // The object view is taken from the first of the three scene views that yields
                    // one, in the same order as above.
                    ObjectView objectView = this.GetActiveLink()?.GetObjectView()
                                            ?? this.PrimaryViewTarget?.GetPrimaryObjectView()
                                            ?? this.GetViewForType43()?.GetPlanningObjectView();
                    IDrawingElement drawing = objectView?.FindDisplayForAgent(member);
                    if (drawing != null)
                    {
                        // The run state change is raised before the camera moves to the member's
                        // drawing.
                        this.RaiseRunStateChanged();
                        SceneView target = this.GetActiveLink();
                        target ??= this.PrimaryViewTarget;
                        target ??= this.GetViewForType43();
                        target.GetViewControl()?.MoveCameraTo(drawing);
                    }
                }
            }
        }

        #endregion

        #region Filters

        /// <summary>
        /// Enables the filter commands when planning is allowed.
        /// </summary>
        private bool CanApplyFilter(CommandItem cmd)
        {
            // When the engine disallows planning, the active project decides through
            // IsPlanningAvailable; no project means disabled and hidden.
            bool enabled;
            if (!this.GetEngine().AllowsPlanning())
            {
                FreeSpaceSteeringModel project = this.GetProjectContext().GetActiveProject();
                enabled = project != null && project.IsPlanningAvailable();
            }
            else
            {
                enabled = true;
            }

            cmd.SetEnabled(enabled);
            cmd.SetAvailable(enabled);
            // Both states were just set to the same value, and the availability is returned so
            // callers can stop early.
            return cmd.IsAvailable();
        }

        /// <summary>
        /// Updates the filter to resource Right-Click option
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void UpdateResourceFilterCommand(CommandItem cmd)
        {
            // When filtering is not available the command keeps the state CanApplyFilter set.
            if (!this.CanApplyFilter(cmd))
            {
                return;
            }

            // Reset to disabled with a "(none)" long description before the selection is
            // inspected, so no earlier resource name remains; this command sets its long
            // description, not its caption.
            cmd.SetEnabled(false);
            cmd.WithLongDescription("Filter to Resource: (none)");

            GanttControllerBase view = this.CurrentGanttView();
            if (view == null)
            {
                return;
            }

            var selections = view.SelectedObjects;
            // Count() enumerates the selection; anything other than exactly one object keeps the
            // command disabled.
            if (selections == null || selections.Count() != 1)
            {
                return;
            }

            // Later tests override earlier ones: a TaskRecord's FacilityLocationName beats a
            // ConstraintRecord's ConstraintItem, which beats an IResourceSource's ResourceName.
            object obj = selections.First();
            string resourceName = (obj as IResourceSource)?.ResourceName;

            if (obj is ConstraintRecord constraint)
            {
                resourceName = constraint.ConstraintItem;
            }

            if (obj is TaskRecord task)
            {
                resourceName = task.FacilityLocationName;
            }

            // Null, empty or whitespace names keep the command disabled.
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return;
            }
            cmd.SetEnabled(true);
            cmd.WithLongDescription("Filter to Resource: " + resourceName);
        }

        /// <summary>
        /// Filters the logs to the selected resource.
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void ApplyResourceFilterCommand(CommandItem cmd)
        {
            // Repeats UpdateResourceFilterCommand's view, selection and name rules, so the name
            // filtered on is the one its description showed.
            GanttControllerBase view = this.CurrentGanttView();
            if (view == null)
            {
                return;
            }

            var selections = view.SelectedObjects;
            if (selections == null || selections.Count() != 1)
            {
                return;
            }

            object obj = selections.First();
            string resourceName = (obj as IResourceSource)?.ResourceName;

            if (obj is ConstraintRecord constraint)
            {
                resourceName = constraint.ConstraintItem;
            }

            if (obj is TaskRecord task)
            {
                resourceName = task.FacilityLocationName;
            }

            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return;
            }

            // IsInteractive picks the interactive or planning copy of every log below; any copy
            // the container lacks is skipped.
            FilterableLogReport logReport = view.IsInteractive ? this.GetModelViewContainer().InteractiveLogReport : this.GetModelViewContainer().PlanningLogReport;
            logReport?.FilterByResourceName(resourceName);

            ResourceStateLogPresenter stateLog = view.IsInteractive ? this.GetModelViewContainer().InteractiveResourceStateLog : this.GetModelViewContainer().PlanningResourceStateLog;
            stateLog?.FilterByResourceName(resourceName);

            ResourceCapacitySource capacityLog = view.IsInteractive ? this.GetModelViewContainer().InteractiveResourceCapacityLog : this.GetModelViewContainer().PlanningResourceCapacityLog;
            capacityLog?.FilterByResourceName(resourceName);

            GroupingExpressionView groupingView = view.IsInteractive ? this.GetModelViewContainer().InteractiveGroupingView : this.GetModelViewContainer().PlanningGroupingView;
            groupingView?.FilterByResourceName(resourceName);

            ConstraintLogGrid constraintLog = view.IsInteractive ? this.GetModelViewContainer().InteractiveConstraintLog : this.GetModelViewContainer().PlanningConstraintLog;
            // The same name serves as a constraint filter and, below, as a facility location
            // filter, since it may have come from ConstraintItem or FacilityLocationName.
            constraintLog?.FilterByConstraint(resourceName);

            ExpressionLogView expressionLog = view.IsInteractive ? this.GetModelViewContainer().InteractiveExpressionLog : this.GetModelViewContainer().PlanningExpressionLog;
            expressionLog?.FilterByFacilityLocation(resourceName);

            ResourceInfoLogPresenter infoLog = view.IsInteractive ? this.GetModelViewContainer().InteractiveResourceInfoLog : this.GetModelViewContainer().PlanningResourceInfoLog;
            infoLog?.FilterByResourceName(resourceName);

            GanttViewBase ganttView = view.IsInteractive ? this.GetModelViewContainer().InteractiveGanttView : this.GetModelViewContainer().PlanningGanttView;
            // Both Gantt views of the chosen set are refreshed after the logs are filtered.
            ganttView?.RefreshView();

            ResourceGanttBase resourceGantt = view.IsInteractive ? this.GetModelViewContainer().InteractiveResourceGantt : this.GetModelViewContainer().PlanningResourceGantt;
            resourceGantt?.RefreshView();
        }

        /// <summary>
        /// Updates the filter to entity Right-Click option
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void UpdateEntityFilterCommand(CommandItem cmd)
        {
            // Same early exit as the resource filter, but this command updates its caption.
            if (!this.CanApplyFilter(cmd))
            {
                return;
            }

            cmd.SetEnabled(false);
            cmd.SetCaption("Filter to Entity: (none)");

            GanttControllerBase view = this.CurrentGanttView();
            if (view == null)
            {
                return;
            }

            var selections = view.SelectedObjects;
            if (selections == null || selections.Count() != 1)
            {
                return;
            }

            // Only an IEntitySource selection carries an entity name; any other object leaves it
            // null and the command disabled.
            string entityName = (selections.First() as IEntitySource)?.EntityName;

            if (string.IsNullOrWhiteSpace(entityName))
            {
                return;
            }
            cmd.SetEnabled(true);
            cmd.SetCaption("Filter to Entity: " + entityName);
        }

        /// <summary>
        /// Filters the logs to the selected entity.
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void ApplyEntityFilterCommand(CommandItem cmd)
        {
            GanttControllerBase view = this.CurrentGanttView();
            if (view == null)
            {
                return;
            }

            var selections = view.SelectedObjects;
            if (selections == null || selections.Count() != 1)
            {
                return;
            }

            string entityName = (selections.First() as IEntitySource)?.EntityName;

            if (string.IsNullOrWhiteSpace(entityName))
            {
                return;
            }

            // The log report is filtered by owner name, the others by entity name, all with the
            // same value.
            FilterableLogReport logReport = view.IsInteractive ? this.GetModelViewContainer().InteractiveLogReport : this.GetModelViewContainer().PlanningLogReport;
            logReport?.FilterByOwnerName(entityName);

            GroupingExpressionView groupingView = view.IsInteractive ? this.GetModelViewContainer().InteractiveGroupingView : this.GetModelViewContainer().PlanningGroupingView;
            groupingView?.FilterByEntityName(entityName);

            ConstraintLogGrid constraintLog = view.IsInteractive ? this.GetModelViewContainer().InteractiveConstraintLog : this.GetModelViewContainer().PlanningConstraintLog;
            constraintLog?.FilterByEntity(entityName);

            ExpressionLogView expressionLog = view.IsInteractive ? this.GetModelViewContainer().InteractiveExpressionLog : this.GetModelViewContainer().PlanningExpressionLog;
            expressionLog?.FilterByEntityName(entityName);

            GanttViewBase ganttView = view.IsInteractive ? this.GetModelViewContainer().InteractiveGanttView : this.GetModelViewContainer().PlanningGanttView;
            // Both Gantt views of the chosen set are refreshed after filtering.
            ganttView?.RefreshView();

            ResourceGanttBase resourceGantt = view.IsInteractive ? this.GetModelViewContainer().InteractiveResourceGantt : this.GetModelViewContainer().PlanningResourceGantt;
            resourceGantt?.RefreshView();
        }

        /// <summary>
        /// Updates the filter to task sequence Right-Click option
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void UpdateTaskSequenceFilterCommand(CommandItem cmd)
        {
            if (!this.CanApplyFilter(cmd))
            {
                return;
            }

            // Reset to disabled with a "(none)" caption before inspection.
            cmd.SetEnabled(false);
            cmd.SetCaption("Filter to Task Sequence: (none)");

            GanttControllerBase view = this.CurrentGanttView();
            if (view == null)
            {
                return;
            }

            var selections = view.SelectedObjects;
            if (selections == null || selections.Count() != 1)
            {
                return;
            }

            object obj = selections.First();
            string taskSeqName = null;

            // Only a TaskRecord carries a task sequence name; any other selected object keeps the
            // command disabled.
            if (obj is TaskRecord task)
            {
                taskSeqName = task.TaskSequenceName;
            }

            if (string.IsNullOrWhiteSpace(taskSeqName))
            {
                return;
            }
            cmd.SetEnabled(true);
            cmd.SetCaption("Filter to Task Sequence: " + taskSeqName);
        }

        /// <summary>
        /// Filters the logs to the selected task sequence.
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void ApplyTaskSequenceFilterCommand(CommandItem cmd)
        {
            GanttControllerBase view = this.CurrentGanttView();
            if (view == null)
            {
                return;
            }

            var selections = view.SelectedObjects;
            if (selections == null || selections.Count() != 1)
            {
                return;
            }

            object obj = selections.First();
            string taskSeqName = null;

            if (obj is TaskRecord task)
            {
                taskSeqName = task.TaskSequenceName;
            }

            if (string.IsNullOrWhiteSpace(taskSeqName))
            {
                return;
            }

            // Only the expression log is filtered by task sequence; the Gantt views are then
            // refreshed.
            ExpressionLogView expressionLog = view.IsInteractive ? this.GetModelViewContainer().InteractiveExpressionLog : this.GetModelViewContainer().PlanningExpressionLog;
            expressionLog?.FilterByTaskSequence(taskSeqName);

            GanttViewBase ganttView = view.IsInteractive ? this.GetModelViewContainer().InteractiveGanttView : this.GetModelViewContainer().PlanningGanttView;
            ganttView?.RefreshView();

            ResourceGanttBase resourceGantt = view.IsInteractive ? this.GetModelViewContainer().InteractiveResourceGantt : this.GetModelViewContainer().PlanningResourceGantt;
            resourceGantt?.RefreshView();
        }

        /// <summary>
        /// Updates the filter to task Right-Click option
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void UpdateTaskFilterCommand(CommandItem cmd)
        {
            if (!this.CanApplyFilter(cmd))
            {
                return;
            }

            // Reset to disabled with a "(none)" caption before inspection.
            cmd.SetEnabled(false);
            cmd.SetCaption("Filter to Task: (none)");

            GanttControllerBase view = this.CurrentGanttView();
            if (view == null)
            {
                return;
            }

            var selections = view.SelectedObjects;
            if (selections == null || selections.Count() != 1)
            {
                return;
            }

            object obj = selections.First();
            string taskName = null;

            // Only a TaskRecord carries a task name; any other selected object keeps the command
            // disabled.
            if (obj is TaskRecord task)
            {
                taskName = task.TaskName;
            }

            if (string.IsNullOrWhiteSpace(taskName))
            {
                return;
            }
            cmd.SetEnabled(true);
            cmd.SetCaption("Filter to Task: " + taskName);
        }

        #endregion

        /// <summary>Turns each recent Gantt date into a go-to entry carrying the date (GetDateMenuItems).</summary>
        private sealed class GanttDateCollector
        {
            /// <summary>
            /// Has to be assigned a list before AddDate is called.
            /// </summary>
            public List<IMenuItem> Dates;

            internal void AddDate(DateTime date)
            {
                // The caption uses DateTime.ToString with the current culture, and the entry's
                // value is the DateTime itself.
                Dates.Add(new CommandMenuItem(date.ToString(), DorvetecCommand.GanttGoToMruDate, date));
            }
        }
    }
}

namespace App.Experimentation
{
    /// <summary>
    /// A neural network model loaded from an ONNX file (the models view's import, an Onnx model
    /// request): it keeps the file's model as it was read, writes it with the project and runs it
    /// through an ONNX Runtime session. It is trained as soon as it holds a model; it is not
    /// trained by the application.
    /// </summary>
    internal class ModelLoader : App.FunctionBases.NeuralNetworkModel
    {
        /// <summary>ONNX Neural Network Model XML element name.</summary>
        internal const string OnnxXmlElement = "OnnxNeuralNetworkModel";

        /// <summary>
        /// Element name under which WriteXmlBody stores, and ReadXmlBody recognizes, the base64
        /// model text.
        /// </summary>
        private const string ModelElement = "OnnxModel";

        /// <summary>The ONNX model as serialized bytes; null until one is read or set.</summary>
        private byte[] modelBytes;

        /// <summary>
        /// The input count is passed unchanged to the base model.
        /// </summary>
        public ModelLoader(App.Facility.FacilityModel facility, int inputSize) : base(facility, inputSize)
        {
        }

        /// <summary>
        /// Reads the ONNX file into a new model of the facility; the number of inputs is the last
        /// dimension of the graph's first input.
        /// </summary>
        public static ModelLoader a(App.Facility.FacilityModel facility, string path)
        {
            // The whole file is read into memory; file and parse errors are not caught here and
            // reach the caller.
            byte[] bytes = System.IO.File.ReadAllBytes(path);
            Onnx.ModelProto proto = Onnx.ModelProto.Parser.ParseFrom(bytes);
            // Defaults to 1 input when the graph has no input or its last dimension has no
            // positive DimValue, such as a named symbolic one.
            int inputSize = 1;
            if (proto.Graph != null && proto.Graph.Input.Count > 0)
            {
                var dims = proto.Graph.Input[0].Type?.TensorType?.Shape?.Dim;
                // Example: a first input shaped [batch, 8] with a symbolic batch gives 8 inputs;
                // only the last dimension is read.
                if (dims != null && dims.Count > 0 && dims[dims.Count - 1].DimValue > 0)
                {
                    inputSize = (int)dims[dims.Count - 1].DimValue;
                }
            }
            ModelLoader model = new ModelLoader(facility, inputSize);
            // The file's bytes are kept as read, not re-serialized from the parsed proto.
            model.modelBytes = bytes;
            return model;
        }

        /// <summary>
        /// Holding bytes is all it takes to count as trained.
        /// </summary>
        public override bool IsTrained => modelBytes != null;

        public override Onnx.ModelProto ToModelProto()
        {
            // Each call parses a fresh ModelProto from the bytes; null when none are held.
            return modelBytes == null ? null : Onnx.ModelProto.Parser.ParseFrom(modelBytes);
        }

        protected override void UpdateFromModelProtoCore(Onnx.ModelProto element)
        {
            // A null element clears the bytes, which also makes IsTrained false.
            modelBytes = element == null ? null : Google.Protobuf.MessageExtensions.ToByteArray(element);
        }

        public override App.Collections.InferenceSessionBase CreateInferenceSession()
        {
            // The bytes are passed as they are; with none, the session holds no ONNX Runtime
            // session.
            return new OnnxInferenceSession(this, modelBytes);
        }

        public override string ObjectType => "ONNX Neural Network Model";

        public override string GetGridObjectClassName()
        {
            // Same text as OnnxXmlElement.
            return "OnnxNeuralNetworkModel";
        }

        public override string GetGridObjectDescription()
        {
            return "A neural network model read from an ONNX file.";
        }

        /// <summary>
        /// Names the XML element the base class writes for this model.
        /// </summary>
        protected override string XmlElementName => OnnxXmlElement;

        /// <summary>Writes the training samples, then the ONNX model as base64 text.</summary>
        protected override void WriteXmlBody(System.Xml.XmlWriter writer, Parsing.XmlWriteContext context)
        {
            // The base body is written first, so the model element follows the base content.
            base.WriteXmlBody(writer, context);
            if (modelBytes != null)
            {
                // A model without bytes writes no OnnxModel element, and on reading then stays
                // untrained.
                writer.WriteElementString(ModelElement, System.Convert.ToBase64String(modelBytes));
            }
        }

        protected override bool ReadXmlBody(System.Xml.XmlReader reader, AddInContexts.LoadContext loadContext)
        {
            if (reader.Name == ModelElement)
            {
                // Returning true tells the caller this element was consumed; any other element is
                // handed to the base reader.
                modelBytes = System.Convert.FromBase64String(reader.ReadElementContentAsString());
                return true;
            }
            return base.ReadXmlBody(reader, loadContext);
        }

        /// <summary>
        /// Runs the model's ONNX graph on one sample: the inputs go in as the graph's first input
        /// (its free dimensions taken as 1, its last one the sample's length) and the first value
        /// of the first output comes back.
        /// </summary>
        private sealed class OnnxInferenceSession : App.Collections.InferenceSessionBase
        {
            /// <summary>
            /// Null when the model held no bytes at creation time.
            /// </summary>
            private readonly Microsoft.ML.OnnxRuntime.InferenceSession session;

            public OnnxInferenceSession(ModelLoader model, byte[] modelBytes) : base(model)
            {
                session = modelBytes == null ? null : new Microsoft.ML.OnnxRuntime.InferenceSession(modelBytes);
            }

            protected override float RunCore(float[] inputs)
            {
                // Only the graph's first input is fed; any further inputs get no value.
                string inputName = System.Linq.Enumerable.First(session.InputMetadata.Keys);
                // Free dimensions, reported as negative, become 1. Example: metadata [-1, 4] with
                // 4 inputs gives [1, 4].
                int[] dimensions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(session.InputMetadata[inputName].Dimensions, dimension => dimension < 0 ? 1 : dimension));
                if (dimensions.Length == 0)
                {
                    // A scalar-shaped input with no dimensions is treated as a one-dimensional
                    // tensor of the sample's length.
                    dimensions = new[] { inputs.Length };
                }
                // The last dimension always becomes the sample length, whatever the metadata said.
                dimensions[dimensions.Length - 1] = inputs.Length;
                var tensor = new Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<float>(inputs, dimensions);
                var values = new[] { Microsoft.ML.OnnxRuntime.NamedOnnxValue.CreateFromTensor(inputName, tensor) };
                using (var results = session.Run(values))
                {
                    // Only the first float of the first output comes back; the results are
                    // disposed on leaving the using block.
                    return System.Linq.Enumerable.First(System.Linq.Enumerable.First(results).AsEnumerable<float>());
                }
            }

            public override void Dispose()
            {
                // Disposes the runtime session when one was created.
                session?.Dispose();
            }
        }
    }
}
