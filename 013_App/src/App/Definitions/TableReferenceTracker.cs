/*
 * Keeps, during a simulation run, the row each table is currently pointed at and the narrowed set
 * of rows allowed for related tables, so nested evaluations see consistent rows. A push resolves a
 * requested row, counts it in references, appends an item to the pending stack and, at once or at
 * the next flush, turns the item's sort keys and dependencies into further row references and
 * potential-row entries in referenceSets. The intersection of a table's entries maps row positions
 * to row ids. Row counts of non-input tables are recorded when referenced, and when a later call
 * sees different counts every pending push is replayed from scratch. AcquireReferenceScope and
 * AcquireBindingScope return leases whose scope objects undo their change on dispose, by popping
 * one push, restoring a binding, or copying back a snapshot of the whole tracker.
 */
namespace App.Definitions
{
    using AddInRegistry;
    using System;
    using global::Resources;
    using App.Expressions3;
    using System.Collections.Generic;
    using AutoCompleteProviders;
    using App.Facility;
    using App.Elements;
    using App.Tables;
    using App.Bindings;
    using App.Diagnostics;

    using System.Linq;
    using System.Buffers;
    using App.Properties;
    using AddInContexts;
    using App.Model;

    /// <summary>
    /// The anchor triple currentTable, currentTableKey and currentRunSpace is always set or cleared
    /// together; ReferenceScope and RebuildReferences save it before their changes and write it
    /// back afterwards.
    /// </summary>
    internal class TableReferenceTracker
    {
        /// <summary>
        /// May be null; every use is guarded, falling back to defaults such as the shared array
        /// pool, no profiler scope and no warnings.
        /// </summary>
        private readonly SimulationRun run;
        private readonly ElementRunSpace element;
        /// <summary>
        /// Number of open ReferenceScope and NestedTrackerScope instances; while it is zero
        /// ShouldTrack accepts every table. Reset leaves it untouched, so scopes opened before a
        /// reset still balance it when disposed.
        /// </summary>
        private int scopeDepth;
        /// <summary>
        /// A pushed item whose sort-key and dependency work has not yet been applied; a non-null
        /// SortKeys marks it as present. Most reads call FlushDeferred first, and the MapRowIndex
        /// call at the start of every push flushes it too.
        /// </summary>
        private RebuildState deferred;
        /// <summary>
        /// Table and resolved row of the latest successful PushReference; Reset clears both.
        /// </summary>
        private Table2 lastTable;
        /// <summary>
        /// Anchor table, always one that has a scope table; currentTableKey holds that scope table
        /// and currentRunSpace the run space it was anchored in.
        /// </summary>
        private Table2 currentTable;
        private Table2 currentTableKey;
        private ObjectRunSpace currentRunSpace;
        /// <summary>
        /// At most one referenced row per table, with a count of how many pushes or sort keys hold
        /// it; IsCompatible refuses a second, different row for the same table.
        /// </summary>
        private readonly Dictionary<Table2, RowRefCount> references = new Dictionary<Table2, RowRefCount>();
        /// <summary>
        /// Per target table, the potential-row entries added by sort-key groups and dependencies;
        /// their intersection lists the row ids the table is narrowed to.
        /// </summary>
        private readonly Dictionary<Table2, ReferenceSet> referenceSets = new Dictionary<Table2, ReferenceSet>();
        /// <summary>
        /// Row counts of non-input tables taken when they were referenced, keyed by table and run
        /// space; ValidateOutputTables compares them with the live counts.
        /// </summary>
        private readonly Dictionary<TableKey, ExpectedRange> expectedRanges = new Dictionary<TableKey, ExpectedRange>();
        /// <summary>
        /// Pushed references in push order; the last element is the newest push and is the one
        /// PopPending removes.
        /// </summary>
        private readonly List<PendingRebuild> pending = new List<PendingRebuild>();
        private int lastRowIndex = -1;
        /// <summary>
        /// Row bindings for repeat groups; AddBinding keeps at most one per group.
        /// </summary>
        private readonly List<TableRowBinding> bindings = new List<TableRowBinding>();

        internal TableReferenceTracker(SimulationRun run, ElementRunSpace element)
        {
            this.run = run;
            this.element = element;
        }

        /// <summary>
        /// Sends a runtime warning for each referenced row whose RunSpaceInfo reports no owner. The
        /// message shows the row 1-based, so row index 4 appears as 5, and nothing is sent when run
        /// is null.
        /// </summary>
        private void ReportInvalidRowReferences(ObjectRunSpace runSpace)
        {
            foreach (var kvp in references)
            {
                var rowRef = kvp.Value;
                // A null context compares unequal to false, so entries without a context are
                // skipped along with owned ones.
                if (rowRef.Context()?.HasOwner() != false)
                {
                    continue;
                }
                var key = kvp.Key;
                string message = string.Format(ResourceStrings.TableRowRemovedBody(), element?.HierarchicalName ?? "[Unknown]", rowRef.RowIndex() + 1, key.Name);
                run?.runtimeWarningHandler(runSpace, new RuntimeWarning(key.Name + "_OutputTable_ReferenceToInvalidRows"), null, ResourceStrings.TableRowRemovedHeading(), message, null);
            }
        }

        /// <summary>
        /// Finds output tables whose row counts changed since they were referenced and rebuilds all
        /// references, then always applies any deferred push. Only the first changed table triggers
        /// a rebuild, because the rebuild replays every pending reference whatever table is passed.
        /// </summary>
        private void ValidateOutputTables(ObjectRunSpace runSpace = null, bool report = true)
        {
            foreach (var keyValuePair in expectedRanges)
            {
                var key = keyValuePair.Key;
                var value = keyValuePair.Value;
                var num = key.Table.CountRows(key.RunSpace);
                var num2 = key.Table.CountActiveRows(key.RunSpace);
                // Both counts must match the snapshot; a snapshot of 10 total and 8 active against
                // a table now holding 10 and 7 counts as changed.
                if (num == value.StartRow() && num2 == value.EndRow())
                {
                    continue;
                }
                if (report)
                {
                    ReportInvalidRowReferences(runSpace);
                }
                RebuildReferences(key.Table);
                // The rebuild calls Reset, which clears expectedRanges while this loop enumerates
                // it, so the loop has to stop here.
                break;
            }
            FlushDeferred();
        }

        /// <summary>
        /// Replays every pending reference against the current table contents: the pending stack
        /// and bindings are captured, Reset empties the tracker, each captured item is tracked
        /// again from bottom to top with its originally requested spec, and the anchor and bindings
        /// are put back. A profiler scope from run wraps the work and is disposed in finally.
        /// </summary>
        private void RebuildReferences(Table2 table)
        {
            var anchor = currentTable;
            var mainTable = currentTableKey;
            var mainTableView = currentRunSpace;
            var scope = run?.GetProfileTimer()
                ?.a(element?.HierarchicalName + " Rebuilding table references for updated output table '" + table.Name + "'", null);

            try
            {
                // Captured before Reset, because ClearPending releases each item's lookup and
                // empties the list.
                var originalReferences = pending.ConvertAll(item => Tuple.Create(item.Table, item.Spec, item.RunSpace, item.Context));
                var other = bindings.ToArray();
                Reset();
                foreach (var obj in originalReferences)
                {
                    // Context is taken from the PendingRebuild, carried in the tuple built above.
                    TrackReferenceCore(obj.Item1, obj.Item2, obj.Item4, obj.Item3);
                }
                // The replays may move or clear the anchor, so the anchor saved before the rebuild
                // is restored.
                currentTable = anchor;
                currentTableKey = mainTable;
                currentRunSpace = mainTableView;
                bindings.AddRange(other);
            }
            finally
            {
                if (scope.HasValue)
                {
                    scope.GetValueOrDefault().Dispose();
                }
            }
        }

