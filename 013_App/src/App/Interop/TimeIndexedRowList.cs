/*
 * Mirrors one column of a table as a bindable list of TimeIndexedRowItem objects, one per table
 * row and in the same order. The list is filled at construction and then kept in step with the
 * table's rows by handling their ListChanged events, when the rows support them. Each item stores
 * its row index and reads its times from the table through it. After an insert or a delete, the
 * items that follow are renumbered. A reset or a move rebuilds the whole list.
 */
namespace App.Interop;

using GalteZa;

using System.ComponentModel;

internal class TimeIndexedRowList : System.ComponentModel.BindingList<Timeline.TimeIndexedRowItem>, System.IDisposable
{
    internal TimeIndexedRowList(
        GalteZa.ITable table,
        GalteZa.ITableColumn column,
        IModelResults modelResults)
    {
        this.modelResults = modelResults;
        this.table = table;
        this.column = column;
        // The list is filled before subscribing, so the first event always finds a complete list.
        RebuildItems();
        // If the rows are not an IBindingList, the list stays as this snapshot.
        if (this.table.Rows is
            System.ComponentModel.IBindingList bindingList)
            bindingList.ListChanged += OnRowsListChanged;
    }
    ~TimeIndexedRowList() => Dispose(false);
    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }
    private void OnRowsListChanged(object sender,
                   System.ComponentModel.ListChangedEventArgs e)
    {
        switch (e.ListChangedType)
        {
            // The new item goes in at the same index as the new table row, so both lists keep
            // matching positions.
            case System.ComponentModel.ListChangedType.ItemAdded:
                var row =
                    table.Rows[e.NewIndex];
                // MatchesColumn picks the column by Name, not by reference.
                var columnIndex =
                    global::Csv.SequenceHelper.A<
                        GalteZa.ITableColumn>(table.Columns, MatchesColumn);
                var cellThing =
                    modelResults.
                    CreateActualTimeIndexTableCellThing(
                        table,
                        column,
                        row.Properties[columnIndex]);
                InsertItem(e.NewIndex,
                           new Timeline.TimeIndexedRowItem(this,
                                    row.Properties[columnIndex],
                                    e.NewIndex,
                                    cellThing));
                // Every item after the insertion point moves up by one. For example, after an
                // insert at 2 in a list of five, the items now at 3 to 5 get those indexes, and
                // each one raises StartTime and EndTime changes.
                for (var index = e.NewIndex + 1; index < Items.Count; index++)
                    Items[index].UpdateRowIndex(index);
                break;
            // The event is passed on unchanged, so bound views re-read that item.
            case System.ComponentModel.ListChangedType.ItemChanged:
                OnListChanged(e);
                break;
            case System.ComponentModel.ListChangedType.ItemDeleted:
                // The deleted position comes from NewIndex, as for BindingList deletions.
                RemoveItem(e.NewIndex);
                // The renumbering starts at the deleted index, because the item that follows now
                // sits there.
                for (var index = e.NewIndex; index < Items.Count; index++)
                    Items[index].UpdateRowIndex(index);
                break;
            case System.ComponentModel.ListChangedType.Reset:
            // A move is handled by rebuilding every item rather than by renumbering.
            case System.ComponentModel.ListChangedType.ItemMoved:
                RebuildItems();
                break;
        }
    }

    private void Dispose(bool disposing)
    {
        if (disposed) return;
        if (disposing)
        {
            // Only the handler is detached. The items themselves are left in place.
            if (table.Rows is
                System.ComponentModel.IBindingList bindingList)
                bindingList.ListChanged -= OnRowsListChanged;
        }
        disposed = true;
    }
    private void RebuildItems()
    {
        // ClearItems runs first, so a rebuild never keeps stale items.
        ClearItems();
        var columnIndex =
            global::Csv.SequenceHelper.A<GalteZa.ITableColumn>(
                this.table.Columns,
                candidate => candidate.Name == column.Name);
        var rowIndex = 0;
        // The rows are enumerated in order, so rowIndex matches each row's position in table.Rows.
        foreach (GalteZa.IRow row in (System.Collections.Generic.IEnumerable<GalteZa.IRow>)this.table.Rows)
        {
            var cellThing =
                this.modelResults.
                CreateActualTimeIndexTableCellThing(
                    table,
                    column,
                    row.Properties[columnIndex]);
            InsertItem(rowIndex,
                       new Timeline.TimeIndexedRowItem(this,
                                                       row.Properties[columnIndex],
                                                       rowIndex,
                                                       cellThing));
            rowIndex++;
        }
    }
    /// <summary>
    /// The match is by Name, so a column object that is replaced but keeps the same name still
    /// matches.
    /// </summary>
    private bool MatchesColumn(GalteZa.ITableColumn candidate) => candidate.Name == column.Name;
    private readonly IModelResults modelResults;
    internal readonly GalteZa.ITable table;
    internal readonly GalteZa.ITableColumn column;
    private bool disposed;
}
