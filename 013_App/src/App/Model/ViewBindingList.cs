/*
 * Keeps a live, filtered binding list of the rows in a related table that point at one key value.
 * One constructor filters by a foreign-key column's text and allows edits. The other filters by a
 * key-state column's integer id, read literally or computed, and is read-only. Source row events
 * add or drop members in source order, and Dispose or the finalizer unsubscribes. The adding and
 * removing flags tell the overridden insert and remove methods whether to mirror a source change
 * locally or forward a client change to the source.
 */
using System;
using System.ComponentModel;
using App.Bindings;
using App.Properties;
using App.Tables;
using Csv;

namespace App.Model
{
    /// <summary>
    /// Provides a binding list view of rows in a table
    /// representing the rows in a table.
    /// </summary>
    internal class ViewBindingList : BindingList<TableRow>, ITypedList, App.Support2.IValueProvider2, IDisposable
    {
        /// <summary>
        /// Exactly one of keyColumn and keyState is set, depending on the constructor; Matches and
        /// AddNewCore test which one.
        /// </summary>
        private readonly ForeignKeyProperty keyColumn;
        private readonly TableKeyProperty keyState;

        private readonly PropertyInstance keyValue;
        private readonly RowCollection rows;

        private readonly Table2 table;
        private readonly Table2.ValueSource viewType;

        /// <summary>
        /// Key text at the last Populate; Refresh compares it with the current key to skip needless
        /// rebuilds.
        /// </summary>
        private string lastKey;
        /// <summary>
        /// Set while this list adds rows itself, so InsertItem inserts locally instead of writing
        /// to the source.
        /// </summary>
        private bool adding = false;
        /// <summary>
        /// Set while a member that stopped matching is dropped, so RemoveItem removes it here and
        /// leaves the source row alone.
        /// </summary>
        private bool removingQuietly = false;
        /// <summary>
        /// Set while the source is removing a row, so RemoveItem only mirrors that removal.
        /// </summary>
        private bool removingFromSource = false;

        public ViewBindingList(ForeignKeyProperty keyColumn, PropertyInstance keyValue)
        {
            this.keyColumn = keyColumn;
            this.keyValue = keyValue;

            this.lastKey = null;

            // The foreign-key view reads key values literally and lets clients add, edit and
            // remove rows through it.
            this.viewType = Table2.ValueSource.Literal;
            this.AllowNew = true;
            this.AllowRemove = true;
            this.AllowEdit = true;

            this.table = this.keyColumn.HXb;
            this.rows = this.table.GetNameStore().d();
            this.Populate();
            this.rows.ListChanged += OnRowsListChanged;
            this.rows.AddRowRemovingHandler(OnRowRemoving);
        }

        public ViewBindingList(TableKeyProperty fkStateDef, PropertyInstance keyValue, Table2.ValueSource fkViewType)
        {
            this.keyState = fkStateDef;
            this.keyValue = keyValue;
            this.viewType = fkViewType;

            // The key-state view is read-only for clients; OnRowRemoving lifts AllowRemove only
            // while mirroring a source removal.
            this.AllowNew = false;
            this.AllowRemove = false;
            this.AllowEdit = false;

            this.table = this.keyState.GetParentState();
            this.rows = this.table.GetNameStore().d();
            this.Populate();
            this.rows.ListChanged += OnRowsListChanged;
            this.rows.AddRowRemovingHandler(OnRowRemoving);
        }

        ~ViewBindingList()
        {
            this.Unsubscribe(false);
        }

        public void Dispose()
        {
            this.Unsubscribe(true);
        }

        /// <summary>
        /// Detaches both handlers attached by the constructors.
        /// </summary>
        private void Unsubscribe(bool disposing)
        {
            this.rows.ListChanged -= OnRowsListChanged;
            this.rows.RemoveRowRemovingHandler(OnRowRemoving);
        }

        public Table2 GetTableView()
        {
            return this.table;
        }