        /// <summary>
        /// Removes the newest pending item, undoing its row references and potential rows through
        /// RemovePending, and releases its lookup. Any deferred work is dropped without being
        /// applied. On an empty stack it returns the default PendingRebuild, whose IsEmpty is true.
        /// </summary>
        private PendingRebuild PopPending()
        {
            if (pending.Count > 0)
            {
                var num = pending.Count - 1;
                var item = pending[num];
                RemovePending(item);
                pending.RemoveAt(num);
                deferred = RebuildState.Empty;
                item.Dispose4();
                return item;
            }
            return default;
        }

        /// <summary>
        /// True when any parent table reached through the table's foreign-key relations currently
        /// has a referenced row.
        /// </summary>
        private bool HasReferencedParent(Table2 table)
        {
            foreach (ForeignKeyProperty relation in table.GetRelations())
            {
                if (HasTableKind(relation.ParentTable, DefinitionFlags.CRb))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether AcquireReferenceScope may change a table's reference. Outside any scope
        /// every table is accepted, and so is a table with no referenced row. A table that already
        /// has a row inside a scope is accepted only when explicit row selection is allowed, or run
        /// is null, and none of its parents has a referenced row.
        /// </summary>
        private bool ShouldTrack(Table2 table)
        {
            if (scopeDepth == 0)
            {
                return true;
            }
            if (!HasTableKind(table, DefinitionFlags.CRb))
            {
                return true;
            }
            if ((run?.IsExplicitRowSelectionAllowed() ?? true) && !HasReferencedParent(table))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Position of the table in the pending stack counted from the bottom, or -1 when it is not
        /// pending.
        /// </summary>
        private int IndexOfPending(Table2 table)
        {
            for (var i = 0; i < pending.Count; i++)
            {
                if (pending[i].Table == table)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Points the table at the row in spec for the lifetime of the returned lease and hands
        /// back an IDisposable that undoes it. When the table already has a referenced or pending
        /// row, a NestedTrackerScope snapshots the tracker first and restores that snapshot on
        /// dispose; otherwise a ReferenceScope pops the new push. The lease carries the resulting
        /// referenced row and any message from TrackReference.
        /// </summary>
        public CacheLease AcquireReferenceScope(Table2 table, ObjectRunSpace runSpace, FenceSpec spec, IRunSpaceContext context, FencePool pool)
        {
            ValidateOutputTables(runSpace, true);
            // A refused table gets a default lease with no scope, so there is nothing to undo
            // later.
            if (!ShouldTrack(table))
            {
                return default;
            }
            var num = -1;
            if (references.TryGetValue(table, out var value))
            {
                num = value.RowIndex();
            }
            var mainTable = currentTable;
            var mainTableKey = currentTableKey;
            var mainTableView = currentRunSpace;
            var num2 = IndexOfPending(table);
            var flag = num2 != -1;
            NestedTrackerScope nestedScope = null;

            // For a pending table its requested spec value replaces the referenced row, so the
            // nested snapshot path below is taken unless that value is -1.
            if (flag)
            {
                var item = pending[num2];
                num = item.Spec.Value;
            }
            string runTimeError = null;

            if (num != -1)
            {
                if (pool != null)
                {
                    nestedScope = pool.RentLink(this);
                }
                else
                {
                    nestedScope = new(null, this);
                }
                // The nested tracker starts as a copy of this one; the changes below go to this
                // tracker and are overwritten by the copy when the nested scope is disposed.
                nestedScope.Tracker().CopyStateFrom(this);
            }

            // A referenced table that is not pending just has one count of its old row swapped for
            // the new row, with no new pending item. A spec whose Kind is the default value is
            // treated as a position and mapped through the referenced rows first, so position 1 in
            // [2, 5, 9] becomes row 5.
            if (num != -1 && !flag)
            {
                RemoveRowReference(table, num);
                if (spec.Kind == default)
                {
                    spec = (FenceSpec)MapRowIndex(table, spec.Value);
                }
                AddRowReference(table, spec, runSpace);
            }
            else
            {
                // Pending tables and tables without a referenced row go through TrackReference;
                // for a pending table it replaces the pending item in place.
                runTimeError = TrackReference(table, runSpace, spec, context, true);
            }
            // Looked up again because the calls above may have added, changed or removed the
            // entry.
            references.TryGetValue(table, out var value2);

            ReferenceScope scope = null;
            if (nestedScope == null)
            {
                if (pool != null)
                {
                    scope = pool.RentRowCursor(this, table, runSpace, num, value2.RowIndex(), context, flag, mainTable, mainTableKey, mainTableView, runTimeError);
                }
                else
                {
                    scope = new(this, table, runSpace, num, value2.RowIndex(), context, flag, mainTable, mainTableKey, mainTableView, runTimeError, null);
                }
            }
            // A row cursor is only built when no nested scope exists, so whichever was created
            // becomes the lease's scope.
            IDisposable disposable = nestedScope;
            return new CacheLease(disposable ?? scope, value2.RowIndex(), runTimeError);
        }

        /// <summary>
        /// Pushes, replaces or drops a table's reference: a non-null spec points the table at that
        /// row, a null spec removes its pending item or clears an anchor on it. Output tables are
        /// checked first, with report controlling the changed-row warnings. Returns null on success
        /// or a formatted message when the row cannot be referenced.
        /// </summary>
        public string TrackReference(Table2 table, ObjectRunSpace runSpace, FenceSpec? spec, IRunSpaceContext context, bool report = true)
        {
            ValidateOutputTables(runSpace, report);
            return TrackReferenceCore(table, spec, context, runSpace);
        }

        /// <summary>
        /// Shared by TrackReference and by RebuildReferences, which replays items through here
        /// without validating again.
        /// </summary>
        private string TrackReferenceCore(Table2 table, FenceSpec? spec, IRunSpaceContext context, ObjectRunSpace runSpace)
        {
            var num = IndexOfPending(table);
            // The table is already pending at index num: every item above it is popped and kept,
            // its own item is popped and dropped, the new spec is pushed without deferring, and
            // the kept items are pushed again in their old order. For pending [A, B, C] with B
            // retracked, C and B are popped, B' is pushed and C is replayed, giving [A, B', C].
            if (num != -1)
            {
                var stack = new Stack<PendingRebuild>();
                while (pending.Count > num)
                {
                    var item = PopPending();
                    // The item at index num itself is not kept; it is the one being replaced.
                    if (pending.Count != num)
                    {
                        stack.Push(item);
                    }
                }
                var anchoredTable = currentTable;
                // On failure the message is returned at once and the items popped above are not
                // pushed again.
                if (spec.HasValue && !PushReference(table, runSpace, spec.Value, context, false))
                {
                    return string.Format(ResourceStrings.mt(), spec?.Value + 1, table.Name);
                }
                var tableAchanged = currentTable != anchoredTable;
                var mainTable = currentTable;
                var oldMainTable = currentTableKey;
                var convertTableView = currentRunSpace;
                while (stack.Count > 0)
                {
                    var item = stack.Pop();
                    PushReference(item.Table, item.RunSpace, item.Spec, item.Context, false);
                }
                // If the new push moved the anchor, that anchor is kept even when the replayed
                // items anchored another table.
                if (tableAchanged)
                {
                    currentTable = mainTable;
                    currentTableKey = oldMainTable;
                    currentRunSpace = convertTableView;
                }
                return null;
            }
            // A table that holds a row without being pending has it through a sort key of some
            // pending item, and any new spec for it is refused. The message names the pending item
            // whose sort keys include the table, with every row number 1-based, or a shorter
            // message is used when no such item is found.
            if (spec.HasValue && references.ContainsKey(table))
            {
                foreach (var referenceAdapter in pending)
                {
                    var item = referenceAdapter;
                    var num2 = item.Matches()
                        .FindIndex(m => m.Element == table);
                    if (num2 != -1)
                    {
                        return string.Format(ResourceStrings.MS(), spec?.Value + 1, table.Name,
                            item.Matches()[num2].Index + 1, item.Spec.Value + 1, item.Table.Name);
                    }
                }
                return string.Format(ResourceStrings.Mr(), table.Name);
            }
            if (spec.HasValue)
            {
                // A new table is pushed with deferral, so its sort keys and dependencies are
                // applied at the next flush.
                if (!PushReference(table, runSpace, spec.Value, context, true))
                {
                    return string.Format(ResourceStrings.mt(), spec?.Value + 1, table.Name);
                }
            }
            else if (!spec.HasValue && currentTable == table)
            {
                // A null spec for a table that is neither pending nor referenced only clears the
                // anchor when the anchor is this table.
                currentTable = null;
                currentTableKey = null;
                currentRunSpace = null;
            }
            return null;
        }

        /// <summary>
        /// Returns the sorted row ids the table is narrowed to by its potential-row entries, or
        /// null when the table has no reference set. The intersection is cached inside the set, and
        /// because the set is a struct it is written back into the dictionary to keep that cache.
        /// </summary>
        public int[] GetReferencedRows(Table2 table)
        {
            ValidateOutputTables(null, true);
            if (table != null && referenceSets.TryGetValue(table, out var value))
            {
                value = value.IntersectRows();
                var result = value.RowIds();
                referenceSets[table] = value;
                return result;
            }
            return null;
        }

        /// <summary>
        /// Turns a row position into a row id through the narrowed list: with [2, 5, 9], position 1
        /// gives 5 while position 3 or -1 gives -1. A table without a reference set keeps the index
        /// unchanged. The GetReferencedRows call also validates output tables and applies deferred
        /// work.
        /// </summary>
        private int MapRowIndex(Table2 table, int rowIndex)
        {
            var rowMap = GetReferencedRows(table);
            if (rowMap != null)
            {
                if (rowIndex >= 0 && rowIndex < rowMap.Length)
                {
                    return rowMap[rowIndex];
                }
                return -1;
            }
            return rowIndex;
        }

        /// <summary>
        /// Anchors only tables that have a scope table; force replaces an existing anchor,
        /// otherwise only an empty anchor is filled. Returns true only when the anchor was set.
        /// </summary>
        private bool TryAnchor(Table2 table, ObjectRunSpace runSpace, bool force)
        {
            if (table.GetScopeContext().GetScopeTable() != null)
            {
                if (force || currentTable == null)
                {
                    currentTable = table;
                    currentTableKey = table.GetScopeContext().GetScopeTable();
                    currentRunSpace = runSpace;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the deferred push, if any, and clears it, so each deferred item is applied at
        /// most once.
        /// </summary>
        private void FlushDeferred()
        {
            if (deferred.SortKeys != null)
            {
                Apply(deferred.SortKeys, deferred.Pending);
                deferred = RebuildState.Empty;
            }
        }

        private bool HasDeferred()
        {
            return deferred.SortKeys != null;
        }

        /// <summary>
        /// Overwrites the deferred slot without applying it; PushReference reaches this only after
        /// its MapRowIndex call has flushed the earlier item.
        /// </summary>
        private void Defer(List<SortKey> list, PendingRebuild item)
        {
            deferred = new RebuildState(list, item);
        }

        /// <summary>
        /// Follow-up work for a pushed item: resolves its dependencies against the pending items
        /// below it, records its sort-key rows and groups, adds its dependencies as untracked
        /// potential rows, and records row counts for every table it depends on. The count passed
        /// is pending.Count - 1 because the item is expected to be the last one in pending.
        /// </summary>
        private void Apply(List<SortKey> list, PendingRebuild item)
        {
            item.ResolveDependencies(pending, pending.Count - 1);
            AddSortKeyReferences(item.Table, item.RunSpace, item.RowIndex, item, list);
            AddDependencies(item.Table, item.RowIndex, item.RunSpace, item);
            foreach (var table in item.Exclusions())
            {
                RecordExpectedRange(table, item.RunSpace);
            }
            foreach (var pair in item.Matchers())
            {
                RecordExpectedRange(pair.Second, item.RunSpace);
            }
        }

        /// <summary>
        /// Resolves the requested row, checks it and pushes a new pending item. Rows are mapped
        /// through the narrowed list unless the spec's kind is CRH, which uses the raw value. A
        /// scoped table is anchored by force in any case; if its row maps to -1 the push stops
        /// there and reports success with nothing added to pending.
        /// </summary>
        private bool PushReference(Table2 table, ObjectRunSpace runSpace, FenceSpec spec, IRunSpaceContext context, bool defer = false)
        {
            var num = MapRowIndex(table, spec.Value);
            if (spec.Kind == DefinitionKind.CRH)
            {
                num = spec.Value;
            }
            if (TryAnchor(table, runSpace, true) && num == -1)
            {
                return true;
            }
            var item = new PendingRebuild(table, runSpace, spec, num, context, run?.GetContextPool());
            List<SortKey> list = [];
            table.AddColumnReferences(num, runSpace, list);
            // The row and the lone sort keys must agree with rows already referenced; for several
            // sort keys on one table only the last one after sorting is checked, because
            // VisitSortKeys runs here without a group handler.
            if (num != -1 && CanAddRow(table, num, list))
            {
                // RemovePending later undoes this count with the same table and row when the item
                // is popped.
                AddRowReference(table, (FenceSpec)num, runSpace);
                pending.Add(item);
                if (defer)
                {
                    Defer(list, item);
                }
                else
                {
                    Apply(list, item);
                }
                lastRowIndex = num;
                lastTable = table;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sorts the keys and walks them, returning false as soon as a handler returns false or a
        /// lone key conflicts with a referenced row. A key whose element differs from the next
        /// key's is lone and goes to single; a run of adjacent keys for one element goes to group
        /// as one array, sorted by index with duplicate indices removed.
        /// </summary>
        private bool VisitSortKeys(List<SortKey> sortKeys, RowMatcher<SortKey> single, RowMatcher<SortKey[]> group)
        {
            if (sortKeys != null)
            {
                sortKeys.Sort();
                for (var i = 0; i < sortKeys.Count; i++)
                {
                    var key = sortKeys[i];
                    // For sorted keys (T,1), (T,3), (U,2) with a group handler, group receives
                    // indices [1, 3] and (U,2) goes to single; with no group handler, (T,1) is
                    // passed over and (T,3) and (U,2) are each checked as lone keys.
                    if (i + 1 >= sortKeys.Count || sortKeys[i + 1].Element != key.Element)
                    {
                        if (single != null && !single.Invoke(key))
                        {
                            return false;
                        }
                        if (!IsCompatible(key.Element, key.Index))
                        {
                            return false;
                        }
                    }
                    else if (group != null)
                    {
                        List<SortKey> list2 = [];
                        list2.Add(key);
                        while (i + 1 < sortKeys.Count && sortKeys[i + 1].Element == key.Element)
                        {
                            i++;
                            key = sortKeys[i];
                            list2.Add(key);
                        }
                        // The loop below keeps the first of each run of equal indices, so indices
                        // 4, 2, 4 become [2, 4].
                        list2.Sort((x, y) => x.Index.CompareTo(y.Index));
                        List<SortKey> list3 = [];
                        for (var j = 0; j < list2.Count; j++)
                        {
                            list3.Add(list2[j]);
                            while (j + 1 < list2.Count && list2[j + 1].Index == list2[j].Index)
                            {
                                j++;
                            }
                        }
                        if (!group.Invoke(list3.ToArray()))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A row can be pushed only when neither it nor any lone sort key contradicts a row already
        /// referenced for the same table.
        /// </summary>
        private bool CanAddRow(Table2 table, int rowIndex, List<SortKey> list)
        {
            if (!IsCompatible(table, rowIndex))
            {
                return false;
            }
            return VisitSortKeys(list, null, null);
        }

        /// <summary>
        /// Compatible when the table has no referenced row or its referenced row equals rowIndex.
        /// </summary>
        private bool IsCompatible(Table2 table, int rowIndex)
        {
            if (references.TryGetValue(table, out var value) && value.RowIndex() != rowIndex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lone sort keys become counted row references recorded in the item's Matches; runs of
        /// keys for one table become a tracked potential-row entry on that table recorded in the
        /// item's Keys. RemovePending walks these records to undo the push.
        /// </summary>
        private void AddSortKeyReferences(Table2 table, ObjectRunSpace runSpace, int rowIndex, PendingRebuild item, List<SortKey> sortKeys)
        {
            VisitSortKeys(sortKeys, key =>
            {
                AddRowReference(key.Element, (FenceSpec)key.Index, runSpace);
                item.Matches()
                    .Add(key);
                return true;
            }, keys =>
            {
                var potentialRows = new RowSet<int>(new HashSet<int>(keys.Select(k => k.Index)));
                AddPotentialRows(table, rowIndex, runSpace, table, keys[0].Element, potentialRows, ReferenceMode.Tracked);
                item.Keys()
                    .Add(keys[0].Element);
                return true;
            });
        }

        /// <summary>
        /// Each dependency left after ResolveDependencies becomes an untracked potential-row entry
        /// on its target table.
        /// </summary>
        private void AddDependencies(Table2 table, int rowIndex, ObjectRunSpace runSpace, PendingRebuild item)
        {
            if (item.Matchers() != null)
            {
                foreach (var pair in item.Matchers())
                {
                    AddPotentialRows(table, rowIndex, runSpace, pair.First, pair.Second, pair.Rows, ReferenceMode.Untracked);
                }
            }
        }

        /// <summary>
        /// Pool for PotentialRow arrays; the shared pool is used when run is null or supplies none.
        /// </summary>
        private ArrayPool<PotentialRow> GetPool()
        {
            return run?.GetArrayPool() ?? ArrayPool<PotentialRow>.Shared;
        }

        /// <summary>
        /// Appends a potential-row entry to the target's reference set, starting from the default
        /// empty set when absent. The entry is keyed by source unless run enables harvest union, in
        /// which case it is keyed by table; RemoveDependencies makes the same choice so removal
        /// finds the entry. The target is anchored if nothing is, and the table's row counts are
        /// recorded.
        /// </summary>
        private void AddPotentialRows(Table2 table, int rowIndex, ObjectRunSpace runSpace, Table2 source, Table2 target, RowSet<int> potentialRows, ReferenceMode mode)
        {
            referenceSets.TryGetValue(target, out var value);
            if (run == null || !run.IsHarvestUnionEnabled())
            {
                value = value.Add(source, rowIndex, potentialRows, mode, GetPool());
            }
            else
            {
                value = value.Add(table, rowIndex, potentialRows, mode, GetPool());
            }
            referenceSets[target] = value;
            TryAnchor(target, runSpace, false);
            RecordExpectedRange(table, runSpace);
        }

        /// <summary>
        /// Adds one count to the table's row reference. A table holding the same row gets its count
        /// raised, one holding a different row keeps its entry unchanged, and a new table gets
        /// count 1 with the RunSpaceInfo looked up for this row, or null when runSpace or its
        /// ObjectProcesses is null.
        /// </summary>
        private void AddRowReference(Table2 table, FenceSpec spec, ObjectRunSpace runSpace)
        {
            RowRefCount value;
            if (references.TryGetValue(table, out value))
            {
                if (value.RowIndex() == spec.Value)
                {
                    value = value.Increment();
                }
            }
            else
            {
                var info = (RunSpaceInfo)(runSpace?.ObjectProcesses?[table.GetRunIndex()].A(spec.Value));
                value = new RowRefCount(spec.Value, info, 1);
            }
            references[table] = value;
            RecordExpectedRange(table, runSpace);
        }

        /// <summary>
        /// Records the current total and active row counts of a non-input table for this run space,
        /// replacing any earlier record; input tables are never checked by ValidateOutputTables.
        /// </summary>
        private void RecordExpectedRange(Table2 table, ObjectRunSpace runSpace)
        {
            if (!table.GetScopeContext().IsInput())
            {
                TableKey key = new(table, runSpace);
                ExpectedRange value = new(table.CountRows(runSpace), table.CountActiveRows(runSpace));
                expectedRanges[key] = value;
            }
        }

        /// <summary>
        /// Undoes what a push added, using the records kept on the item: sort-key row references,
        /// group potential rows, dependency potential rows and the item's own row reference. An
        /// item whose row is -1 only has its sort-key references removed. The anchor is cleared
        /// when it is this item's table.
        /// </summary>
        private void RemovePending(PendingRebuild item)
        {
            foreach (var key in item.Matches())
            {
                RemoveRowReference(key.Element, key.Index);
            }
            var num = item.RowIndex;
            if (num != -1)
            {
                foreach (var target in item.Keys())
                {
                    RemovePotentialRow(item.Table, num, target);
                }
                RemoveDependencies(item.Table, num, item);
                RemoveRowReference(item.Table, num);
            }
            if (currentTable == item.Table)
            {
                currentTable = null;
                currentTableKey = null;
                currentRunSpace = null;
            }
        }

        /// <summary>
        /// Drops one count of the table's reference to rowIndex and removes the entry when the last
        /// count goes. A request for a row other than the one held throws only when FenceSwitch is
        /// enabled and is otherwise ignored; a table without a reference is ignored.
        /// </summary>
        private void RemoveRowReference(Table2 table, int rowIndex)
        {
            if (references.TryGetValue(table, out var value))
            {
                if (value.RowIndex() == rowIndex)
                {
                    if (value.Count() == 1)
                    {
                        references.Remove(table);
                        return;
                    }
                    value = value.Decrement();
                    references[table] = value;
                    return;
                }
                if (FenceSwitch.GetEnabled())
                {
                    throw new InvalidOperationException(
                        $"Error trying to remove reference to table {table.Name}, row {rowIndex}, the existing reference is to row {value.RowIndex()}");
                }
            }
        }

        /// <summary>
        /// Removes the dependency entries AddDependencies added, keyed by pair.First or by the
        /// pushed table exactly as AddPotentialRows chose.
        /// </summary>
        private void RemoveDependencies(Table2 table, int rowIndex, PendingRebuild item)
        {
            if (item.Matchers() != null)
            {
                foreach (var pair in item.Matchers())
                {
                    if (run == null || !run.IsHarvestUnionEnabled())
                    {
                        RemovePotentialRow(pair.First, rowIndex, pair.Second);
                    }
                    else
                    {
                        RemovePotentialRow(table, rowIndex, pair.Second);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the table-and-row entry from the target's reference set; when the set becomes
        /// empty its array goes back to the pool, the set is deleted and an anchor on the target is
        /// cleared.
        /// </summary>
        private void RemovePotentialRow(Table2 table, int rowIndex, Table2 target)
        {
            if (referenceSets.TryGetValue(target, out var value))
            {
                value = value.RemoveEntry(table, rowIndex);
                if (value.Length() > 0)
                {
                    referenceSets[target] = value;
                    return;
                }
                value.ReleaseEntries(GetPool());
                referenceSets.Remove(target);
                if (currentTable == target)
                {
                    currentTable = null;
                    currentTableKey = null;
                    currentRunSpace = null;
                }
            }
        }


        /// <summary>
        /// Returns the row currently referenced for the table, with the row object from the name
        /// store when the index is below the count of its d() list, or RowLookup.Missing when the
        /// table has no reference. A deferred push for another table is applied first, while one
        /// for this same table stays deferred. With a reporter, a reference whose context has no
        /// owner is reported with its 1-based row.
        /// </summary>
        public RowLookup FindRowReference(Table2 table, IRunSpaceContext context, ObjectRunSpace runSpace, IRuleReporter reporter)
        {
            if (HasDeferred() && deferred.Pending.Table != table)
            {
                FlushDeferred();
            }
            if (references.TryGetValue(table, out var value))
            {
                if (value.Context()?.HasOwner() == false && reporter != null)
                {
                    reporter.ReportError(string.Format(ResourceStrings.aHi(), table.Name, value.RowIndex() + 1), context, runSpace, null);
                }
                if (value.RowIndex() < table.GetNameStore().d().Count)
                {
                    return new RowLookup(table.GetNameStore().d()[value.RowIndex()], value.RowIndex(), value.Context());
                }
                return new RowLookup(null, value.RowIndex(), null);
            }
            return RowLookup.Missing;
        }

        /// <summary>
        /// Number of rows visible for the table: the length of its narrowed row list when it has
        /// one, else the table's FindRowIndex result for null arguments.
        /// </summary>
        public int CountRows(Table2 table, ObjectRunSpace runSpace)
        {
            ValidateOutputTables(runSpace, true);
            var rowMap = GetReferencedRows(table);
            if (rowMap != null)
            {
                return rowMap.Length;
            }
            return table.FindRowIndex(null, null, runSpace);
        }

        /// <summary>
        /// For a bound group this returns the count of the group's fdk collection, not the bound
        /// row; an unbound group gives 0.
        /// </summary>
        public int FindBindingRowCount(RepeatGroup group)
        {
            FlushDeferred();
            var num = bindings.FindIndex(binding => binding.Group == group);
            if (num != -1)
            {
                return bindings[num].Group.fdk.Count;
            }
            return 0;
        }

        /// <summary>
        /// Releases each pending item's lookup and empties the stack; deferred work is dropped
        /// rather than applied.
        /// </summary>
        private void ClearPending()
        {
            foreach (var item in pending)
            {
                item.Dispose4();
            }
            pending.Clear();
            deferred = RebuildState.Empty;
        }

        /// <summary>
        /// Each set's entry array is rented, so it is returned to the pool before the dictionary is
        /// cleared.
        /// </summary>
        private void ClearReferenceSets()
        {
            if (referenceSets.Count > 0)
            {
                foreach (var set in referenceSets.Values)
                {
                    set.ReleaseEntries(GetPool());
                }
                referenceSets.Clear();
            }
        }

        /// <summary>
        /// Empties all tracking state, releasing pooled arrays and lookups; scopeDepth is left as
        /// is.
        /// </summary>
        public void Reset()
        {
            ClearPending();
            references.Clear();
            ClearReferenceSets();
            expectedRanges.Clear();
            bindings.Clear();
            lastRowIndex = -1;
            lastTable = null;
            currentTable = null;
            currentTableKey = null;
            currentRunSpace = null;
        }

        /// <summary>
        /// Makes this tracker an independent copy of other. Other's deferred work is applied first
        /// so the copy includes it, and this tracker's own deferred work is dropped. Pending items
        /// share their lookup with the originals and acquire it again; reference sets get newly
        /// rented arrays, so later Add or RemoveEntry calls on one tracker leave the other's
        /// entries alone. scopeDepth is not copied, and a null other changes nothing.
        /// </summary>
        public void CopyStateFrom(TableReferenceTracker other)
        {
            if (other != null)
            {
                other.FlushDeferred();
                ClearPending();
                foreach (var referenceAdapter in other.pending)
                {
                    pending.Add(referenceAdapter.Copy());
                }
                references.Clear();
                foreach (var keyValuePair in other.references)
                {
                    references.Add(keyValuePair.Key, keyValuePair.Value.Copy());
                }
                ClearReferenceSets();
                var pool = other.GetPool();
                foreach (var setPair in other.referenceSets)
                {
                    referenceSets.Add(setPair.Key, setPair.Value.Duplicate(pool));
                }
                expectedRanges.Clear();
                foreach (var rangePair in other.expectedRanges)
                {
                    expectedRanges.Add(rangePair.Key, rangePair.Value);
                }
                bindings.Clear();
                bindings.AddRange(other.bindings);
                lastRowIndex = other.lastRowIndex;
                lastTable = other.lastTable;
                currentTable = other.currentTable;
                currentTableKey = other.currentTableKey;
                currentRunSpace = other.currentRunSpace;
            }
        }

        /// <summary>
        /// Row resolved by the latest successful push, or -1 after Reset.
        /// </summary>
        public int GetLastRowIndex()
        {
            FlushDeferred();
            return lastRowIndex;
        }

        /// <summary>
        /// Count of the last pushed table's name store d() list, or 0 when nothing was pushed since
        /// Reset.
        /// </summary>
        public int GetCurrentTableRowCount()
        {
            FlushDeferred();
            if (lastTable != null)
            {
                return lastTable.GetNameStore().d()
                    .Count;
            }
            return 0;
        }

        /// <summary>
        /// The anchor getters apply deferred work first, because Apply can anchor a table through
        /// AddPotentialRows.
        /// </summary>
        internal Table2 GetCurrentTable()
        {
            FlushDeferred();
            return currentTable;
        }

        internal Table2 GetCurrentTableKey()
        {
            FlushDeferred();
            return currentTableKey;
        }

        internal ObjectRunSpace GetCurrentTableOptions()
        {
            FlushDeferred();
            return currentRunSpace;
        }

        /// <summary>
        /// Binds the group to rowIndex, replacing any earlier binding for it; always returns null.
        /// </summary>
        public string AddBinding(RepeatGroup group, int rowIndex)
        {
            FlushDeferred();
            RemoveBindings(group);
            bindings.Add(new TableRowBinding(group, rowIndex));
            return null;
        }

        private int IndexOfBinding(RepeatGroup group)
        {
            var num = 0;
            foreach (var binding in bindings)
            {
                if (binding.Group == group)
                {
                    return num;
                }
                num++;
            }
            return -1;
        }

        /// <summary>
        /// Row from the group's fdk collection at the bound index, or null when the group is not
        /// bound.
        /// </summary>
        internal TableRow GetBindingValue(RepeatGroup group)
        {
            FlushDeferred();
            var num = IndexOfBinding(group);
            if (num != -1)
            {
                return bindings[num].GetTableValue();
            }
            return null;
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not skip the element after a removed one.
        /// </summary>
        public void RemoveBindings(RepeatGroup group)
        {
            for (var i = bindings.Count - 1; i >= 0; i--)
            {
                if (bindings[i].Group == group)
                {
                    bindings.RemoveAt(i);
                }
            }
        }


        /// <summary>
        /// Binds the group to spec's row for the lease's lifetime; the BindingScope puts back the
        /// previous binding on dispose, or removes the binding when there was none, which is marked
        /// by row -1.
        /// </summary>
        public CacheLease AcquireBindingScope(RepeatGroup group, FenceSpec spec, FencePool pool)
        {
            ValidateOutputTables(null, true);
            TableRowBinding binding = new(group, -1);
            var num = IndexOfBinding(group);
            if (num != -1)
            {
                binding = bindings[num];
            }
            AddBinding(group, spec.Value);
            BindingScope scope;
            if (pool != null)
            {
                scope = pool.RentPairCursor(this, binding);
            }
            else
            {
                scope = new(this, binding, null);
            }
            return new CacheLease(scope, spec.Value, null);
        }

        /// <summary>
        /// Snapshot of each referenced table with its 0-based row, or null when nothing is
        /// referenced.
        /// </summary>
        public RowRef[] GetReferences()
        {
            ValidateOutputTables(null, true);
            if (references.Count == 0)
            {
                return null;
            }
            var array = new RowRef[references.Count];
            var num = 0;
            foreach (var keyValuePair in references)
            {
                array[num++] = new RowRef(keyValuePair.Key, keyValuePair.Value.RowIndex());
            }
            return array;
        }

        /// <summary>
        /// CRB asks whether the table has a referenced row or a reference set, CRb only about a
        /// referenced row and CRC only about a reference set; a null table or any other kind gives
        /// false.
        /// </summary>
        internal bool HasTableKind(Table2 table, DefinitionFlags kind)
        {
            FlushDeferred();
            switch (kind)
            {
                case DefinitionFlags.CRB:
                    if (table != null)
                    {
                        if (referenceSets.ContainsKey(table) || references.ContainsKey(table))
                        {
                            return true;
                        }
                    }

                    break;
                case DefinitionFlags.CRb:
                    if (table != null && references.ContainsKey(table))
                    {
                        return true;
                    }

                    break;
                case DefinitionFlags.CRC:
                    if (table != null && referenceSets.ContainsKey(table))
                    {
                        return true;
                    }

                    break;
            }
            return false;
        }

        /// <summary>
        /// True when nothing is pending.
        /// </summary>
        internal bool IsEmpty()
        {
            FlushDeferred();
            if (pending != null)
            {
                return pending.Count == 0;
            }
            return true;
        }

        /// <summary>
        /// Row for a table source: the table's referenced row first, else the dvP value of the row
        /// bound to the source's DataTable group, else -1, always with kind CRg.
        /// </summary>
        internal FenceSpec ResolveReference(TableSource source)
        {
            FlushDeferred();
            if (source.Table != null && references.TryGetValue(source.Table, out var value))
            {
                return new FenceSpec(value.RowIndex(), DefinitionKind.CRg);
            }
            if (source.DataTable != null)
            {
                foreach (var binding in bindings)
                {
                    if (binding.Group == source.DataTable)
                    {
                        return new FenceSpec(binding.GetTableValue().dvP, DefinitionKind.CRg);
                    }
                }
            }
            return new FenceSpec(-1, DefinitionKind.CRg);
        }

        /// <summary>
        /// For prefix P, table T at row 2 gives P followed by T[3]; rows are shown 1-based. The
        /// query runs lazily over the live dictionary, so it reflects the references at the time it
        /// is enumerated.
        /// </summary>
        public IEnumerable<string> FormatRowKeys(string prefix)
        {
            FlushDeferred();
            if (references.Count == 0)
            {
                return [];
            }
            return from kvp in references
                select prefix + kvp.Key.Name + "[" + (kvp.Value.RowIndex() + 1) + "]";
        }

        /// <summary>
        /// Each value is the table's referenced row plus one.
        /// </summary>
        public Dictionary<Table2, int> GetRowCounts()
        {
            FlushDeferred();
            if (references.Count == 0)
            {
                return null;
            }
            return references.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.RowIndex() + 1);
        }

        /// <summary>
        /// One line per pending item with its requested spec value 1-based and a marker: A when the
        /// spec kind is CRH or the table has no reference set, R otherwise. Evaluated lazily like
        /// FormatRowKeys.
        /// </summary>
        public IEnumerable<string> FormatPendingNames(string prefix)
        {
            FlushDeferred();
            if (pending.Count == 0)
            {
                return [];
            }
            return from item in pending
                select prefix + item.Table.Name + "[" + (item.Spec.Value + 1) + "] (" +
                       ((item.Spec.Kind == DefinitionKind.CRH || !referenceSets.ContainsKey(item.Table)) ? "A" : "R") + ")";
        }

        /// <summary>
        /// Maps each pending table to its requested spec value plus one; ToDictionary throws if a
        /// table appears twice.
        /// </summary>
        public Dictionary<Table2, int> GetPendingRowCounts()
        {
            FlushDeferred();
            if (pending.Count == 0)
            {
                return null;
            }
            return pending.ToDictionary(item => item.Table, item => item.Spec.Value + 1);
        }

        /// <summary>
        /// Lists names of tables with a reference set; the early empty result covers the case where
        /// references, pending and reference sets are all empty.
        /// </summary>
        public IEnumerable<string> FormatReferenceNames(string prefix)
        {
            FlushDeferred();
            if (references.Count == 0 && pending.Count == 0 && referenceSets.Count == 0)
            {
                return [];
            }
            return from kvp in referenceSets
                select prefix + kvp.Key.Name;
        }

        /// <summary>
        /// Size of each table's row-id intersection, or 0 when it has none. The intersection is
        /// computed on a copy and not stored back, so it is recomputed on every call.
        /// </summary>
        public Dictionary<Table2, int> GetReferenceRowCounts()
        {
            FlushDeferred();
            if (referenceSets.Count == 0)
            {
                return null;
            }
            return referenceSets.ToDictionary(kvp => kvp.Key, kvp =>
            {
                var set = kvp.Value.IntersectRows();
                return set.RowIds()?.Length ?? 0;
            });
        }

        /// <summary>
        /// Immutable reference to one row with a hold count; Increment and Decrement return new
        /// values, and Copy returns this, which is already a value copy.
        /// </summary>
        private readonly struct RowRefCount
        {
            private readonly int rowIndex;
            private readonly RunSpaceInfo context;
            private readonly int count;

            public RowRefCount(int rowIndex, RunSpaceInfo context, int count)
            {
                this.rowIndex = rowIndex;
                this.context = context;
                this.count = count;
            }

            public int RowIndex()
            {
                return rowIndex;
            }

            public RunSpaceInfo Context()
            {
                return context;
            }

            public int Count()
            {
                return count;
            }

            internal RowRefCount Copy()
            {
                return this;
            }

            internal RowRefCount Increment()
            {
                return new RowRefCount(RowIndex(), Context(), Count() + 1);
            }

            internal RowRefCount Decrement()
            {
                return new RowRefCount(RowIndex(), Context(), Count() - 1);
            }
        }

        /// <summary>
        /// One potential-row entry: the table and row that added it, the rows it allows on the
        /// target, and whether it came from a sort-key group (Tracked) or a dependency (Untracked).
        /// </summary>
        internal readonly struct PotentialRow
        {
            private readonly Table2 table;
            private readonly int rowIndex;
            private readonly RowSet<int> potentialRows;
            private readonly ReferenceMode mode;

            public Table2 Table => table;

            public int RowIndex()
            {
                return rowIndex;
            }

            private RowSet<int> PotentialRows()
            {
                return potentialRows;
            }

            public ReferenceMode Mode()
            {
                return mode;
            }


            public PotentialRow(Table2 table, int rowIndex, RowSet<int> potentialRows, ReferenceMode mode)
            {
                this.table = table;
                this.rowIndex = rowIndex;
                this.potentialRows = potentialRows;
                this.mode = mode;
            }

            /// <summary>
            /// Adds the entry's allowed rows into rows; an empty row set adds nothing.
            /// </summary>
            public void CollectRows(HashSet<int> rows)
            {
                if (PotentialRows().IsEmpty())
                {
                    return;
                }
                using var enumerator = PotentialRows().B();
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    rows.Add(item);
                }
            }
        }

        /// <summary>
        /// Reference set for one target table: a pooled array of PotentialRow entries of which only
        /// the first length are live, plus a cached sorted intersection in rowIds. Add and
        /// RemoveEntry return a set with the cache reset to null. Copies of the struct share the
        /// entries array.
        /// </summary>
        private readonly struct ReferenceSet
        {
            private readonly PotentialRow[] entries;
            private readonly int length;
            private readonly int[] rowIds;

            private ReferenceSet(PotentialRow[] entries, int length, int[] rowIds)
            {
                this.entries = entries;
                this.length = length;
                this.rowIds = rowIds;
            }

            private PotentialRow[] Entries()
            {
                return entries;
            }

            public int Length()
            {
                return length;
            }

            public int[] RowIds()
            {
                return rowIds;
            }

            /// <summary>
            /// Appends an entry, renting a larger array when the current one is full and returning
            /// the old one to the pool. With 4 entries in an array of length 4, an array of at
            /// least 5 is rented, the 4 are copied and the new entry goes at index 4. A default set
            /// with no array rents one.
            /// </summary>
            public ReferenceSet Add(Table2 table, int rowIndex, RowSet<int> potentialRows, ReferenceMode mode, ArrayPool<PotentialRow> pool)
            {
                var value = new PotentialRow(table, rowIndex, potentialRows, mode);
                var array = Entries();
                if (Entries() != null && Length() + 1 > Entries().Length)
                {
                    array = pool.Rent(Length() + 1);
                    Array.Copy(Entries(), array, Length());
                    pool.Return(Entries());
                }
                else if (Entries() == null)
                {
                    array = pool.Rent(Length() + 1);
                }
                array[Length()] = value;
                return new ReferenceSet(array, Length() + 1, null);
            }

            /// <summary>
            /// Removes the newest entry matching table and row by shifting later entries down one
            /// place in the shared array: for [a, b, c], removing b copies c to index 1, leaving
            /// [a, c] with length 2.
            /// </summary>
            public ReferenceSet RemoveEntry(Table2 table, int rowIndex)
            {
                if (Entries() == null)
                {
                    return this;
                }
                for (var i = Length() - 1; i >= 0; i--)
                {
                    var entry = Entries()[i];
                    if (entry.Table == table && entry.RowIndex() == rowIndex)
                    {
                        if (i == Length() - 1)
                        {
                            break;
                        }
                        Array.Copy(Entries(), i + 1, Entries(), i, Length() - 1 - i);
                        break;
                    }
                }
                return new ReferenceSet(Entries(), Length() - 1, null);
            }

            /// <summary>
            /// Computes the rows allowed on the target: entries are grouped by table, row and mode,
            /// each group's rows are unioned, and the unions are intersected, then sorted and
            /// cached. For (A,0,Tracked){1,2}, (A,0,Tracked){3} and (B,1,Untracked){2,3} the groups
            /// give {1,2,3} and {2,3}, so the result is [2, 3]. A group that allows no rows empties
            /// the result.
            /// </summary>
            public ReferenceSet IntersectRows()
            {
                if (RowIds() != null)
                {
                    return this;
                }
                HashSet<int> hashSet = null;
                if (Entries() != null)
                {
                    // Rented arrays may be longer and hold old values, so the used part is cleared
                    // before it marks entries as visited.
                    var array = ArrayPool<bool>.Shared.Rent(Length());
                    Array.Clear(array, 0, Length());
                    var num = 0;
                    while (num < Length())
                    {
                        Table2 table = null;
                        var num2 = -1;
                        ReferenceMode mode = ReferenceMode.Untracked;
                        HashSet<int> hashSet2 = [];
                        // Each pass takes the first unvisited entry as the group key and marks
                        // every unvisited entry with the same table, row and mode.
                        for (var j = 0; j < Length(); j++)
                        {
                            if (array[j])
                            {
                                continue;
                            }
                            var flag = false;
                            if (table == null)
                            {
                                table = Entries()[j].Table;
                                num2 = Entries()[j].RowIndex();
                                mode = Entries()[j].Mode();
                                flag = true;
                            }
                            else if (table == Entries()[j].Table && num2 == Entries()[j].RowIndex() && mode == Entries()[j].Mode())
                            {
                                flag = true;
                            }
                            if (flag)
                            {
                                Entries()[j]
                                    .CollectRows(hashSet2);
                                array[j] = true;
                                num++;
                            }
                        }
                        // When the first group takes all entries its union is the result as is;
                        // otherwise it is copied, because hashSet2 is cleared at the end of the
                        // pass.
                        if (hashSet == null && num == Length())
                        {
                            hashSet = hashSet2;
                            continue;
                        }
                        if (hashSet == null)
                        {
                            hashSet = [.. hashSet2];
                        }
                        else
                        {
                            hashSet.IntersectWith(hashSet2);
                        }
                        hashSet2.Clear();
                    }
                    ArrayPool<bool>.Shared.Return(array);
                }
                int[] array2 = null;
                if (hashSet != null)
                {
                    array2 = hashSet.ToArray();
                    Array.Sort(array2);
                }
                return new ReferenceSet(Entries(), Length(), array2);
            }

            /// <summary>
            /// Copies the live entries into a newly rented array and keeps the cached row ids.
            /// </summary>
            internal ReferenceSet Duplicate(ArrayPool<PotentialRow> pool)
            {
                var array = pool.Rent(Length());
                Array.Copy(Entries(), array, Length());
                return new ReferenceSet(array, Length(), RowIds());
            }

            /// <summary>
            /// After this the entry array belongs to the pool again, so the set is not used further
            /// by its callers.
            /// </summary>
            public void ReleaseEntries(ArrayPool<PotentialRow> pool)
            {
                if (Entries() != null)
                {
                    pool.Return(Entries());
                }
            }
        }

        /// <summary>
        /// Key for expectedRanges: a table together with the run space it was counted in; a null
        /// run space hashes as 0.
        /// </summary>
        private struct TableKey : IEquatable<TableKey>
        {
            public readonly Table2 Table;
            public readonly ObjectRunSpace RunSpace;

            public TableKey(Table2 table, ObjectRunSpace runSpace)
            {
                Table = table;
                RunSpace = runSpace;
            }

            public bool Equals(TableKey other)
            {
                return Table == other.Table && RunSpace == other.RunSpace;
            }

            public override bool Equals(object obj)
            {
                return Equals((TableKey)obj);
            }

            public override int GetHashCode()
            {
                return Table.GetHashCode() ^ (RunSpace?.GetHashCode() ?? 0);
            }
        }

        /// <summary>
        /// Counts taken by RecordExpectedRange: StartRow returns the total CountRows value and
        /// EndRow the CountActiveRows value.
        /// </summary>
        private struct ExpectedRange
        {
            private readonly int rowCount;
            private readonly int activeRowCount;

            public ExpectedRange(int rowCount, int activeRowCount)
            {
                this.rowCount = rowCount;
                this.activeRowCount = activeRowCount;
            }

            public readonly int StartRow()
            {
                return rowCount;
            }

            public readonly int EndRow()
            {
                return activeRowCount;
            }
        }

        /// <summary>
        /// One pushed reference: table, run space, the spec as requested, the resolved row and
        /// context, plus a LookupContext rented from the run's pool or created, holding the item's
        /// sort keys, group tables, dependencies and visited tables. Each constructor acquires the
        /// lookup once and Dispose4 releases it once, so a Copy shares the lookup and each copy is
        /// released on its own.
        /// </summary>
        private readonly struct PendingRebuild
        {
            public readonly Table2 Table;
            public readonly ObjectRunSpace RunSpace;
            public readonly FenceSpec Spec;
            public readonly int RowIndex;
            public readonly IRunSpaceContext Context;
            private readonly LookupContext lookup;
            public static readonly PendingRebuild Empty;

            public PendingRebuild(Table2 table, ObjectRunSpace runSpace, FenceSpec spec, int rowIndex, IRunSpaceContext context, ContextPool pool)
            {
                Table = table;
                RunSpace = runSpace;
                Spec = spec;
                RowIndex = rowIndex;
                Context = context;
                if (pool == null)
                {
                    lookup = new LookupContext(null);
                }
                else
                {
                    lookup = pool.Rent();
                }
                lookup.Acquire();
            }

            /// <summary>
            /// Fills the dependency list from the table's row references, then walks it backwards
            /// so RemoveAt does not shift entries not yet visited. A dependency on the item's own
            /// table or on the table of any of the first count earlier items is dropped; a
            /// remaining one with no rows adds its target to visited.
            /// </summary>
            public void ResolveDependencies(List<PendingRebuild> earlier, int count)
            {
                Table.CollectRowReferences(RowIndex, Context, RunSpace, lookup.dependencies);
                for (var num = lookup.dependencies.Count - 1; num >= 0; num--)
                {
                    var pair = lookup.dependencies[num];
                    var flag = false;
                    if (count > 0)
                    {
                        for (var j = 0; j < count; j++)
                        {
                            if (earlier[j].Table == pair.Second)
                            {
                                flag = true;
                                break;
                            }
                        }
                    }
                    if (flag || pair.Second == Table)
                    {
                        lookup.dependencies.RemoveAt(num);
                    }
                    else if (pair.Rows.Count == 0)
                    {
                        lookup.visited.Add(pair.Second);
                    }
                }
            }

            private PendingRebuild(Table2 table, ObjectRunSpace runSpace, FenceSpec spec, int rowIndex, IRunSpaceContext context, LookupContext lookup)
            {
                Table = table;
                RunSpace = runSpace;
                Spec = spec;
                RowIndex = rowIndex;
                Context = context;
                this.lookup = lookup;
                this.lookup?.Acquire();
            }

            public PendingRebuild Copy()
            {
                return new PendingRebuild(Table, RunSpace, Spec, RowIndex, Context, lookup);
            }

            public void Dispose4()
            {
                lookup?.Release();
            }

            public List<SortKey> Matches()
            {
                return lookup?.sortKeys;
            }

            public List<Table2> Keys()
            {
                return lookup?.elements;
            }

            public List<TablePair> Matchers()
            {
                return lookup?.dependencies;
            }

            public HashSet<Table2> Exclusions()
            {
                return lookup?.visited;
            }

            public bool IsEmpty()
            {
                return Table == null;
            }
        }

        /// <summary>
        /// Undo object for a reference pushed by AcquireReferenceScope; pooled instances are reused
        /// through Initialize, which also raises the tracker's scopeDepth.
        /// </summary>
        internal class ReferenceScope : IDisposable
        {
            private TableReferenceTracker tracker;
            private Table2 table;
            private int originalRowIndex;
            private int currentRowIndex;
            private IRunSpaceContext context;
            private ObjectRunSpace runSpace;
            private bool isPending;
            private Table2 previousTable;
            private Table2 previousTableKey;
            private ObjectRunSpace previousRunSpace;
            private string error;
            private readonly FencePool pool;

            public ReferenceScope(TableReferenceTracker tracker, Table2 table, ObjectRunSpace runSpace, int originalRowIndex, int currentRowIndex, IRunSpaceContext context, bool isPending, Table2 previousTable, Table2 previousTableKey, ObjectRunSpace previousRunSpace,
                string error, FencePool pool)
            {
                this.pool = pool;
                Initialize(tracker, table, runSpace, originalRowIndex, currentRowIndex, context, isPending, previousTable, previousTableKey, previousRunSpace, error);
            }

            internal void Initialize(TableReferenceTracker tracker, Table2 table, ObjectRunSpace runSpace, int originalRowIndex, int currentRowIndex, IRunSpaceContext context, bool isPending, Table2 previousTable, Table2 previousTableKey, ObjectRunSpace previousRunSpace,
                string error)
            {
                this.tracker = tracker;
                this.table = table;
                this.originalRowIndex = originalRowIndex;
                this.currentRowIndex = currentRowIndex;
                this.context = context;
                this.runSpace = runSpace;
                this.isPending = isPending;
                this.previousTable = previousTable;
                this.previousTableKey = previousTableKey;
                this.previousRunSpace = previousRunSpace;
                this.error = error;
                this.tracker.scopeDepth++;
            }

            /// <summary>
            /// With an original row the reference is moved back to it, by swapping one count or by
            /// tracking it again when it was pending; without one, the push made on acquire is
            /// popped unless acquiring produced an error. The anchor is restored after that work,
            /// since popping can clear it.
            /// </summary>
            public void Dispose()
            {
                if (originalRowIndex != -1)
                {
                    if (!isPending)
                    {
                        tracker.RemoveRowReference(table, currentRowIndex);
                        tracker.AddRowReference(table, (FenceSpec)originalRowIndex, runSpace);
                    }
                    else
                    {
                        tracker.TrackReference(table, runSpace, (FenceSpec)originalRowIndex, context, true);
                    }
                }
                else if (error == null)
                {
                    tracker.PopPending();
                }
                tracker.scopeDepth--;
                tracker.currentTable = previousTable;
                tracker.currentTableKey = previousTableKey;
                tracker.currentRunSpace = previousRunSpace;
                pool?.ReturnRowCursor(this);
            }
        }

        /// <summary>
        /// Snapshot scope owning a separate tracker, which AcquireReferenceScope fills with a copy
        /// of the owner's state; on dispose that copy is written back into the owner, discarding
        /// whatever the owner did meanwhile. Attach raises the owner's scopeDepth and Dispose
        /// lowers it.
        /// </summary>
        internal class NestedTrackerScope : IDisposable
        {
            private readonly FencePool source;
            private readonly TableReferenceTracker tracker;
            private TableReferenceTracker owner;

            public NestedTrackerScope(FencePool pool, TableReferenceTracker owner)
            {
                source = pool;
                tracker = new TableReferenceTracker(owner.run, owner.element);
                Attach(owner);
            }

            public void Attach(TableReferenceTracker owner)
            {
                SetOwner(owner);
                Owner()
                    .scopeDepth++;
            }

            public FencePool Source()
            {
                return source;
            }

            public TableReferenceTracker Tracker()
            {
                return tracker;
            }

            public TableReferenceTracker Owner()
            {
                return owner;
            }

            private void SetOwner(TableReferenceTracker value)
            {
                owner = value;
            }

            public void Dispose()
            {
                Owner()
                    .CopyStateFrom(Tracker());
                Owner()
                    .scopeDepth--;
                Source()
                    ?.ReturnLink(this);
            }
        }

        /// <summary>
        /// Arguments for a deferred Apply; the default Empty value has null SortKeys, which
        /// HasDeferred reads as nothing deferred.
        /// </summary>
        private struct RebuildState
        {
            public readonly List<SortKey> SortKeys;
            public readonly PendingRebuild Pending;
            public static readonly RebuildState Empty;

            public RebuildState(List<SortKey> sortKeys, PendingRebuild pending)
            {
                SortKeys = sortKeys;
                Pending = pending;
            }
        }

        /// <summary>
        /// Restores a group's earlier binding on dispose; a row of -1 means the group was unbound,
        /// so its binding is removed instead.
        /// </summary>
        internal class BindingScope : IDisposable
        {
            private TableReferenceTracker tracker;
            private TableRowBinding binding;
            private readonly FencePool pool;

            public BindingScope(TableReferenceTracker tracker, TableRowBinding binding, FencePool pool)
            {
                this.pool = pool;
                Initialize(tracker, binding);
            }

            internal void Initialize(TableReferenceTracker tracker, TableRowBinding binding)
            {
                this.tracker = tracker;
                this.binding = binding;
            }

            public void Dispose()
            {
                if (binding.RowIndex != -1)
                {
                    tracker.AddBinding(binding.Group, binding.RowIndex);
                }
                else
                {
                    tracker.RemoveBindings(binding.Group);
                }
                pool?.ReturnPairCursor(this);
            }
        }

        /// <summary>
        /// A repeat group bound to one row; GetTableValue indexes the group's fdk collection with
        /// that row.
        /// </summary>
        internal struct TableRowBinding
        {
            public readonly RepeatGroup Group;
            public readonly int RowIndex;

            public TableRowBinding(RepeatGroup group, int rowIndex)
            {
                Group = group;
                RowIndex = rowIndex;
            }

            public TableRow GetTableValue()
            {
                return Group.fdk[RowIndex];
            }

            public static readonly TableRowBinding Empty = new(null, -1);
        }

        /// <summary>
        /// Handler type used by VisitSortKeys; returning false stops the walk.
        /// </summary>
        private delegate bool RowMatcher<T>(T value);

        /// <summary>
        /// Tracked marks sort-key group entries and Untracked dependency entries; IntersectRows
        /// treats entries with different modes as separate groups.
        /// </summary>
        internal enum ReferenceMode
        {
            Untracked = 0,
            Tracked = 1
        }
    }
}
