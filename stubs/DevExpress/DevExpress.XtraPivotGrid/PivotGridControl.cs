// Stand-in for DevExpress XtraPivotGrid: the pivot grid and its fields (the grid summarises its data source by the
// fields in the row, column and data areas; here it keeps its fields, which is what callers change).
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraPivotGrid
{
    public enum PivotArea { RowArea, ColumnArea, FilterArea, DataArea }

    public class PivotGridField : Component
    {
        public PivotGridField() { }

        public PivotGridField(string fieldName, PivotArea area)
        {
            FieldName = fieldName;
            Area = area;
        }

        public string Name { get; set; } = string.Empty;
        public string FieldName { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public PivotArea Area { get; set; }
        public int AreaIndex { get; set; }
        public bool Visible { get; set; } = true;
        public DevExpress.Utils.FormatInfo CellFormat { get; } = new DevExpress.Utils.FormatInfo();
        public PivotGridFieldOptions Options { get; } = new PivotGridFieldOptions();
    }

    public class PivotGridFieldOptions
    {
        public bool ShowGrandTotal { get; set; } = true;
    }

    public class PivotGridFieldCollection : Collection<PivotGridField>
    {
        public PivotGridField this[string fieldName]
        {
            get
            {
                foreach (var field in this)
                    if (field.FieldName == fieldName)
                        return field;
                return null;
            }
        }

        public void AddRange(PivotGridField[] fields)
        {
            foreach (var field in fields)
                Add(field);
        }
    }

    public class PivotGridOptionsBehavior
    {
        /// <summary>Whether a copy to the clipboard takes the row and column field values with the cells.</summary>
        public bool CopyToClipboardWithFieldValues { get; set; } = true;
    }

    public class PivotGridControl : Control, ISupportInitialize
    {
        public PivotGridFieldCollection Fields { get; } = new PivotGridFieldCollection();
        public PivotGridOptionsBehavior OptionsBehavior { get; } = new PivotGridOptionsBehavior();
        public object DataSource { get; set; }

        public void BeginUpdate() => SuspendLayout();

        public void EndUpdate()
        {
            ResumeLayout();
            Invalidate();
        }

        public void BeginInit() { }

        public void EndInit() { }

        public void RefreshData() => Invalidate();
    }
}
