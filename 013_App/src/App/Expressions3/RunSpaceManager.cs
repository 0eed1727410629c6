/*
 * Keeps the ordered list of per-row run spaces for a child collection and caches lookups over
 * them. Rows are appended with AddRunSpace, removed with RemoveRunSpace or dropped together by
 * Clear, and each such change bumps a version counter callers can compare. indexCache maps a state
 * column's value to a row index, and rowSetCache maps a key-state column plus integer key to the
 * set of rows holding that key. Most changes clear the caches. AddRunSpace keeps rowSetCache when
 * the update lock's A() returns true, and OnUpdated, the lock's callback, adds the newest row to
 * it.
 */
using System;
using System.Collections.Generic;
using AddInRegistry;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using Engine;
using Resources;
using ValueProviders;

namespace App.Expressions3
{
    internal class RunSpaceManager
    {
        /// <summary>
        /// Run spaces in row order; a run space's position here is the index stored in both caches
        /// and returned by the lookups.
        /// </summary>
        private readonly List<RunSpaceInfo> runSpaces = new List<RunSpaceInfo>();
        private readonly ChildCollection collection;
        private readonly ObjectRunSpace runContext;
        private readonly SimulationRun run;
        private readonly UpdateLock updateLock;
        /// <summary>
        /// Starts at 1 and grows on every add, removal, clear, bump and per row copied; it is never
        /// reset.
        /// </summary>
        private int version = 1;
        /// <summary>
        /// Per state column, a value-to-row-index map built lazily by FindIndex; when rows share a
        /// value the later row wins.
        /// </summary>
        private Dictionary<StateVariable2, Dictionary<ExpressionValue, int>> indexCache = new Dictionary<StateVariable2, Dictionary<ExpressionValue, int>>();
        /// <summary>
        /// Per key-state column and key value, the set of row indexes holding that key; empty
        /// results are cached too.
        /// </summary>
        private readonly Dictionary<StateKey, RowSet<int>> rowSetCache = new Dictionary<StateKey, RowSet<int>>();
        /// <summary>
        /// Keys that have been seen with rows; OnUpdated uses it to choose between rescanning a
        /// missing or empty set and starting a new one with just the newest row.
        /// </summary>
        private readonly HashSet<StateKey> trackedKeys = new HashSet<StateKey>();

        /// <summary>
        /// Cache key pairing a key-state column, compared by reference, with an integer key value.
        /// </summary>
        private readonly struct StateKey : IEquatable<StateKey>
        {
            private readonly TableKeyProperty stateDefinition;
            public TableKeyProperty GetStateDefinition() { return this.stateDefinition; }

            private readonly int index;
            public int GetIndex() { return this.index; }

            public StateKey(TableKeyProperty t, int c) { this.stateDefinition = t; this.index = c; }
                
            public override bool Equals(object obj) { return obj is StateKey other ? Equals(other) : false; }
            public bool Equals(StateKey other) => (object)this.GetStateDefinition() == (object)other.GetStateDefinition() && this.GetIndex() == other.GetIndex();
            /// <summary>
            /// Mixes the column's hash and the index with a fixed seed and multiplier; unchecked
            /// lets the multiplication wrap instead of throwing.
            /// </summary>
            public override int GetHashCode() => unchecked(((124370326 * -1521134295) + this.GetStateDefinition().GetHashCode()) * -1521134295 + this.GetIndex().GetHashCode());
        }

        public RunSpaceManager(ChildCollection lsl, ObjectRunSpace psa, SimulationRun scope) 
        {
            this.collection = lsl;
            this.runContext = psa;
            this.run = scope;
            this.updateLock = new UpdateLock(OnUpdated);
            // For input-scope tables one run space is created per row of the table's name store.
            if (GetModel().GetTable().GetScopeContext().IsInput())
            {
                foreach(var r in GetModel().GetTable().GetNameStore().d())
                {
                    AddRunSpace();
                }
            }
        }

        public ObjectRunSpace GetRunContext() 
        {
            return this.runContext;
        }

        internal ChildCollection GetModel() 
        {
            return this.collection;
        }

        public int GetVersion()
        { 
            return this.version;
        }

        private UpdateLock GetUpdateLock() 
        {
            return this.updateLock;
        }

