// Stand-in for DevExpress XtraGrid.Views.Base: BaseView and ColumnView, a view of a grid's data source (the rows in
// view order that the find text and the filter criteria leave, their column values and display text, focus,
// selection, sorting and the in-place editor). Each kind of view shows the rows through a WinForms control of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView : Component, ISupportInitialize
    {
        private int updateCount;

        public event EventHandler DataSourceChanged;
        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseMove;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event KeyPressEventHandler KeyPress;
        public event EventHandler GotFocus;
        public event EventHandler LostFocus;
        public event EventHandler Layout;

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        private GridControl gridControl;

        /// <summary>The grid the view belongs to; setting it registers the view with that grid.</summary>
        public GridControl GridControl
        {
            get => gridControl;
            set
            {
                gridControl = value;
                if (value != null && !value.ViewCollection.Contains(this))
                    value.ViewCollection.Add(this);
            }
        }
        public string ViewCaption { get; set; } = string.Empty;
        public AppearanceObject Appearance => AppearanceEmpty;
        public AppearanceObject AppearanceEmpty { get; } = new AppearanceObject();
        public DevExpress.XtraEditors.Controls.BorderStyles BorderStyle { get; set; }
        public bool IsDisposing { get; private set; }
        public bool IsLoading => false;
        public bool IsFocusedView => GridControl?.FocusedView == this;
        public int SourceRowHandle { get; set; } = int.MinValue;
        public DefaultBoolean DetailTabHeaderLocation { get; set; }

        protected bool IsUpdating => updateCount > 0;

        /// <summary>The WinForms control that shows this view inside its grid.</summary>
        internal Control ViewControl { get; private set; }

        public virtual void BeginUpdate() => updateCount++;

        public virtual void EndUpdate()
        {
            if (updateCount > 0 && --updateCount == 0)
                RefreshData();
        }

        public void BeginDataUpdate() => BeginUpdate();

        public void EndDataUpdate() => EndUpdate();

        public void BeginInit() => updateCount++;

        public void EndInit() => EndUpdate();

        public virtual void RefreshData() => UpdateViewControl();

        public void LayoutChanged() => UpdateViewControl();

        public void Invalidate() => ViewControl?.Invalidate();

        public void Focus() => ViewControl?.Focus();

        public virtual object DataSource => GridControl?.DataSourceList;

        internal void Attach(GridControl grid)
        {
            GridControl = grid;
            if (ViewControl == null)
            {
                ViewControl = CreateViewControl();
                ViewControl.Dock = DockStyle.Fill;
                ViewControl.Click += (sender, e) => Click?.Invoke(this, e);
                ViewControl.DoubleClick += (sender, e) => DoubleClick?.Invoke(this, e);
                ViewControl.MouseDown += (sender, e) => MouseDown?.Invoke(this, e);
                ViewControl.MouseUp += (sender, e) => MouseUp?.Invoke(this, e);
                ViewControl.MouseMove += (sender, e) => MouseMove?.Invoke(this, e);
                ViewControl.KeyDown += (sender, e) => KeyDown?.Invoke(this, e);
                ViewControl.KeyUp += (sender, e) => KeyUp?.Invoke(this, e);
                ViewControl.KeyPress += (sender, e) => KeyPress?.Invoke(this, e);
                ViewControl.GotFocus += (sender, e) => GotFocus?.Invoke(this, e);
                ViewControl.LostFocus += (sender, e) => LostFocus?.Invoke(this, e);
                ViewControl.Layout += (sender, e) => Layout?.Invoke(this, EventArgs.Empty);
            }
            OnDataSourceChanged();
        }

        internal void OnDataSourceChanged()
        {
            OnDataSourceChangedCore();
            DataSourceChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDataSourceChangedCore() => RefreshData();

        protected abstract Control CreateViewControl();

        protected void UpdateViewControl()
        {
            if (!IsUpdating && ViewControl != null)
                UpdateViewControlCore();
        }

        protected abstract void UpdateViewControlCore();

        public BaseHitInfo CalcHitInfo(Point point) => CalcHitInfoCore(point);

        public BaseHitInfo CalcHitInfo(int x, int y) => CalcHitInfoCore(new Point(x, y));

        protected internal virtual BaseHitInfo CalcHitInfoCore(Point point) => new BaseHitInfo { HitPoint = point, View = this };

        /// <summary>Closes the in-place editor, if the view has one.</summary>
        public virtual void CloseEditor() { }

        public virtual bool PostEditor() => true;

        public virtual void UpdateCurrentRow() { }

        protected override void Dispose(bool disposing)
        {
            IsDisposing = true;
            if (disposing)
                ViewControl?.Dispose();
            base.Dispose(disposing);
        }
    }

    public class BaseHitInfo
    {
        public Point HitPoint { get; internal set; }
        public BaseView View { get; internal set; }
        public virtual bool IsValid => true;
    }

    public class ColumnViewOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        public bool ReadOnly { get; set; }
        public EditorShowMode EditorShowMode { get; set; }
        public bool AutoExpandAllGroups { get; set; }
        public bool CopyToClipboardWithFieldValues { get; set; }
        public bool AllowIncrementalSearch { get; set; }
        public bool AutoPopulateColumns { get; set; } = true;
        public bool AutoSelectAllInEditor { get; set; } = true;
        public bool ImmediateUpdateRowPosition { get; set; } = true;
        public bool FocusLeaveOnTab { get; set; }
        public bool AllowAddRows2 { get; set; }
        public DefaultBoolean AllowAddRows { get; set; }
        public DefaultBoolean AllowDeleteRows { get; set; }
        public bool AutoScrollItemOnMouseClick { get; set; }
        public bool AllowPartialGroups { get; set; }
        public bool KeepFocusedRowOnUpdate { get; set; } = true;
    }

    public class ColumnViewOptionsSelection
    {
        public bool MultiSelect { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool EnableAppearanceHideSelection { get; set; } = true;
        public bool InvertSelection { get; set; }
    }

    public class ColumnViewOptionsFind
    {
        public bool AlwaysVisible { get; set; }
        public bool ShowFindButton { get; set; } = true;
        public bool ShowCloseButton { get; set; } = true;
        public bool ShowClearButton { get; set; } = true;
        public string FindNullPrompt { get; set; } = string.Empty;
        public int FindDelay { get; set; } = 1000;
        public DefaultBoolean HighlightFindResults { get; set; }
        public FindMode FindMode { get; set; }
        public string FindFilterColumns { get; set; } = "*";
    }

    public enum FindMode { Default, Always, FindClick }

    public class ColumnViewOptionsFilter
    {
        public bool AllowFilterEditor { get; set; } = true;
        public bool AllowColumnMRUFilterList { get; set; } = true;
        public bool AllowMRUFilterList { get; set; } = true;
    }

    public abstract class ColumnView : BaseView
    {
        private readonly List<int> rows = new List<int>();
        private readonly HashSet<int> selected = new HashSet<int>();
        private IList list;
        private PropertyDescriptorCollection properties;
        private int focusedRowHandle = GridControl.InvalidRowHandle;
        private GridColumn focusedColumn;
        private BaseEdit activeEditor;
        private GridColumn editingColumn;
        private int editingRowHandle;
        private string findText = string.Empty;
        private string activeFilterString = string.Empty;
        private CriteriaOperator activeFilter;

        protected ColumnView()
        {
            Columns = new GridColumnCollection(this);
        }

        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event FocusedColumnChangedEventHandler FocusedColumnChanged;
        public event CellValueChangedEventHandler CellValueChanged;
        public event CellValueChangedEventHandler CellValueChanging;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event CustomColumnSortEventHandler CustomColumnSort;
        public event DevExpress.Data.SelectionChangedEventHandler SelectionChanged;
        public event CancelEventHandler ShowingEditor;
        public event EventHandler ShownEditor;
        public event EventHandler HiddenEditor;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;
        public event EventHandler RowCountChanged;
        public event EventHandler ColumnFilterChanged;
        public event CustomRowCellEditEventHandler CustomRowCellEdit;
        public event EventHandler StartSorting;
        public event EventHandler EndSorting;

        public GridColumnCollection Columns { get; }
        public ColumnViewOptionsBehavior OptionsBehavior { get; } = new ColumnViewOptionsBehavior();
        public ColumnViewOptionsFind OptionsFind { get; } = new ColumnViewOptionsFind();
        public ColumnViewOptionsFilter OptionsFilter { get; } = new ColumnViewOptionsFilter();
        /// <summary>The filter criteria: the view shows the rows that meet them.</summary>
        public string ActiveFilterString
        {
            get => activeFilterString;
            set
            {
                if ((value ?? string.Empty) == activeFilterString)
                    return;
                activeFilterString = value ?? string.Empty;
                activeFilter = CriteriaOperator.Parse(activeFilterString);
                RefreshData();
                ColumnFilterChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ActiveFilterEnabled { get; set; } = true;
        public BaseEdit ActiveEditor => activeEditor;
        public object EditingValue { get => activeEditor?.EditValue; set { if (activeEditor != null) activeEditor.EditValue = value; } }
        public bool IsEditing => activeEditor != null;
        public int RowCount => rows.Count;
        public int DataRowCount => rows.Count;
        public int SelectedRowsCount => selected.Count;
        public string FindFilterText => findText;
        public GridColumn[] SortedColumns => Columns.Where(c => c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex).ToArray();

        /// <summary>The visible columns, left to right.</summary>
        public IList<GridColumn> VisibleColumns => Columns.Where(c => c.Visible && c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex).ToList();

        public override object DataSource => list;

        public virtual int FocusedRowHandle
        {
            get => focusedRowHandle;
            set
            {
                if (value != GridControl.InvalidRowHandle && rows.Count > 0)
                    value = Math.Max(0, Math.Min(rows.Count - 1, value));
                else if (rows.Count == 0)
                    value = GridControl.InvalidRowHandle;
                if (focusedRowHandle == value)
                    return;
                CloseEditor();
                var previous = focusedRowHandle;
                focusedRowHandle = value;
                OnFocusedRowHandleChanged();
                FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, value));
            }
        }

        public GridColumn FocusedColumn
        {
            get => focusedColumn;
            set
            {
                if (focusedColumn == value)
                    return;
                var previous = focusedColumn;
                focusedColumn = value;
                OnFocusedRowHandleChanged();
                FocusedColumnChanged?.Invoke(this, new FocusedColumnChangedEventArgs(previous, value));
            }
        }

        public object FocusedValue => GetRowCellValue(FocusedRowHandle, FocusedColumn);

        protected virtual void OnFocusedRowHandleChanged() { }

        internal virtual GridColumn CreateColumn() => new GridColumn();

        public bool IsDataRow(int rowHandle) => rowHandle >= 0 && rowHandle < rows.Count;

        public bool IsGroupRow(int rowHandle) => false;

        public bool IsValidRowHandle(int rowHandle) => IsDataRow(rowHandle);

        public bool IsNewItemRow(int rowHandle) => rowHandle == GridControl.NewItemRowHandle;

        public int GetDataSourceRowIndex(int rowHandle) => IsDataRow(rowHandle) ? rows[rowHandle] : -1;

        public int GetRowHandle(int dataSourceIndex) => rows.IndexOf(dataSourceIndex) is int index && index >= 0 ? index : GridControl.InvalidRowHandle;

        public int GetVisibleIndex(int rowHandle) => IsDataRow(rowHandle) ? rowHandle : -1;

        public int GetVisibleRowHandle(int visibleIndex) => IsDataRow(visibleIndex) ? visibleIndex : GridControl.InvalidRowHandle;

        public int GetNextVisibleRow(int visibleIndex) => visibleIndex + 1 < rows.Count ? visibleIndex + 1 : -1;

        public int GetPrevVisibleRow(int visibleIndex) => visibleIndex - 1;

        public object GetRow(int rowHandle) => IsDataRow(rowHandle) && rows[rowHandle] < list.Count ? list[rows[rowHandle]] : null;

        public object GetFocusedRow() => GetRow(FocusedRowHandle);

        public System.Data.DataRow GetDataRow(int rowHandle) => (GetRow(rowHandle) as System.Data.DataRowView)?.Row;

        public System.Data.DataRow GetFocusedDataRow() => GetDataRow(FocusedRowHandle);

        public object GetRowCellValue(int rowHandle, string fieldName) => GetRowCellValue(rowHandle, Columns.ColumnByFieldName(fieldName), fieldName);

        public object GetRowCellValue(int rowHandle, GridColumn column) => column == null ? null : GetRowCellValue(rowHandle, column, column.FieldName);

        private object GetRowCellValue(int rowHandle, GridColumn column, string fieldName)
        {
            var row = GetRow(rowHandle);
            var property = FindProperty(fieldName);
            if (row == null || property == null)
                return null;
            try
            {
                return property.GetValue(row);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object GetFocusedRowCellValue(string fieldName) => GetRowCellValue(FocusedRowHandle, fieldName);

        public object GetFocusedRowCellValue(GridColumn column) => GetRowCellValue(FocusedRowHandle, column);

        public object GetListSourceRowCellValue(int listSourceRowIndex, string fieldName)
        {
            var property = FindProperty(fieldName);
            return property == null || list == null || listSourceRowIndex < 0 || listSourceRowIndex >= list.Count ? null : property.GetValue(list[listSourceRowIndex]);
        }

        public void SetRowCellValue(int rowHandle, string fieldName, object value) => SetRowCellValue(rowHandle, Columns.ColumnByFieldName(fieldName), value);

        /// <summary>Writes a value into the row's field (converted to the field's type) and raises CellValueChanged.</summary>
        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            var row = GetRow(rowHandle);
            var property = column == null ? null : FindProperty(column.FieldName);
            if (row == null || property == null || property.IsReadOnly)
                return;
            var converted = ConvertTo(value, property.PropertyType);
            CellValueChanging?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, converted));
            property.SetValue(row, converted);
            (row as IEditableObject)?.EndEdit();
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, converted));
            InvalidateRow(rowHandle);
        }

        public void SetFocusedRowCellValue(string fieldName, object value) => SetRowCellValue(FocusedRowHandle, fieldName, value);

        public void SetFocusedRowCellValue(GridColumn column, object value) => SetRowCellValue(FocusedRowHandle, column, value);

        public void SetFocusedValue(object value) => SetRowCellValue(FocusedRowHandle, FocusedColumn, value);

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
                return value;
            try
            {
                if (target.IsEnum)
                    return value is string text ? Enum.Parse(target, text) : Enum.ToObject(target, value);
                var converter = TypeDescriptor.GetConverter(target);
                if (value is string s && converter.CanConvertFrom(typeof(string)))
                    return converter.ConvertFromString(null, CultureInfo.CurrentCulture, s);
                return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return value;
            }
        }

        public string GetRowCellDisplayText(int rowHandle, string fieldName) => GetRowCellDisplayText(rowHandle, Columns.ColumnByFieldName(fieldName));

        /// <summary>The text a cell shows: the editor's or column's format of the value, then CustomColumnDisplayText.</summary>
        public string GetRowCellDisplayText(int rowHandle, GridColumn column)
        {
            if (column == null)
                return string.Empty;
            var value = GetRowCellValue(rowHandle, column);
            string text;
            var edit = GetRowCellRepositoryItem(rowHandle, column);
            if (edit != null && !(edit is RepositoryItemTextEdit && edit.GetType() == typeof(RepositoryItemTextEdit)))
                text = edit.GetDisplayText(column.DisplayFormat.FormatType != FormatType.None ? column.DisplayFormat : edit.DisplayFormat, value);
            else
                text = column.DisplayFormat.GetDisplayText(value);
            if (CustomColumnDisplayText != null)
            {
                var args = new CustomColumnDisplayTextEventArgs(column, value, text, GetDataSourceRowIndex(rowHandle), int.MinValue);
                CustomColumnDisplayText(this, args);
                text = args.DisplayText;
            }
            return text ?? string.Empty;
        }

        public string GetFocusedDisplayText() => GetRowCellDisplayText(FocusedRowHandle, FocusedColumn);

        public string GetFocusedRowCellDisplayText(GridColumn column) => GetRowCellDisplayText(FocusedRowHandle, column);

        public string GetFocusedRowCellDisplayText(string fieldName) => GetRowCellDisplayText(FocusedRowHandle, fieldName);

        public RepositoryItem GetRowCellRepositoryItem(int rowHandle, GridColumn column)
        {
            var item = column.RealColumnEdit;
            if (CustomRowCellEdit != null)
            {
                var args = new CustomRowCellEditEventArgs(rowHandle, column, item);
                CustomRowCellEdit(this, args);
                item = args.RepositoryItem;
            }
            return item;
        }

        /// <summary>The editor a column without ColumnEdit gets, by the field's type.</summary>
        internal RepositoryItem GetDefaultEditor(GridColumn column)
        {
            var type = FindProperty(column.FieldName)?.PropertyType;
            type = type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool))
                return new RepositoryItemCheckEdit();
            if (type == typeof(DateTime))
                return new RepositoryItemDateEdit();
            if (type != null && type.IsEnum)
            {
                var combo = new RepositoryItemImageComboBox();
                combo.Items.AddEnum(type);
                return combo;
            }
            return null;
        }

        internal PropertyDescriptor FindProperty(string fieldName)
        {
            if (properties == null || string.IsNullOrEmpty(fieldName))
                return null;
            return properties.Find(fieldName, false);
        }

        internal Type GetFieldType(GridColumn column) => FindProperty(column.FieldName)?.PropertyType;

        /// <summary>Adds a column for each field of the data source that has none.</summary>
        public void PopulateColumns()
        {
            if (properties == null)
                return;
            BeginUpdate();
            foreach (PropertyDescriptor property in properties)
            {
                if (Columns.ColumnByFieldName(property.Name) != null || !property.IsBrowsable)
                    continue;
                var column = CreateColumn();
                column.FieldName = property.Name;
                column.Name = "col" + property.Name;
                column.Caption = property.DisplayName;
                column.Visible = true;
                Columns.Add(column);
            }
            EndUpdate();
        }

        public void PopulateColumns(object dataSource)
        {
            SetList(dataSource);
            PopulateColumns();
        }

        public GridColumn GetVisibleColumn(int visibleIndex)
        {
            var visible = VisibleColumns;
            return visibleIndex >= 0 && visibleIndex < visible.Count ? visible[visibleIndex] : null;
        }

        protected override void OnDataSourceChangedCore()
        {
            SetList(GridControl?.DataSourceList);
            if (Columns.Count == 0 && OptionsBehavior.AutoPopulateColumns)
                PopulateColumns();
            RefreshData();
        }

        private void SetList(object source)
        {
            if (list is IBindingList oldBinding)
                oldBinding.ListChanged -= OnListChanged;
            list = source as IList ?? (source == null ? null : ListBindingHelper.GetList(source) as IList) ?? new ArrayList();
            properties = source is ITypedList typed ? typed.GetItemProperties(null) : ListBindingHelper.GetListItemProperties(list);
            if (list is IBindingList binding)
                binding.ListChanged += OnListChanged;
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.PropertyDescriptorAdded || e.ListChangedType == ListChangedType.PropertyDescriptorDeleted || e.ListChangedType == ListChangedType.PropertyDescriptorChanged)
                properties = list is ITypedList typed ? typed.GetItemProperties(null) : ListBindingHelper.GetListItemProperties(list);
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                InvalidateRow(GetRowHandle(e.NewIndex));
                return;
            }
            if (ViewControl != null && ViewControl.InvokeRequired)
                ViewControl.BeginInvoke(new Action(RefreshData));
            else
                RefreshData();
        }

        /// <summary>Reads the rows anew from the list, filters them by the find text and the filter criteria and sorts them.</summary>
        public override void RefreshData()
        {
            if (IsUpdating)
                return;
            var focusedRow = GetRow(focusedRowHandle);
            var countBefore = rows.Count;
            rows.Clear();
            if (list != null)
                for (int i = 0; i < list.Count; i++)
                    if (MatchesFind(i) && (ReferenceEquals(activeFilter, null) || !ActiveFilterEnabled || Equals(CriteriaEvaluator.Evaluate(activeFilter, list[i]), true)))
                        rows.Add(i);
            Sort();
            selected.RemoveWhere(handle => handle >= rows.Count);
            if (rows.Count == 0)
                focusedRowHandle = GridControl.InvalidRowHandle;
            else
            {
                var index = focusedRow == null || list == null ? -1 : list.IndexOf(focusedRow);
                var handle = index >= 0 ? rows.IndexOf(index) : -1;
                focusedRowHandle = handle >= 0 ? handle : Math.Max(0, Math.Min(focusedRowHandle, rows.Count - 1));
            }
            UpdateViewControl();
            if (countBefore != rows.Count)
                RowCountChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool MatchesFind(int listIndex)
        {
            if (string.IsNullOrEmpty(findText))
                return true;
            foreach (var column in VisibleColumns)
            {
                var property = FindProperty(column.FieldName);
                var value = property?.GetValue(list[listIndex]);
                if (value != null && Convert.ToString(value, CultureInfo.CurrentCulture).IndexOf(findText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>The columns and orders of the last sort, which the sort events announce when they change.</summary>
        private string appliedSort = string.Empty;

        private void Sort()
        {
            var sortColumns = Columns.Where(c => c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex).ToList();
            var sort = string.Join(";", sortColumns.Select(c => c.FieldName + " " + c.SortOrder));
            var sortChanged = sort != appliedSort;
            appliedSort = sort;
            if (sortColumns.Count == 0)
                return;
            if (sortChanged)
                StartSorting?.Invoke(this, EventArgs.Empty);
            var values = sortColumns.Select(c => FindProperty(c.FieldName)).ToList();
            rows.Sort((a, b) =>
            {
                for (int i = 0; i < sortColumns.Count; i++)
                {
                    var column = sortColumns[i];
                    var value1 = values[i]?.GetValue(list[a]);
                    var value2 = values[i]?.GetValue(list[b]);
                    int result;
                    var handled = false;
                    result = 0;
                    if (column.SortMode == ColumnSortMode.Custom && CustomColumnSort != null)
                    {
                        var args = new CustomColumnSortEventArgs(column, value1, value2, a, b, column.SortOrder) { RowObject1 = list[a], RowObject2 = list[b] };
                        CustomColumnSort(this, args);
                        handled = args.Handled;
                        result = args.Result;
                    }
                    if (!handled)
                        result = Comparer.Default.Compare(value1 is IComparable ? value1 : value1?.ToString(), value2 is IComparable ? value2 : value2?.ToString());
                    if (column.SortOrder == ColumnSortOrder.Descending)
                        result = -result;
                    if (result != 0)
                        return result;
                }
                return a.CompareTo(b);
            });
            if (sortChanged)
                EndSorting?.Invoke(this, EventArgs.Empty);
        }

        internal void OnSortChanged() => RefreshData();

        internal void OnColumnsChanged() => UpdateViewControl();

        public void ClearSorting()
        {
            foreach (var column in Columns)
                column.SortOrder = ColumnSortOrder.None;
        }

        public void ApplyFindFilter(string text)
        {
            findText = text ?? string.Empty;
            RefreshData();
        }

        public void ClearFindFilter() => ApplyFindFilter(string.Empty);

        public void ClearColumnsFilter() => ActiveFilterString = string.Empty;

        public bool IsRowSelected(int rowHandle) => selected.Contains(rowHandle);

        public int[] GetSelectedRows() => selected.Count > 0 ? selected.OrderBy(h => h).ToArray() : IsDataRow(focusedRowHandle) ? new[] { focusedRowHandle } : new int[0];

        public void SelectRow(int rowHandle)
        {
            if (IsDataRow(rowHandle) && selected.Add(rowHandle))
                OnSelectionChanged(CollectionChangeAction.Add, rowHandle);
        }

        public void UnselectRow(int rowHandle)
        {
            if (selected.Remove(rowHandle))
                OnSelectionChanged(CollectionChangeAction.Remove, rowHandle);
        }

        public void SelectRange(int startRowHandle, int endRowHandle)
        {
            for (int handle = Math.Min(startRowHandle, endRowHandle); handle <= Math.Max(startRowHandle, endRowHandle); handle++)
                if (IsDataRow(handle))
                    selected.Add(handle);
            OnSelectionChanged(CollectionChangeAction.Refresh, int.MinValue);
        }

        public void SelectAll()
        {
            for (int handle = 0; handle < rows.Count; handle++)
                selected.Add(handle);
            OnSelectionChanged(CollectionChangeAction.Refresh, int.MinValue);
        }

        public void ClearSelection()
        {
            if (selected.Count == 0)
                return;
            selected.Clear();
            OnSelectionChanged(CollectionChangeAction.Refresh, int.MinValue);
        }

        public void InvertRowSelection(int rowHandle)
        {
            if (selected.Contains(rowHandle))
                UnselectRow(rowHandle);
            else
                SelectRow(rowHandle);
        }

        /// <summary>Sets the selection as the view control reports it, without raising SelectionChanged twice.</summary>
        internal void SetSelectionFromControl(IEnumerable<int> handles)
        {
            var next = new HashSet<int>(handles.Where(IsDataRow));
            if (next.SetEquals(selected))
                return;
            selected.Clear();
            selected.UnionWith(next);
            SelectionChanged?.Invoke(this, new DevExpress.Data.SelectionChangedEventArgs());
        }

        protected virtual void OnSelectionChanged(CollectionChangeAction action, int rowHandle)
        {
            SyncSelectionToControl();
            SelectionChanged?.Invoke(this, new DevExpress.Data.SelectionChangedEventArgs(action, rowHandle));
        }

        protected virtual void SyncSelectionToControl() { }

        protected virtual void InvalidateRow(int rowHandle) => ViewControl?.Invalidate();

        public void RefreshRow(int rowHandle) => InvalidateRow(rowHandle);

        public void RefreshRowCell(int rowHandle, GridColumn column) => InvalidateRow(rowHandle);

        public override void UpdateCurrentRow() => PostEditor();

        public void FocusInvalidRow() => FocusedRowHandle = GridControl.InvalidRowHandle;

        public void MoveFirst() => FocusedRowHandle = 0;

        public void MoveLast() => FocusedRowHandle = rows.Count - 1;

        public void MoveLastVisible() => MoveLast();

        public void MoveNext() => FocusedRowHandle = focusedRowHandle + 1;

        public void MovePrev() => FocusedRowHandle = focusedRowHandle - 1;

        public virtual void MakeRowVisible(int rowHandle) { }

        public void DeleteRow(int rowHandle)
        {
            var index = GetDataSourceRowIndex(rowHandle);
            if (index >= 0 && list != null && !list.IsFixedSize && !list.IsReadOnly)
            {
                list.RemoveAt(index);
                if (!(list is IBindingList))
                    RefreshData();
            }
        }

        public void DeleteSelectedRows()
        {
            foreach (var index in GetSelectedRows().Select(GetDataSourceRowIndex).Where(i => i >= 0).OrderByDescending(i => i).ToList())
                if (list != null && !list.IsFixedSize && !list.IsReadOnly)
                    list.RemoveAt(index);
            selected.Clear();
            RefreshData();
        }

        public void AddNewRow()
        {
            if (list is IBindingList binding && binding.AllowNew)
                binding.AddNew();
        }

        /// <summary>Opens the in-place editor of the focused cell over the cell's bounds.</summary>
        public virtual void ShowEditor()
        {
            var column = FocusedColumn;
            if (activeEditor != null || column == null || !IsDataRow(FocusedRowHandle) || !OptionsBehavior.Editable || OptionsBehavior.ReadOnly || !column.OptionsColumn.AllowEdit)
                return;
            var cancel = new CancelEventArgs();
            ShowingEditor?.Invoke(this, cancel);
            if (cancel.Cancel)
                return;
            var item = GetRowCellRepositoryItem(FocusedRowHandle, column);
            var editor = item?.CreateEditor() ?? new TextEdit();
            if (item != null)
            {
                editor.Properties.Assign(item);
                editor.Properties.Tag = item;
            }
            if (column.OptionsColumn.ReadOnly || FindProperty(column.FieldName)?.IsReadOnly == true)
                editor.Properties.ReadOnly = true;
            editor.EditValue = GetRowCellValue(FocusedRowHandle, column);
            editor.IsModified = false;
            var bounds = GetCellBounds(FocusedRowHandle, column);
            if (bounds.IsEmpty || ViewControl == null)
                return;
            editingColumn = column;
            editingRowHandle = FocusedRowHandle;
            activeEditor = editor;
            editor.Bounds = bounds;
            editor.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    CloseEditor();
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    HideEditor();
                    e.Handled = true;
                }
            };
            editor.Leave += (sender, e) =>
            {
                if (activeEditor == editor)
                    CloseEditor();
            };
            ViewControl.Controls.Add(editor);
            editor.BringToFront();
            editor.Focus();
            ShownEditor?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The bounds, in the view control, of a cell (empty when it is not shown).</summary>
        protected virtual Rectangle GetCellBounds(int rowHandle, GridColumn column) => Rectangle.Empty;

        /// <summary>Writes the editor's value into the cell, once validated.</summary>
        public override bool PostEditor()
        {
            if (activeEditor == null || !activeEditor.IsModified)
                return true;
            var value = activeEditor.EditValue;
            if (ValidatingEditor != null)
            {
                var args = new BaseContainerValidateEditorEventArgs(value);
                ValidatingEditor(this, args);
                if (!args.Valid)
                {
                    if (!string.IsNullOrEmpty(args.ErrorText))
                        MessageBox.Show(args.ErrorText);
                    return false;
                }
                value = args.Value;
            }
            activeEditor.IsModified = false;
            SetRowCellValue(editingRowHandle, editingColumn, value);
            return true;
        }

        public override void CloseEditor()
        {
            if (activeEditor == null)
                return;
            if (PostEditor())
                HideEditor();
        }

        public void HideEditor()
        {
            var editor = activeEditor;
            if (editor == null)
                return;
            activeEditor = null;
            editingColumn = null;
            editor.Parent?.Controls.Remove(editor);
            editor.Dispose();
            ViewControl?.Focus();
            HiddenEditor?.Invoke(this, EventArgs.Empty);
        }

        public bool ValidateEditor() => PostEditor();

        public void CopyToClipboard()
        {
            var text = string.Join(Environment.NewLine, GetSelectedRows().Select(handle => string.Join("\t", VisibleColumns.Select(column => GetRowCellDisplayText(handle, column)))));
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }

        /// <summary>Writes the visible rows and columns as comma-separated text.</summary>
        public void ExportToCsv(string path)
        {
            using (var writer = new System.IO.StreamWriter(path))
            {
                writer.WriteLine(string.Join(",", VisibleColumns.Select(column => Quote(column.Caption))));
                for (int handle = 0; handle < RowCount; handle++)
                    writer.WriteLine(string.Join(",", VisibleColumns.Select(column => Quote(GetRowCellDisplayText(handle, column)))));
            }
        }

        public void ExportToText(string path) => ExportToCsv(path);

        public void ExportToXlsx(string path) => ViewExporter.WriteXlsx(this, path);

        public void ExportToDocx(string path) => ViewExporter.WriteDocx(this, path);

        public void ExportToHtml(string path) => ViewExporter.WriteHtml(this, path);

        public void ExportToPdf(string path) => ViewExporter.WritePdf(this, path);

        private static string Quote(string text) => text.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;

        protected void RaiseFocusedRowChangedFromControl(int handle)
        {
            if (handle == focusedRowHandle)
                return;
            CloseEditor();
            var previous = focusedRowHandle;
            focusedRowHandle = handle;
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, handle));
        }

        protected void SetFocusedColumnFromControl(GridColumn column)
        {
            if (focusedColumn == column)
                return;
            var previous = focusedColumn;
            focusedColumn = column;
            FocusedColumnChanged?.Invoke(this, new FocusedColumnChangedEventArgs(previous, column));
        }
    }

    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);
}
