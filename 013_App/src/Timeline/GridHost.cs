namespace Timeline;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using App.Dashboards;
using Commands;
using Dorvetec;
using Libraries;

/// <summary>
/// The property grid control: one grid view whose rows are the categories and properties the
/// property controller adds. Each added row is its own handle. A row is shown while it is visible
/// and every category above it is expanded.
/// </summary>
internal class GridHost : ResizingUserControl, IPropertyGrid {
    private readonly GridControl gridControl;
    private readonly GridView gridView;
    private readonly List<PropertyRow> rows = new List<PropertyRow>();
    private readonly BindingList<PropertyRow> shownRows = new BindingList<PropertyRow>();
    private int updateCount;

    /// <summary>
    /// Raised when a cell editor opens in the grid.
    /// </summary>
    public event EventHandler EditorInCellEditModeChangeBegin;

    public GridHost() {
        gridControl = new GridControl();
        gridView = new GridView(gridControl);
        gridView.OptionsBehavior.AutoPopulateColumns = false;
        gridView.Columns.AddVisible(nameof(PropertyRow.Name), nameof(PropertyRow.Name)).OptionsColumn.AllowEdit = false;
        gridView.Columns.AddVisible(nameof(PropertyRow.Value), nameof(PropertyRow.Value));
        gridView.ShowingEditor += OnShowingEditor;
        gridView.ShownEditor += OnShownEditor;
        gridControl.DataSource = shownRows;
        gridControl.Dock = DockStyle.Fill;
        Controls.Add(gridControl);
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public App.ResourceLogs.IPropertySource PropertySource { get; set; }

    /// <summary>
    /// A read-only grid opens no cell editors.
    /// </summary>
    [DefaultValue(false)]
    public bool ReadOnly {
        get { return gridView.OptionsBehavior.ReadOnly; }
        set { gridView.OptionsBehavior.ReadOnly = value; }
    }

    /// <summary>
    /// The width of the column that holds the row names.
    /// </summary>
    [DefaultValue(75)]
    public int RowHeaderWidth {
        get { return gridView.Columns[nameof(PropertyRow.Name)].Width; }
        set { gridView.Columns[nameof(PropertyRow.Name)].Width = value; }
    }

    public GridView GetGridView() {
        return gridView;
    }

    public void CommitPendingEdit() {
        if (gridView.IsEditing) {
            gridView.PostEditor();
            gridView.CloseEditor();
            gridView.UpdateCurrentRow();
        }
    }

    public void Clear() {
        rows.Clear();
        ShowRows();
    }

    /// <summary>
    /// The names (paths) of the categories now collapsed.
    /// </summary>
    public object GetStates() {
        return new HashSet<string>(rows.Where(row => row.IsCategory && !row.Expanded).Select(row => row.Path));
    }

    public void BeginUpdate() {
        updateCount++;
    }

    /// <summary>
    /// Collapses again the categories that were collapsed in the given states, then shows the rows.
    /// </summary>
    public void EndUpdate(object states) {
        if (updateCount > 0) {
            updateCount--;
        }
        if (states is HashSet<string> collapsed) {
            foreach (PropertyRow row in rows.Where(row => row.IsCategory)) {
                row.Expanded = !collapsed.Contains(row.Path);
            }
        }
        ShowRows();
    }

    public object AddCategory(string name, string description, object parentHandle, bool expanded) {
        var row = new PropertyRow(name, description, parentHandle as PropertyRow) {
            IsCategory = true,
            Expanded = expanded,
        };
        Insert(row);
        return row;
    }

    public object AddProperty(string name, string description, object parentHandle, Type valueType, object editor, object initialValue,
        PropertyGridFeel feel, bool readOnly, bool expanded, bool? isDefault) {
        var row = new PropertyRow(name, description, parentHandle as PropertyRow) {
            ValueType = valueType,
            Editor = editor,
            Value = initialValue,
            Feel = feel,
            ReadOnly = readOnly,
            Expanded = expanded,
            IsDefault = isDefault,
        };
        Insert(row);
        return row;
    }

    /// <summary>
    /// Removes the row and the rows under it.
    /// </summary>
    public void RemoveProperty(object handle) {
        if (handle is PropertyRow row) {
            rows.RemoveAll(candidate => candidate == row || candidate.IsUnder(row));
            ShowRows();
        }
    }

    public void UpdateProperty(object handle, object value) {
        if (handle is PropertyRow row) {
            row.Value = value;
            int index = shownRows.IndexOf(row);
            if (index >= 0 && updateCount == 0) {
                shownRows.ResetItem(index);
            }
        }
    }

    /// <summary>
    /// Focuses the row, expanding the categories above it; with focus the grid takes the
    /// keyboard focus as well.
    /// </summary>
    public void SelectProperty(object handle, bool focus) {
        if (handle is PropertyRow row) {
            bool expanded = false;
            for (PropertyRow parent = row.Parent; parent != null; parent = parent.Parent) {
                if (!parent.Expanded) {
                    parent.Expanded = true;
                    expanded = true;
                }
            }
            if (expanded) {
                ShowRows();
            }
            int index = shownRows.IndexOf(row);
            if (index >= 0) {
                gridView.FocusedRowHandle = gridView.GetRowHandle(index);
                gridView.MakeRowVisible(gridView.FocusedRowHandle);
            }
            if (focus) {
                gridControl.Focus();
            }
        }
    }

    public void SetPresentation(object handle, bool visible, bool enabled, bool expanded, bool hasError, int imageIndex, Color color) {
        if (handle is PropertyRow row) {
            row.Visible = visible;
            row.Enabled = enabled;
            row.Expanded = expanded;
            row.HasError = hasError;
            row.ImageIndex = imageIndex;
            row.Color = color;
            ShowRows();
        }
    }

    /// <summary>
    /// A row goes after the last row already under its parent, so each category keeps its rows in
    /// the order they were added.
    /// </summary>
    private void Insert(PropertyRow row) {
        int index = rows.Count;
        if (row.Parent != null) {
            int parentIndex = rows.IndexOf(row.Parent);
            if (parentIndex >= 0) {
                index = parentIndex + 1;
                while (index < rows.Count && rows[index].IsUnder(row.Parent)) {
                    index++;
                }
            }
        }
        rows.Insert(index, row);
        ShowRows();
    }

    private void ShowRows() {
        if (updateCount > 0) {
            return;
        }
        object focused = gridView.GetFocusedRow();
        shownRows.RaiseListChangedEvents = false;
        shownRows.Clear();
        foreach (PropertyRow row in rows.Where(row => row.IsShown())) {
            shownRows.Add(row);
        }
        shownRows.RaiseListChangedEvents = true;
        shownRows.ResetBindings();
        int index = shownRows.IndexOf(focused as PropertyRow);
        if (index >= 0) {
            gridView.FocusedRowHandle = gridView.GetRowHandle(index);
        }
    }

    /// <summary>
    /// Categories and read-only or disabled rows open no editor.
    /// </summary>
    private void OnShowingEditor(object sender, CancelEventArgs e) {
        PropertyRow row = gridView.GetFocusedRow() as PropertyRow;
        if (row == null || row.IsCategory || row.ReadOnly || !row.Enabled) {
            e.Cancel = true;
        }
    }

    private void OnShownEditor(object sender, EventArgs e) {
        EditorInCellEditModeChangeBegin?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// One category or property row of the grid.
    /// </summary>
    private class PropertyRow {
        public PropertyRow(string name, string description, PropertyRow parent) {
            Name = name;
            Description = description;
            Parent = parent;
        }

        public string Name { get; }
        public string Description { get; }
        public PropertyRow Parent { get; }
        public object Value { get; set; }
        public Type ValueType { get; set; }
        public object Editor { get; set; }
        public PropertyGridFeel Feel { get; set; }
        public bool ReadOnly { get; set; }
        public bool IsCategory { get; set; }
        public bool Expanded { get; set; }
        public bool? IsDefault { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool HasError { get; set; }
        public int ImageIndex { get; set; } = -1;
        public Color Color { get; set; }

        public string Path => Parent == null ? Name : Parent.Path + "\\" + Name;

        public bool IsUnder(PropertyRow ancestor) {
            for (PropertyRow parent = Parent; parent != null; parent = parent.Parent) {
                if (parent == ancestor) {
                    return true;
                }
            }
            return false;
        }

        public bool IsShown() {
            if (!Visible) {
                return false;
            }
            for (PropertyRow parent = Parent; parent != null; parent = parent.Parent) {
                if (!parent.Visible || !parent.Expanded) {
                    return false;
                }
            }
            return true;
        }
    }
}
