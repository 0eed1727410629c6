/*
 * Handles cell edits for a table definition. After a cell changes in a column that the Engine's J
 * accepts, it refreshes cached list views and marks cells whose HXJ repeats elsewhere in that
 * column with ResourceStrings.kn(). It also calls I(null) on the other cells of that column. Two
 * lazily created UpdateLock instances postpone this work. While NotifyLock.A() is true, duplicate
 * scans are queued and clears are skipped; while DeferLock.A() is true, clears are queued. The
 * callback given to each lock drains its queue. The editor also adds descriptors to row views,
 * supplies row errors and details, and caches ViewBindingList instances per row and key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AddInContexts;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using Csv;
using Targets;

namespace App.Tables
{
    class TableEditor : ObjectInstance
    {
        private UpdateLock notifyLock;
        private UpdateLock deferLock;
        /// <summary>
        /// Keyed by row plus a relation, or by row plus a descriptor and mode; nothing here removes
        /// entries, so cached views live as long as this editor.
        /// </summary>
        private Dictionary<RowKey, ViewBindingList> columnCache;
        /// <summary>
        /// Columns whose duplicate scan PostCompileCheck postponed; a set, so a column edited many
        /// times is scanned only once.
        /// </summary>
        readonly HashSet<PropertyDefinition> pendingChecks = new HashSet<PropertyDefinition>();
        /// <summary>
        /// Table and cell pairs queued by ClearOtherValues while DeferLock.A() is true, replayed in
        /// order by ApplyDeferredClears.
        /// </summary>
        List<Tuple<Table2, PropertyInstance>> deferredClears = new List<Tuple<Table2, PropertyInstance>>();

        public TableEditor(TableDefinition tableDefinition, string name) : base(tableDefinition, name)
        {
        }

        /// <summary>
        /// For each queued column, walks every row of the owner table and remembers the first cell
        /// seen for each HXJ under NameComparer.A(). Every later cell with an equal value gets
        /// H(ResourceStrings.kn()) and OnDefinitionChanged, and so does the first cell if its HXi
        /// is null. For example, with values A, B, A, the third row matches the first, so both are
        /// marked. Cells with a null HXJ are skipped.
        /// </summary>
        private void CheckPendingDuplicates()
        {
            if (pendingChecks.Count == 0)
                return;

            var tableDefinition = definition as TableDefinition;

            foreach (var column in pendingChecks)
            {
                // Built fresh for each column, so a value in one column never counts as a
                // duplicate of a value in another.
                var firstByValue = new Dictionary<string, PropertyInstance>(NameComparer.A());
                var table = tableDefinition.Engine.GetOwnerTable();

                foreach (var row in table.GetNameStore().d())
                {
                    var cell = row[column.dup];
                    var value = cell.HXJ;
                    if (value == null)
                        continue;
                    PropertyInstance first = null;
                    if (firstByValue.TryGetValue(value, out first))
                    {
                        if (first.HXi == null)
                        {
                            first.H(ResourceStrings.kn());
                            table.Parent.OnDefinitionChanged(first);
                        }
                        cell.H(ResourceStrings.kn());
                        table.Parent.OnDefinitionChanged(cell);
                    }
                    else
                        firstByValue[value] = cell;
                }
            }

            // Emptied after the scan, so the same columns are not scanned again on the next
            // callback.
            pendingChecks.Clear();
        }

        /// <summary>
        /// Returns NotifyLock.b() as an IDisposable for a using block. While NotifyLock.A() reports
        /// true, PostCompileCheck queues columns instead of scanning them, and ClearOtherValues
        /// does nothing.
        /// </summary>
        public IDisposable SuspendRowChecks()
        {
            return (IDisposable)NotifyLock.b();
        }

        /// <summary>
        /// Created on first access with OnNotifyLockReleased as its callback, which runs
        /// CheckPendingDuplicates.
        /// </summary>
        private UpdateLock NotifyLock
        {
            get
            {
                if (notifyLock == null)
                    notifyLock = new UpdateLock(OnNotifyLockReleased);
                return notifyLock;
            }
        }

        /// <summary>
        /// Acts only on cells in a column the Engine's J accepts. Cached views are refreshed first,
        /// then the value is checked against the rest of the column. Views for the cell's own row
        /// refresh with false. Views on other rows refresh with true when their binding's
        /// ParentColumn is this column and the parent cell still equals oldValue, so lists that
        /// depended on the old value are rebuilt.
        /// </summary>
        public override void PostCompileCheck(PropertyInstance cell, string oldValue, ref string newValue)
        {
            if (cell == null)
                return;

            var tableDefinition = definition as TableDefinition;
            if (tableDefinition != null)
            {
                if (tableDefinition.Engine?.J(cell.Bv()) == true)
                {
                    foreach (var entry in ColumnCache)
                    {
                        if (entry.Key.Row == cell.BW())
                        {
                            entry.Value.Refresh(false);
                        }
                        else if (oldValue != null && entry.Key.Row != null)
                        {
                            var parentColumn = entry.Key.Binding?.ParentColumn;
                            if (parentColumn != null)
                            {
                                if (parentColumn == cell.Bv())
                                {
                                    var parentCell = entry.Key.Row[parentColumn.dup];
                                    if (parentCell?.HXJ is string parentValue && NameComparer.a(parentValue, oldValue))
                                    {
                                        entry.Value.Refresh(true);
                                    }
                                }
                            }
                        }
                    }

                    // While NotifyLock.A() is true, the scan is postponed. The column is queued
                    // and newValue is left untouched until CheckPendingDuplicates runs.
                    if (NotifyLock.A())
                    {
                        pendingChecks.Add(cell.Bv());
                        return;
                    }

                    // Stops at the first other cell with an equal HXJ under NameComparer.a. Only
                    // that cell is marked, and the edited cell's own result becomes the kn()
                    // string through newValue.
                    var table = tableDefinition.Engine.GetOwnerTable();
                    foreach (var row in table.GetNameStore().d())
                    {
                        var otherCell = row[cell.Bv().dup];
                        if (otherCell != cell && NameComparer.a(otherCell.HXJ, cell.HXJ))
                        {
                            otherCell.H(ResourceStrings.kn());
                            table.Parent?.OnDefinitionChanged(otherCell);
                            newValue = ResourceStrings.kn();
                            return;
                        }
                    }
                }
            }
        }

        protected override bool SubmitPropertiesForSearch => false;

        /// <summary>
        /// In a column J accepts, the other cells' HXi is cleared through ClearOtherValues and the
        /// owner table's OnRowChanged is raised. Any other column only gets RaiseChanged. The base
        /// implementation runs last and its result is returned.
        /// </summary>
        public override object PropertyUpdated(PropertyInstance cell, bool raiseEvents, object oldValue)
        {
            var tableDefinition = definition as TableDefinition;
            if (tableDefinition.Engine.J(cell.Bv()))
            {
                var table = tableDefinition.Engine.GetOwnerTable();
                ClearOtherValues(table, cell);
                tableDefinition.Engine.GetOwnerTable().OnRowChanged(cell.BW(), cell);
            }
            else
            {
                tableDefinition.Engine.GetOwnerTable().RaiseChanged(cell.BW(), cell);
            }
            return base.PropertyUpdated(cell, raiseEvents, oldValue);
        }

        /// <summary>
        /// Created on first access with ApplyDeferredClears as its callback.
        /// </summary>
        private UpdateLock DeferLock
        {
            get
            {
                if (deferLock == null)
                    deferLock = new UpdateLock(ApplyDeferredClears);
                return deferLock;
            }
        }
        /// <summary>
        /// Calls DeferLock.Take(); the matching EndDeferredUpdates calls DeferLock.B().
        /// </summary>
        internal void BeginDeferredUpdates()
        {
            DeferLock.Take();
        }
        internal void EndDeferredUpdates()
        {
            DeferLock.B();
        }
        /// <summary>
        /// Calls I(null) on every other cell of the column whose HXi is non-null. It compares by
        /// reference, so the edited cell keeps its own value. It does nothing while NotifyLock.A()
        /// is true, and while DeferLock.A() is true it only queues the pair.
        /// </summary>
        private void ClearOtherValues(Table2 table, PropertyInstance cell)
        {
            if (NotifyLock.A())
                return;
            if (DeferLock.A())
            {
                deferredClears.Add(Tuple.Create(table, cell));
                return;
            }
            foreach (var row in table.GetNameStore().d())
            {
                var otherCell = row[cell.Bv().dup];
                if (!ReferenceEquals(otherCell, cell) && otherCell.HXi != null)
                {
                    otherCell.I(null);
                }
            }
        }

        /// <summary>
        /// For each cell of the inserted row whose column J accepts, passes the row, the cell and
        /// the index to the owner table. Then it reports the whole row to the table before calling
        /// the base method.
        /// </summary>
        public override void NotifyRepeatGroupRowInserted(RepeatGroup group, TableRow row, int index, object context)
        {
            var engine = (definition as TableDefinition).Engine;
            for (int i = 0; i < row.Count; ++i)
            {
                if (engine.J(row[i].Bv()))
                {
                    engine.GetOwnerTable().OnRowInserted(row, row[i], index);
                }
            }
            engine.GetOwnerTable().OnRowRemoved(row);
            base.NotifyRepeatGroupRowInserted(group, row, index, context);
        }

        /// <summary>
        /// For each cell whose column J accepts, notifies the owner table and clears the other
        /// cells of that column, subject to the same lock checks as ClearOtherValues. Then it
        /// reports the row to OnRowDeleted before the base call.
        /// </summary>
        public override void NotifyRepeatGroupRowRemoved(RepeatGroup group, TableRow row)
        {
            var engine = (definition as TableDefinition).Engine;
            for (int i = 0; i < row.Count; ++i)
            {
                if (engine.J(row[i].Bv()))
                {
                    engine.GetOwnerTable().OnRowAdded(row, row[i]);
                    var table = engine.GetOwnerTable();
                    ClearOtherValues(table, row[i]);
                }
            }
            engine.GetOwnerTable().OnRowDeleted(row);
            base.NotifyRepeatGroupRowRemoved(group, row);
        }

        /// <summary>
        /// The owner table is told first, with the group, and the base notification follows.
        /// </summary>
        public override void NotifyRepeatGroupClearing(RepeatGroup group)
        {
            (definition as TableDefinition).Engine.GetOwnerTable().OnReset(group);
            base.NotifyRepeatGroupClearing(group);
        }

        public override void NotifyRepeatGroupCleared(RepeatGroup group)
        {
            (definition as TableDefinition).Engine.GetOwnerTable().ClearAll(group);
            base.NotifyRepeatGroupCleared(group);
        }

        #region ListColumnsSupport
        /// <summary>
        /// Identifies one cached view: either a row with a foreign-key Binding (Descriptor null,
        /// Mode Literal) or a row with a key Descriptor and a ValueSource mode (Binding null). Only
        /// GetHashCode is overridden, so Equals is the default struct comparison of all four
        /// fields.
        /// </summary>
        private struct RowKey
        {
            public readonly TableRow Row;
            public readonly ForeignKeyProperty Binding;
            public readonly TableKeyProperty Descriptor;
            public readonly Table2.ValueSource Mode;

            public RowKey(TableRow row, ForeignKeyProperty binding)
            {
                Row = row;
                Binding = binding;
                Descriptor = null;
                Mode = Table2.ValueSource.Literal;
            }

            public RowKey(TableRow row, TableKeyProperty descriptor, Table2.ValueSource mode)
            {
                Row = row;
                Binding = null;
                Descriptor = descriptor;
                Mode = mode;
            }

            /// <summary>
            /// XORs the row's hash with the hash of whichever of Binding or Descriptor the
            /// constructor set, and with Mode.
            /// </summary>
            public override int GetHashCode()
            {
                if (Binding != null)
                    return Row.GetHashCode() ^ Binding.GetHashCode() ^ Mode.GetHashCode();
                return Row.GetHashCode() ^ Descriptor.GetHashCode() ^ Mode.GetHashCode();
            }
        }

        /// <summary>
        /// Created on first access; filled by GetEditor and GetDescriptorEditor and read by
        /// PostCompileCheck.
        /// </summary>
        private Dictionary<RowKey, ViewBindingList> ColumnCache
        {
            get
            {
                if (columnCache == null)
                    columnCache = new Dictionary<RowKey, ViewBindingList>();
                return columnCache;
            }
        }

        /// <summary>
        /// Adds descriptors in this order: one TableListDescriptor per relation when GetRelations()
        /// is non-null, then two descriptors per link, then those produced for each StateVariable2
        /// and TableTarget in the scope context, then the base class's.
        /// </summary>
        internal override void GetAdditionalItemProperties(PropertyDescriptorCollection descriptors, RowCollection rows)
        {
            var tableDefinition = definition as TableDefinition;
            var table = tableDefinition.Engine.GetOwnerTable();
            if (table.GetRelations() != null)
            {
                // Relations are grouped by HXb. The second argument is true when the scope context
                // has a property definition whose name matches HXb's name case-insensitively. The
                // third is true when the group has more than one relation; for example, two
                // relations sharing one HXb both get true.
                var relationDescriptors =
                    from relationGroup in table.GetRelations().GroupBy(relation => relation.HXb)
                    from descriptor in relationGroup.Select(relation => new TableListDescriptor(
                        relation,
                        table.GetScopeContext()?.GetPropertyDefinitions()?.Any(property => string.Equals(property.Name, relation.HXb?.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase)) == true,
                        relationGroup.Count() > 1))
                    select descriptor;
                foreach (var descriptor in relationDescriptors)
                    descriptors.Add(descriptor);
            }
            // Links are grouped by GetParentState(). Each link yields a primary and a plan
            // descriptor, and both are told whether the group holds more than one link.
            var linkDescriptors =
                from linkGroup in table.GetLinks().GroupBy(link => link.GetParentState())
                from descriptor in linkGroup.SelectMany(link => new PropertyDescriptor[] { new PrimaryListDescriptor(link, linkGroup.Count() > 1), new PlanListDescriptor(link, linkGroup.Count() > 1) })
                select descriptor;
            foreach (var descriptor in linkDescriptors)
                descriptors.Add(descriptor);
            table.GetScopeContext().A((StateVariable2 state) => ElementCollection.A(state, table.Parent?.Runtime, descriptor => descriptors.Add(descriptor)));
            table.GetScopeContext().A((TableTarget target) => target.AddPropertyDescriptors(table.GetExportTracker(), descriptor => descriptors.Add(descriptor)));

            base.GetAdditionalItemProperties(descriptors, rows);
        }

        /// <summary>
        /// Returns the first non-null error in this order: the export tracker's row error, then the
        /// child collection's A, then the base result.
        /// </summary>
        internal override string GetErrorFor(TableRow row, string propertyName)
        {
            var table = (definition as TableDefinition).Engine.GetOwnerTable();
            var error = table.GetExportTracker().GetRowError(row, propertyName);
            if (error != null)
                return error;
            error = table.GetChildCollection().A(row, propertyName);
            if (error != null)
                return error;

            return base.GetErrorFor(row, propertyName);
        }

        /// <summary>
        /// With a blank property name and a time-indexed table, returns the row's time range with
        /// bold markup. dvP is shown plus one, so dvP 0 reads as row 1. With a property name,
        /// returns the export tracker's non-null cell value. Every other case falls back to the
        /// base.
        /// </summary>
        internal override object GetAdditionalDetailsFor(TableRow row, string propertyName)
        {
            var table = (definition as TableDefinition).Engine.GetOwnerTable();
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                if (table.TimeIndexed)
                    return $"Time range for row {row.dvP + 1}: <b>{table.GetIntervalStartTime(row.dvP)}</b> to <b>{table.GetIntervalEndTime(row.dvP)}</b>";
            }
            else
            {
                var details = table.GetExportTracker().GetCellValue(row, propertyName);
                if (details != null)
                    return details;
            }
            return base.GetAdditionalDetailsFor(row, propertyName);
        }

        #endregion

        /// <summary>
        /// Creates the view on the first request, bound to the row property named by the relation's
        /// ParentColumn. Later calls return the same instance, which PostCompileCheck refreshes.
        /// </summary>
        internal ViewBindingList GetEditor(TableRow row, ForeignKeyProperty relation)
        {
            var key = new RowKey(row, relation);
            ViewBindingList view = null;
            if (!ColumnCache.TryGetValue(key, out view))
                ColumnCache[key] = view = new ViewBindingList(relation, row.GetProperty(relation.ParentColumn.Name));
            return view;
        }

        /// <summary>
        /// Same caching as GetEditor, but keyed by the link and the mode, so each mode gets its own
        /// view over the row property named by link.Column.
        /// </summary>
        internal ViewBindingList GetDescriptorEditor(TableRow row, TableKeyProperty link, Table2.ValueSource mode)
        {
            var key = new RowKey(row, link, mode);
            ViewBindingList view = null;
            if (!ColumnCache.TryGetValue(key, out view))
                ColumnCache[key] = view = new ViewBindingList(link, row.GetProperty(link.Column.Name), mode);
            return view;
        }

        private void OnNotifyLockReleased()
        {
            CheckPendingDuplicates();
        }

        /// <summary>
        /// Replays each queued pair through ClearOtherValues, which checks both locks again, then
        /// empties the queue.
        /// </summary>
        private void ApplyDeferredClears()
        {
            foreach (var entry in deferredClears)
                ClearOtherValues(entry.Item1, entry.Item2);
            deferredClears.Clear();
        }
    }
}