        /// <summary>
        /// Reads the last run space, so at least one must exist. For each key-state column it reads
        /// that row's key value and merges the row's index into the cached set. A key with no
        /// cached set or an empty one is rebuilt by scanning if it was tracked before. An untracked
        /// key starts a new set holding only this row and becomes tracked.
        /// </summary>
        private void OnUpdated()
        {
            var lastRunSpace = this.runSpaces[this.runSpaces.Count - 1];
            foreach (var state in this.GetModel().GetTable().GetScopeContext().GetStateColumns())
            {
                if (state is TableKeyProperty fkStateDef)
                {
                    int stateValue = this.GetKeyValue((ElementRunSpace)lastRunSpace, fkStateDef);
                    var key = new StateKey(fkStateDef, stateValue);
                    if ((!this.rowSetCache.TryGetValue(key, out var table)) || (table.IsEmpty()))
                    {
                        if (this.trackedKeys.Contains(key))
                        {
                            var newTable = this.FindStateRunSpaces(fkStateDef, stateValue);
                            this.rowSetCache[key] = newTable;
                        }
                        else
                        {
                            this.rowSetCache[key] = new RowSet<int>(new HashSet<int> { this.runSpaces.Count - 1 });
                            this.trackedKeys.Add(key);
                        }
                    }
                    else
                    {
                        // Existing non-empty set: with rows 0 and 2 keyed 5, a new row 3 keyed 5
                        // gives {0, 2, 3}.
                        table.GetItems().Add(this.runSpaces.Count - 1);
                    }
                }
            }
        }

        public UpdateLock.UpdateScope GetUpdateToken() { return this.GetUpdateLock().b(); }

        /// <summary>
        /// Appends a run space created from the row element and returns its index, which equals the
        /// count before the add; indexCache is left untouched here.
        /// </summary>
        public int AddRunSpace()
        {
            this.runSpaces.Add(this.GetModel().GetRowElement().CreateElementRunSpace(this.GetRunContext(), run) as RunSpaceInfo);
            this.version += 1;
            // When A() returns false the key sets are dropped; otherwise they are kept for
            // OnUpdated to extend.
            if (!this.GetUpdateLock().A())
            {
                this.rowSetCache.Clear();
            }
            return (this.runSpaces.Count - 1);
        }

        /// <summary>
        /// Detaches each run space before dropping it, then bumps the version and empties both
        /// caches; trackedKeys is kept.
        /// </summary>
        public void Clear()
        {
            foreach (var r in this.runSpaces)
            {
                r.Detach();
            }
            this.runSpaces.Clear();

            this.version += 1;
            this.indexCache.Clear();
            this.rowSetCache.Clear();
        }

        internal void OnModelEvent(ResultKind modelEvent)
        {
            // Only ResultKind.Member2 rebuilds: everything is cleared and, for input-scope tables,
            // one run space is re-created per row, as in the constructor.
            if (modelEvent == ResultKind.Member2)
            {
                this.Clear();
                if (GetModel().GetTable().GetScopeContext().IsInput())
                {
                    foreach (var r in GetModel().GetTable().GetNameStore().d())
                    {
                        AddRunSpace();
                    }
                }
            }
        }

        /// <summary>
        /// Marks a change without touching rows; indexCache stays, and rowSetCache is cleared under
        /// the same lock test as AddRunSpace.
        /// </summary>
        public void BumpVersion() 
        {
            this.version += 1;
            if (!this.GetUpdateLock().A())
            {
                this.rowSetCache.Clear();
            }
        }

        /// <summary>A key state of a row changed: the cached key sets are stale, as after Table2 sets key states.</summary>
        public void Invalidate() => BumpVersion();

        public int GetCount()
        {
            return this.runSpaces.Count;
        }

        /// <summary>
        /// Out-of-range indexes, negative ones included, give null instead of throwing.
        /// </summary>
        public ElementRunSpace GetRunSpace(int index)
        {
            if ((index >= 0) && (index < this.runSpaces.Count))
            {
                return this.runSpaces[index];
            }
            return null;
        }

        public int GetRowCount() { return GetCount(); }

        public ElementRunSpace GetRow(int index) { return GetRunSpace(index); }

        /// <summary>
        /// Single-letter overloads that forward to GetRunSpace, FindIndex and GetStateRunSpaces.
        /// </summary>
        public ElementRunSpace A(int index) { return GetRunSpace(index); }

        internal int A(StateVariable2 column, ExpressionValue value) { return FindIndex(column, value); }

        internal RowSet<int> A(TableKeyProperty fkStateDef, int stateValue) { return GetStateRunSpaces(fkStateDef, stateValue); }

        /// <summary>
        /// Invalid indexes are ignored. Removal shifts later rows down by one, so both caches are
        /// cleared because the indexes they store no longer line up.
        /// </summary>
        public void RemoveRunSpace(int index)
        {
            if ((index >= 0) && (index < this.runSpaces.Count))
            {
                this.runSpaces[index].Detach();
                this.runSpaces.RemoveAt(index);
                this.version += 1;
                this.indexCache.Clear();
                this.rowSetCache.Clear();
            }
        }

