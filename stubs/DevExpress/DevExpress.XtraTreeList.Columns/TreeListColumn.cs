// Stand-in for DevExpress XtraTreeList.Columns: TreeListColumn, a column of a tree list, and its collection.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListColumn : Component
    {
        public string Name { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public string FieldName { get; set; } = string.Empty;
        public int VisibleIndex { get; set; } = -1;
        public bool Visible { get => VisibleIndex >= 0; set => VisibleIndex = value ? (VisibleIndex < 0 ? 0 : VisibleIndex) : -1; }
        public int Width { get; set; } = 100;
        public object Tag { get; set; }
        public DevExpress.XtraEditors.Repository.RepositoryItem ColumnEdit { get; set; }
        public TreeList TreeList { get; internal set; }
        public int AbsoluteIndex => TreeList?.Columns.IndexOf(this) ?? -1;
    }

    public class TreeListColumnCollection : Collection<TreeListColumn>
    {
        private readonly TreeList owner;

        internal TreeListColumnCollection(TreeList owner)
        {
            this.owner = owner;
        }

        public TreeListColumn this[string fieldName]
        {
            get
            {
                foreach (var column in this)
                    if (column.FieldName == fieldName)
                        return column;
                return null;
            }
        }

        public TreeListColumn Add()
        {
            var column = new TreeListColumn();
            Add(column);
            return column;
        }

        public TreeListColumn AddField(string fieldName)
        {
            var column = new TreeListColumn { FieldName = fieldName, Caption = fieldName };
            Add(column);
            return column;
        }

        public void AddRange(TreeListColumn[] columns)
        {
            foreach (var column in columns)
                Add(column);
        }

        protected override void InsertItem(int index, TreeListColumn column)
        {
            base.InsertItem(index, column);
            column.TreeList = owner;
            owner.RefreshDataSource();
        }
    }
}
