// Stand-in for DevExpress XtraEditors.Controls: LookUpColumnInfo, a column of a lookup editor's list.
namespace DevExpress.XtraEditors.Controls
{
    public class LookUpColumnInfo
    {
        public LookUpColumnInfo() { }

        public LookUpColumnInfo(string fieldName) : this(fieldName, fieldName) { }

        public LookUpColumnInfo(string fieldName, string caption)
        {
            FieldName = fieldName;
            Caption = caption;
        }

        public LookUpColumnInfo(string fieldName, string caption, int width) : this(fieldName, caption)
        {
            Width = width;
        }

        public string FieldName { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
        public bool Visible { get; set; } = true;
    }
}