        public int IndexOf(ElementRunSpace runSpace)
        {
            // Gives -1 when the run space is not in the list.
            return this.runSpaces.IndexOf(runSpace as RunSpaceInfo);
        }

        public void ForEachRunSpace(Action<ElementRunSpace> gather)
        {
            foreach (var v in this.runSpaces)
            {
                gather(v);
            }
        }

        /// <summary>
        /// Copies row by row only when both managers hold the same number of run spaces; otherwise
        /// nothing changes. The version grows once per row, so copying 3 rows adds 3.
        /// </summary>
        internal void CopyFrom(RunSpaceManager source)
        {
            if (this.runSpaces.Count == source.runSpaces.Count)
            {
                for (int i = 0; i < this.runSpaces.Count; i++)
                {
                    var current = this.runSpaces[i];
                    var other = source.runSpaces[i];
                    current.CopyFrom(other);
                    this.version += 1;
                }
                this.indexCache.Clear();
                this.rowSetCache.Clear();
            }
        }

        /// <summary>
        /// On first use for a column, scans every row and maps that row's value in the column to
        /// its index; later calls reuse the map. Rows holding A, B, A give {A: 2, B: 1}, so looking
        /// up A returns 2, and an absent value returns -1.
        /// </summary>
        internal int FindIndex(StateVariable2 column, ExpressionValue value)
        {
            if (!indexCache.TryGetValue(column, out var valuesForColumn))
            {
                valuesForColumn = new Dictionary<ExpressionValue, int>();
                for (int i = 0; i < this.GetCount(); i++)
                {
                    ExpressionValue value2 = this.GetRunSpace(i).StateRunSpaces[column.IntegerValue].ExpressionValue;
                    valuesForColumn[value2] = i;
                }
                indexCache[column] = valuesForColumn;
            }
            if (valuesForColumn.TryGetValue(value, out var index))
            { 
                return index;
            }
            return -1;
        }

        /// <summary>
        /// After a value is set on the newest row: an empty cache is left to be built lazily. A
        /// cached column records the value at the last index, count - 1. A cache without this
        /// column is dropped entirely.
        /// </summary>
        internal void UpdateIndex(ElementRunSpace runSpace, StateVariable2 column, ExpressionValue value)
        {
            if (this.indexCache.Count == 0) { return; }
            if (this.indexCache.TryGetValue(column, out var valuesForColumn)) 
            {
                valuesForColumn[value] = this.GetCount() - 1;
            }
            else 
            { 
                this.indexCache.Clear(); 
            }
        }

        /// <summary>
        /// The state at the column's IntegerValue position must be a KeyStateElement; its integer
        /// value is the key.
        /// </summary>
        private int GetKeyValue(ElementRunSpace runSpace, TableKeyProperty fkCol) { return (runSpace.StateRunSpaces[fkCol.IntegerValue] as KeyStateElement).GetIntegerValue(); }

        /// <summary>
        /// Returns the cached row set for a key and scans only on a miss. A non-empty result marks
        /// the key tracked and an empty one untracks it, which OnUpdated relies on. The returned
        /// set is the cached instance, which OnUpdated may later add to.
        /// </summary>
        internal RowSet<int> GetStateRunSpaces(TableKeyProperty fkStateDef, int stateValue)
        {
            var lookup = new StateKey(fkStateDef, stateValue);
            if (!this.rowSetCache.TryGetValue(lookup, out var set)) 
            {
                set = this.FindStateRunSpaces(fkStateDef, stateValue);
                this.rowSetCache[lookup] = set;
                if (!set.IsEmpty())
                {
                    this.trackedKeys.Add(lookup);
                }
                else
                {
                    this.trackedKeys.Remove(lookup);
                }
            }
            return set;
        }

        /// <summary>
        /// Scans all rows in index order and collects those whose key equals stateValue; with no
        /// match the shared RowSet&lt;int&gt;.Empty is returned.
        /// </summary>
        private RowSet<int> FindStateRunSpaces(TableKeyProperty fkStateDef, int stateValue)
        {
            HashSet<int> set = null; // Null values minimize creation of objects, especially in cases where the property is not utilized
            for (var i = 0; i < this.GetCount(); i++)
            {
                var runSpace = this.GetRunSpace(i);
                if (GetKeyValue(runSpace, fkStateDef) == stateValue)
                {
                    set ??= new HashSet<int>();
                    set.Add(i);
                }
            }
            if (set != null) { return new RowSet<int>(set); }
            return RowSet<int>.Empty;
        }
    }
}
