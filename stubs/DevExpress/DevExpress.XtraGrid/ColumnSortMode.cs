// Stand-in for DevExpress XtraGrid: the grid's enums and the constants of row handles.
namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }

    public enum GridMenuType { User, Summary, Column, Group, Row, AutoFilter }

    public static class GridControlRowHandles
    {
        public const int InvalidRowHandle = int.MinValue;
        public const int NewItemRowHandle = int.MinValue + 1;
        public const int AutoFilterRowHandle = int.MinValue + 2;
    }
}
