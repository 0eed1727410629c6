/*
 * Presents the import order of tables as a grid collection that can only be reordered. The rows
 * are built once, as name-only items for tables that have at least one import binding. Adding,
 * removing and most events are unsupported or do nothing. Swap exchanges two rows, writes the new
 * name order to the active run's tables through SetImportSequence, and then raises RowsSwapped.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using GalteZa;

using Commands;
using PropertyGrid;
using App.Support2;
using App.Tables;

namespace App.Commands.Tables
{
    internal class ViewRowList : IObjectCollection
    {
        private List<TableImportItem> rows;
        private readonly ProjectController controller;
        /// <summary>
        /// Only RowsSwapped keeps subscribers; the other events drop theirs.
        /// </summary>
        private EventHandler<RowsSwappedArgs> rowsSwapped;

        public ViewRowList(ProjectController controller, IEnumerable<Table2> targetPerformances)
        {
            // Tables with no import bindings are left out, so row indexes count positions in the
            // filtered list: for tables A with 2 bindings, B with 0 and C with 1, the rows are [A,
            // C].
            this.rows = targetPerformances.Where(tp => tp.GetImportBindings().Count() > 0).Select(tp =>
            {
                var item = new TableImportItem();
                item.SetName(tp.Name);
                return item;
            }).ToList();
            this.controller = controller;
        }

        public void UpdateNames()
        {
            // Sends every row name in its current order, taken from controller.ActiveRun rather
            // than the run the rows came from; after Swap(0, 1) on [A, C] the sequence becomes C,
            // A.
            this.controller.ActiveRun.GetFacilityModel().GetTables().SetImportSequence(this.GetRows().Select(e => e.GetName()));
        }

        protected List<TableImportItem> GetRows() { return this.rows; }
        protected void SetRows(List<TableImportItem> value) { this.rows = value; }

        public string CollectionNameFormat
        {
            // The localized name is followed by a {0} placeholder for the caller to format.
            get { return LocalizedStrings.TableImportSequenceCollectionName() + " {0}"; }
        }
        /// <summary>
        /// Handlers are discarded because the name never changes.
        /// </summary>
        public event EventHandler CollectionNameChanged
        {
            add { }
            remove { }
        }

        public bool CanAdd
        {
            get { return false; }
        }
        public bool CanRemove
        {
            get { return false; }
        }

        /// <summary>
        /// These throw NotSupportedException; CanAdd and CanRemove return false so callers know not
        /// to reach them.
        /// </summary>
        public IGridObject AddNew() { throw new NotSupportedException(); }
        public IStatePropertyDefaultIndex GetDefaultStateIndex() { throw new NotSupportedException(); }
        public void FinishEdits() { throw new NotSupportedException(); }
        public object Insert(int rowIndex, IGridObject item, object obj) { throw new NotSupportedException(); }
        public object Remove(IGridObject item, object obj) { throw new NotSupportedException(); }

        /// <summary>
        /// The collection itself serves as its key.
        /// </summary>
        public object KeyObject
        {
            get { return this; }
        }

        public event EventHandler Deleted
        {
            add { }
            remove { }
        }

        public event EventHandler<RowInsertedArgs> RowInserted
        {
            add { }
            remove { }
        }

        public event EventHandler<RowRemovedArgs> RowRemoved
        {
            add { }
            remove { }
        }

        public event EventHandler<RowsSwappedArgs> RowsSwapped
        {
            add { this.rowsSwapped += value; }
            remove { this.rowsSwapped -= value; }
        }

        /// <summary>
        /// Both indexes must be in range or the List indexer throws. The rows are swapped, the
        /// order is saved, and only then are listeners told, so handlers see the saved order.
        /// Passing the same index twice still saves the order and raises the event.
        /// </summary>
        public void Swap(int i, int j)
        {
            var temp = this.GetRows()[i];
            this.GetRows()[i] = this.GetRows()[j];
            this.GetRows()[j] = temp;
            this.UpdateNames();
            this.rowsSwapped?.Invoke(this, new RowsSwappedArgs(i, j));
        }

        public int Count
        {
            get { return this.GetRows().Count; }
        }

        public IGridObject this[int index]
        {
            get { return this.GetRows()[index]; }
        }

        public IEnumerator<IGridObject> GetEnumerator()
        {
            // The cast relies on IEnumerable<T> covariance, since each TableImportItem is an
            // IGridObject.
            return ((IEnumerable<IGridObject>)this.GetRows()).GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetRows().GetEnumerator();
        }
    }
}
