// Stand-in for DevExpress XtraVerticalGrid: PropertyGridControl (the WinForms PropertyGrid, with rows per category
// and property that callers can hide, and a read-only mode), its rows and options, and PropertyDescriptionControl.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraVerticalGrid
{
    public enum PropertySort { NoSort, Alphabetical, Categorized }

    public class RowProperties
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class BaseRow
    {
        private bool visible = true;

        internal BaseRow(PropertyGridControl grid, string fieldName, string caption)
        {
            Grid = grid;
            Properties.FieldName = fieldName;
            Properties.Caption = caption;
            ChildRows = new VGridRows();
        }

        internal PropertyGridControl Grid { get; }
        public RowProperties Properties { get; } = new RowProperties();
        public VGridRows ChildRows { get; }
        public bool Expanded { get; set; } = true;
        public string Name { get; set; }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                    return;
                visible = value;
                Grid.ApplyRowStates();
            }
        }
    }

    public class CategoryRow : BaseRow
    {
        internal CategoryRow(PropertyGridControl grid, string caption) : base(grid, null, caption) { }
    }

    public class EditorRow : BaseRow
    {
        internal EditorRow(PropertyGridControl grid, string fieldName, string caption) : base(grid, fieldName, caption) { }
    }

    public class VGridRows : List<BaseRow>
    {
        public BaseRow GetRowByFieldName(string fieldName) => GetRowByFieldName(fieldName, true);

        public BaseRow GetRowByFieldName(string fieldName, bool recursive)
        {
            foreach (var row in this)
            {
                if (row.Properties.FieldName == fieldName)
                    return row;
                if (recursive)
                {
                    var child = row.ChildRows.GetRowByFieldName(fieldName, true);
                    if (child != null)
                        return child;
                }
            }
            return null;
        }
    }

    public class PGridOptionsBehavior
    {
        private readonly PropertyGridControl grid;
        private bool editable = true;
        private PropertySort propertySort = PropertySort.Categorized;

        internal PGridOptionsBehavior(PropertyGridControl grid)
        {
            this.grid = grid;
        }

        public bool Editable
        {
            get => editable;
            set
            {
                editable = value;
                grid.ApplyRowStates();
            }
        }

        public PropertySort PropertySort
        {
            get => propertySort;
            set
            {
                propertySort = value;
                grid.PropertySort = value == PropertySort.NoSort || value == PropertySort.Categorized ? System.Windows.Forms.PropertySort.Categorized : System.Windows.Forms.PropertySort.Alphabetical;
            }
        }

        public bool AllowDynamicRowLoading { get; set; }
    }

    public class PGridOptionsCollectionEditor
    {
        public bool UseDXCollectionEditor { get; set; }
    }

    public class PGridOptionsView
    {
        public DefaultBoolean AllowReadOnlyRowAppearance { get; set; }
        public bool ShowCollapseButtons { get; set; } = true;
        public bool ShowRootLevelIndent { get; set; } = true;
        public bool ShowEmptyRowImage { get; set; }
    }

    public class PropertyGridControl : PropertyGrid
    {
        private object selectedObject;

        public PropertyGridControl()
        {
            OptionsBehavior = new PGridOptionsBehavior(this);
            ToolbarVisible = false;
        }

        public PGridOptionsBehavior OptionsBehavior { get; }
        public PGridOptionsCollectionEditor OptionsCollectionEditor { get; } = new PGridOptionsCollectionEditor();
        public PGridOptionsView OptionsView { get; } = new PGridOptionsView();
        public VGridRows Rows { get; } = new VGridRows();
        public object MenuManager { get; set; }
        public int RecordWidth { get; set; } = 100;
        public int RowHeaderWidth { get; set; } = 100;

        /// <summary>The height of the description pane under the rows (the PropertyGrid's help pane).</summary>
        public int CommentHeight
        {
            get => HelpPane?.Height ?? 0;
            set
            {
                if (HelpPane != null)
                    HelpPane.Height = value;
            }
        }

        private Control HelpPane => Controls.Cast<Control>().FirstOrDefault(control => control.Dock == DockStyle.Bottom || control.GetType().Name == "DocComment");

        /// <summary>The object shown; its rows are made from its browsable properties, one category row per category.</summary>
        public new object SelectedObject
        {
            get => selectedObject;
            set
            {
                selectedObject = value;
                BuildRows();
                ApplyRowStates();
            }
        }

        public BaseRow GetRowByCaption(string caption)
        {
            BaseRow Find(IEnumerable<BaseRow> rows)
            {
                foreach (var row in rows)
                {
                    if (row.Properties.Caption == caption)
                        return row;
                    var child = Find(row.ChildRows);
                    if (child != null)
                        return child;
                }
                return null;
            }
            return Find(Rows);
        }

        public BaseRow GetRowByFieldName(string fieldName) => Rows.GetRowByFieldName(fieldName);

        public void ExpandAllRows() => ExpandAllGridItems();

        public void CollapseAllRows() => CollapseAllGridItems();

        public void RefreshAllProperties() => Refresh();

        public void CloseEditor() => Refresh();

        public void UpdateFocusedRecord() => Refresh();

        private void BuildRows()
        {
            Rows.Clear();
            if (selectedObject == null)
                return;
            var categories = new Dictionary<string, CategoryRow>();
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(selectedObject))
            {
                if (!property.IsBrowsable)
                    continue;
                var categoryName = property.Category ?? "Misc";
                if (!categories.TryGetValue(categoryName, out var category))
                {
                    categories[categoryName] = category = new CategoryRow(this, categoryName);
                    Rows.Add(category);
                }
                category.ChildRows.Add(new EditorRow(this, property.Name, property.DisplayName));
            }
        }

        /// <summary>Shows the object through a view that leaves out hidden rows and is read-only when editing is off.</summary>
        internal void ApplyRowStates()
        {
            if (selectedObject == null)
            {
                base.SelectedObject = null;
                return;
            }
            var hidden = new HashSet<string>();
            void Collect(IEnumerable<BaseRow> rows, bool parentVisible)
            {
                foreach (var row in rows)
                {
                    var visible = parentVisible && row.Visible;
                    if (!visible && row.Properties.FieldName != null)
                        hidden.Add(row.Properties.FieldName);
                    Collect(row.ChildRows, visible);
                }
            }
            Collect(Rows, true);
            base.SelectedObject = hidden.Count == 0 && OptionsBehavior.Editable ? selectedObject : new FilteredObject(selectedObject, hidden, !OptionsBehavior.Editable);
        }

        /// <summary>A view of an object without some properties, optionally read-only.</summary>
        private sealed class FilteredObject : CustomTypeDescriptor
        {
            private readonly object target;
            private readonly HashSet<string> hidden;
            private readonly bool readOnly;

            public FilteredObject(object target, HashSet<string> hidden, bool readOnly) : base(TypeDescriptor.GetProvider(target).GetTypeDescriptor(target))
            {
                this.target = target;
                this.hidden = hidden;
                this.readOnly = readOnly;
            }

            public override PropertyDescriptorCollection GetProperties() => GetProperties(null);

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                var properties = (attributes == null ? TypeDescriptor.GetProperties(target) : TypeDescriptor.GetProperties(target, attributes)).Cast<PropertyDescriptor>().Where(p => !hidden.Contains(p.Name));
                if (readOnly)
                    properties = properties.Select(p => (PropertyDescriptor)new ReadOnlyProperty(p));
                return new PropertyDescriptorCollection(properties.ToArray());
            }

            public override object GetPropertyOwner(PropertyDescriptor pd) => target;
        }

        private sealed class ReadOnlyProperty : PropertyDescriptor
        {
            private readonly PropertyDescriptor inner;

            public ReadOnlyProperty(PropertyDescriptor inner) : base(inner)
            {
                this.inner = inner;
            }

            public override Type ComponentType => inner.ComponentType;
            public override bool IsReadOnly => true;
            public override Type PropertyType => inner.PropertyType;

            public override bool CanResetValue(object component) => false;

            public override object GetValue(object component) => inner.GetValue(component);

            public override void ResetValue(object component) { }

            public override void SetValue(object component, object value) { }

            public override bool ShouldSerializeValue(object component) => inner.ShouldSerializeValue(component);
        }
    }

    /// <summary>Shows the description of the focused property of a property grid.</summary>
    public class PropertyDescriptionControl : Label
    {
        private PropertyGridControl propertyGrid;

        public PropertyGridControl PropertyGrid
        {
            get => propertyGrid;
            set
            {
                if (propertyGrid != null)
                    propertyGrid.SelectedGridItemChanged -= OnSelectedGridItemChanged;
                propertyGrid = value;
                if (propertyGrid != null)
                {
                    propertyGrid.SelectedGridItemChanged += OnSelectedGridItemChanged;
                    propertyGrid.HelpVisible = false;
                }
            }
        }

        private void OnSelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e) => Text = e.NewSelection?.PropertyDescriptor?.Description ?? string.Empty;
    }
}
