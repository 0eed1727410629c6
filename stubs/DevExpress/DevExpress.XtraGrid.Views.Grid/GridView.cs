// Stand-in for DevExpress XtraGrid.Views.Grid: GridView, rows and columns of a data source shown in a virtual-mode
// DataGridView (values and display text come from the view; cells are edited with the columns' editors), its
// options, hit information and the context menu it offers (PopupMenuShowing).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }

    public enum DetailExpandButtonMode { Default, AlwaysEnabled, CheckDefaultDetail, CheckAllDetails }

    public enum NewItemRowPosition { None, Top, Bottom }

    public enum GridMultiSelectMode { RowSelect, CellSelect, CheckBoxRowSelect }

    public enum ShowFilterPanelMode { Default, ShowAlways, Never }

    public class GridOptionsView
    {
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowColumnHeaders { get; set; } = true;
        public bool ColumnAutoWidth { get; set; } = true;
        public DefaultBoolean ShowHorizontalLines { get; set; }
        public DefaultBoolean ShowVerticalLines { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowAutoFilterRow { get; set; }
        public bool ShowDetailButtons { get; set; } = true;
        public bool ShowButtonMode2 { get; set; }
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        public bool RowAutoHeight { get; set; }
        public bool ShowGroupedColumns { get; set; }
        public bool AllowCellMerge { get; set; }
        public NewItemRowPosition NewItemRowPosition { get; set; }
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public GridGroupDrawMode GroupDrawMode { get; set; }
        public bool AllowHtmlDrawHeaders { get; set; }
        public GridAnimationType AnimationType { get; set; }
        public bool ShowEmptyFilterPanel2 { get; set; }
        public bool ShowPreview { get; set; }
        public bool ShowChildrenInGroupPanel { get; set; }
        public bool ShowViewCaption { get; set; }
        public bool AllowHtmlDrawGroups { get; set; }
        public bool ShowErrorPanel2 { get; set; }
    }

    public enum GridGroupDrawMode { Default, Standard, Office, Office2003 }

    public class GridOptionsSelection : ColumnViewOptionsSelection
    {
        public GridMultiSelectMode MultiSelectMode { get; set; }
        public bool EnableAppearanceFocusedCell2 { get; set; }
        public DefaultBoolean ShowCheckBoxSelectorInColumnHeader { get; set; }
    }

    public class GridOptionsBehavior : ColumnViewOptionsBehavior
    {
        public bool AllowFixedGroups2 { get; set; }
        public DefaultBoolean AllowFixedGroups { get; set; }
        public bool AllowGroupExpandAnimation2 { get; set; }
        public bool SmartVertScrollBar { get; set; } = true;
    }

    public class GridOptionsCustomization
    {
        public bool AllowGroup { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowColumnResizing { get; set; } = true;
        public bool AllowQuickHideColumns { get; set; } = true;
        public bool AllowRowSizing { get; set; }
        public bool AllowBandMoving { get; set; } = true;
        public bool AllowBandResizing { get; set; } = true;
        public bool AllowChangeColumnParent { get; set; }
    }

    public class GridOptionsMenu
    {
        public bool EnableColumnMenu { get; set; } = true;
        public bool EnableGroupPanelMenu { get; set; } = true;
        public bool EnableFooterMenu { get; set; } = true;
        public bool ShowAutoFilterRowItem { get; set; } = true;
        public bool ShowGroupSortSummaryItems { get; set; } = true;
        public bool ShowConditionalFormattingItem { get; set; }
    }

    public class GridOptionsDetail
    {
        public bool EnableMasterViewMode { get; set; } = true;
        public bool ShowDetailTabs { get; set; } = true;
        public DetailExpandButtonMode SmartDetailExpandButtonMode { get; set; }
        public bool AllowExpandEmptyDetails { get; set; }
        public bool SmartDetailExpand { get; set; } = true;
    }

    public class GridOptionsPrint
    {
        public bool PrintHeader { get; set; } = true;
        public bool AutoWidth { get; set; } = true;
        public bool PrintDetails { get; set; }
    }

    public class GridViewAppearances
    {
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();
        public AppearanceObject FocusedCell { get; } = new AppearanceObject();
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
        public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();
        public AppearanceObject EvenRow { get; } = new AppearanceObject();
        public AppearanceObject OddRow { get; } = new AppearanceObject();
        public AppearanceObject Empty { get; } = new AppearanceObject();
        public AppearanceObject GroupRow { get; } = new AppearanceObject();
        public AppearanceObject ViewCaption { get; } = new AppearanceObject();
    }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(GridMenuType menuType, GridViewMenu menu, GridHitInfo hitInfo, Point point, bool allow)
        {
            MenuType = menuType;
            Menu = menu;
            HitInfo = hitInfo;
            Point = point;
            Allow = allow;
        }

        public GridMenuType MenuType { get; }
        public GridViewMenu Menu { get; set; }
        public GridHitInfo HitInfo { get; }
        public Point Point { get; }
        public bool Allow { get; set; }
        public bool ShowCustomizationMenu { get; set; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class GridViewMenu : DXPopupMenu
    {
        public GridViewMenu(GridView view)
        {
            View = view;
        }

        public GridView View { get; }
    }

    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int rowHandle, AppearanceObject appearance)
        {
            RowHandle = rowHandle;
            Appearance = appearance;
        }

        public int RowHandle { get; }
        public AppearanceObject Appearance { get; }
        public bool HighPriority { get; set; }
    }

    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

    public class GridView : ColumnView
    {
        private DataGridView table;
        private bool syncing;
        private readonly Dictionary<int, GridColumn> columnsByIndex = new Dictionary<int, GridColumn>();

        public GridView() { }

        public GridView(GridControl grid) : this()
        {
            if (grid != null)
                grid.MainView = this;
        }

        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event RowCellStyleEventHandler RowCellStyle;
        public event RowStyleEventHandler RowStyle;
        public event EventHandler RowClick;
        public event EventHandler ColumnWidthChanged;

        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public new GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public new GridOptionsBehavior OptionsBehavior => optionsBehavior;
        private readonly GridOptionsBehavior optionsBehavior = new GridOptionsBehavior();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
        public GridOptionsDetail OptionsDetail { get; } = new GridOptionsDetail();
        public GridOptionsPrint OptionsPrint { get; } = new GridOptionsPrint();
        public new GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public string GroupFormat { get; set; } = "{0}: [#image]{1} {2}";
        public int LevelIndent { get; set; } = -1;
        public int RowHeight { get; set; } = -1;
        public int IndicatorWidth { get; set; } = -1;
        public int ColumnPanelRowHeight { get; set; } = -1;
        public int GroupCount => 0;
        public int TopRowIndex { get => table?.FirstDisplayedScrollingRowIndex ?? 0; set { if (table != null && value >= 0 && value < table.RowCount) table.FirstDisplayedScrollingRowIndex = value; } }
        public bool IsFindPanelVisible { get; private set; }
        public int VertScrollVisibility { get; set; }
        public int HorzScrollVisibility { get; set; }

        public void ShowFindPanel() => IsFindPanelVisible = true;

        public void HideFindPanel()
        {
            IsFindPanelVisible = false;
            ClearFindFilter();
        }

        public bool GetRowExpanded(int rowHandle) => true;

        public void SetRowExpanded(int rowHandle, bool expanded) { }

        public void SetRowExpanded(int rowHandle, bool expanded, bool recursive) { }

        public void ExpandAllGroups() { }

        public void CollapseAllGroups() { }

        public void CollapseGroupRow(int rowHandle) { }

        public void ExpandGroupRow(int rowHandle) { }

        public object GetGroupRowValue(int rowHandle) => null;

        public object GetGroupRowValue(int rowHandle, GridColumn column) => null;

        public int GetDataRowHandleByGroupRowHandle(int groupRowHandle) => groupRowHandle;

        public int GetChildRowCount(int rowHandle) => 0;

        public void BestFitColumns()
        {
            table?.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
        }

        public void BestFitColumns(bool visibleRows) => BestFitColumns();

        public override void MakeRowVisible(int rowHandle)
        {
            if (table != null && rowHandle >= 0 && rowHandle < table.RowCount && !table.Rows[rowHandle].Displayed)
                table.FirstDisplayedScrollingRowIndex = rowHandle;
        }

        public void MakeRowVisible(int rowHandle, bool invalidate) => MakeRowVisible(rowHandle);

        protected internal override BaseHitInfo CalcHitInfoCore(Point point) => CalcGridHitInfo(point);

        public new GridHitInfo CalcHitInfo(Point point) => CalcGridHitInfo(point);

        public new GridHitInfo CalcHitInfo(int x, int y) => CalcGridHitInfo(new Point(x, y));

        public GridHitInfo CalcGridHitInfo(Point point)
        {
            var info = new GridHitInfo { HitPoint = point, View = this, RowHandle = GridControl.InvalidRowHandle };
            if (table == null)
                return info;
            var hit = table.HitTest(point.X, point.Y);
            info.Column = hit.ColumnIndex >= 0 && columnsByIndex.TryGetValue(hit.ColumnIndex, out var column) ? column : null;
            switch (hit.Type)
            {
                case DataGridViewHitTestType.Cell:
                    info.RowHandle = hit.RowIndex;
                    info.HitTest = GridHitTest.RowCell;
                    break;
                case DataGridViewHitTestType.RowHeader:
                    info.RowHandle = hit.RowIndex;
                    info.HitTest = GridHitTest.RowIndicator;
                    break;
                case DataGridViewHitTestType.ColumnHeader:
                    info.HitTest = GridHitTest.Column;
                    break;
                case DataGridViewHitTestType.TopLeftHeader:
                    info.HitTest = GridHitTest.ColumnPanel;
                    break;
                default:
                    info.HitTest = GridHitTest.EmptyRow;
                    break;
            }
            return info;
        }

        public Rectangle GetRowCellBounds(int rowHandle, GridColumn column) => GetCellBounds(rowHandle, column);

        protected override Rectangle GetCellBounds(int rowHandle, GridColumn column)
        {
            if (table == null || rowHandle < 0 || rowHandle >= table.RowCount)
                return Rectangle.Empty;
            foreach (var pair in columnsByIndex)
                if (pair.Value == column)
                    return table.GetCellDisplayRectangle(pair.Key, rowHandle, false);
            return Rectangle.Empty;
        }

        /// <summary>The text of a column's header.</summary>
        internal virtual string GetHeaderText(GridColumn column) => column.Caption;

        protected override Control CreateViewControl()
        {
            table = new DataGridView
            {
                VirtualMode = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoGenerateColumns = false,
                ReadOnly = false,
                RowHeadersWidth = 24,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                EditMode = DataGridViewEditMode.EditProgrammatically,
                BackgroundColor = SystemColors.Window,
                BorderStyle = System.Windows.Forms.BorderStyle.None
            };
            table.CellValueNeeded += OnCellValueNeeded;
            table.CellPainting += OnCellPainting;
            table.CellFormatting += OnCellFormatting;
            table.CurrentCellChanged += OnCurrentCellChanged;
            table.SelectionChanged += OnTableSelectionChanged;
            table.CellContentClick += OnCellContentClick;
            table.CellDoubleClick += (sender, e) =>
            {
                if (e.RowIndex >= 0 && (OptionsBehavior.EditorShowMode == EditorShowMode.Default || OptionsBehavior.EditorShowMode == EditorShowMode.DoubleClick))
                    ShowEditor();
            };
            table.CellClick += (sender, e) =>
            {
                if (e.RowIndex >= 0)
                    RowClick?.Invoke(this, EventArgs.Empty);
                if (e.RowIndex >= 0 && (OptionsBehavior.EditorShowMode == EditorShowMode.Click || OptionsBehavior.EditorShowMode == EditorShowMode.MouseUp || OptionsBehavior.EditorShowMode == EditorShowMode.MouseDown))
                    ShowEditor();
            };
            table.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.F2)
                {
                    ShowEditor();
                    e.Handled = true;
                }
                else if (e.Control && e.KeyCode == Keys.C)
                {
                    CopyToClipboard();
                    e.Handled = true;
                }
            };
            table.ColumnHeaderMouseClick += OnColumnHeaderMouseClick;
            table.ColumnWidthChanged += (sender, e) =>
            {
                if (columnsByIndex.TryGetValue(e.Column.Index, out var column) && !syncing)
                    column.Width = e.Column.Width;
                ColumnWidthChanged?.Invoke(this, EventArgs.Empty);
            };
            table.MouseUp += OnTableMouseUp;
            table.Scroll += (sender, e) => CloseEditor();
            return table;
        }

        protected override void UpdateViewControlCore()
        {
            syncing = true;
            try
            {
                var visible = VisibleColumns;
                var same = visible.Count == columnsByIndex.Count && visible.Select((column, index) => columnsByIndex.TryGetValue(index, out var known) && known == column).All(x => x);
                if (!same)
                {
                    table.Columns.Clear();
                    columnsByIndex.Clear();
                    foreach (var column in visible)
                    {
                        DataGridViewColumn tableColumn;
                        var isCheck = column.RealColumnEdit is RepositoryItemCheckEdit;
                        if (isCheck)
                            tableColumn = new DataGridViewCheckBoxColumn { ThreeState = false };
                        else if (column.RealColumnEdit is RepositoryItemProgressBar)
                            tableColumn = new DataGridViewTextBoxColumn();
                        else
                            tableColumn = new DataGridViewTextBoxColumn();
                        tableColumn.HeaderText = GetHeaderText(column);
                        tableColumn.Name = string.IsNullOrEmpty(column.Name) ? column.FieldName : column.Name;
                        tableColumn.Width = Math.Max(column.MinWidth, column.Width);
                        tableColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
                        tableColumn.ReadOnly = true;
                        tableColumn.Resizable = column.OptionsColumn.FixedWidth ? DataGridViewTriState.False : DataGridViewTriState.True;
                        tableColumn.AutoSizeMode = OptionsView.ColumnAutoWidth && !column.OptionsColumn.FixedWidth ? DataGridViewAutoSizeColumnMode.Fill : DataGridViewAutoSizeColumnMode.None;
                        tableColumn.FillWeight = Math.Max(1, column.Width);
                        columnsByIndex[table.Columns.Add(tableColumn)] = column;
                    }
                }
                else
                {
                    foreach (var pair in columnsByIndex)
                    {
                        table.Columns[pair.Key].HeaderText = GetHeaderText(pair.Value);
                        table.Columns[pair.Key].HeaderCell.SortGlyphDirection = pair.Value.SortOrder == Data.ColumnSortOrder.Ascending ? SortOrder.Ascending : pair.Value.SortOrder == Data.ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
                    }
                }
                table.ColumnHeadersVisible = OptionsView.ShowColumnHeaders;
                table.RowHeadersVisible = OptionsView.ShowIndicator;
                table.CellBorderStyle = OptionsView.ShowVerticalLines == DefaultBoolean.False ? (OptionsView.ShowHorizontalLines == DefaultBoolean.False ? DataGridViewCellBorderStyle.None : DataGridViewCellBorderStyle.SingleHorizontal) : OptionsView.ShowHorizontalLines == DefaultBoolean.False ? DataGridViewCellBorderStyle.SingleVertical : DataGridViewCellBorderStyle.Single;
                table.MultiSelect = OptionsSelection.MultiSelect;
                if (RowHeight > 0)
                    table.RowTemplate.Height = RowHeight;
                table.RowCount = 0;
                // A DataGridView holds no rows without columns; the rows show once the view has columns.
                table.RowCount = table.Columns.Count > 0 ? RowCount : 0;
                if (IsDataRow(FocusedRowHandle) && table.Columns.Count > 0)
                {
                    var columnIndex = FocusedColumn != null ? columnsByIndex.FirstOrDefault(p => p.Value == FocusedColumn).Key : 0;
                    table.CurrentCell = table[Math.Max(0, columnIndex), FocusedRowHandle];
                }
                else if (table.CurrentCell != null && table.RowCount == 0)
                    table.CurrentCell = null;
                SyncSelectionToControl();
            }
            finally
            {
                syncing = false;
            }
            table.Invalidate();
        }

        protected override void OnFocusedRowHandleChanged()
        {
            if (table == null || syncing || !IsDataRow(FocusedRowHandle) || FocusedRowHandle >= table.RowCount || table.Columns.Count == 0)
                return;
            syncing = true;
            try
            {
                var columnIndex = FocusedColumn != null ? columnsByIndex.FirstOrDefault(p => p.Value == FocusedColumn).Key : table.CurrentCell?.ColumnIndex ?? 0;
                table.CurrentCell = table[Math.Max(0, columnIndex), FocusedRowHandle];
                if (!OptionsSelection.MultiSelect)
                {
                    table.ClearSelection();
                    table.Rows[FocusedRowHandle].Selected = true;
                }
            }
            finally
            {
                syncing = false;
            }
        }

        protected override void SyncSelectionToControl()
        {
            if (table == null || !OptionsSelection.MultiSelect)
                return;
            var wasSyncing = syncing;
            syncing = true;
            try
            {
                foreach (DataGridViewRow row in table.Rows)
                    row.Selected = IsRowSelected(row.Index);
            }
            finally
            {
                syncing = wasSyncing;
            }
        }

        protected override void InvalidateRow(int rowHandle)
        {
            if (table != null && rowHandle >= 0 && rowHandle < table.RowCount)
                table.InvalidateRow(rowHandle);
            else
                table?.Invalidate();
        }

        private void OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (!columnsByIndex.TryGetValue(e.ColumnIndex, out var column))
                return;
            if (table.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn)
            {
                var value = GetRowCellValue(e.RowIndex, column);
                var edit = column.RealColumnEdit as RepositoryItemCheckEdit;
                e.Value = edit != null ? Equals(value, edit.ValueChecked) || value is bool b && b : value is bool flag && flag;
            }
            else
                e.Value = GetRowCellDisplayText(e.RowIndex, column);
        }

        private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || !columnsByIndex.TryGetValue(e.ColumnIndex, out var column))
                return;
            var appearance = new AppearanceObject();
            appearance.Assign(column.AppearanceCell);
            RowStyle?.Invoke(this, new RowStyleEventArgs(e.RowIndex, appearance));
            RowCellStyle?.Invoke(this, new RowCellStyleEventArgs(e.RowIndex, column, appearance));
            if (appearance.Options.UseBackColor && !appearance.BackColor.IsEmpty)
                e.CellStyle.BackColor = appearance.BackColor;
            if (appearance.Options.UseForeColor && !appearance.ForeColor.IsEmpty)
                e.CellStyle.ForeColor = appearance.ForeColor;
            if (appearance.Options.UseFont)
                e.CellStyle.Font = appearance.Font;
            if (appearance.Options.UseTextOptions && appearance.TextOptions.HAlignment != HorzAlignment.Default)
                e.CellStyle.Alignment = appearance.TextOptions.HAlignment == HorzAlignment.Center ? DataGridViewContentAlignment.MiddleCenter : appearance.TextOptions.HAlignment == HorzAlignment.Far ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;
        }

        private void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (CustomDrawCell == null || e.RowIndex < 0 || !columnsByIndex.TryGetValue(e.ColumnIndex, out var column))
                return;
            var appearance = new AppearanceObject();
            appearance.BackColor = (e.State & DataGridViewElementStates.Selected) != 0 ? e.CellStyle.SelectionBackColor : e.CellStyle.BackColor;
            appearance.ForeColor = (e.State & DataGridViewElementStates.Selected) != 0 ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor;
            appearance.Font = e.CellStyle.Font;
            var args = new RowCellCustomDrawEventArgs(new GraphicsCache(e.Graphics), e.CellBounds, appearance, e.RowIndex, column, GetRowCellValue(e.RowIndex, column), Convert.ToString(e.FormattedValue));
            CustomDrawCell(this, args);
            if (args.Handled)
            {
                using (var pen = new Pen(table.GridColor))
                    e.Graphics.DrawRectangle(pen, e.CellBounds.Left - 1, e.CellBounds.Top - 1, e.CellBounds.Width, e.CellBounds.Height);
                e.Handled = true;
            }
        }

        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            if (syncing || table.CurrentCell == null)
                return;
            if (columnsByIndex.TryGetValue(table.CurrentCell.ColumnIndex, out var column))
                SetFocusedColumnFromControl(column);
            RaiseFocusedRowChangedFromControl(table.CurrentCell.RowIndex);
        }

        private void OnTableSelectionChanged(object sender, EventArgs e)
        {
            if (syncing)
                return;
            SetSelectionFromControl(table.SelectedRows.Cast<DataGridViewRow>().Select(row => row.Index));
        }

        private void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || !(table.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) || !columnsByIndex.TryGetValue(e.ColumnIndex, out var column))
                return;
            if (!OptionsBehavior.Editable || OptionsBehavior.ReadOnly || column.OptionsColumn.ReadOnly || !column.OptionsColumn.AllowEdit)
                return;
            var edit = column.RealColumnEdit as RepositoryItemCheckEdit ?? new RepositoryItemCheckEdit();
            var current = GetRowCellValue(e.RowIndex, column);
            var isChecked = Equals(current, edit.ValueChecked) || current is bool b && b;
            SetRowCellValue(e.RowIndex, column, isChecked ? edit.ValueUnchecked : edit.ValueChecked);
        }

        private void OnColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !OptionsCustomization.AllowSort || !columnsByIndex.TryGetValue(e.ColumnIndex, out var column) || !column.OptionsColumn.AllowSort)
                return;
            var order = column.SortOrder == Data.ColumnSortOrder.Ascending ? Data.ColumnSortOrder.Descending : Data.ColumnSortOrder.Ascending;
            BeginUpdate();
            foreach (var other in Columns)
                if (other != column)
                    other.SortOrder = Data.ColumnSortOrder.None;
            column.SortIndex = 0;
            column.SortOrder = order;
            EndUpdate();
        }

        private void OnTableMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            var hit = CalcGridHitInfo(e.Location);
            if (hit.InRow && !IsRowSelected(hit.RowHandle))
                FocusedRowHandle = hit.RowHandle;
            var menuType = hit.InColumnPanel || hit.HitTest == GridHitTest.Column ? GridMenuType.Column : hit.InRow ? GridMenuType.Row : GridMenuType.User;
            var menu = new GridViewMenu(this);
            var args = new PopupMenuShowingEventArgs(menuType, menu, hit, e.Location, true);
            PopupMenuShowing?.Invoke(this, args);
            if (args.Allow && args.Menu != null && args.Menu.Items.Count > 0)
                args.Menu.ShowPopup(table, e.Location);
        }
    }
}
