// Stand-in for DevExpress XtraGrid.Views.WinExplorer.ViewInfo: what of an explorer view lies under a point.
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.WinExplorer.ViewInfo
{
    public class WinExplorerRow
    {
        public WinExplorerRow(int rowHandle, object rowKey)
        {
            RowHandle = rowHandle;
            RowKey = rowKey;
        }

        public int RowHandle { get; }
        public object RowKey { get; }
    }

    public class WinExplorerItemViewInfo
    {
        public WinExplorerItemViewInfo(WinExplorerRow row)
        {
            Row = row;
        }

        public WinExplorerRow Row { get; }
    }

    public class WinExplorerViewHitInfo : BaseHitInfo
    {
        public int RowHandle { get; internal set; }
        public WinExplorerItemViewInfo ItemInfo { get; internal set; }
        public bool InItem => ItemInfo != null;
        public bool InGroupCaption => false;
    }
}
