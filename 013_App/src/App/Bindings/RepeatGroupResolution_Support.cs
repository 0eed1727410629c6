/*
 * Resolves a repeat group, for one row index, either to a table with a row fence or to a
 * property-backed repeat group with a property fence, and hands out ResolvedSlot values that
 * repeat that resolution for single cells. CursorPool rents TableCellCursor objects. It pops a
 * disposed cursor and calls Initialize on it again, or it constructs a new cursor bound to the
 * pool. Dispose releases the rented fence, clears the references and pushes the cursor back onto
 * the pool's stack. A later Rent may then hand the same object to another caller, so a disposed
 * cursor must not be used again.
 */
using System;
using System.Collections.Generic;
using App.Definitions;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using AutoCompleteProviders;
using App.Tables;

namespace App.Bindings
{
    /// <summary>
    /// Holds the table row or repeat group entry that a repeat group is resolved to,
    /// and hands out slots for its cells. Instances are reused through a <see cref="CursorPool"/>.
    /// </summary>
    internal sealed class TableCellCursor : IDisposable
    {
        #region Member Data

        private RepeatGroup repeatGroup;
        private IRunSpaceContext tokenRunSpace;
        private TableRow row;
        private Table2 table;
        /// <summary>
        /// Set only on the path with no table, from the repeat group's element property; slots
        /// receive it so that they can fall back to a SimpleResolver when no table was found.
        /// </summary>
        private RepeatGroup resolvedGroup;
        private ObjectRunSpace ownerRunSpace;
        private RowFence fence;
        private ObjectRunSpace objectRunSpace;
        private ElementRunSpace tableElementRunSpace;
        private int rowIndex;
        private CursorPool pool;
        private FencePool fencePool;
        private string tableName;
        /// <summary>
        /// Row index into the resolved table found by ReferenceResolver for indexed definitions; -1
        /// means none was found, and GetSlot then uses rowIndex instead.
        /// </summary>
        private int resolvedIndex = -1;

        #endregion member data

        #region Constructors

        /// <summary>
        /// Pool and fence pool are fixed for the cursor's life and are not touched by Initialize;
        /// the first resolution is then done exactly as for a reused cursor.
        /// </summary>
        internal TableCellCursor(RepeatGroup repeatGroup, IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, int index, CursorPool pool, FencePool fencePool, DefinitionKind kind)
        {
            this.pool = pool;
            this.fencePool = fencePool;
            this.Initialize(repeatGroup, tokenRunSpace, objectRunSpace, tableElementRunSpace, index, kind);
        }

        internal void Initialize(RepeatGroup repeatGroup, IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, int index, DefinitionKind kind)
        {
            this.repeatGroup = repeatGroup;
            this.tokenRunSpace = tokenRunSpace;
            this.objectRunSpace = objectRunSpace;
            this.tableElementRunSpace = tableElementRunSpace;
            this.rowIndex = index;
            this.row = null;
            this.tableName = null;
            // When IsAReference is true, row stays null, so GetTable and GetSlot use the group's
            // first row instead of the row at index.
            if (!this.repeatGroup.IsAReference())
                row = this.repeatGroup.Rows[index];
            this.ownerRunSpace = null;

            // ResolveTable may replace ownerRunSpace and tableElementRunSpace through ref and
            // reports the table name; a null table sends the cursor down the property-based path
            // in the else branch.
            this.table = this.repeatGroup.ResolveTable(tokenRunSpace, objectRunSpace, ref this.ownerRunSpace, ref this.tableElementRunSpace, out this.tableName);
            if (this.table != null)
            {
                // The rented fence is held until Dispose; when it carries Text, that text is
                // reported as an error on the repeat group, but resolution goes on.
                fence = fencePool.RentFence(this.tokenRunSpace, this.table, this.ownerRunSpace, this.tableElementRunSpace, (FenceSpec)index);
                if (fence.Text != null)
                    repeatGroup.ReportError(fence.Text, this.tokenRunSpace, this.objectRunSpace, null);
                // For indexed definitions the table's row indices are looked up, and the entry at
                // this cursor's row index becomes resolvedIndex; e.g. indices {4, 7, 9} with row
                // index 1 give resolvedIndex 7, and slots then use FenceSpec.FromFence(7).
                if (kind == DefinitionKind.Indexed)
                {
                    int[] indices = ReferenceResolver.Resolve(this.table, objectRunSpace, this.tokenRunSpace, this.tableElementRunSpace,
                                                              ((ElementRunSpace)this.objectRunSpace)?.GetRunSpaceContext(), DefinitionFlags.ResolveOnly,
                                                              "Repeat Group Resolution Initialization")?.GetRowIndices(this.table, this.ownerRunSpace);
                    if (indices != null)
                    {
                        resolvedIndex = indices[RowIndex];
                        return;
                    }
                }
            }
            else
            {
                this.resolvedGroup = this.repeatGroup.GetElementProperty(tokenRunSpace, objectRunSpace, -1, true, false) as RepeatGroup;
                // The owner is the parent object run space when there is one, otherwise the object
                // run space itself; a null object run space leaves the owner null.
                ObjectRunSpace parentRunSpace = objectRunSpace != null ? objectRunSpace.ParentObjectRunSpace2 : null;
                if (parentRunSpace == null)
                    parentRunSpace = objectRunSpace;
                this.ownerRunSpace = parentRunSpace;
                fence = fencePool.RentFenceForProperty(this.tokenRunSpace, this.resolvedGroup, this.ownerRunSpace, (FenceSpec)this.rowIndex);
            }
        }
        #endregion Constructors

