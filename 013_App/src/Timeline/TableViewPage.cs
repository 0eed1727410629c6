namespace Timeline;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using App.Commands.Tables;
using App.Dashboards;
using App.Model;
using App.Tables;
using App.ViewStates;

/// <summary>
/// One tab of the table view: a banded grid over the rows of one table. The page is named after
/// its table, and its rows come from the table controller's row binding list.
/// </summary>
internal class TableViewPage : ResizingUserControl {
    private readonly GridControl gridControl;
    private readonly BandedGridView gridView;
    private Table2 tableBinding;

    public TableViewPage() {
        gridControl = new GridControl();
        gridView = new BandedGridView(gridControl);
        gridControl.Dock = DockStyle.Fill;
        Controls.Add(gridControl);
    }

    /// <summary>
    /// The controller that supplies the table's rows. Set it before the table.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TableSelectionControllerBase TableModel { get; set; }

    /// <summary>
    /// True for a page whose table is not imported (an inherited table); the view keeps the flag
    /// with the page.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool SuppressTableImport { get; set; }

    /// <summary>
    /// The table shown. Setting another table binds the grid to that table's rows.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Table2 TableBinding {
        get { return tableBinding; }
        set {
            if (ReferenceEquals(tableBinding, value)) {
                return;
            }
            tableBinding = value;
            gridControl.DataSource = value != null && TableModel != null ? TableModel.CreateRowBindingList(value) : null;
        }
    }

    /// <summary>
    /// Focuses the row of the table and scrolls it into view; a row not in the grid changes
    /// nothing.
    /// </summary>
    public void ShowDataItems(TableRow row) {
        IList rows = gridView.DataSource as IList;
        int index = rows != null ? rows.IndexOf(row) : -1;
        if (index < 0) {
            return;
        }
        int rowHandle = gridView.GetRowHandle(index);
        if (gridView.IsDataRow(rowHandle)) {
            gridView.FocusedRowHandle = rowHandle;
            gridView.MakeRowVisible(rowHandle);
        }
    }

    /// <summary>
    /// Writes the page's name, its filter and its columns' names, widths, places and sorting.
    /// </summary>
    public void SaveViewState(TableLayout layout) {
        layout.SetName(Name);
        layout.SetFilter(gridView.ActiveFilterString);
        layout.SetFilterEnabled(gridView.ActiveFilterEnabled);
        foreach (GridColumn column in gridView.Columns) {
            var columnLayout = new ColumnLayout();
            columnLayout.SetColumnName(column.FieldName);
            columnLayout.SetWidth(column.Width);
            columnLayout.SetVisibleIndex(column.VisibleIndex);
            columnLayout.SetSortDirection(column.SortOrder == ColumnSortOrder.Ascending ? ListSortDirection.Ascending
                : column.SortOrder == ColumnSortOrder.Descending ? ListSortDirection.Descending : (ListSortDirection?)null);
            layout.Columns.Add(columnLayout);
        }
    }

    /// <summary>
    /// Applies a saved filter and column layout; columns are matched by name, and saved columns
    /// the grid no longer has are skipped.
    /// </summary>
    public void RestoreState(TableLayout layout) {
        gridView.BeginUpdate();
        try {
            gridView.ActiveFilterString = layout.GetFilter() ?? string.Empty;
            gridView.ActiveFilterEnabled = layout.GetFilterEnabled();
            foreach (ColumnLayout columnLayout in layout.Columns) {
                GridColumn column = gridView.Columns[columnLayout.GetColumnName()];
                if (column == null) {
                    continue;
                }
                column.Width = columnLayout.GetWidth();
                if (columnLayout.GetVisibleIndex() != -2) {
                    column.VisibleIndex = columnLayout.GetVisibleIndex();
                }
                ListSortDirection? sort = columnLayout.GetSortDirection();
                column.SortOrder = sort == ListSortDirection.Ascending ? ColumnSortOrder.Ascending
                    : sort == ListSortDirection.Descending ? ColumnSortOrder.Descending : ColumnSortOrder.None;
            }
        }
        finally {
            gridView.EndUpdate();
        }
    }

    /// <summary>
    /// Whether the selected rows can be removed (the table view's "can remove rows"): the grid is
    /// editable, a row is selected and the source lets rows go.
    /// </summary>
    public bool HasUnsavedRows() {
        if (!gridView.OptionsBehavior.Editable || gridView.OptionsBehavior.ReadOnly || gridView.SelectedRowsCount == 0) {
            return false;
        }
        IBindingList bindingList = gridControl.DataSource as IBindingList;
        if (bindingList != null) {
            return bindingList.AllowRemove;
        }
        IList list = gridControl.DataSource as IList;
        return list != null && !list.IsFixedSize && !list.IsReadOnly;
    }

    /// <summary>
    /// Removes the selected rows from the source (the table view's "remove selected rows"), when
    /// HasUnsavedRows allows it.
    /// </summary>
    public void CommitRows() {
        if (HasUnsavedRows()) {
            gridView.DeleteSelectedRows();
        }
    }

    /// <summary>
    /// Whether a row can be inserted (the table view's "can insert row"): the grid is editable and
    /// the source takes new rows.
    /// </summary>
    public bool HasSelection() {
        IBindingList bindingList = gridControl.DataSource as IBindingList;
        return gridView.OptionsBehavior.Editable && !gridView.OptionsBehavior.ReadOnly && bindingList != null && bindingList.AllowNew;
    }

    /// <summary>
    /// Inserts a new row (the table view's "insert row"): the selection is cleared and the new
    /// row added to the source.
    /// </summary>
    public void ClearSelection() {
        if (HasSelection()) {
            gridView.ClearSelection();
            gridView.AddNewRow();
        }
    }

    public void RefreshRows() {
        gridView.RefreshData();
    }

    /// <summary>
    /// Holds the grid's data updates until the returned scope is disposed, for a bulk load.
    /// </summary>
    public IDisposable BeginSuspendUpdate() {
        gridView.BeginDataUpdate();
        return new DataUpdateScope(gridView);
    }

    /// <summary>
    /// The text typed into the grid's find panel.
    /// </summary>
    public string GetSearchText() {
        return gridView.FindFilterText;
    }

    /// <summary>
    /// The rows the grid shows, in the grid's order, after its filters.
    /// </summary>
    public IEnumerable GetRows() {
        var rows = new List<object>();
        for (int rowHandle = 0; rowHandle < gridView.RowCount; rowHandle++) {
            object row = gridView.GetRow(rowHandle);
            if (row != null) {
                rows.Add(row);
            }
        }
        return rows;
    }

    private sealed class DataUpdateScope : IDisposable {
        private BandedGridView view;

        public DataUpdateScope(BandedGridView view) {
            this.view = view;
        }

        public void Dispose() {
            view?.EndDataUpdate();
            view = null;
        }
    }
}
