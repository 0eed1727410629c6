namespace Timeline;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using App.Dashboards;
using PropertyGrid;

/// <summary>
/// A grid control with one banded main view over a bound data source. The columns' editors are
/// set up from the source's property descriptors in the other half of this class.
/// </summary>
internal partial class BandedGridHost : ResizingUserControl {
    private readonly GridControl gridControl;
    private readonly BandedGridView mainView;

    /// <summary>
    /// The "_Is_Inherited_" descriptor of each view's source, which is kept here instead of
    /// becoming a column.
    /// </summary>
    private readonly Dictionary<GridView, PropertyDescriptor> inheritedDescriptors = new Dictionary<GridView, PropertyDescriptor>();

    /// <summary>
    /// The descriptor behind each registered column, per view. Column setup registers a view's
    /// columns here anew each time it runs.
    /// </summary>
    private readonly Dictionary<GridView, Dictionary<GridColumn, PropertyDescriptor>> columnDescriptors =
        new Dictionary<GridView, Dictionary<GridColumn, PropertyDescriptor>>();

    private Action<IObjectCollection> collectionRequested;
    private Action<XsdGenerationArgs> xsdGenerationRequested;
    private Action<ValueEditArgs> valueEditRequested;
    private EventHandler<ItemArgs> itemRequested;

    public BandedGridHost() {
        gridControl = new GridControl();
        mainView = new BandedGridView(gridControl);
        gridControl.Dock = DockStyle.Fill;
        Controls.Add(gridControl);
        mainView.DoubleClick += OnViewDoubleClick;
    }

    /// <summary>
    /// A read-only grid neither edits cells nor removes rows.
    /// </summary>
    [DefaultValue(false)]
    public bool ReadOnly {
        get { return mainView.OptionsBehavior.ReadOnly; }
        set { mainView.OptionsBehavior.ReadOnly = value; }
    }

    [Browsable(false)]
    public bool HVz {
        get { return ReadOnly; }
        set { ReadOnly = value; }
    }

    /// <summary>
    /// Whether the columns' filter popups list the column's values as check boxes. Date columns
    /// keep the default popup.
    /// </summary>
    [DefaultValue(false)]
    public bool UseCheckedListFilters { get; set; }

    [Browsable(false)]
    public bool Hvb {
        get { return UseCheckedListFilters; }
        set { UseCheckedListFilters = value; }
    }

    [DefaultValue(true)]
    public bool AllowEditing {
        get { return mainView.OptionsBehavior.Editable; }
        set { mainView.OptionsBehavior.Editable = value; }
    }

    [DefaultValue(true)]
    public bool AutoFitColumns {
        get { return mainView.OptionsView.ColumnAutoWidth; }
        set { mainView.OptionsView.ColumnAutoWidth = value; }
    }

    [DefaultValue(true)]
    public bool AutoGenerateColumns {
        get { return mainView.OptionsBehavior.AutoPopulateColumns; }
        set { mainView.OptionsBehavior.AutoPopulateColumns = value; }
    }

    [DefaultValue(false)]
    public bool FullRowSelect {
        get { return mainView.FocusRectStyle == DrawFocusRectStyle.RowFocus; }
        set {
            mainView.FocusRectStyle = value ? DrawFocusRectStyle.RowFocus : DrawFocusRectStyle.CellFocus;
            mainView.OptionsSelection.EnableAppearanceFocusedCell = !value;
        }
    }

    [DefaultValue(true)]
    public bool ShowEditingIcon {
        get { return mainView.OptionsView.ShowIndicator; }
        set { mainView.OptionsView.ShowIndicator = value; }
    }

    /// <summary>
    /// The view whose cell editor is open: the focused one, the main view or a detail view.
    /// </summary>
    private ColumnView GetFocusedView() {
        return gridControl.FocusedView as ColumnView;
    }

    public object GetRow(int rowHandle) {
        return mainView.GetRow(rowHandle);
    }

    public void AddPopupMenuShowingHandler(PopupMenuShowingEventHandler handler) {
        mainView.PopupMenuShowing += handler;
    }

    /// <summary>
    /// Adds a handler told of the row a user asks for by double-clicking it.
    /// </summary>
    public void AddItemRequestedHandler(EventHandler<ItemArgs> handler) {
        itemRequested += handler;
    }

    private void OnViewDoubleClick(object sender, EventArgs e) {
        GridHitInfo hitInfo = mainView.CalcHitInfo(gridControl.PointToClient(Control.MousePosition));
        if (hitInfo.InDataRow) {
            itemRequested?.Invoke(this, new ItemArgs(mainView.GetRow(hitInfo.RowHandle)));
        }
    }

    /// <summary>
    /// Focuses and selects the row showing the given item in the view (the main view when none is
    /// given), and the given column when there is one. Without addToSelection the earlier
    /// selection is cleared first. An item the view does not show changes nothing.
    /// </summary>
    public void SelectItem(object item, GridColumn column, bool addToSelection, ColumnView view) {
        ColumnView target = view ?? mainView;
        for (int rowHandle = 0; rowHandle < target.RowCount; rowHandle++) {
            if (Equals(target.GetRow(rowHandle), item)) {
                if (!addToSelection) {
                    target.ClearSelection();
                }

                target.FocusedRowHandle = rowHandle;
                target.SelectRow(rowHandle);
                if (column != null) {
                    target.FocusedColumn = column;
                }

                return;
            }
        }
    }

    /// <summary>
    /// Scrolls the main view so its focused row is in sight.
    /// </summary>
    public void MakeFocusedRowVisible() {
        mainView.MakeRowVisible(mainView.FocusedRowHandle);
    }

    /// <summary>
    /// Whether the selected rows can be removed: the grid is not read-only, a row is selected and
    /// the source lets rows go.
    /// </summary>
    public bool CanRemoveSelectedRows() {
        if (ReadOnly || mainView.SelectedRowsCount == 0) {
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
    /// Removes the selected rows from the source, when CanRemoveSelectedRows() allows it.
    /// </summary>
    public void RemoveSelectedRows() {
        if (CanRemoveSelectedRows()) {
            mainView.DeleteSelectedRows();
        }
    }

    /// <summary>
    /// Closes the focused view's editor and posts its value to the row.
    /// </summary>
    public void FinishEditing() {
        BaseView focusedView = gridControl.FocusedView;
        if (focusedView != null) {
            focusedView.CloseEditor();
            focusedView.UpdateCurrentRow();
        }
    }

    /// <summary>
    /// The row a user asked for.
    /// </summary>
    public class ItemArgs : EventArgs {
        private readonly object item;

        public ItemArgs(object item) {
            this.item = item;
        }

        public object GetItem() {
            return item;
        }
    }
}