        /// <summary>
        /// Records the current key, then adds each matching source row in source order with adding
        /// set, so InsertItem does not write back to the source.
        /// </summary>
        private void Populate()
        {
            this.lastKey = this.keyValue.HXJ;
            foreach (TableRow row in this.rows)
            {
                if (this.Matches(row))
                {
                    this.adding = true;
                    this.Add(row);
                    this.adding = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds when forced or when the key text differs from the one seen at the last
        /// Populate; otherwise leaves the list as is.
        /// </summary>
        internal void Refresh(bool full)
        {
            if (full || this.lastKey != this.keyValue.HXJ)
            {
                this.Clear();
                this.Populate();
            }
        }

        /// <summary>
        /// Adds a row to the source and sets its key column, or key state, to the current key text
        /// so the new row matches this view.
        /// </summary>
        protected override object AddNewCore()
        {
            TableRow row = this.rows.AddNew();
            row.SetStringValue(this.keyColumn != null ? this.keyColumn.Name : this.keyState.Name, this.keyValue.HXJ);
            return row;
        }

        /// <summary>
        /// Source-driven and quiet removals only change this list; a client removal deletes the row
        /// from the source at its dvP index.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (this.removingFromSource || this.removingQuietly)
            {
                base.RemoveItem(index);
            }
            else
            {
                TableRow row = this[index];
                this.rows.RemoveAt(row.dvP);
            }
        }

        /// <summary>
        /// A client insert goes into the source just before the member now at index, or at the end
        /// past this list; inserting at 1 among members at source indexes 4 and 9 inserts at source
        /// index 9.
        /// </summary>
        protected override void InsertItem(int index, TableRow item)
        {
            if (this.adding)
            {
                base.InsertItem(index, item);
            }
            else
            {
                int rowIndex = this.rows.Count;
                if (index < this.Count)
                {
                    rowIndex = this[index].dvP;
                }
                this.rows.Insert(rowIndex, item);
            }
        }

        /// <summary>
        /// Foreign-key view: the row's key cell text is compared with the current key by
        /// NameComparer.a, and a missing cell falls through. Key-state view: the row's key state,
        /// read via the child collection's a when computed or A when literal, must be an int equal
        /// to the key row's dvP.
        /// </summary>
        private bool Matches(TableRow row)
        {
            if (this.keyColumn != null)
            {
                PropertyInstance cellValue = row.GetProperty(this.keyColumn.Name);
                if (cellValue != null)
                {
                    return NameComparer.a(cellValue.HXJ, this.keyValue.HXJ);
                }
            }
            if (this.keyState != null)
            {
                object readItem = null;
                switch (this.viewType)
                {
                case Table2.ValueSource.Computed:
                    readItem = this.table.GetChildCollection().a(row.dvP, this.keyState);
                    break;
                case Table2.ValueSource.Literal:
                    readItem = this.table.GetChildCollection().A(row.dvP, this.keyState);
                    break;
                }
                if (readItem is int)
                {
                    int id = (int)readItem;
                    if (id == this.keyValue.BW().dvP)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first member whose source index is not below newIndex and inserts before it;
        /// members at 2, 5, 8 with newIndex 6 put the row at position 2.
        /// </summary>
        private void InsertSorted(TableRow item, int newIndex)
        {
            this.adding = true;
            int index = 0;
            while (index < this.Count && newIndex > this[index].dvP)
            {
                index += 1;
            }
            this.InsertItem(index, item);
            this.adding = false;
        }

        /// <summary>
        /// A matching added or changed row is inserted in order, and a changed member that no
        /// longer matches is dropped quietly. Descriptor changes are passed on, and a reset
        /// rebuilds. Deletions arrive through OnRowRemoving, and moves are ignored.
        /// </summary>
        void OnRowsListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
            case ListChangedType.ItemAdded:
                TableRow addedRow = this.rows[e.NewIndex];
                if (this.Matches(addedRow))
                {
                    this.InsertSorted(addedRow, e.NewIndex);
                }
                break;
            case ListChangedType.ItemChanged:
                TableRow changedRow = this.rows[e.NewIndex];
                if (this.Contains(changedRow))
                {
                    if (!this.Matches(changedRow))
                    {
                        this.removingQuietly = true; //Don't fire RemovingItem because user will get flipped out that the program is deleting a row.
                        this.Remove(changedRow);
                        this.removingQuietly = false;
                    }
                }
                else
                {
                    if (this.Matches(changedRow))
                    {
                        this.InsertSorted(changedRow, e.NewIndex);
                    }
                }
                break;
            case ListChangedType.PropertyDescriptorAdded:
            case ListChangedType.PropertyDescriptorDeleted:
            case ListChangedType.PropertyDescriptorChanged:
                this.OnListChanged(e);
                break;
            case ListChangedType.Reset:
                // Events are paused during the rebuild so clients get a single Reset instead of
                // one event per row.
                this.RaiseListChangedEvents = false;
                this.Refresh(true);
                this.RaiseListChangedEvents = true;
                this.OnListChanged(e);
                break;
            case ListChangedType.ItemDeleted:
            case ListChangedType.ItemMoved:
            default:
                break;
            }
        }

        /// <summary>
        /// Before a source row is removed, its member here is dropped too; AllowRemove is switched
        /// on for that call and restored even if Remove throws.
        /// </summary>
        void OnRowRemoving(object sender, RowCollection.RowRemovingEventArgs e)
        {
            this.removingFromSource = true;
            if (this.Contains(e.GetRow()))
            {
                bool oldV = this.AllowRemove;
                this.AllowRemove = true;
                try
                {
                    this.Remove(e.GetRow());
                }
                finally
                {
                    this.AllowRemove = oldV;
                }
            }
            this.removingFromSource = false;
        }

        /// <summary>
        /// Reuses the source's column descriptors and calls A(true) on the one for this view's
        /// foreign-key column.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            PropertyDescriptorCollection pds = this.rows.GetItemProperties(listAccessors);

            foreach (object objPD in pds)
            {
                ColumnPropertyDescriptor fkPD = objPD as ColumnPropertyDescriptor;
                if (fkPD != null && fkPD.A() == this.keyColumn)
                {
                    fkPD.A(true);
                }
            }

            return pds;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return this.rows.GetListName(listAccessors);
        }

        public System.Collections.IList GetValuesFor(string probablyARelationPropName, object origValue)
        {
            return this.rows.GetValuesFor(probablyARelationPropName, origValue);
        }
    }
}
