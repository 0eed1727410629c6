/*
 * Keeps this model's tables, their columns, state variables and rows in step with parent-object
 * listeners, the search index, validation errors and change events, and imports and exports table
 * data. Subscribe and unsubscribe methods, overloaded by event-argument type, attach handlers to
 * separate events; private Raise methods fire them, and the public Forward and Handle methods are
 * the entry points other code calls. Table edits combine the same steps: tell the listeners,
 * request an update, apply the change through ForEachObject to the tables of the model passed to
 * the delegate, adjust the search index when the runtime is editing this model, and call
 * Update(ChangeKind.Tables) only when this model owns the table. RunModel imports every table
 * under one cache and run context. ExportTables exports tables and bound intelligent objects under
 * one cache, then runs the triggered export scripts on the names that exported cleanly.
 */
#nullable enable
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using App.ModelHelper;
using App.Model;
using App.Tables;
using App.Elements;
using App.Experimentation;
using App.Support;
using PropertyGrid;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using AgentStatistics;
using AutoCompleteProviders;
using Engine;
using Parsing;
using Targets;
using ValueProviders;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using FacilityElement = App.Facility.AttachedObjectType;

namespace App.Facility
{
    internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, System.Collections.IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
    {
        /// <summary>
        /// The overload is chosen by the handler's argument type:
        /// EventHandler&lt;ElementRenamedArgs&gt; goes to the elementRenamed event, while the same
        /// method name with ElementAddedArgs, ConnectorEventArgs or ElementRemovedArgs subscribes
        /// to the other events below.
        /// </summary>
        public void AddChangedHandler(EventHandler<ElementRenamedArgs> handler)
        {
            elementRenamed += handler;
        }

        public void RemoveChangedHandler(EventHandler<ElementRenamedArgs> handler)
        {
            elementRenamed -= handler;
        }

        /// <summary>
        /// While IsSuspended() is true the rename is dropped here, so subscribers hear nothing from
        /// this call.
        /// </summary>
        private void RaiseElementRenamed(IGridObject item, string oldName)
        {
            if (IsSuspended()) { return; }
            if (elementRenamed != null)
            {
                elementRenamed(this, new ElementRenamedArgs(item, oldName));
            }
        }

        /// <summary>
        /// This overload, taking ElementRenamedArgs handlers, subscribes to elementRenamedNotify,
        /// the second rename event; which handlers hear a rename depends on whether
        /// ForwardElementRenamed or ForwardElementRenamedNotify is called.
        /// </summary>
        public void AddConnectorRemoved(EventHandler<ElementRenamedArgs> handler)
        {
            elementRenamedNotify += handler;
        }

        public void RemoveConnectorRemoved(EventHandler<ElementRenamedArgs> handler)
        {
            elementRenamedNotify -= handler;
        }

        /// <summary>
        /// Same suspension rule as RaiseElementRenamed.
        /// </summary>
        private void RaiseElementRenamedNotify(IGridObject item, string oldName)
        {
            if (IsSuspended()) { return; }
            if (elementRenamedNotify != null)
            {
                elementRenamedNotify(this, new ElementRenamedArgs(item, oldName));
            }
        }

        /// <summary>
        /// Entry point for other code to fire elementRenamed; the suspension check in the raiser
        /// still applies.
        /// </summary>
        public void ForwardElementRenamed(IGridObject item, string oldName)
        {
            RaiseElementRenamed(item, oldName);
        }

        /// <summary>
        /// Entry point for elementRenamedNotify, under the same suspension check.
        /// </summary>
        public void ForwardElementRenamedNotify(IGridObject item, string oldName)
        {
            RaiseElementRenamedNotify(item, oldName);
        }

        /// <summary>
        /// The table argument is not used; every call applies the same ApplyUpdate(false).
        /// </summary>
        public void ResetModelState(Table2 table)
        {
            ApplyUpdate(false);
        }

        public void AddChangedHandler(EventHandler<ElementAddedArgs> handler)
        {
            elementAdded += handler;
        }

        public void RemoveChangedHandler(EventHandler<ElementAddedArgs> handler)
        {
            elementAdded -= handler;
        }

        /// <summary>
        /// Unlike the rename raisers, this one has no suspension check.
        /// </summary>
        private void RaiseElementAdded(TableRow row)
        {
            if (elementAdded != null)
            {
                elementAdded(this, new ElementAddedArgs(row));
            }
        }

        /// <summary>
        /// Internal. Raises element added events.
        /// </summary>
        public void HandleElementAdded(TableRow row)
        {
            // The search index is touched only when the runtime is editing this model and has a
            // model loaded. The row's owner is removed from the index, or the row itself when the
            // owner is a TableEditor; an owner that is neither a TableEditor nor ISearchable makes
            // the cast throw.
            if (Runtime != null && Runtime.IsEditingModel(this) && Runtime.Model != null)
            {
                ISearchable searchItem;
                if (!(row.Owner is TableEditor))
                {
                    searchItem = (ISearchable)row.Owner;
                }
                else
                {
                    searchItem = row;
                }
                Runtime.Model.GetSearchIndex().RemoveSearchItem(searchItem);
            }
            // The event fires whether or not the search index was changed.
            RaiseElementAdded(row);
        }

        public void AddChangedHandler(EventHandler<ConnectorEventArgs> handler)
        {
            connectorAdded += handler;
        }

        public void RemoveChangedHandler(EventHandler<ConnectorEventArgs> handler)
        {
            connectorAdded -= handler;
        }

        private void RaiseConnectorAdded(RowCollection rows)
        {
            if (connectorAdded != null)
            {
                connectorAdded(this, new ConnectorEventArgs(rows));
            }
        }

        /// <summary>
        /// With ConnectorEventArgs handlers, AddConnectorRemoved subscribes to connectorRemoved,
        /// raised by HandleConnectorRemoved.
        /// </summary>
        public void AddConnectorRemoved(EventHandler<ConnectorEventArgs> handler)
        {
            connectorRemoved += handler;
        }

        public void RemoveConnectorRemoved(EventHandler<ConnectorEventArgs> handler)
        {
            connectorRemoved -= handler;
        }

        private void RaiseConnectorRemoved(RowCollection rows)
        {
            if (connectorRemoved != null)
            {
                connectorRemoved(this, new ConnectorEventArgs(rows));
            }
        }

        /// <summary>
        /// Internal. Raises element Added as set events.
        /// </summary>
        public void ForwardConnectorAdded(RowCollection rows)
        {
            RaiseConnectorAdded(rows);
        }

        public void HandleConnectorRemoved(RowCollection rows)
        {
            // The owner of the table's first row is the search item; when the table or its first
            // row is missing, or the owner is not ISearchable, nothing is removed from the index.
            if (Runtime != null && Runtime.IsEditingModel(this) && Runtime.Model != null)
            {
                ISearchable? searchItem = null;
                if (rows.GetTable() != null && rows.GetTable().GetFirstRow() != null)
                {
                    searchItem = rows.GetTable().GetFirstRow().Owner as ISearchable;
                }
                if (searchItem != null)
                {
                    // The same item is removed once per row, so for three rows the remove call
                    // runs three times on one item.
                    foreach (TableRow row in rows)
                    {
                        Runtime.Model.GetSearchIndex().RemoveSearchItem(searchItem);
                    }
                }
            }
            // connectorRemoved fires in every case, after any index change.
            RaiseConnectorRemoved(rows);
        }

        public void AddChangedHandler(EventHandler<ElementRemovedArgs> handler)
        {
            elementRemoved += handler;
        }

        public void RemoveChangedHandler(EventHandler<ElementRemovedArgs> handler)
        {
            elementRemoved -= handler;
        }

        /// <summary>
        /// Internal, so other model code raises it directly; there is no suspension check.
        /// </summary>
        internal void RaiseElementRemoved(IGridObject item)
        {
            if (elementRemoved != null)
            {
                elementRemoved(this, new ElementRemovedArgs(item));
            }
        }

        /// <summary>
        /// ElementRemovedArgs handlers given here go to elementRemovedNotify, raised by
        /// RaiseElementRemovedNotify.
        /// </summary>
        public void AddConnectorRemoved(EventHandler<ElementRemovedArgs> handler)
        {
            elementRemovedNotify += handler;
        }

        public void RemoveConnectorRemoved(EventHandler<ElementRemovedArgs> handler)
        {
            elementRemovedNotify -= handler;
        }

        internal void RaiseElementRemovedNotify(IGridObject item)
        {
            if (elementRemovedNotify != null)
            {
                elementRemovedNotify(this, new ElementRemovedArgs(item));
            }
        }


        /// <summary>
        /// Imports every table and reports whether the run was cancelled. Each table is imported
        /// even after another was cancelled: with tables T1, T2, T3 and T2 returning Cancelled, T3
        /// still imports, then the cancel status is reported and Cancelled is returned. The run
        /// context is disposed on every exit, including the early returns.
        /// </summary>
        internal LoadState RunModel(Table2.ColumnRole role, int runCount = 1, ExperimentRunner.RunMode? runMode = null, bool notify = true, Action<Table2>? onTableImportStarted = null, Action<Table2, LoadState>? onTableImportCompleted = null)
        {
            // Get all DorvetecTables
            Table2[] tables = GetTables().ToArray<Table2>();

            // A null runMode shows as "None" in the status text, while the code below uses
            // runMode.GetValueOrDefault(), the enum's zero value.
            ReportStatus(string.Format(ResourceStrings.ImportingTablesFormat(), runMode == null ? "None" : runMode.ToString()), ScriptLanguage.Default);
            // Create replication context.
            var context = new ExportRunContext(runMode.GetValueOrDefault(), this);
            try
            {
                // A script is attached only in interactive mode: the first import script with at
                // least one data source instance. The runtime is told of the mode only when such a
                // script is found.
                if (runMode.GetValueOrDefault() == ExperimentRunner.RunMode.InteractiveMode && HasImportScripts())
                {
                    var script = GetImportScripts().FirstOrDefault<ImportScriptItem>(item => item.GetDataSourceInstances().Count > 0);
                    if (script != null)
                    {
                        context.SetScript(script);
                        Runtime.NotifyRunModeChanged(runMode.GetValueOrDefault());
                    }
                }

                // An import scope is opened only for the Default role and covers only bound
                // tables; for other roles importScope stays null and every ?. on it is skipped.
                ModelHelperAddInManager.TableImportScope? importScope = role != Table2.ColumnRole.Default ? null : GetProjectSaver().BeginTablesImport(Runtime?.Model, this, tables.Where(table => table.IsBound).ToArray(), GalteZa.Extensions.TableImportReason.BeforeDorvetecTableImports, context);
                try
                {

                    // If the scope already reports itself completed, no table is imported; the
                    // finally still disposes the scope.
                    if (importScope?.IsCompleted() == true) { return LoadState.Cancelled; }

                    bool cancelled = false;
                    // One DataCache is shared by all table imports and disposed when the loop
                    // ends.
                    using (DataCache cache = new DataCache())
                    {
                        foreach (Table2 table in tables)
                        {
                            if (table.Import(role, cache, runCount, runMode, notify, onTableImportStarted, onTableImportCompleted, context) == LoadState.Cancelled)
                            {
                                cancelled = true;
                            }
                        }
                    }
                    if (cancelled)
                    {
                        ReportStatus(ResourceStrings.TableImportCancelled(), ScriptLanguage.CSharp);
                        return LoadState.Cancelled;
                    }
                }
                finally
                {
                    // The scope is disposed before the status below is reported, and also on the
                    // early returns.
                    importScope?.Dispose();
                }
                // In experiment mode the status line is left as it is; otherwise it is cleared.
                if (runMode.GetValueOrDefault() != ExperimentRunner.RunMode.ExperimentMode)
                {
                    ReportStatus(string.Empty, ScriptLanguage.CSharp);
                }
                return LoadState.Completed;
            }
            finally
            {
                context?.Dispose();
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public bool EnableAutomaticBoundTableLogExporting
        {
            // Reads and writes the autoUpdate field; each set, even to the same value, calls
            // Update(ChangeKind.Settings).
            get
            {
                return autoUpdate;
            }
            set
            {
                autoUpdate = value;
                Update(ChangeKind.Settings);
            }
        }

        /// <summary>
        /// Status text of a table import or export goes to the runtime that runs this model; a
        /// model with no runtime shows none.
        /// </summary>
        internal void ReportStatus(string message, ScriptLanguage messageType)
        {
            Runtime?.ReportStatus(message, messageType);
        }

        /// <summary>
        /// Log messages and status text share one channel: WriteLog only forwards to ReportStatus,
        /// so with no runtime they are dropped.
        /// </summary>
        internal void WriteLog(string message, ScriptLanguage messageType)
        {
            ReportStatus(message, messageType);
        }

        /// <summary>The model's own log of an export, when the caller gives none.</summary>
        private void LogExportMessage(string message) => WriteLog(message, ScriptLanguage.Default);

        /// <summary>
        /// After data sources were exported by hand: runs the export scripts set to run for the
        /// reason with the names of those that exported cleanly, and gives back their errors, or
        /// null when there are none.
        /// </summary>
        public string ReportExportedTables(TableExportReason reason, string[] exportedNames, string dataFolder, string scenarioName)
        {
            // No replication, log, parameters or run context is passed, so RunExportScripts makes
            // and disposes its own context.
            return RunExportScripts(reason, exportedNames, dataFolder, scenarioName, null, null, null);
        }

        /// <summary>ReportExportedTables under the caller's run context (the model's own one when null).</summary>
        public string A(TableExportReason reason, string[] exportedNames, string dataFolder, ExportRunContext runContext)
        {
            // No scenario name is passed; a context given by the caller is not disposed by
            // RunExportScripts.
            return RunExportScripts(reason, exportedNames, dataFolder, null, null, null, null, runContext);
        }

        /// <summary>
        /// Runs, in order, every export script set to run for the reason, each given the names of
        /// the data sources that exported cleanly. The errors of the scripts that fail are
        /// collected as "Name: error" lines; null when every script ran cleanly or none ran.
        /// </summary>
        private string RunExportScripts(TableExportReason reason, string[] exportedNames, string dataFolder, string scenarioName, int? replication, Action<string> log, Dictionary<string, string> parameters, ExportRunContext runContext = null)
        {
            string messages = null;
            List<ExportScript> scripts = new List<ExportScript>();
            foreach (ExportScript script in GetExportScripts())
            {
                if (script.IsExportTriggered(reason)) { scripts.Add(script); }
            }
            // Returns before any context is made when no script is triggered.
            if (scripts.Count == 0) { return null; }
            // ownContext exists only when the caller gave none; a using over null is allowed in C#
            // and disposes nothing, so a caller's context stays open.
            using (ExportRunContext ownContext = runContext == null ? new ExportRunContext(ExperimentRunner.RunMode.None, this) : null)
            {
                ExportRunContext context = runContext ?? ownContext;
                foreach (ExportScript script in scripts)
                {
                    string error = script.RunExport(context, parameters, dataFolder, exportedNames, scenarioName, replication);
                    if (!string.IsNullOrEmpty(error))
                    {
                        // messages starts as null and string concatenation treats null as empty,
                        // so a first failing script named S with error "bad" gives "S: bad" plus a
                        // newline.
                        messages += script.Name + ": " + error + System.Environment.NewLine;
                    }
                }
            }
            return messages;
        }

        internal bool ShouldExportBoundLogs()
        {
            // Both the default author's export setting and EnableAutomaticBoundTableLogExporting
            // must be on.
            return CreateDefaultAuthor().IsExportEnabled() && EnableAutomaticBoundTableLogExporting;
        }

        /// <summary>
        /// Exports every table, then every intelligent object with an active export binding. The result
        /// is Aborted if anything was cancelled, or carries the collected messages if any were
        /// reported. Export scripts run only when neither happens and at least one item exported
        /// cleanly. With none of these, the result is Skipped.
        /// </summary>
        public ExportResult ExportTables(TableExportReason reason, Func<Table2, ITableBindings>? tableBindings = null, Func<ExportableLogBase, ITableBindings>? logBindings = null, FacilityElement? element = null, int? replication = default, string? scenarioName = null, string? experimentName = null, IReplicationInfo? replicationInfo = null, Action<string>? onExportStarted = null, Action<string, ExportResult>? onExportCompleted = null, string? exportScriptDataFolder = null, Action<string>? log = null)
        {
            // Project export settings are checked first; when export is not allowed nothing runs,
            // export scripts included.
            if (!ExportSettings.For(Project).IsExportAllowed()) { return ExportResult.Skipped; }
            // The four listed reasons export regardless of ShouldExportBoundLogs; any other reason
            // needs it to return true.
            if (reason != TableExportReason.OnlyTablesInBalanceSheet && reason != TableExportReason.AllTables && reason != TableExportReason.OnlyTablesFromOpenExportLogFile && reason != TableExportReason.OnlyTablesInRunTimeElements && !ShouldExportBoundLogs()) { return ExportResult.Skipped; }
            Table2[] tables = GetTables().ToExportArray();
            List<string> exportedNames = new List<string>();
            // Without a caller log, messages go to the model's status through LogExportMessage.
            if (log == null) { log = new Action<string>(LogExportMessage); }

            bool cancelled = false;
            string messages = string.Empty;
            // One DataCache serves all tables and logs and is disposed before the outcome is
            // decided.
            using (DataCache cache = new DataCache())
            {
                foreach (Table2 table in tables)
                {
                    // A new replication context is built for each table when a replication number
                    // is given, so tables do not share one.
                    IGridDataOpenExportReplicationContext? replicationContext = replication != null ? new ExportReplicationContext(replication.Value, scenarioName, experimentName) : null;
                    ExportResult result = table.Export2(reason, tableBindings, cache, element, replicationContext, replicationInfo, onExportStarted, onExportCompleted, exportScriptDataFolder, log);
                    if (result.Cancelled) { cancelled = true; }
                    // Only complete results with a non-blank message add a "Name: message" line,
                    // and any such line later takes the place of the script path.
                    if (result.Complete && !string.IsNullOrWhiteSpace(result.Message))
                    {
                        messages += table.Name + ": " + result.Message + System.Environment.NewLine;
                    }
                    // A table counts as exported only when it succeeded with an empty message.
                    // Example: table A succeeds silently and table B completes with message
                    // "late"; A joins exportedNames, but messages holds "B: late", so that text is
                    // returned and no export script runs.
                    if (result.Succeeded() && string.IsNullOrEmpty(result.Message))
                    {
                        exportedNames.Add(table.Name);
                    }
                }
                // Only intelligent objects with an active export binding are visited;
                // ExportableLogBase ones take the log path, the rest use their own Export.
                foreach (ITableBindings bindings in EnumerateIntelligentObjects().Where(item => item.ActiveExportBinding != null))
                {
                    if (bindings is ExportableLogBase)
                    {
                        ExportableLogBase exportLog = ((ExportableLogBase)bindings);
                        IGridDataOpenExportReplicationContext? logContext = replication != null ? new ExportReplicationContext(replication.Value, scenarioName, experimentName) : null;
                        ExportResult logResult = exportLog.ExportInternal(reason, logBindings, cache, element, logContext, replicationInfo, onExportStarted, onExportCompleted, exportScriptDataFolder, log);
                        if (logResult.Cancelled) { cancelled = true; }
                        if (logResult.Complete && !string.IsNullOrWhiteSpace(logResult.Message))
                        {
                            messages += exportLog.Name + ": " + logResult.Message + System.Environment.NewLine;
                        }
                        // A log also needs HasActiveExportBinding to count as exported.
                        if (logResult.Succeeded() && exportLog.HasActiveExportBinding() && string.IsNullOrEmpty(logResult.Message))
                        {
                            exportedNames.Add(exportLog.Name);
                        }
                        continue;
                    }
                    // Plain bindings get no replication context, replication info, data folder or
                    // log, and never add to exportedNames, so on their own they cannot trigger
                    // export scripts.
                    ExportResult bindingResult = bindings.Export(reason, cache, element, null, null, onExportStarted, onExportCompleted, null, null);
                    if (bindingResult.Cancelled) { cancelled = true; }
                    if (bindingResult.Complete && !string.IsNullOrWhiteSpace(bindingResult.Message))
                    {
                        messages += bindings.Name + ": " + bindingResult.Message + System.Environment.NewLine;
                    }
                }
            }

            // A cancel wins over messages, and messages win over running scripts.
            if (cancelled) { return ExportResult.Aborted; }
            if (!string.IsNullOrWhiteSpace(messages))
            {
                return new ExportResult(true, messages, null, false, false);
            }
            if (exportedNames.Count > 0)
            {
                // Scripts get the cleanly exported names and the replication number; a script
                // error becomes the result, and with none the result is Skipped, as when nothing
                // was exported.
                string scriptMessage = RunExportScripts(reason, exportedNames.ToArray(), exportScriptDataFolder, scenarioName, replication, log, null);
                if (!string.IsNullOrEmpty(scriptMessage))
                {
                    return new ExportResult(true, scriptMessage, null, false, true);
                }
            }
            return ExportResult.Skipped;
        }

        public Table2 AddNewTable()
        {
            Table2 table = GetTables().AddNew();
            return table;
        }

        public Table2 AddNamedTable(string name)
        {
            // The name is set after AddNew returns the table.
            Table2 table = AddNewTable();
            table.Name = name;
            return table;
        }

        public Table2 CreateTable()
        {
            Table2 table = GetTables().CreateNew();
            return table;
        }

        /// <summary>
        /// A null or empty name keeps whatever name CreateNext gave the table.
        /// </summary>
        public Table2 CreateNamedTable(string? name = null)
        {
            Table2 table = GetTables().CreateNext();
            if (!string.IsNullOrEmpty(name))
            {
                table.Name = name;
            }

            return table;
        }

        /// <summary>
        /// Registers the table's name under its owner object, inserts it at index into the tables
        /// of the delegate's model (an index of -1 inserts nothing), raises ItemAdded, and updates
        /// only when this model owns the table.
        /// </summary>
        internal void ReorderTable(Table2 table, int index)
        {
            RegisterName(table.Name, table.GetOwnerObject());
            ForEachObject(delegate (FacilityModel model)
            {
                if (index != -1)
                {
                    model.GetTables().Insert(index, table);
                }
            });
            RequestUpdate();
            RaiseItemAdded(table);
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
        }

        /// <summary>
        /// Update runs before listeners hear of the removal and before the table leaves the
        /// collection, whereas the insert path updates last.
        /// </summary>
        internal void DeleteTable(Table2 table)
        {
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
            ProcessListeners(delegate (IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableChange(table, PropertyGrid.ChangeKind.Removed);
            }, ListenerScope.Generic, true, null, null, ListenerFilter.Default);
            RequestUpdate();
            ForEachObject(delegate (FacilityModel model)
            {
                model.GetTables().Remove(table);
            });
        }

        /// <summary>
        /// Updates for an owned table, raises ItemUpdated, unregisters the table's name, tells
        /// listeners it was removed and clears the validation errors of each of its columns and
        /// name-store rows; Detach runs last.
        /// </summary>
        internal void DuplicateTable(Table2 table)
        {
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
            RaiseItemUpdated(table);
            UnregisterName(table.Name, table.GetOwnerObject());
            ProcessListeners(delegate (IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableChange(table, PropertyGrid.ChangeKind.Removed);
            }, ListenerScope.Generic, true, null, null, ListenerFilter.Default);
            RequestUpdate();
            foreach (PropertyDefinition item in table.GetScopeContext().GetColumns())
            {
                Runtime.GetValidationErrors().Remove(item);
            }
            foreach (TableRow item2 in table.GetNameStore().GetRows())
            {
                Runtime.GetValidationErrors().Remove(item2);
            }
            ForEachObject(delegate (FacilityModel model)
            {
                model.GetTables().Detach(table);
            });
        }

        /// <summary>
        /// The old and new tables trade places in the name registry, and listeners hear Removed for
        /// the old table before Added for the new one. Only the old table's column and row
        /// validation errors are cleared, and the replacement at index comes last.
        /// </summary>
        internal void SwapTables(int index, Table2 oldTable, Table2 newTable)
        {
            UnregisterName(oldTable.Name, oldTable);
            RegisterName(newTable.Name, newTable);
            ProcessListeners(delegate (IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableChange(oldTable, PropertyGrid.ChangeKind.Removed);
                listener.UpdateForParentObjectTableChange(newTable, PropertyGrid.ChangeKind.Added);
            }, ListenerScope.Generic, true, null, null, ListenerFilter.Default);
            foreach (PropertyDefinition item in oldTable.GetScopeContext().GetColumns())
            {
                Runtime.GetValidationErrors().Remove(item);
            }
            foreach (TableRow item2 in oldTable.GetNameStore().GetRows())
            {
                Runtime.GetValidationErrors().Remove(item2);
            }
            RequestUpdate();
            ForEachObject(delegate (FacilityModel model)
            {
                model.GetTables().Replace(index, oldTable, newTable);
            });
        }

        /// <summary>
        /// Listeners are told the column was added, the column is indexed for search while the
        /// runtime edits this model, ObjectMoved is raised with the index, and the tables of the
        /// delegate's model are refreshed.
        /// </summary>
        internal void InsertElementIntoTable(PropertyDefinition column, Table2 table, int index)
        {
            ProcessListeners(delegate (IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableColumnChange(table, column, PropertyGrid.ChangeKind.Added);
            }, ListenerScope.Generic, true, null, null, ListenerFilter.Default);
            RequestUpdate();
            if (Runtime != null && Runtime.IsEditingModel(this) && Runtime.Model != null)
            {
                Runtime.Model.GetSearchIndex().SetSearchItem(column, SearchKeys.Simulator, Runtime);
            }
            RaiseObjectMoved(column, table, index);
            ForEachObject(delegate (FacilityModel model)
            {
                model.GetTables().Refresh(table);
            });
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
        }

        /// <summary>
        /// These steps take a column out: listeners hear Removed, each name-store row's owner is
        /// refreshed, the column is removed from the tables and dropped from the search index and
        /// validation errors, and ObjectConnected is raised.
        /// </summary>
        internal void AddElementToTable(PropertyDefinition column, Table2 table)
        {
            ProcessListeners(delegate (IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableColumnChange(table, column, PropertyGrid.ChangeKind.Removed);
            }, ListenerScope.Generic, true, null, null, ListenerFilter.Default);
            foreach (TableRow item in table.GetNameStore().GetRows())
            {
                RefreshOwner(item);
            }
            ForEachObject(delegate (FacilityModel model)
            {
                model.GetTables().RemoveColumn(table, column);
            });
            if (Runtime != null && Runtime.IsEditingModel(this) && Runtime.Model != null)
            {
                Runtime.Model.GetSearchIndex().RemoveSearchItem(column);
            }
            // Unlike the search-index step, validation errors are cleared whenever a runtime
            // exists, even when it is not editing this model.
            Runtime?.GetValidationErrors().Remove(column);
            RaiseObjectConnected(column, table);
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
        }

        /// <summary>
        /// These steps put a column in: listeners hear Added, AddColumn runs and the column is
        /// indexed for search; no validation errors are touched.
        /// </summary>
        internal void RemoveElementFromTable(PropertyDefinition column, Table2 table)
        {
            ProcessListeners(delegate (IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableColumnChange(table, column, PropertyGrid.ChangeKind.Added);
            }, ListenerScope.Generic, true, null, null, ListenerFilter.Default);
            RequestUpdate();
            ForEachObject(delegate (FacilityModel model)
            {
                model.GetTables().AddColumn(table, column);
            });
            if (Runtime != null && Runtime.IsEditingModel(this) && Runtime.Model != null)
            {
                Runtime.Model.GetSearchIndex().SetSearchItem(column, SearchKeys.Simulator, Runtime);
            }
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
        }

        /// <summary>
        /// This overload only subscribes the handler to modelObjectAdded without running it;
        /// RaiseModelObjectAdded later calls it with the state it raises.
        /// </summary>
        public void ForEachObject(Action<StateVariable2> handler)
        {
            modelObjectAdded += handler;
        }

        /// <summary>
        /// Forwards to ForEachObject, so it subscribes to modelObjectAdded.
        /// </summary>
        public void A(Action<StateVariable2> handler) => ForEachObject(handler);

        public void DetachListenerSource(Action<StateVariable2> handler)
        {
            modelObjectAdded -= handler;
        }

        /// <summary>
        /// Subscribes to modelObjectRemoved, which AddModelObject invokes.
        /// </summary>
        public void AddItemUpdated(Action<StateVariable2> handler)
        {
            modelObjectRemoved += handler;
        }

        public void RemoveItemUpdated(Action<StateVariable2> handler)
        {
            modelObjectRemoved -= handler;
        }

        /// <summary>
        /// Validation errors are added for the state with both flags true on every call, while
        /// search indexing needs an editing runtime. Subscribers to modelObjectAdded run last,
        /// after the owned-table update.
        /// </summary>
        internal void RaiseModelObjectAdded(StateVariable2 state, Table2 table, int index)
        {
            RequestUpdate();
            if (Runtime != null && Runtime.IsEditingModel(this) && Runtime.Model != null)
            {
                Runtime.Model.GetSearchIndex().SetSearchItem(state, SearchKeys.Simulator, Runtime);
            }
            Runtime!.GetValidationErrors().Add(state, true, true);
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
            // Raise events for generic subscribers
            modelObjectAdded?.Invoke(state);
        }

        /// <summary>
        /// These steps take a state out: listeners hear Removed, row owners are refreshed,
        /// RemoveState runs, the state leaves the search index and validation errors, then
        /// modelObjectRemoved subscribers run.
        /// </summary>
        internal void AddModelObject(StateVariable2 state, Table2 table)
        {
            ProcessListeners(delegate (IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Removed);
            }, ListenerScope.Generic, true, null, null, ListenerFilter.Default);
            foreach (TableRow item in table.GetNameStore().GetRows())
            {
                RefreshOwner(item);
            }
            ForEachObject(delegate (FacilityModel model)
            {
                model.GetTables().RemoveState(state);
            });
            if (Runtime != null && Runtime.IsEditingModel(this) && Runtime.Model != null)
            {
                Runtime.Model.GetSearchIndex().RemoveSearchItem(state);
            }
            Runtime.GetValidationErrors().Remove(state);
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
            // Raise events for generic subscribers
            modelObjectRemoved?.Invoke(state);
        }

        /// <summary>
        /// These steps put a state in: listeners hear Added, AddState runs and the state is indexed
        /// for search; unlike RaiseModelObjectAdded, no validation errors are added and no
        /// subscriber event fires.
        /// </summary>
        internal void RemoveModelObject(StateVariable2 state, Table2 table)
        {
            ProcessListeners(delegate (IParentObjectListener listener)
            {
                listener.UpdateForParentObjectStateChange(state, PropertyGrid.ChangeKind.Added);
            }, ListenerScope.Generic, true, null, null, ListenerFilter.Default);
            RequestUpdate();
            ForEachObject(delegate (FacilityModel model)
            {
                model.GetTables().AddState(state);
            });
            if (Runtime != null && Runtime.IsEditingModel(this) && Runtime.Model != null)
            {
                Runtime.Model.GetSearchIndex().SetSearchItem(state, SearchKeys.Simulator, Runtime);
            }
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
        }

        /// <summary>
        /// target and index are not used; the only effect is the owned-table update.
        /// </summary>
        internal void UpdateOwnership(TableTarget target, Table2 table, int index)
        {
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
        }

        /// <summary>
        /// The target's validation errors are cleared before the owned-table update.
        /// </summary>
        internal void RemoveLinkElement(TableTarget target, Table2 table)
        {
            Runtime.GetValidationErrors().Remove(target);
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
        }

        /// <summary>
        /// Only requests an update and, for an owned table, updates; row, value and index are not
        /// used.
        /// </summary>
        internal void ChangeConnectorPosition(TableRow row, PropertyInstance value, Table2 table, int index)
        {
            RequestUpdate();
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
        }

        /// <summary>
        /// Listeners hear a key change for the row and value, Move then runs on the delegate's
        /// model tables, and an owned table gets the update last.
        /// </summary>
        internal void MoveConnector(TableRow row, PropertyInstance value, Table2 table)
        {
            ProcessListeners(delegate (IParentObjectListener listener)
            {
                listener.UpdateForParentObjectTableKeyChange(table, row, value, PropertyGrid.ChangeKind.Changed);
            }, ListenerScope.Generic, true, null, null, ListenerFilter.Default);
            RequestUpdate();
            ForEachObject(delegate (FacilityModel model)
            {
                model.GetTables().Move(table, row, value);
            });
            if (table.IsOwnedBy(this))
            {
                Update(ChangeKind.Tables);
            }
        }
    }
}
