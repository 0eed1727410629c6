/*
 * Keeps a Table2's rows in step with its design-time targets, bindings and model, and also
 * creates, keys, counts and finds rows at run time. Attach, Detach and the refresh methods push
 * target columns and property descriptors into every import and export binding. The row event
 * handlers reset binding and row caches before they tell the model. At run time, rows live in a
 * RunSpaceManager picked from the owner's ObjectProcesses by GetRunIndex(). AddRow validates the
 * key, allocates a row, stores the key and resolves the key-state references. ResolveReference and
 * FindRowIndex search a fixed order of run spaces for this table's row references, and the trace
 * helpers report those same sources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using AgentModel;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Memory;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using Targets;
using ValueProviders;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace App.Tables
{
    internal partial class Table2 : IAutoCompleteSource, IItemDescriptor, IGridObject, INotifyPropertyChanged, ITable, ITableImportBindings, INamedDorvetecCollection<ITableImportBinding>, IDorvetecCollection<ITableImportBinding>, IEnumerable<ITableImportBinding>, IEnumerable, IDataExportBindings, INamedDorvetecCollection<IDataExportBinding>, IDorvetecCollection<IDataExportBinding>, IEnumerable<IDataExportBinding>, ISearchable, IOwnershipCheck, IParentObjectListener, ITableBindings, ITableExporter
    {
        /// <summary>
        /// Hooks a target in at slot index. The export tracker is told first, the target's
        /// descriptors are added to the name store's d() collection, and the model (when present)
        /// raises state and ownership updates. Then each import binding and each export binding
        /// gets one InsertColumn call per column value of the target.
        /// </summary>
        internal void Attach(TableTarget target, int index)
        {
            this.GetExportTracker().OnTargetChanged(target, index);
            target.AddPropertyDescriptors(this.GetExportTracker(), this.GetNameStore().d().AddDescriptor);
            if (this.model != null)
            {
                this.model.RaiseStateChanged(target);
                this.model.UpdateOwnership(target, this, index);
            }
            foreach (NamedDataBinding binding in this.importBindings)
            {
                // Recomputed for each binding so that every binding starts at the same offset:
                // property columns, then bF() extra columns, then four slots per earlier target.
                // Example: 3 property columns, bF() of 2 and index 1 give 3 + 2 + 4 = 9, so the
                // columns go to 9, 10, and so on.
                int position = this.GetScopeContext().GetPropertyColumns().Count + this.GetScopeContext().bF() + index * 4;
                foreach (object column in this.EnumerateColumnValues(target))
                {
                    binding.InsertColumn(this, column, position);
                    position++;
                }
            }
            foreach (NamedDataBinding binding2 in this.exportBindings)
            {
                int position2 = this.GetScopeContext().GetPropertyColumns().Count + this.GetScopeContext().bF() + index * 4;
                foreach (object column2 in this.EnumerateColumnValues(target))
                {
                    binding2.InsertColumn(this, column2, position2);
                    position2++;
                }
            }
        }

        /// <summary>
        /// Reverses Attach. The target leaves columnSetEntries (skipped when that set is null), its
        /// descriptors are removed, and the model resets state and drops the link. Each binding
        /// then removes the columns by value, so no position is needed.
        /// </summary>
        internal void Detach(TableTarget target)
        {
            this.columnSetEntries?.Remove(target);
            target.AddPropertyDescriptors(this.GetExportTracker(), this.GetNameStore().d().RemoveDescriptor);
            if (this.model != null)
            {
                this.model.RaiseStateReset(target);
                this.model.RemoveLinkElement(target, this);
            }
            foreach (NamedDataBinding binding in this.importBindings)
            {
                foreach (object column in this.EnumerateColumnValues(target))
                {
                    binding.RemoveColumn(this, column);
                }
            }
            foreach (NamedDataBinding binding2 in this.exportBindings)
            {
                foreach (object column2 in this.EnumerateColumnValues(target))
                {
                    binding2.RemoveColumn(this, column2);
                }
            }
        }

        /// <summary>
        /// Replaces the target's descriptors and re-attaches every column value on each binding in
        /// place; no columns are inserted or removed.
        /// </summary>
        internal void Refresh2(TableTarget target)
        {
            target.AddPropertyDescriptors(this.GetExportTracker(), this.GetNameStore().d().ReplaceDescriptor);
            foreach (NamedDataBinding binding in this.importBindings)
            {
                foreach (object column in this.EnumerateColumnValues(target))
                {
                    binding.AttachColumn(this, column);
                }
            }
            foreach (NamedDataBinding binding2 in this.exportBindings)
            {
                foreach (object column2 in this.EnumerateColumnValues(target))
                {
                    binding2.AttachColumn(this, column2);
                }
            }
        }

        /// <summary>
        /// Passes each binding a fresh DescriptorNotification that wraps the whole target, not the
        /// target's individual column values, through the same AttachColumn call that Refresh2
        /// uses.
        /// </summary>
        internal void NotifyRowRemoved(TableTarget target)
        {
            foreach (NamedDataBinding binding in this.importBindings)
            {
                binding.AttachColumn(this, new Table2.DescriptorNotification(target));
            }
            foreach (NamedDataBinding binding2 in this.exportBindings)
            {
                binding2.AttachColumn(this, new Table2.DescriptorNotification(target));
            }
        }

        /// <summary>
        /// Only the descriptor replacement step of Refresh2; the bindings are left untouched.
        /// </summary>
        internal void RefreshDescriptors(TableTarget target)
        {
            target.AddPropertyDescriptors(this.GetExportTracker(), this.GetNameStore().d().ReplaceDescriptor);
        }

        /// <summary>
        /// Calls I(null) on the cell at position definition.dup in every design row of d().
        /// </summary>
        internal void ResetTableRows(PropertyDefinition definition)
        {
            foreach (TableRow row in this.GetNameStore().d())
            {
                // Bounds guard: a negative dup, or a row with too few cells, is skipped. Example:
                // dup 5 against a 3-cell row does nothing for that row.
                if (definition.dup >= 0 && definition.dup < row.Count)
                {
                    row[definition.dup].I(null);
                }
            }
        }

        /// <summary>
        /// Drops cached rows for value.Bv() before the model moves the connector for this row.
        /// </summary>
        internal void OnRowAdded(TableRow row, PropertyInstance value)
        {
            this.RemoveCachedRows(value.Bv());
            if (this.model != null)
            {
                this.model.MoveConnector(row, value, this);
            }
        }

        /// <summary>
        /// Same as OnRowAdded, but passes the insertion index so the model can change the
        /// connector's position.
        /// </summary>
        internal void OnRowInserted(TableRow row, PropertyInstance value, int index)
        {
            this.RemoveCachedRows(value.Bv());
            if (this.model != null)
            {
                this.model.ChangeConnectorPosition(row, value, this, index);
            }
        }

        /// <summary>
        /// Unlike OnRowAdded, this also resets the row bindings before it drops the cached rows and
        /// notifies the model.
        /// </summary>
        internal void OnRowChanged(TableRow row, PropertyInstance value)
        {
            this.ResetRowBindings();
            this.RemoveCachedRows(value.Bv());
            if (this.model != null)
            {
                this.model.OnTableRowValueChanged(row, value, this);
            }
        }

        /// <summary>
        /// Raises the changed event with this table as the sender and EventArgs.Empty; row and
        /// value are not passed on. Nothing happens when no handler is subscribed.
        /// </summary>
        internal void RaiseChanged(TableRow row, PropertyInstance value)
        {
            if (this.changedHandler != null)
            {
                this.changedHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Lock-free add. It combines the new handler with a snapshot of the field and publishes
        /// the result with CompareExchange. If another thread changed the field in the meantime,
        /// the exchange returns the newer value, which becomes the next snapshot, and the loop
        /// retries.
        /// </summary>
        public void AddChangedHandler(EventHandler value)
        {
            EventHandler current = this.changedHandler;
            for (;;)
            {
                EventHandler previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, combined, previous);
                // Success only when the field still held the snapshot this pass combined from.
                if (current == previous)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Lock-free removal, mirroring AddChangedHandler. Delegate.Remove leaves the list
        /// unchanged when the handler is absent and yields null when the last handler goes.
        /// </summary>
        public void RemoveChangedHandler(EventHandler value)
        {
            EventHandler current = this.changedHandler;
            for (;;)
            {
                EventHandler previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, remaining, previous);
                if (current == previous)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Resets the bindings and the row cache, passes the row to childCollection.A and to the
        /// export tracker's InsertRow, then calls the model's OnItemChanged.
        /// </summary>
        internal void OnRowRemoved(TableRow row)
        {
            this.ResetRowBindings();
            this.ClearRowCache();
            this.childCollection.A(row);
            this.GetExportTracker().InsertRow(row);
            if (this.model != null)
            {
                this.model.OnItemChanged(row, this);
            }
        }

        /// <summary>
        /// Same order as OnRowRemoved, but uses childCollection.a, the export tracker's RemoveRow
        /// and the model's OnItemUpdated.
        /// </summary>
        internal void OnRowDeleted(TableRow row)
        {
            this.ResetRowBindings();
            this.ClearRowCache();
            this.childCollection.a(row);
            this.GetExportTracker().RemoveRow(row);
            if (this.model != null)
            {
                this.model.OnItemUpdated(row, this);
            }
        }

        /// <summary>
        /// Only calls childCollection.c(); the group argument is not read.
        /// </summary>
        internal void OnReset(RepeatGroup group)
        {
            this.childCollection.c();
        }

        /// <summary>
        /// Full reset. It clears bindings, cached rows (null is passed here, where the row handlers
        /// pass a specific Bv() value), the row cache, child rows and all export tracking, then
        /// tells the model through OnItemAdded.
        /// </summary>
        internal void ClearAll(RepeatGroup group)
        {
            this.ResetRowBindings();
            this.RemoveCachedRows(null);
            this.ClearRowCache();
            this.childCollection.ClearRows();
            this.GetExportTracker().ResetAll();
            if (this.model != null)
            {
                this.model.OnItemAdded(this);
            }
        }

        /// <summary>
        /// Adds one run-time row to this table's manager for the owner run space. It returns the
        /// new index, or the negative code from AllocateRow. The key is validated and checked for
        /// duplicates before the update scope opens, so a throwing key leaves no row allocated.
        /// </summary>
        public int AddRow(TokenRunSpace token, ElementRunSpace referencesParent, TableSource source, ExpressionValue key)
        {
            ObjectRunSpace ownerRunSpace = source.RunSpace;
            int runIndex = this.GetRunIndex();
            RunSpaceManager manager = ownerRunSpace.ObjectProcesses[runIndex];
            this.ValidateInitialValue(source, key);
            this.CheckDuplicateKey(manager, source, key);
            int rowIndex;
            // The key store and the reference wiring happen under the manager's update token; an
            // early return still disposes the scope.
            using (UpdateLock.UpdateScope scope = manager.GetUpdateToken())
            {
                ElementRunSpace row;
                rowIndex = this.AllocateRow(manager, ownerRunSpace, out row);
                if (rowIndex < 0)
                {
                    // -2 means the row limit was reached; the caller gets it unchanged and no key
                    // is stored.
                    return rowIndex;
                }
                Table2.SetRowValue(row, manager, token, source, key);
                Table2.UpdateRowReferences(row, manager, token, referencesParent, ownerRunSpace);
            }
            return rowIndex;
        }

        /// <summary>
        /// Enforces an optional row limit before adding a run space. The limit applies only when
        /// the model's data source reports By() true, with BY() as the cap. With no owner or no
        /// data source, there is no limit.
        /// </summary>
        internal int AllocateRow(RunSpaceManager manager, ObjectRunSpace ownerRunSpace, out ElementRunSpace row)
        {
            row = null;
            SimulationRun run = ((ElementRunSpace)ownerRunSpace)?.GetRunSpaceContext();
            AddInDataSource dataSource = run?.GetModelObject()?.Model;
            if (dataSource?.By() == true)
            {
                // The warning fires only while the count equals the cap. Example: cap 100 and
                // count 100 give a warning and -2. A count above 100 gets -2 without a warning.
                if (manager.GetCount() == dataSource.BY())
                {
                    run.runtimeWarningHandler(ownerRunSpace, new RuntimeWarning(this.Name + "_OutputTable_TooManyRows"), null, ResourceStrings.OutputTableTooManyRowsHeading(), string.Format(ResourceStrings.OutputTableTooManyRowsBody(), dataSource.BY(), this.Name), null);
                }
                if (manager.GetCount() >= dataSource.BY())
                {
                    return -2;
                }
            }
            // The new run space is fetched back by index and initialized before its index is
            // returned.
            int index = manager.AddRunSpace();
            row = manager.GetRunSpace(index);
            row.Initialize(true, true);
            return index;
        }

        /// <summary>
        /// Throws DorvetecRuntimeException when the initial key value does not fit the key state's
        /// type. A table with no key state accepts anything. The text is only thrown at the end, so
        /// when two checks match, the later message wins.
        /// </summary>
        private void ValidateInitialValue(TableSource source, ExpressionValue value)
        {
            string text = null;
            StateVariable2 keyState = source.Table.GetScopeContext().GetKeyState();
            if (keyState == null)
            {
                return;
            }
            // Exact type comparison: subclasses of StateVariable2 other than StringStateDefinition
            // pass through with no check.
            if (keyState.GetType() == typeof(StateVariable2))
            {
                if (keyState.DataType == NumericDataType.Real)
                {
                    if (value.ResultType != ExpressionResultType.Number)
                    {
                        text = string.Format("Attempting to initialize real key state '{0}' to non-numeric value: {1}", keyState.Name, value);
                    }
                    else
                    {
                        // Real keys reject non-numbers and NaN or infinity. Any finite double,
                        // fractional or not, is accepted.
                        double number = value.GetNumber();
                        if (double.IsNaN(number) || double.IsInfinity(number))
                        {
                            text = string.Format("Attempting to initialize real key state '{0}' to unsupported value: {1}", keyState.Name, value);
                        }
                    }
                }
                else if (keyState.DataType == NumericDataType.Integer)
                {
                    if (value.ResultType != ExpressionResultType.Number)
                    {
                        text = string.Format("Attempting to initialize integer key state '{0}' to non-integer value: {1}", keyState.Name, value);
                    }
                    else
                    {
                        double number2 = value.GetNumber();
                        if (double.IsNaN(number2) || double.IsInfinity(number2))
                        {
                            text = string.Format("Attempting to initialize integer key state '{0}' to unsupported value: {1}", keyState.Name, value);
                        }
                        // Example: 2.5 floors to 2, so it is rejected. NaN also matches here
                        // because NaN never equals itself, so its message becomes the non-integer
                        // one; infinity floors to itself and keeps the unsupported text.
                        if (Math.Floor(number2) != number2)
                        {
                            text = string.Format("Attempting to initialize integer key state '{0}' to non-integer value: {1}", keyState.Name, value);
                        }
                    }
                }
            }
            else if (keyState.GetType() == typeof(StringStateDefinition) && value.ResultType != ExpressionResultType.String)
            {
                text = string.Format("Attempting to initialize string key state '{0}' to non-string value: {1}", keyState.Name, value);
            }
            // Empty or null text means every check passed.
            if (!string.IsNullOrEmpty(text))
            {
                throw new DorvetecRuntimeException(text);
            }
        }

        /// <summary>
        /// Rejects a key that the manager already finds under the table's key state; without a key
        /// state, duplicates are allowed.
        /// </summary>
        private void CheckDuplicateKey(RunSpaceManager manager, TableSource source, ExpressionValue key)
        {
            StateVariable2 keyState = source.Table.GetScopeContext().GetKeyState();
            if (keyState == null)
            {
                return;
            }
            int existing = manager.FindIndex(keyState, key);
            if (existing >= 0)
            {
                // The row in the message is 1-based: an existing index of 0 is reported as row 1.
                throw new DorvetecRuntimeException(string.Format("Attempting to add row to output table '{0}', Key '{1}' already exists at row {2}.", source.QualifiedName, key, existing + 1));
            }
        }

        /// <summary>
        /// Stores the key in the new row's state at keyState.IntegerValue. It then calls
        /// UpdateIndex with the same key state and key that CheckDuplicateKey passes to FindIndex.
        /// A trace line is written when the token has tracing on.
        /// </summary>
        private static void SetRowValue(ElementRunSpace row, RunSpaceManager manager, TokenRunSpace token, TableSource source, ExpressionValue key)
        {
            StateVariable2 keyState = source.Table.GetScopeContext().GetKeyState();
            if (keyState == null)
            {
                return;
            }
            StateRunSpace state = row.StateRunSpaces[keyState.IntegerValue];
            state.ExpressionValue = key;
            manager.UpdateIndex(row, keyState, key);
            if (token != null && token.TraceFlag)
            {
                token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.aQw()
                    , state.GetHierarchicalName(), key.ToString()));
            }
        }

        /// <summary>
        /// Resolves one nullable row index per state column of the manager's table, then applies
        /// those indices to the key-state elements of the new row. The resolver searches
        /// referencesParent's TableRows, or null when there is no parent.
        /// </summary>
        private static void UpdateRowReferences(ElementRunSpace row, RunSpaceManager manager, TokenRunSpace token, ElementRunSpace referencesParent, ObjectRunSpace ownerRunSpace)
        {
            Table2.IntervalResolver intervals = new Table2.IntervalResolver();
            intervals.context = ownerRunSpace;
            intervals.resolver = ((referencesParent != null) ? referencesParent.TableRows : null);
            // The array is matched to row.StateRunSpaces by position, so the state column order
            // must line up with the row's state run spaces.
            int?[] rowIndices = (from column in manager.GetModel().GetTable().GetScopeContext().GetStateColumns()
                                 select intervals.ResolveInterval(column)).ToArray<int?>();
            bool changed = false;
            for (int i = 0; i < row.StateRunSpaces.Length; i++)
            {
                KeyStateElement keyState = row.StateRunSpaces[i] as KeyStateElement;
                if (keyState != null)
                {
                    int? rowIndex = rowIndices[i];
                    if (Table2.SetKeyState(token, referencesParent, keyState, rowIndex))
                    {
                        changed = true;
                    }
                }
            }
            // The version is bumped once per AddRow, and only if at least one key state actually
            // got a row index.
            if (changed)
            {
                manager.BumpVersion();
            }
        }

        /// <summary>
        /// Applies a resolved row index to a key state through C() and returns true. Tracing shows
        /// the index 1-based, with the parent table and reference owner names, each empty when
        /// missing. A null index changes nothing and returns false; tracing then shows the key
        /// state's current number plus one.
        /// </summary>
        private static bool SetKeyState(TokenRunSpace token, ElementRunSpace referencesParent, KeyStateElement keyState, int? rowIndex)
        {
            bool result = false;
            if (rowIndex != null)
            {
                if (token != null && token.TraceFlag)
                {
                    token.traceMethod(token, ExperimentPhase.Member0
                        , string.Format(ResourceStrings.aQv()
                        , keyState.GetHierarchicalName(), rowIndex.Value + 1
                            , (((TableKeyProperty)keyState.GetElementState().dYS).ParentTable?.Name) ?? string.Empty
                            , (referencesParent != null ? referencesParent.HierarchicalName : null) ?? string.Empty));
                }
                keyState.C(rowIndex.Value);
                result = true;
            }
            else if (token != null && token.TraceFlag)
            {
                token.traceMethod(token, ExperimentPhase.Member0
                    , string.Format(ResourceStrings.aQW()
                    , (((TableKeyProperty)keyState.GetElementState().dYS).ParentTable?.Name) ?? string.Empty
                        , (referencesParent != null ? referencesParent.HierarchicalName : null) ?? string.Empty
                        , keyState.GetHierarchicalName(), keyState.ExpressionValue.GetNumber() + 1.0));
            }
            return result;
        }

        /// <summary>
        /// Calls RemoveRunSpace on this run's manager for the given index.
        /// </summary>
        public void SetCurrentRow(ObjectRunSpace ownerRunSpace, int index)
        {
            int runIndex = this.GetRunIndex();
            ownerRunSpace.ObjectProcesses[runIndex].RemoveRunSpace(index);
        }

        /// <summary>
        /// Clears every row in this run's manager for the owner.
        /// </summary>
        public void ClearRow(ObjectRunSpace ownerRunSpace)
        {
            int runIndex = this.GetRunIndex();
            RunSpaceManager manager = ownerRunSpace.ObjectProcesses[runIndex];
            manager.Clear();
        }

        /// <summary>
        /// Forwarder to SetCurrentRow.
        /// </summary>
        public void A(ObjectRunSpace ownerRunSpace, int index) => SetCurrentRow(ownerRunSpace, index);

        /// <summary>
        /// Forwarder to ClearRow.
        /// </summary>
        public void C(ObjectRunSpace ownerRunSpace) => ClearRow(ownerRunSpace);

        /// <summary>
        /// Forwarder to GetRowCount.
        /// </summary>
        public int c(ObjectRunSpace ownerRunSpace) => GetRowCount(ownerRunSpace);

        /// <summary>
        /// Unlike CountRows, this does no input-table or null checks and reads the manager
        /// directly.
        /// </summary>
        public int GetRowCount(ObjectRunSpace ownerRunSpace)
        {
            int runIndex = this.GetRunIndex();
            RunSpaceManager manager = ownerRunSpace.ObjectProcesses[runIndex];
            return manager.GetCount();
        }

        /// <summary>
        /// Returns the row's run space at the 0-based index from this run's manager.
        /// </summary>
        public ElementRunSpace GetRowElement(ObjectRunSpace ownerRunSpace, int index)
        {
            int runIndex = this.GetRunIndex();
            RunSpaceManager manager = ownerRunSpace.ObjectProcesses[runIndex];
            return manager.GetRunSpace(index);
        }

        /// <summary>
        /// Writes a header line followed by one indented line per entry from references.Describe().
        /// Nothing is written when references is null or Describe returns null.
        /// </summary>
        public static void TraceReferences(RefSetCache references, string containerName, TokenRunSpace token, SimulationRun run, Action<SimulationRun, TokenRunSpace, ExperimentPhase, string> traceAction = null)
        {
            if (traceAction == null)
            {
                // Without a caller-supplied action, a static TraceEnter delegate is built on first
                // use and reused afterwards.
                traceAction = Table2.CachedCallbacks.TraceEnterAction ??
                    (Table2.CachedCallbacks.TraceEnterAction = new Action<SimulationRun, TokenRunSpace, ExperimentPhase, string>(Table2.CachedCallbacks.Instance.TraceEnter));
            }
            string[] lines = references?.Describe();
            if (lines != null)
            {
                // The header is indented two spaces and the entries three, so the entries nest
                // under their source.
                traceAction.Invoke(run, token, ExperimentPhase.Member0, "  " + containerName + " references:");
                foreach (string line in lines)
                {
                    traceAction.Invoke(run, token, ExperimentPhase.Member0, "   " + line);
                }
            }
        }

        /// <summary>
        /// Tracing is decided by the context's flag when a context exists, else by the run's flag,
        /// else it is off. A context with tracing off wins even when the run's flag is on.
        /// callerName is filled in by the compiler with the calling member's name.
        /// </summary>
        internal static void TraceResolution(IRunSpaceContext context, ElementRunSpace propertyParent, SimulationRun run, string resolvingForTableName, bool multipleRows = false, [CallerMemberName] string callerName = "")
        {
            if (context?.TraceFlag ?? run?.TraceFlag ?? false)
            {
                Table2.TraceResolutionDetails(context, propertyParent, run, resolvingForTableName, multipleRows, callerName);
            }
        }

        /// <summary>
        /// Writes only when tracing is on, BeginAgentScope() returns true and neither lock's A() is
        /// true. The work runs inside the primary lock's b() scope. Example: a single row for table
        /// Orders from action Assign gives "Resolving row for table 'Orders' for action
        /// 'Assign'...".
        /// </summary>
        private static void TraceResolutionDetails(IRunSpaceContext token, ElementRunSpace propertyParentRunSpace, SimulationRun run, string tableName, bool multipleRows, string callerName)
        {
            if ((token?.TraceFlag ?? run?.TraceFlag ?? false) && run?.BeginAgentScope() == true && run?.GetPrimaryLock().A() == false)
            {
                if (run?.GetSecondaryLock().A() == false)
                {
                    using (UpdateLock.UpdateScope scope = run.GetPrimaryLock().b())
                    {
                        if (tableName != null)
                        {
                            run.traceMethod(token as TokenRunSpace, ExperimentPhase.Member0, string.Format("Resolving {0} for table '{1}'{2}...", multipleRows ? "rows" : "row", tableName, (callerName != string.Empty) ? (" for action '" + callerName + "'") : string.Empty));
                        }
                        if (Table2.CachedCallbacks.TraceExitAction == null)
                        {
                            Table2.CachedCallbacks.TraceExitAction = new Action<SimulationRun, TokenRunSpace, ExperimentPhase, string>(Table2.CachedCallbacks.Instance.TraceExit);
                        }
                        // A null action here makes TraceReferences use its cached TraceEnter
                        // delegate.
                        Table2.TraceObjectReferences(token, propertyParentRunSpace, run, null);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the same reference trace as TraceResolution into a string, with no trace flag
        /// check. run must be non-null because its primary lock is taken directly.
        /// </summary>
        internal static string GetTraceText(IRunSpaceContext context, ElementRunSpace propertyParent, SimulationRun run)
        {
            string result;
            using (UpdateLock.UpdateScope scope = run.GetPrimaryLock().b())
            {
                Table2.TraceCollector collector = new Table2.TraceCollector();
                collector.Output = new StringBuilder();
                Action<SimulationRun, TokenRunSpace, ExperimentPhase, string> traceAction = new Action<SimulationRun, TokenRunSpace, ExperimentPhase, string>(collector.AppendTrace);
                Table2.TraceObjectReferences(context, propertyParent, run, traceAction);
                result = collector.Output.ToString();
            }
            return result;
        }

        /// <summary>
        /// Traces six reference sources in a fixed order: token, associated object, context object,
        /// property object, process element, and entity type (the agent's parent). A missing owner
        /// is labelled [None], and a source with no references writes nothing.
        /// </summary>
        private static void TraceObjectReferences(IRunSpaceContext context, ElementRunSpace propertyParent, SimulationRun run, Action<SimulationRun, TokenRunSpace, ExperimentPhase, string> traceAction = null)
        {
            Table2.TraceReferences((context != null) ? context.GetTableRowReferences() : null, "Token", context as TokenRunSpace, run, traceAction);
            RefSetCache associatedReferences = ((context != null) ? context.AssociatedObjectRunSpace?.TableRows : null);
            string associatedName = ((context != null) ? context.AssociatedObjectRunSpace?.HierarchicalName : null);
            Table2.TraceReferences(associatedReferences, "Associated object (" + (associatedName ?? "[None]") + ")", context as TokenRunSpace, run, traceAction);
            RefSetCache contextReferences = ((context != null) ? context.ContextElementRunSpace?.TableRows : null);
            string contextName = ((context != null) ? context.ContextElementRunSpace?.HierarchicalName : null);
            Table2.TraceReferences(contextReferences, "Context object (" + (contextName ?? "[None]") + ")", context as TokenRunSpace, run, traceAction);
            RefSetCache propertyReferences = ((propertyParent != null) ? propertyParent.TableRows : null);
            string propertyName = ((propertyParent != null) ? propertyParent.HierarchicalName : null);
            Table2.TraceReferences(propertyReferences, "Property object (" + (propertyName ?? "[None]") + ")", context as TokenRunSpace, run, traceAction);
            ProcessFlow process = (context as TokenRunSpace)?.GetProcessFlow();
            Table2.TraceReferences(process?.TableRows, "Process element (" + (process?.HierarchicalName ?? "[None]") + ")", context as TokenRunSpace, run, traceAction);
            Agent2 agent = ((context != null) ? context.AssociatedObjectRunSpace : null) as Agent2;
            Table2.TraceReferences(agent?.AgentParent?.TableRows, "Entity type (" + (agent?.AgentParent?.HierarchicalName ?? "[None]") + ")", context as TokenRunSpace, run, traceAction);
        }

        /// <summary>
        /// Finds the row this table refers to for the current context, using one of three search
        /// modes. The first source whose FindRowLocation is not missing wins; otherwise
        /// RowLookup.Missing is returned. Tracing is attempted first, with the caller's name.
        /// </summary>
        public RowLookup ResolveReference(IRunSpaceContext context, ObjectRunSpace ownerRunSpace, ElementRunSpace propertyParent, ElementRunSpace referencesParent, bool useReferencesParent, SimulationRun run, IRuleReporter errorReporter, [CallerMemberName] string callerName = "")
        {
            Table2.TraceResolution(context, propertyParent, run, this.Name, false, callerName);
            if (useReferencesParent)
            {
                // With useReferencesParent but a null referencesParent, the method falls straight
                // to Missing.
                if (referencesParent != null)
                {
                    if (run == null || run.IsAssociatedObjectSearched() == true)
                    {
                        // Only a parent whose references explicitly contain this table is searched
                        // here. Otherwise the TableRows of the object reached through IsTracked()
                        // on a TransferNode parent are tried.
                        if (referencesParent.TableRows.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB))
                        {
                            return referencesParent.TableRows.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                        }
                        RefSetCache nodeReferences = ((referencesParent as TransferNode)?.IsTracked()?.A()?.TableRows);
                        if (nodeReferences?.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB) == true)
                        {
                            return nodeReferences.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                        }
                    }
                    // Reached when neither explicit holder matched, or when the run skips the
                    // associated-object search. The parent's lookup is returned even if it is
                    // missing.
                    return referencesParent.TableRows.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                }
            }
            else if (run?.IsConsistentTableSearch() == true)
            {
                // Consistent mode order: property parent, token references, held token's parent,
                // process element (if the run allows), associated object, context object (if
                // allowed), entity type (if allowed).
                if (propertyParent != null)
                {
                    RowLookup propertyLookup = propertyParent.TableRows.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                    if (!propertyLookup.IsMissing)
                    {
                        return propertyLookup;
                    }
                }
                if (context != null)
                {
                    RefSetCache tableRowReferences = context.GetTableRowReferences();
                    if (tableRowReferences != null)
                    {
                        RowLookup tokenLookup = tableRowReferences.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                        if (!tokenLookup.IsMissing)
                        {
                            return tokenLookup;
                        }
                    }
                    TokenRunSpace token = context as TokenRunSpace;
                    if (token != null && token.IsHeld())
                    {
                        RowLookup parentTokenLookup = token.ParentTokenRunSpace.TableRows.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                        if (!parentTokenLookup.IsMissing)
                        {
                            return parentTokenLookup;
                        }
                    }
                    TokenRunSpace processToken = context as TokenRunSpace;
                    ProcessFlow process = (((processToken != null) ? processToken.GetProcessFlow() : null));
                    if (process != null && run?.IsProcessElementReferenced() == true)
                    {
                        RowLookup processLookup = process.TableRows.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                        if (!processLookup.IsMissing)
                        {
                            return processLookup;
                        }
                    }
                    ElementRunSpace associatedObjectRunSpace = context.AssociatedObjectRunSpace;
                    if (associatedObjectRunSpace != null)
                    {
                        RowLookup associatedLookup = associatedObjectRunSpace.TableRows.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                        if (!associatedLookup.IsMissing)
                        {
                            return associatedLookup;
                        }
                    }
                    if (run?.IsContextObjectIncluded() == true)
                    {
                        ElementRunSpace contextElementRunSpace = context.ContextElementRunSpace;
                        if (contextElementRunSpace != null)
                        {
                            RowLookup contextLookup = contextElementRunSpace.TableRows.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                            if (!contextLookup.IsMissing)
                            {
                                return contextLookup;
                            }
                        }
                    }
                    if (run?.IsStaticAgentIncluded() == true)
                    {
                        Agent2 agent = context.AssociatedObjectRunSpace as Agent2;
                        if (agent != null && agent.AgentParent != null)
                        {
                            RowLookup agentLookup = agent.AgentParent.TableRows.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                            if (!agentLookup.IsMissing)
                            {
                                return agentLookup;
                            }
                        }
                    }
                }
            }
            else
            {
                // Default mode order: token references, associated object, then property parent.
                // The process, context and entity sources are never consulted.
                if (context != null)
                {
                    RefSetCache tableRowReferences2 = context.GetTableRowReferences();
                    if (tableRowReferences2 != null)
                    {
                        RowLookup tokenLookup2 = tableRowReferences2.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                        if (!tokenLookup2.IsMissing)
                        {
                            return tokenLookup2;
                        }
                    }
                    ElementRunSpace associatedObjectRunSpace2 = context.AssociatedObjectRunSpace;
                    if (associatedObjectRunSpace2 != null)
                    {
                        RowLookup associatedLookup2 = associatedObjectRunSpace2.TableRows.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                        if (!associatedLookup2.IsMissing)
                        {
                            return associatedLookup2;
                        }
                    }
                }
                if (propertyParent != null)
                {
                    RowLookup propertyLookup2 = propertyParent.TableRows.FindRowLocation(this, context, ownerRunSpace, errorReporter);
                    if (!propertyLookup2.IsMissing)
                    {
                        return propertyLookup2;
                    }
                }
            }
            return RowLookup.Missing;
        }

        /// <summary>
        /// Forwarder to ResolveIndex.
        /// </summary>
        public int A(RefSetCache references, ObjectRunSpace tableOwnerRunSpace) => ResolveIndex(references, tableOwnerRunSpace);

        /// <summary>
        /// Forwarder to FindRowIndex.
        /// </summary>
        public int A(IRunSpaceContext context, ElementRunSpace referencesParent, ObjectRunSpace ownerRunSpace) => FindRowIndex(context, referencesParent, ownerRunSpace);

        /// <summary>
        /// Counts this table's rows in the given references; only when references is null does it
        /// fall back to the table's own count for the owner.
        /// </summary>
        public int ResolveIndex(RefSetCache references, ObjectRunSpace tableOwnerRunSpace)
        {
            return references?.CountRowsOf(this, tableOwnerRunSpace) ?? this.CountRows(tableOwnerRunSpace);
        }

        /// <summary>
        /// Returns a row count from the first run space whose references contain this table, using
        /// the same source order as ResolveReference. Here each source is tested with ContainsTable
        /// before counting. Tables without foreign keys, or calls without a context, use CountRows.
        /// </summary>
        public int FindRowIndex(IRunSpaceContext context, ElementRunSpace referencesParent, ObjectRunSpace ownerRunSpace)
        {
            if (this.GetScopeContext().HasForeignKeys() && context != null)
            {
                // The run comes from the owner run space, or else from the context's parent
                // object; the explicit casts require ElementRunSpace instances.
                SimulationRun run = ((ElementRunSpace)ownerRunSpace)?.GetRunSpaceContext();
                if (run == null)
                {
                    run = ((ElementRunSpace)context.ParentObjectRunSpace)?.GetRunSpaceContext();
                }
                if (run?.IsConsistentTableSearch() == true)
                {
                    if (referencesParent != null && referencesParent.TableRows.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB))
                    {
                        return referencesParent.TableRows.CountRowsOf(this, ownerRunSpace);
                    }
                    // The run chooses between the token's own references and the context treated
                    // as an element; only one of the two is checked.
                    if (run?.IsSpecificRunSpaceChecked() == true)
                    {
                        RefSetCache tableRowReferences = context.GetTableRowReferences();
                        if (tableRowReferences != null && tableRowReferences.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB))
                        {
                            return tableRowReferences.CountRowsOf(this, ownerRunSpace);
                        }
                    }
                    else
                    {
                        ElementRunSpace element = context as ElementRunSpace;
                        if (element != null && element.TableRows.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB))
                        {
                            return element.TableRows.CountRowsOf(this, ownerRunSpace);
                        }
                    }
                    TokenRunSpace token = context as TokenRunSpace;
                    TokenRunSpace parentToken = ((token != null) ? token.ParentTokenRunSpace : null);
                    if (parentToken != null)
                    {
                        // A parent token counts only when the token is held, the parent holds this
                        // table and the run enables parent tokens.
                        if (token.IsHeld()
                            && parentToken.TableRows.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB) && run?.IsParentTokenConsidered() == true)
                        {
                            return parentToken.TableRows.CountRowsOf(this, ownerRunSpace);
                        }
                    }
                    ProcessFlow process = ((token != null) ? token.GetProcessFlow() : null);
                    if (process != null && process.TableRows.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB) && run?.IsProcessElementReferenced() == true)
                    {
                        return process.TableRows.CountRowsOf(this, ownerRunSpace);
                    }
                    ElementRunSpace associatedObjectRunSpace = context.AssociatedObjectRunSpace;
                    if (associatedObjectRunSpace != null && associatedObjectRunSpace.TableRows.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB))
                    {
                        return associatedObjectRunSpace.TableRows.CountRowsOf(this, ownerRunSpace);
                    }
                    if (run?.IsContextObjectIncluded() == true)
                    {
                        ElementRunSpace contextElementRunSpace = context.ContextElementRunSpace;
                        if (contextElementRunSpace != null && contextElementRunSpace.TableRows.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB))
                        {
                            return contextElementRunSpace.TableRows.CountRowsOf(this, ownerRunSpace);
                        }
                    }
                    if (run?.IsStaticAgentIncluded() == true)
                    {
                        Agent2 agent = context.AssociatedObjectRunSpace as Agent2;
                        if (agent != null && agent.AgentParent?.TableRows.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB) == true)
                        {
                            return agent.AgentParent.TableRows.CountRowsOf(this, ownerRunSpace);
                        }
                    }
                }
                else
                {
                    // Default mode checks only the associated object and then the context itself
                    // as an element.
                    ElementRunSpace associatedObjectRunSpace2 = context.AssociatedObjectRunSpace;
                    if (associatedObjectRunSpace2 != null && associatedObjectRunSpace2.TableRows.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB))
                    {
                        return associatedObjectRunSpace2.TableRows.CountRowsOf(this, ownerRunSpace);
                    }
                    ElementRunSpace element2 = context as ElementRunSpace;
                    if (element2 != null && element2.TableRows.ContainsTable(this, ownerRunSpace, DefinitionFlags.CRB))
                    {
                        return element2.TableRows.CountRowsOf(this, ownerRunSpace);
                    }
                }
            }
            return this.CountRows(ownerRunSpace);
        }

        /// <summary>
        /// Input tables count their design rows in d(). Other tables count this run's runtime rows,
        /// and 0 is returned when the owner or its ObjectProcesses is null.
        /// </summary>
        public int CountRows(ObjectRunSpace ownerRunSpace)
        {
            if (this.GetScopeContext().IsInput())
            {
                return this.GetNameStore().d().Count;
            }
            if (ownerRunSpace == null)  return 0;
            if (ownerRunSpace.ObjectProcesses == null)
                return 0;
            int runIndex = this.GetRunIndex();
            return ownerRunSpace.ObjectProcesses[runIndex].GetCount();
        }

        /// <summary>
        /// Forwarder to CountRows.
        /// </summary>
        public int D(ObjectRunSpace ownerRunSpace) => CountRows(ownerRunSpace);

        /// <summary>
        /// Input tables and a null owner give 0. Otherwise this returns the manager's GetVersion()
        /// value, from the same manager whose BumpVersion UpdateRowReferences calls, not
        /// GetCount().
        /// </summary>
        public int CountActiveRows(ObjectRunSpace ownerRunSpace)
        {
            if (this.GetScopeContext().IsInput())
            {
                return 0;
            }
            if (ownerRunSpace == null)
                return 0;
            int runIndex = this.GetRunIndex();
            RunSpaceManager manager = ownerRunSpace.ObjectProcesses[runIndex];
            return manager.GetVersion();
        }

        /// <summary>
        /// Builds a display name from the table name plus the row's 1-based index. Example: table
        /// Orders with the row at index 2 gives "Orders[3]". A row not found, or a missing manager,
        /// gives just "Orders".
        /// </summary>
        public string GetRowName(ObjectRunSpace ownerRunSpace, ElementRunSpace row)
        {
            int runIndex = this.GetRunIndex();
            RunSpaceManager manager = null;
            if (ownerRunSpace != null && ownerRunSpace.ObjectProcesses != null)
            {
                manager = ownerRunSpace.ObjectProcesses[runIndex];
            }
            int rowIndex = -1;
            if (manager != null)
            {
                rowIndex = manager.IndexOf(row);
            }
            StringBuilder stringBuilder = new StringBuilder(this.Name);
            if (rowIndex != -1)
            {
                stringBuilder.AppendFormat("[{0}]", rowIndex + 1);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Prepares the table for a run and reports a LoadState. Animated operational planning
        /// returns at once with no change. The Value role only clears top-level rows. Otherwise
        /// automatic import runs first and can short-circuit, and then rows are cleared or caches
        /// reset.
        /// </summary>
        public LoadState Import(Table2.ColumnRole role, IAddInDataCache cache, int runIndex, ExperimentRunner.RunMode? runMode, bool keepValues = true, Action<Table2> onTableImportStarted = null, Action<Table2, LoadState> onTableImportCompleted = null, ExportRunContext pyRunSpace = null)
        {
            // A null runMode is compared as the enum's default value.
            if (runMode.GetValueOrDefault() == ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation)
            {
                return LoadState.Cmr;
            }
            if (role == Table2.ColumnRole.Value)
            {
                if (this.IsTopLevel())
                {
                    ((IMutableDorvetecCollection<IRow>)this.Rows).Clear();
                }
                return LoadState.Cmr;
            }
            if (this.IsAutomaticImportEnabled())
            {
                LoadState state = LoadState.CmS;
                try
                {
                    if (onTableImportStarted != null)
                    {
                        onTableImportStarted(this);
                    }
                    // The completed callback gets the import's own state on success. On any
                    // exception it gets Cms, and the exception is rethrown after the callback.
                    state = this.ImportBoundData(cache, runMode, pyRunSpace);
                    if (onTableImportCompleted != null)
                    {
                        onTableImportCompleted(this, state);
                    }
                }
                catch
                {
                    if (onTableImportCompleted != null)
                    {
                        onTableImportCompleted(this, LoadState.Cms);
                    }
                    throw;
                }
                // A CmS result returns before any clearing, so the rows the import loaded are
                // kept.
                if (state == LoadState.CmS)
                {
                    return LoadState.CmS;
                }
            }
            if (this.IsTopLevel())
            {
                // Top-level rows survive only when the caller asks to keep values and
                // ShouldKeepValues agrees for this run index.
                if (!keepValues || !this.ShouldKeepValues(runIndex))
                {
                    ((IMutableDorvetecCollection<IRow>)this.Rows).Clear();
                }
            }
            else
            {
                // Non-top-level tables keep their rows and only drop binding and row caches.
                this.ResetRowBindings();
                this.RemoveCachedRows(null);
                this.ClearRowCache();
            }
            return LoadState.Cmr;
        }

        /// <summary>
        /// All three must hold: an import binding exists, the mode is Automatic, and the model's
        /// tables enable automatic bound importing.
        /// </summary>
        public bool IsAutomaticImportEnabled()
        {
            return this.HasImportBinding() && this.ImportMode == TableImportMode.Automatic && this.model.GetTables().EnableAutomaticBoundTableImporting;
        }

        /// <summary>
        /// Each known export reason maps to one table flag. The table is a candidate only when that
        /// flag is true and the parent does not export bound logs. Unlisted reasons keep the
        /// candidate state true. The result also requires a non-null exportBinding whose E() is
        /// non-null. Example: EndOfRun with IsVisible() true and no bound-log export depends only
        /// on the binding.
        /// </summary>
        public bool IsExportCandidate(TableExportReason reason)
        {
            bool candidate = true;
            bool noBoundLogs = !this.Parent.ShouldExportBoundLogs();
            switch (reason)
            {
                case TableExportReason.StartOfRun:
                    if (!this.IsRequired() || !noBoundLogs)
                    {
                        candidate = false;
                    }
                    break;
                case TableExportReason.StartOfWarmup:
                    if (!this.IsHidden() || !noBoundLogs)
                    {
                        candidate = false;
                    }
                    break;
                case TableExportReason.EndOfWarmup:
                    if (!this.IsCached() || !noBoundLogs)
                    {
                        candidate = false;
                    }
                    break;
                case TableExportReason.StartOfReplication:
                    if (!this.IsDirty() || !noBoundLogs)
                    {
                        candidate = false;
                    }
                    break;
                case TableExportReason.EndOfReplication:
                    if (!this.IsLocked() || !noBoundLogs)
                    {
                        candidate = false;
                    }
                    break;
                case TableExportReason.EndOfRun:
                    if (!this.IsVisible() || !noBoundLogs)
                    {
                        candidate = false;
                    }
                    break;
            }
            return candidate && this.exportBinding?.E() != null;
        }

        /// <summary>
        /// Forwards every argument to Export2, passing null as its second argument.
        /// </summary>
        public ExportResult Export(TableExportReason reason, IAddInDataCache cache, AttachedObjectType scope, IGridDataOpenExportReplicationContext replicationContext = null, IReplicationInfo replication = null, Action<string> onExportStarted = null, Action<string, ExportResult> onExportCompleted = null, string exportName = null, Action<string> onStatus = null)
        {
            return this.Export2(reason, null, cache, scope, replicationContext, replication, onExportStarted, onExportCompleted, exportName, onStatus);
        }
    }
}