        #region Other methods

        private int RowIndex
        {
            get { return rowIndex; }
        }

        /// <summary>
        /// Returns this cursor's row for a non-reference group, otherwise the group's first row; it
        /// gives null when repeatGroup is null, as after Dispose.
        /// </summary>
        public TableRow GetTable()
        {
            if (row != null)
                return row;
            return repeatGroup?.Rows[0];
        }

        /// <summary>
        /// Each slot carries the resolution state, so that every later evaluation rents its own
        /// fence; 'as TValue' gives a slot without a value when the cell is of another type.
        /// </summary>
        public ResolvedSlot<TValue> GetSlot<TValue>(int index) where TValue : PropertyInstance
        {
            // An index resolved by ReferenceResolver takes priority; otherwise the raw row index
            // is converted to a FenceSpec.
            FenceSpec spec = resolvedIndex > -1 ? FenceSpec.FromFence(resolvedIndex) : (FenceSpec)RowIndex;
            if (row != null)
                return new ResolvedSlot<TValue>(row[index] as TValue, table, resolvedGroup, ownerRunSpace, tableElementRunSpace, spec, fencePool, tableName);
            return new ResolvedSlot<TValue>(repeatGroup.Rows[0][index] as TValue, table, resolvedGroup, ownerRunSpace, tableElementRunSpace, spec, fencePool, tableName);
        }

        /// <summary>
        /// The fence rented by Initialize is released and the references are dropped before the
        /// cursor goes back onto the pool's stack.
        /// </summary>
        public void Dispose()
        {
            if (fence != null)
                fence.Dispose();
            repeatGroup = null;
            tokenRunSpace = null;
            row = null;
            table = null;
            resolvedGroup = null;
            fence = null;
            objectRunSpace = null;
            rowIndex = -1;
            resolvedIndex = -1;
            if (pool != null)
                pool.Return(this);
        }
        #endregion Other methods
    }

    /// <summary>
    /// Keeps disposed cursors so that they can be reused.
    /// </summary>
    internal class CursorPool
    {
        private FencePool fencePool;
        private Stack<TableCellCursor> cursors = new Stack<TableCellCursor>();

        public CursorPool(FencePool fencePool)
        {
            this.fencePool = fencePool;
        }

        /// <summary>
        /// Reuses the most recently returned cursor (last in, first out) when one is free and
        /// reinitializes it with the new arguments; otherwise it builds a new cursor bound to this
        /// pool and its fence pool.
        /// </summary>
        public TableCellCursor Rent(RepeatGroup repeatGroup, IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, int index, DefinitionKind kind)
        {
            if (cursors.Count > 0)
            {
                TableCellCursor cursor = cursors.Pop();
                cursor.Initialize(repeatGroup, tokenRunSpace, objectRunSpace, tableElementRunSpace, index, kind);
                return cursor;
            }
            return new TableCellCursor(repeatGroup, tokenRunSpace, objectRunSpace, tableElementRunSpace, index, this, fencePool, kind);
        }

        public void Return(TableCellCursor cursor)
        {
            cursors.Push(cursor);
        }
    }

    /// <summary>
    /// Immutable pair of a table row and an object run space.
    /// </summary>
    internal struct TableKey
    {
        public readonly TableRow table;
        public readonly ObjectRunSpace runSpace;

        public TableKey(TableRow table, ObjectRunSpace runSpace)
        {
            this.table = table;
            this.runSpace = runSpace;
        }
    }
}
