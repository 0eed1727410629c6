// Stand-in for DevExpress XtraGrid.Columns: GridColumn (a field of the data shown as a column, with its caption,
// editor, format and options) and its collection.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool AllowFocus { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public DefaultBoolean AllowSort2 { get; set; }
        public bool AllowMove { get; set; } = true;
        public bool AllowSize { get; set; } = true;
        public bool AllowGroup { get; set; } = true;
        public bool FixedWidth { get; set; }
        public bool ShowCaption { get; set; } = true;
        public bool ShowInCustomizationForm { get; set; } = true;
        public bool AllowShowHide { get; set; } = true;
        public bool TabStop { get; set; } = true;
    }

    public enum FilterPopupMode { Default, List, CheckedList, DateSmart, Date, DateAlt, Excel }

    public class OptionsColumnFilter
    {
        public FilterPopupMode FilterPopupMode { get; set; }
        public bool AllowFilter { get; set; } = true;
        public bool AllowAutoFilter { get; set; } = true;
    }

    public enum FixedStyle { None, Left, Right }

    public class GridColumn : Component
    {
        private string caption;
        private bool visible = true;
        private int visibleIndex = -1;
        private int width = 75;
        private RepositoryItem columnEdit;
        private ColumnSortOrder sortOrder;

        public string Name { get; set; } = string.Empty;
        public string FieldName { get; set; } = string.Empty;
        public object Tag { get; set; }
        public int ImageIndex { get; set; } = -1;
        public int AbsoluteIndex => View?.Columns.IndexOf(this) ?? -1;
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public ColumnSortMode SortMode { get; set; }
        public int SortIndex { get; set; } = -1;
        public int GroupIndex { get; set; } = -1;
        public UnboundColumnType UnboundType { get; set; }
        public string UnboundExpression { get; set; }
        public string ToolTip { get; set; }
        public int MinWidth { get; set; } = 20;
        public int MaxWidth { get; set; }
        public FixedStyle Fixed { get; set; }
        public Type ColumnType { get; internal set; } = typeof(object);
        public ColumnView View { get; internal set; }
        public string CustomizationCaption { get; set; }
        public ImageOptionsColumn ImageOptions { get; } = new ImageOptionsColumn();

        public string Caption
        {
            get => caption ?? FieldName;
            set { caption = value; Changed(); }
        }

        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                if (value && visibleIndex < 0)
                    visibleIndex = View?.Columns.Count ?? 0;
                if (!value)
                    visibleIndex = -1;
                Changed();
            }
        }

        public int VisibleIndex
        {
            get => visible ? visibleIndex : -1;
            set
            {
                visibleIndex = value;
                visible = value >= 0;
                Changed();
            }
        }

        public int Width
        {
            get => width;
            set { width = value; Changed(); }
        }

        public RepositoryItem ColumnEdit
        {
            get => columnEdit;
            set { columnEdit = value; Changed(); }
        }

        public RepositoryItem RealColumnEdit => columnEdit ?? View?.GetDefaultEditor(this);

        public ColumnSortOrder SortOrder
        {
            get => sortOrder;
            set { sortOrder = value; View?.OnSortChanged(); }
        }

        public void BestFit() { }

        public string GetTextCaption() => Caption;

        private void Changed() => View?.OnColumnsChanged();

        public override string ToString() => Caption;
    }

    public class ImageOptionsColumn
    {
        public System.Drawing.Image Image { get; set; }
        public int ImageIndex { get; set; } = -1;
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly ColumnView view;

        public GridColumnCollection(ColumnView view)
        {
            this.view = view;
        }

        public ColumnView View => view;

        public GridColumn this[string fieldName] => ColumnByFieldName(fieldName);

        public GridColumn AddField(string fieldName)
        {
            var column = view.CreateColumn();
            column.FieldName = fieldName;
            column.Name = "col" + fieldName;
            Add(column);
            return column;
        }

        public GridColumn AddVisible(string fieldName)
        {
            var column = AddField(fieldName);
            column.Visible = true;
            return column;
        }

        public GridColumn AddVisible(string fieldName, string caption)
        {
            var column = AddVisible(fieldName);
            column.Caption = caption;
            return column;
        }

        public void AddRange(GridColumn[] columns)
        {
            foreach (var column in columns)
                Add(column);
        }

        public GridColumn ColumnByFieldName(string fieldName)
        {
            foreach (var column in this)
                if (string.Equals(column.FieldName, fieldName, StringComparison.Ordinal))
                    return column;
            return null;
        }

        public GridColumn ColumnByName(string name)
        {
            foreach (var column in this)
                if (column.Name == name)
                    return column;
            return null;
        }

        protected override void InsertItem(int index, GridColumn column)
        {
            base.InsertItem(index, column);
            column.View = view;
            if (column.Visible && column.VisibleIndex < 0)
                column.VisibleIndex = Count - 1;
            view.OnColumnsChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].View = null;
            base.RemoveItem(index);
            view.OnColumnsChanged();
        }

        protected override void ClearItems()
        {
            foreach (var column in this)
                column.View = null;
            base.ClearItems();
            view.OnColumnsChanged();
        }
    }
}
