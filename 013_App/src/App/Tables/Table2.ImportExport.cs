/*
 * Lets a table import rows from a bound data source and export them to a bound exporter, a cache
 * or a CSV stream, and also serves its columns to auto-completion and handles renaming. Import
 * runs from ImportFromProvider to ImportTable, then OpenImportData to get the records, then
 * ImportRecords. ImportRecords matches source columns to the table's property definitions, or
 * creates the definitions, and then replaces, updates or appends rows inside a set of suspension
 * scopes. The lastImportTime and lastImportedBinding fields, set after a full import, feed
 * GetTimeSinceImport and LastImportSummary. Export2 and ExportToCache both hand the table to the
 * export binding's GridDataExporter and turn its result into an ExportResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;

using AddInContexts;
using AddInLoader;
using AgentStatistics;
using App.Definitions;
using App.Facility;
using App.Memory;
using App.Model;
using App.ModelHelper;
using App.Properties;
using App.ResourceLocations;
using App.Storage;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using StepDefinitions;
using Targets;
using ValueProviders;

using ExportResult = PropertyGrid.ExportResult;

namespace App.Tables
{
    internal partial class Table2 : IAutoCompleteSource, Dorvetec.IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, INamedDorvetecCollection<ITableImportBinding>, IDorvetecCollection<ITableImportBinding>, IEnumerable<ITableImportBinding>, IEnumerable, IDataExportBindings, INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding>, ISearchable, IOwnershipCheck, IParentObjectListener, ITableBindings, ITableExporter
    {
        #region read-write-operations

        public void ClearRows()
        {
            // The using statements accept null resources, so if Parent, its Runtime or its
            // validation errors are null, the rows are still cleared, just without the matching
            // scope.
            using (Parent?.Runtime?.GetValidationErrors()?.SuspendUpdates())
            using (Parent?.BeginBatch())
            {
                GetNameStore().GetRows().Clear();
            }
        }

        /// <summary>
        /// Export2 returns early with Skipped when export is turned off or there is no exporter,
        /// and calls no log callback in that case. Once OpenExport is reached, logExportResult gets
        /// exactly one report: Aborted, Failure or the final result. Failures are rethrown to the
        /// caller rather than returned.
        /// </summary>
        public ExportResult Export2(TableExportReason exportReason, Func<Table2, ITableBindings> context, IAddInDataCache sessionCache, AttachedObjectType modelBuilderStyle, IGridDataOpenExportReplicationContext replicationExportContext = null, IReplicationInfo runContext = null, Action<string> logFn = null, Action<string, ExportResult> logExportResult = null, string exportScriptDataFolder = null, Action<string> scriptLogAction = null)
        {
            if (!ExportSettings.Get(GetModelHost()).IsExportEnabled())
            {

                return ExportResult.Skipped;

            }

            // A table that is not an export candidate for this reason gets a new ExportResult
            // built from (true, null, null, false, false) instead of Skipped. No callbacks run for
            // it.
            if (!IsExportCandidate(exportReason))
            {
                return new ExportResult(true, null, null, false, false);
            }

            // There are two ways to get Skipped here: the export binding is null, or it has no
            // export connector.
            GridDataExporter mgr = exportBinding?.GetExportConnector();
            if (mgr == null)
            {
                return ExportResult.Skipped;
            }
            GridDataExporter.ExportResult exportResult;
            try
            {
                if (logFn != null)
                {
                    logFn(Name);
                }
                GridDataExporter editingDataProvider = mgr;
                // The caller can supply a different bindings object for this table. If the
                // callback is missing or returns null, the table exports itself.
                ITableBindings objectContext = ((context != null) ? context(this) : null);
                if (objectContext == null)
                {
                    objectContext = this;
                }
                exportResult = editingDataProvider.OpenExport(objectContext, exportReason, GridDataExportType.Table, sessionCache, modelBuilderStyle, replicationExportContext, runContext, exportScriptDataFolder, scriptLogAction);
                // When include-details is set, the logger hears Aborted but the caller gets
                // Skipped back.
                if (exportResult.GetIncludeDetails())
                {
                    if (logExportResult != null)
                    {
                        logExportResult(Name, ExportResult.Aborted);
                    }
                    return ExportResult.Skipped;
                }
                // Any status other than Success becomes an exception. It names the table and adds
                // the exporter's message when that message is not empty.
                if (exportResult.GetResult() != GridDataOperationResult.Success)
                {
                    string exportMessage = exportResult.GetMessage();
                    if (!string.IsNullOrEmpty(exportMessage))
                    {
                        throw new DorvetecRuntimeException(string.Format("Error exporting from bound data for table '{0}'\nMessage: {1}", Name, exportMessage));
                    }
                    throw new DorvetecRuntimeException(string.Format("Error exporting from bound data for table '{0}'", Name));
                }
            }
            catch (Exception ex)
            {
                // Every exception from the try block, including the two thrown above, is logged as
                // Failure with its message. It is then rethrown with "throw;" so the original
                // stack trace is kept.
                if (logExportResult != null)
                {
                    logExportResult(Name, ExportResult.Failure(ex.Message));
                }
                throw;
            }
            // Only Success gets this far, because every other status threw above. So both flags
            // passed here are true, and the exporter's message is carried through.
            ExportResult logEntry = new ExportResult(exportResult.GetResult() == GridDataOperationResult.Success, exportResult.GetMessage(), null, false, exportResult.GetResult() == GridDataOperationResult.Success);
            if (logExportResult != null)
            {
                logExportResult(Name, logEntry);
            }
            return logEntry;
        }

        private IEnumerable<GridDataExporter.ColumnInfo> GetCollectionColumns(TableExportReason exportReason)
        {
            // Produces one column descriptor for each property definition in the scope context, in
            // definition order.
            return GetScopeContext().GetPropertyDefinitions().Select(BuildColumnDescriptor);
        }

        private IEnumerable<GridDataExporter.ColumnInfo> GetNamedColumns(TableExportReason exportReason)
        {
            // The state object carries the reason and the table to BuildExportColumn. The method
            // group is bound to this one instance, so every state variable sees the same values.
            ColumnExportState state = new ColumnExportState();
            state.Reason = exportReason;
            state.Table = this;
            return GetScopeContext().GetStates().Select(state.BuildExportColumn);
        }

        public IEnumerable<GridDataExporter.ColumnInfo> GetGroupColumns(TableExportReason exportReason)
        {
            ConnectedBindingSource source = new ConnectedBindingSource();
            source.Reason = exportReason;
            // SelectMany lets each target add any number of columns, including none, and flattens
            // them into one sequence.
            return GetScopeContext().GetTargets().SelectMany<TableTarget, GridDataExporter.ColumnInfo>(source.EnumerateExportColumnsDefault);
        }

        /// <summary>
        /// Returns all of the export column meta data for the table, include both the columns (columns correspond to user defined columns in the typical spreadsheet representation) and properties of the table
        /// </summary>
        /// <param name="exportReason">The reason for doind the export</param>
        /// <returns>A list of export column meta data</returns>
        public List<GridDataExporter.ColumnInfo> GetExportColumns(TableExportReason exportReason)
        {
            var exportColumnsBySchemaColumns = GetCollectionColumns(exportReason);
            var exportColumnsByProperties = GetNamedColumns(exportReason);
            var exportColumnsByExternalProperties = GetGroupColumns(exportReason);

            // Columns come in a fixed order: property definitions, then state variables, then
            // targets. ToList runs the deferred Selects once, here.
            return exportColumnsBySchemaColumns.Concat(exportColumnsByProperties).Concat(exportColumnsByExternalProperties).ToList();
        }

        #endregion

        #region IObjectDescriptor members

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> autoCompletionChoices, AutoCompleteOptions mode, FacilityModel context)
        {
            // state.Items refers to the caller's list itself, so the state callbacks and
            // AddFunctionChoice below all append to that one list.
            AutoCompleteState state = new AutoCompleteState();
            state.Items = autoCompletionChoices;
            // With the Member10 flag set, only state variables are offered, through
            // AddStatisticColumn. Property columns and the function choices are left out.
            if (mode.HasFlag(AutoCompleteOptions.Member10))
            {
                GetScopeContext().ForEach(new Action<StateVariable2>(state.AddStatisticColumn));
                return;
            }

            GetScopeContext().ForEach(new Action<PropertyDefinition>(state.AddPropertyColumn));
            GetScopeContext().ForEach(new Action<StateVariable2>(state.AddForcedColumn));

            // A local function may be declared after the early return above. Each function choice
            // it adds is of Function type and is marked overloaded.
            void AddFunctionChoice(string text, string description)
            {
                AutoCompleteChoice choice = new AutoCompleteChoice(text, Dorvetec.AutoCompleteChoiceType.Function, 2, description, null);
                choice.SetOverloaded(true);
                autoCompletionChoices.Add(choice);
            }

            // These five function entries are added after the property and state entries, in this
            // fixed order.
            AddFunctionChoice(PropertyNames.AvailableRowCountName, ResourceStrings.AvailableRowCountDescription());
            AddFunctionChoice(PropertyNames.TimeIndexedRowName, ResourceStrings.TimeIndexedRowDescription());
            AddFunctionChoice(PropertyNames.TimeIndexedIntervalName, ResourceStrings.TimeIndexedIntervalDescription());
            AddFunctionChoice(PropertyNames.TimeIndexedOffsetName, ResourceStrings.TimeIndexedOffsetDescription());
            AddFunctionChoice("ColumnForName( columnName )", ResourceStrings.ColumnForNameDescription());
        }

        public IAutoCompleteSource GetAutoCompleteObject(string name, AutoCompleteOptions mode, FacilityModel context)
        {
            // Property definitions are searched before state variables. A name that matches both
            // resolves to the property definition, and a name that matches neither returns null.
            PropertyDefinition column = GetScopeContext().FindPropertyDefinition(name);
            if (column != null)
            {
                return column;
            }

            StateVariable2 state = GetScopeContext().FindState(name);
            if (state != null)
            {
                return state;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// These are fixed descriptor values. The item is the table itself, listed under "Tables",
        /// with no icon (index -1, null image) and no summary.
        /// </summary>
        public object Item { get { return this; } }
        public string Group { get { return "Tables"; } }
        public int GroupImportance { get { return 0; } }
        public string DisplayName { get { return Name; } }
        public string ObjectType { get { return ObjectTypeName; } }
        public int IconIndex { get { return -1; } }
        public Image Icon { get { return null; } }
        public int StateIconIndex { get { return -1; } }
        public string Summary { get { return null; } }

        public void Rename(string newName)
        {
            // No validation is done here. The checks live in CanRenameTo below.
            Name = newName;
        }


        public bool CanRenameTo(string newName, ref string reason)
        {
            // NameValidator fills in the reason when the name is rejected, and the method stops at
            // that point.
            if (!NameValidator.TryValidateName(newName, ref reason))
                return false;

            // we may be setting the same name (for..reasons)
            if (!NameComparer.AreEqual(Name, newName))
            {
                // The model-level identifier check runs only when the new name differs from the
                // current one under NameComparer. Re-applying the current name therefore only
                // needs to pass NameValidator.
                if (!model.IsValidIdentifier(newName, ref reason))
                {
                    return false;
                }
            }

            return true;
        }

        #region Data Import
        /// <summary>
        /// Last time this table data was imported; null if it was never imported.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public DateTime? LastImportTimeUTC
        {
            // This is the same field that ImportTable sets to DateTime.UtcNow after a full import
            // that ends with no error key.
            get { return lastImportTime; }
            set { lastImportTime = value; }
        }

        /// <summary>
        /// The elapsed time recorded since last time imported, returns null if this table were never imported with its current import binding
        /// </summary>
        public TimeSpan? GetTimeSinceImport()
        {
            // Both conditions must hold: the binding used for the last full import is still the
            // current ImportBinding, and a time has been recorded. For example, an import 90
            // seconds ago on the same binding returns 00:01:30.
            if (ImportBinding == lastImportedBinding && lastImportTime.HasValue)
            {
                var lastImport = lastImportTime.GetValueOrDefault();
                return DateTime.UtcNow - lastImport;
            }
            return null;
        }

        /// <summary>
        /// The data is opened in one of three ways, in order of precedence. A DataProvider opens
        /// the binding's raw DataBytes. Otherwise a DataFormat opens the named data. If neither is
        /// set, a Failure result is returned. Only the DataFormat path uses the reason, script
        /// context, cache, binding context, script folder and the in-memory stream lookup.
        /// </summary>
        private OpenImportDataResult OpenImportData(GridDataBinding binding,
            TableImportReason importReason,
            LogLevel2 scriptContext,
            IAddInDataCache scenarioCache,
            ObjectInstance bindingContext,
            string importScriptDataFolder,
            Func<string, Func<Stream>> getOpenTableInMemoryGridDataRecordsStreamByNameFunc = null )
        {
            if (binding.DataProvider != null)
            {
                // Succeeded wraps whatever OpenData returns. No status or null check is made here.
                return OpenImportDataResult.Succeeded(binding.DataProvider.OpenData(binding.DataBytes, Parent.Runtime.Project.GetAddInContext()));
            }
            else
            if (binding.DataFormat != null)
            {
                return binding.DataFormat.OpenImportData(
                    this,
                    binding.DataName,
                    Parent.Runtime.Project.GetAddInContext(),
                    scenarioCache,
                    new EditorContext(Parent, null, importScriptDataFolder, null),
                    importReason,
                    scriptContext,
                    bindingContext,
                    getOpenTableInMemoryGridDataRecordsStreamByNameFunc
                    );
            }
            else
            {
                // A missing provider is reported as a Failure result, not an exception, so callers
                // handle it in their switch on Result.
                return new OpenImportDataResult { Result = GridDataOperationResult.Failure, Message = string.Format(ResourceStrings.NoDataProviderFormat(), Name) };
            }
        }

        private void ReportStatus(string message)
        {
            // All import status lines go to the parent's log, written with the Python script
            // language setting.
            Parent.WriteLog(message, ScriptLanguage.Python);
        }

        /// <summary>
        /// Every path that does not throw returns an ImportOutcome of a message (or error key) and
        /// a flag. The flag is true when the import scope was already completed, or when data is
        /// not ready outside the server. It is false for a failure, a finished import or a caught
        /// exception.
        /// </summary>
        private ImportOutcome ImportTable(GridDataBinding binding,
            ExportMode mode,
            TableImportReason importReason,
            LogLevel2 scriptContext,
            IAddInDataCache scenarioCache,
            ExportRunContext pyRunSpace = null
            )
        {
            try
            {
                // The scope from BeginTableImport is disposed on every exit, including the early
                // returns and exceptions. If it is already completed, no data is opened at all.
                using (ModelHelperAddInManager.ElementImportScope importScope = Parent.GetProjectSaver().BeginTableImport(Parent.Runtime?.Project, Parent, this, importReason, pyRunSpace))
                {
                    if (importScope.IsCompleted())
                    {
                        return new ImportOutcome(importScope.FailureMessage, true);
                    }

                    // In this log line and the ones below, a missing format name shows as "None"
                    // and a missing data name shows as "[Default]".
                    ReportStatus(string.Format(ResourceStrings.ObtainingDataFormat(), binding.DataFormat?.Name ?? "None", binding.DataName ?? "[Default]", Name));

                    IGridDataRecords gridData = null;
                    OpenImportDataResult gridDataResult = OpenImportData(binding,
                                                                         importReason,
                                                                         scriptContext,
                                                                         scenarioCache,
                                                                         (ObjectInstance)Parent?.ParentElement,
                                                                         null);
                    switch (gridDataResult.Result)
                    {
                        case GridDataOperationResult.Failure:
                            // A blank or whitespace-only message is replaced with a fixed text
                            // before it is logged and returned.
                            string fs = (string.IsNullOrWhiteSpace(gridDataResult.Message)) ? "Import failure" : gridDataResult.Message;
                            ReportStatus(fs);
                            return new ImportOutcome(fs, false);
                        case GridDataOperationResult.DataNotReady:
                            string dr = (string.IsNullOrWhiteSpace(gridDataResult.Message)) ? "Data not ready" : gridDataResult.Message;
                            ReportStatus(dr);
                            // In the server environment, data that is not ready becomes an
                            // exception. The catch filter below lets it pass, so it leaves this
                            // method. Elsewhere it is returned as an outcome.
                            if (Parent.GetProjectSaver().GetEnvironment() == ModelAddInEnvironment.Server)
                            {
                                throw new DorvetecGridDataImporterDataNotReadyException(binding.DataFormat?.Name, Name, dr);
                            }
                            return new ImportOutcome(dr, true);
                        default:
                            gridData = gridDataResult.Records;
                            try
                            {
                                // No import type is passed, so ImportRecords falls back to the
                                // table's own ImportType. Default strings do not override row
                                // values.
                                ImportRecordsResult result = ImportRecords(gridData, mode, gridDataResult.TimeIndexedGridDataInfo);
                                // Only a full import updates the bookkeeping. The binding is
                                // recorded whether or not an error key came back, but the time is
                                // stamped only when Key is null. Null data returns string.Empty,
                                // so no time is stamped, yet the success message below is logged
                                // with a count of 0.
                                if (mode == ExportMode.Full)
                                {
                                    if (result.Key == null)
                                    {
                                        lastImportTime = DateTime.UtcNow;
                                    }
                                    lastImportedBinding = ImportBinding;
                                }
                                if (string.IsNullOrEmpty(result.Key))
                                {
                                    ReportStatus(string.Format(ResourceStrings.ImportSucceededFormat(), binding.DataFormat?.Name ?? "None", binding.DataName ?? "[Default]", Name, result.Count));
                                }
                                else
                                {
                                    ReportStatus(string.Format(ResourceStrings.ImportFailedFormat(), binding.DataFormat?.Name ?? "None", binding.DataName ?? "[Default]", Name, result.Key));
                                }
                                // Key is null on success. Otherwise it carries the error text,
                                // such as the no-matching-columns message.
                                return new ImportOutcome(result.Key, false);
                            }
                            finally
                            {
                                // The records are disposed even if ImportRecords throws. The ?.
                                // covers a provider that returned no records.
                                gridData ?.Dispose();
                            }

                    }
                }
            }
            catch (Exception e) when (!((e is DorvetecModelHelperCancellationException) || (e is DorvetecGridDataImporterDataNotReadyException)))
            {
                // The filter lets cancellation and data-not-ready exceptions through. Every other
                // exception is logged with its message and returned as a failed outcome. The
                // interpolation uses the exception's ToString, so the outcome holds its type,
                // message and stack trace.
                ReportStatus(string.Format(ResourceStrings.ImportFailedFormat(), binding.DataFormat?.Name ?? "None", binding.DataName ?? "[Default]", Name, e.Message));
                return new ImportOutcome($"Exception when importing into table '{Name}': {e}", false);
            }
        }


        /// <summary>
        /// ImportRecords returns (error key, record count). The key is null on success,
        /// string.Empty for null data, or the no-matching-columns message. Rows are only written in
        /// Full mode and only when at least one column is mapped.
        /// </summary>
        private ImportRecordsResult ImportRecords(IGridDataRecords data, 
            ExportMode mode, 
            TimeIndexedGridDataInfo timeIndexedGridDataInfo, 
            TableImportType? importType = null, 
            bool overrideRowValuesWithDefaultStrings = false)
        {
            if (data == null)
            {
                // With no data nothing is touched. The empty key counts as success for
                // IsNullOrEmpty but not for a null check.
                return new ImportRecordsResult(string.Empty, 0);
            }

            int columnCount = 0;
            if (timeIndexedGridDataInfo != null && timeIndexedGridDataInfo.IsTimeIndexed)
            {
                // Time-indexing is copied only when the source says it is time-indexed.
                // Non-time-indexed data leaves the table's existing time-indexed settings
                // unchanged.
                IsTimeIndexed = timeIndexedGridDataInfo.IsTimeIndexed;
                TimeIndexedStartTime = timeIndexedGridDataInfo.StartingTime;
                TimeIndexedIntervalSize = timeIndexedGridDataInfo.IntervalSize;
                TimeIndexedIntervalUnitSubType = (int)timeIndexedGridDataInfo.IntervalUnits;
            }

            // columnIndices[i] holds the source column that feeds property definition i, or -1
            // when there is none. It stays null when the source reports no columns.
            int[] columnIndices = null;
            
            if (data.Columns != null)
            {
                if (GetScopeContext().GetPropertyDefinitionCount() != 0)
                { 
                    // The table already has a schema, so the source columns are matched to it by
                    // name, and extra source columns are ignored.
                    List<GridDataColumnInfo> infoList = new List<GridDataColumnInfo>(data.Columns);
                    columnCount = GetScopeContext().GetPropertyDefinitionCount();
                    columnIndices = new int[columnCount];

                    for (int i = 0; i < columnCount; i++)
                    {
                        // Example: definitions [Id, Name] and source columns [Name, Value, Id]
                        // give indices [2, 0]. A definition whose name is not found should get -1,
                        // which is how the code below treats a missing column.
                        columnIndices[i] = ColumnNameResolver.IndexOf(infoList, GetScopeContext().GetPropertyDefinition(i).Name);
                    }
                }
                else
                {
                    // The table has no schema, so one definition is created per source column. The
                    // name is passed through MakeValidName, and the .NET type decides the kind:
                    // int becomes an Integer numeric, double a Real numeric, DateTime a date-time,
                    // and anything else a plain definition.
                    foreach (GridDataColumnInfo info in data.Columns)
                    {
                        PropertyDefinition column = null;
                        string validName = ColumnNameResolver.MakeValidName(info.Name);

                        if (info.Type == typeof(int))
                            column = new NumericPropertyDefinition(validName, NumericDataType.Integer);
                        else if (info.Type == typeof(double))
                            column = new NumericPropertyDefinition(validName, NumericDataType.Real);
                        else if (info.Type == typeof(DateTime))
                            column = new DateTimePropertyDefinition(validName);
                        else
                            column = new PropertyDefinition(validName);

                        GetScopeContext().AddPropertyDefinition(column);

                        columnCount++;
                    }

                    // The identity mapping relies on the new definitions lining up with the source
                    // columns in the same order.
                    columnIndices = new int[columnCount];

                    for ( var i = 0; i < columnCount; i++)
                    {
                        columnIndices[i] = i;
                    }
                }
            }

            // There is nothing to import when no mapping exists or every entry is -1. All() is
            // true on an empty array, so a source with zero columns into a table with no schema
            // also gets this message.
            if ((columnIndices == null || columnIndices.All(index => index == -1)))
            {
                return new ImportRecordsResult(ResourceStrings.NoMatchingColumnsMessage(), 0);
            }

            int count = 0;
            
            // Parent must be non-null here, because the first scope uses it directly. The scopes
            // are disposed in reverse order when the block ends.
            using (Parent.GetDataStore().BeginUpdate())
            using (Parent?.Runtime?.GetValidationErrors()?.SuspendUpdates())
            using (Parent?.BeginSuspendListChanges())
            using (Parent?.BeginBulkUpdate())
            using (Parent?.BeginBatch())
            using (Parent?.PropertyChangeScope())
            {
                // Replace clears every row first. Each record then becomes a new row, and the key
                // matching below is skipped.
                if ((importType ?? ImportType) == TableImportType.Replace)
                {
                    GetNameStore().GetRows().Clear();
                }

                List<PropertyDefinition> indexingColumns = GetScopeContext().GetIndexedPropertyDefinitions();
                // There is one slot per property definition, indexed by definition position
                // (col.RowIndex). A key column's slot is filled lazily from GetRowCache the first
                // time that column is used.
                Dictionary<string, TableRow>[] indexedRows = new Dictionary<string, TableRow>[GetScopeContext().GetPropertyDefinitionList().Count];

                using (GetNameStore().ApplyBindingChanges())
                using (GetNameStore().GetRows().DuringValueUpdate())
                using (Parent.SuspendScope())
                {
                    // In any mode other than Full, or with no columns, the records are never read,
                    // and the result is (null, 0).
                    if (columnCount > 0 && mode == ExportMode.Full)
                    {
                        // There is one flag per row that exists after any clear. Each new row
                        // appends true, so touched[RowIndex] stays in line with row positions for
                        // the delete pass.
                        List<bool> touched = Enumerable.Repeat(false, GetNameStore().GetRows().Count).ToList();

                        foreach (IGridDataRecord record in data)
                        {
                            count++;

                            using (GetNameStore().GetRows().Flush())
                            {
                                // with AddOrUpdate, we update values in the table based on a matching row based on index
                                TableRow matchingRow = null;
                                int? matchColumn = null;

                                if ((importType ?? ImportType) != TableImportType.Replace)
                                {
                                    // A record matches an existing row only if every key column
                                    // resolves to the same row. The search stops on the first key
                                    // column that is missing from the source, has no value, has no
                                    // cached row for its value, or points to a different row than
                                    // the earlier key columns did. In the first three cases the
                                    // row found by the earlier key columns is still kept as the
                                    // match; in the last, no existing row is matched.
                                    foreach (PropertyDefinition col in indexingColumns)
                                    {
                                        // The outer index is the definition position and the value
                                        // is the source position. A key column that is absent from
                                        // the source stops the search.
                                        int i = columnIndices[col.RowIndex];

                                        if (i == -1) { break; }

                                        string stringValue = record[i];

                                        // Each cache is built once per import and then kept up to
                                        // date at the end of every record. A later record can
                                        // therefore match a row that an earlier record in the same
                                        // import added or changed.
                                        if (indexedRows[col.RowIndex] == null)
                                        {
                                            indexedRows[col.RowIndex] = GetRowCache(col);
                                        }

                                        TableRow matched = null;

                                        // A null key value is not looked up, so matched stays null
                                        // and the search stops.
                                        if (stringValue != null)
                                            indexedRows[col.RowIndex]?.TryGetValue(stringValue, out matched);

                                        if (matched == null)
                                            break;

                                        // Two key columns pointing at different rows means the key
                                        // is ambiguous. No existing row is matched, and the loop
                                        // stops.
                                        if (matchingRow != null && matched != matchingRow)
                                        {
                                            // reject the match...
                                            matchingRow = null;
                                            matchColumn = null;
                                            break;
                                        }

                                        // Only the last key column that matched is remembered.
                                        // That single column is skipped when values are copied
                                        // below.
                                        matchingRow = matched;
                                        matchColumn = col.RowIndex;
                                    }
                                }

                                if (matchingRow != null)
                                {
                                    touched[matchingRow.RowIndex] = true;
                                }
                                else
                                {
                                    // An unmatched record, or every record under Replace, adds a
                                    // new row. That row is marked as touched so it survives the
                                    // delete pass.
                                    matchingRow = GetNameStore().GetRows().Add();
                                    touched.Add(true);
                                }

                                // Example: with mapping [2, 0], the record ("Bob", "5", "7") sets
                                // Id to "7" and Name to "Bob". A definition mapped to -1 keeps the
                                // row's existing value, or the default for a new row.
                                for (int i = 0; i < columnCount; i++)
                                {
                                    if (matchColumn == i)
                                    {
                                        // we already used this column value in the search for the row...
                                        continue;
                                    }

                                    int sourceColumnIndex = columnIndices[i];
                                    if (sourceColumnIndex != -1)
                                    {
                                        string value = record[sourceColumnIndex];

                                        if (value == null)
                                        {
                                            // A null source value is replaced with the
                                            // definition's DefaultString before it is set.
                                            value = GetScopeContext().GetPropertyDefinition(i).DefaultString;
                                        }
                                        matchingRow[i].SetImportValue(value, overrideRowValuesWithDefaultStrings);
                                    }
                                }

                                if ((importType ?? ImportType) != TableImportType.Replace)
                                {
                                    foreach (PropertyDefinition col in indexingColumns)
                                    {
                                        Dictionary<string, TableRow> index = indexedRows[col.RowIndex];
                                        if (index != null)
                                        {
                                            // Each built key cache is re-pointed from the row's
                                            // new raw value to this row, so later records with the
                                            // same key find it. Caches that were never built are
                                            // left null.
                                            index[matchingRow[col.RowIndex].RawValue] = matchingRow;
                                        }
                                    }
                                }
                            }
                        }

                        if ((importType ?? ImportType) == TableImportType.UpdateAppendDelete)
                        {
                            // this has some minor performance implications (repeatedly re-writing out indices)
                            // we could optimize by collecting here and deleting in a batch...
                            for (int i = touched.Count - 1; i >= 0; i--)
                            {
                                // The loop runs backwards so that removing a row never shifts an
                                // index still to be checked. Rows added in this import are all
                                // touched, so only existing rows that no record matched are
                                // removed. For example, with three old rows and matches on rows 0
                                // and 2, only row 1 goes.
                                if ((!touched[i]))
                                {
                                    GetNameStore().GetRows().RemoveAt(i);
                                }
                            }
                        }


                    }
                }
            }

            // The count is the number of records read from the source, not the number of rows
            // added or changed.
            return new ImportRecordsResult(null, count);
        }

        /// <summary>
        /// Imports the given records into the table.
        /// </summary>
        /// <param name="gridData"></param>
        /// <param name="importType">Optional import type.</param>
        /// <param name="overrideRowValuesWithDefaultStrings"></param>
        /// <param name="timeIndexedGridDataInfo"></param>
        /// <returns>Result of the Import.</returns>
        public ImportRecordsResult ImportRecordsWithType(IGridDataRecords gridData,
            TableImportType? importType = null,
            bool overrideRowValuesWithDefaultStrings = false,
            TimeIndexedGridDataInfo timeIndexedGridDataInfo = null)
        {
            // GetValueOrDefault turns a null importType into default(TableImportType).
            // ImportRecords receives a non-null value, so its fallback to the table's ImportType
            // never applies on this path.
            return ImportRecords(
                gridData, 
                ExportMode.Full,
                timeIndexedGridDataInfo,
                importType.GetValueOrDefault(),
                overrideRowValuesWithDefaultStrings );
        }

        /// <summary>
        /// Imports the data contained in the Func Stream into the table. Stream is expected to be in GridData format
        /// </summary>
        /// <param name="openDataForImport"></param>
        /// <returns></returns>
        public ImportRecordsResult ImportFromStreamFactory(Func<Stream> openDataForImport)
        {
            // The factory is wrapped as a record source. The table's own ImportType and the
            // source's time-indexed info are passed explicitly.
            StreamRecordSource readerHelper = new StreamRecordSource(openDataForImport);

            return ImportRecordsWithType(readerHelper, ImportType, false, readerHelper.TimeIndexedGridDataInfo);
        }

        public ImportRecordsResult ImportFromStream(Func<Stream> openDataForImport) => ImportFromStreamFactory(openDataForImport);

        public ImportAttemptResult ImportFromProvider(TableImportReason importReason,
                                            LogLevel2 scriptContext,
                                            IAddInDataCache sessionCache,
                                            ExportRunContext runContext = null)
        {
            // With no binding, or a binding that is not bound, nothing is attempted and
            // NotCompleted is returned. An unavailable provider returns a result that names the
            // table.
            if (activeExportBinding == null)
            {
                return ImportAttemptResult.NotCompleted;
            }

            DefinitionStage bindingState = activeExportBinding.GetBindingState(GetModelHost());
            if (bindingState == DefinitionStage.NotBound)
            {
                return ImportAttemptResult.NotCompleted;
            }

            if (bindingState == DefinitionStage.ProviderUnavailable)
            {
                return new ImportAttemptResult(false, false, string.Format("Data provider is not available for table '{0}'\n", Name), null, false);
            }

            GridDataBinding binding = activeExportBinding.CreateProviderInfo(GetModelHost());
            // This is always a Full import, so a successful run stamps lastImportTime and
            // lastImportedBinding.
            ImportOutcome prepResult = ImportTable(binding, ExportMode.Full, importReason, scriptContext, sessionCache, runContext);

            // An outcome with IsValid set becomes CompletedCancelled when it has no key. When it
            // has a key, that key goes into a result built as (false, true, key, null, true).
            if (prepResult.IsValid)
            {
                if (prepResult.Key != null)
                {
                    return new ImportAttemptResult(false, true, prepResult.Key, null, true);
                }
                return ImportAttemptResult.CompletedCancelled;
            }

            // Otherwise the first argument is true only when there is no error key. A normal
            // successful import, with a null key, lands here.
            return new ImportAttemptResult(prepResult.Key == null, false, prepResult.Key, null, false);

        }

        /// <summary>
        /// ImportFromBinding opens the named binding's data and writes the records to output in the
        /// StreamRecordSource format, returning what WriteRecords returns. The table's rows are not
        /// changed. Both Failure and DataNotReady throw InvalidOperationException, with a fixed
        /// text when the message is null.
        /// </summary>
        public int ImportFromBinding(NamedDataBinding dataBinding,
                                     string dataName,
                                     Stream output,
                                     TableImportReason importReason,
                                     LogLevel2 scriptContext,
                                     IAddInDataCache scenarioCache,
                                     ObjectInstance bindingContext,
                                     string importScriptDataFolder,
                                     Func<string, Func<Stream>> getOpenTableInMemoryGridDataRecordsStreamByNameFunc)
        {
            GridDataBinding binding = dataBinding.CreateProviderInfo(GetModelHost());
            // The binding is created fresh for this call, so overwriting DataName only affects
            // this one read.
            binding.DataName = dataName;

            OpenImportDataResult gridDataResult = OpenImportData(binding, importReason, scriptContext, scenarioCache, bindingContext, importScriptDataFolder, getOpenTableInMemoryGridDataRecordsStreamByNameFunc);
            switch (gridDataResult.Result)
            {
                case GridDataOperationResult.Failure:
                    throw new InvalidOperationException(gridDataResult.Message ?? "Failed import");
                case GridDataOperationResult.DataNotReady:
                    throw new InvalidOperationException(gridDataResult.Message ?? "Data not ready");
                default:
                    // The records are disposed once they have been written, including when
                    // WriteRecords throws.
                    using (IGridDataRecords gridData = gridDataResult.Records)
                    {
                        return StreamRecordSource.WriteRecords(gridData, output, gridDataResult.TimeIndexedGridDataInfo);
                    }
            }
        }
        #endregion

        #region Data Export

        public string DataProviderDescription 
        {
            get
            {
                // The result is null when there is no active binding or its summary is null.
                // Otherwise the summary gets a prefix with the add-in name, plus the active
                // configuration's display name when there is one.
                string bindingText = activeExportBinding?.GetSummary(GetModelHost());

                if ( bindingText != null )
                {
                    if( activeExportBinding.AddIn != null && activeExportBinding.AddIn.GetActiveConfiguration() != null)
                    {
                        bindingText = string.Format( ResourceStrings.ImportBindingWithConfigurationFormat(), activeExportBinding.AddIn.Name, activeExportBinding.AddIn.GetActiveConfiguration().GetDisplayName() ) + bindingText;
                    }
                    else if(activeExportBinding.AddIn != null)
                    {
                        bindingText = string.Format(ResourceStrings.ImportBindingFormat(), activeExportBinding.AddIn.Name) + bindingText;
                    }
                }
                return bindingText ;
            }
        }

        public string ExportDescription
        {
            get
            {
                // This follows the same pattern as DataProviderDescription, but reads
                // exportBinding and uses the export format strings.
                string bindingText = exportBinding?.GetSummary(GetModelHost());

                if ( bindingText != null )
                {
                    if( exportBinding.AddIn != null && exportBinding.AddIn.GetActiveConfiguration() != null)
                    {
                        bindingText = string.Format(ResourceStrings.ExportBindingWithConfigurationFormat(), exportBinding.AddIn.Name, exportBinding.AddIn.GetActiveConfiguration().GetDisplayName() ) + bindingText;
                    }
                    else if(exportBinding.AddIn != null)
                    {
                        bindingText = string.Format(ResourceStrings.ExportBindingFormat(), exportBinding.AddIn.Name) + bindingText;
                    }
                }
                return bindingText ;
            }
        }

        public string AutoImportNote
        {
            get
            {
                // The note appears only when the table is set to import automatically while the
                // model settings turn automatic bound-table importing off.
                if ( ( ImportMode == TableImportMode.Automatic ) && ( model.GetSettings().EnableAutomaticBoundTableImporting == false ) )
                    return AutoImportDisabledNote;
                else
                    return null;
            }
        }

        public string LastImportSummary
        {

            get
            {
                // GetTimeSinceImport is called up to three times, and each call reads the clock
                // again. Example: 45 seconds since import gives JustImportedNote, and 3 minutes
                // gives ImportedAgoFormat filled with 00:03:00.
                if (GetTimeSinceImport().HasValue == false)
                {
                    return "<b><color=blue>" + NeverImportedNote + "</color></b>";
                }

                if (GetTimeSinceImport().Value.TotalMinutes < 1)
                {
                    return "<b><color=blue>" + JustImportedNote + "</color></b>";
                }

                return "<b><color=blue>" + string.Format( ImportedAgoFormat, GetTimeSinceImport().Value ) + "</color></b>";
            }
        }
        
        public ExportResult ExportToCache(TableExportReason exportReason, 
                               IAddInDataCache sessionCache)
        {
            // Unlike Export2, there is no candidate check and no callbacks. Every skip case
            // returns NotExported, and the table always exports itself.
            if (!ExportSettings.Get(GetModelHost()).IsExportEnabled())
            {

                return ExportResult.NotExported;

            }

            if (exportBinding == null)
            {
                return ExportResult.NotExported;
            }
            GridDataExporter mgr = exportBinding.GetExportConnector();
            if (mgr == null)
            {
                return ExportResult.NotExported;
            }

            // ShowParentMessage is passed as the last argument, in the position Export2 fills with
            // its scriptLogAction.
            GridDataExporter.ExportResult exportResult = mgr.OpenExport(this, exportReason, GridDataExportType.Table, sessionCache, null, null, null, null, ShowParentMessage );

            if (exportResult.GetIncludeDetails())
            {
                // Include-details returns Aborted here, whereas Export2 returns Skipped for the
                // same case.
                return ExportResult.Aborted;
            }

            // A non-success status is not thrown here. It comes back as a result with both flags
            // false and the exporter's message.
            return new ExportResult(exportResult.GetResult() == GridDataOperationResult.Success, exportResult.GetMessage(), null, false, exportResult.GetResult() == GridDataOperationResult.Success);

        }

        public void WriteCsv(StreamWriter writer, char separator, bool writeHeader)
        {
            // HasWritten is shared by the row writer's callbacks and the loop below. It decides
            // whether a separator goes in front of the next field, so it is reset at the start of
            // each line.
            CsvRowWriter rowWriter = new CsvRowWriter();
            rowWriter.Writer = writer;
            rowWriter.Separator = separator;
            rowWriter.UseTargets = writeHeader;
            rowWriter.Owner = this;
            rowWriter.HasWritten = false;

            // The header lists names in the same order that values are written for each row:
            // property definitions, then state variables, then target columns. This line is
            // written whatever writeHeader is.
            GetScopeContext().ForEach(new Action<PropertyDefinition>(rowWriter.WriteName));
            GetScopeContext().ForEach(new Action<StateVariable2>(rowWriter.WriteName));
            GetScopeContext().ForEach(new Action<TableTarget>(rowWriter.WriteTargetColumns));

            writer.WriteLine();
            // ConfigIndex starts at 0 after the header and goes up once per row. It tracks the
            // zero-based row position while each row's state and target values are written.
            rowWriter.ConfigIndex = 0;

            foreach (TableRow row in GetNameStore().GetRows())
            {
                ColumnValueWriter valueWriter = new ColumnValueWriter();
                valueWriter.Parent2 = rowWriter;
                valueWriter.Binding = row;
                rowWriter.HasWritten = false;

                foreach (PropertyInstance rowValue in row.GetValues())
                {
                    string value = rowValue.RawValue;

                    // Every field except the first on the line gets a separator in front. Each raw
                    // value is escaped against the separator in use.
                    if (rowWriter.HasWritten)
                        writer.Write(separator);

                    rowWriter.HasWritten = true;

                    writer.Write(CsvEscaping.Escape(value, separator));
                }

                GetScopeContext().ForEach(new Action<StateVariable2>(rowWriter.WriteValue));
                GetScopeContext().ForEach(new Action<TableTarget>(valueWriter.WriteTargetValues));

                writer.WriteLine();

                rowWriter.ConfigIndex++;
            }
        }

        #endregion

        [Obfuscation(Exclude = true)]
        public TableImportType ImportType
        {
            get { return importType; }
            set
            {
                // The change is raised on every set, even when the new value equals the old one,
                // and both values are passed.
                TableImportType oldValue = importType;
                importType = value;
                RaiseImportTypeChanged(oldValue, value);
            }
        }

        internal void AddAttributeChanged(Action<PropertyDescriptor, TableImportType, TableImportType> handler)
        {
            // The handler is added without a lock. The combined delegate is swapped in only if the
            // field still holds the delegate read before. If another thread changed it in between,
            // CompareExchange returns the newer delegate and the loop combines again on top of it,
            // so neither handler is lost.
            Action<PropertyDescriptor, TableImportType, TableImportType> current = importTypeChanged;
            Action<PropertyDescriptor, TableImportType, TableImportType> previous;
            do
            {
                previous = current;
                var combined = (Action<PropertyDescriptor, TableImportType, TableImportType>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref importTypeChanged, combined, previous);
            }
            while (current != previous);
        }

    }
}
