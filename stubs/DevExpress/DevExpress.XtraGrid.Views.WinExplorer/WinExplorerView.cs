// Stand-in for DevExpress XtraGrid.Views.WinExplorer: WinExplorerView, the rows shown as items with an image and a
// caption (as in a file explorer), here through a ListView, with its column set, styles and drawing arguments.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.WinExplorer.ViewInfo;

namespace DevExpress.XtraGrid.Views.WinExplorer
{
    public enum WinExplorerViewStyle { Default, ExtraLarge, Large, Medium, Small, List, Tiles, Content }

    public enum IconItemSelectionMode { Default, Press, Click }

    public class WinExplorerViewColumns
    {
        public GridColumn TextColumn { get; set; }
        public GridColumn DescriptionColumn { get; set; }
        public GridColumn SmallImageColumn { get; set; }
        public GridColumn MediumImageColumn { get; set; }
        public GridColumn LargeImageColumn { get; set; }
        public GridColumn ExtraLargeImageColumn { get; set; }
        public GridColumn EnabledColumn { get; set; }
        public GridColumn CheckBoxColumn { get; set; }
        public GridColumn GroupColumn { get; set; }
    }

    public class WinExplorerViewStyleOptions
    {
        public Size ImageSize { get; set; }
        public Padding ContentMargins { get; set; }
        public int ItemWidth { get; set; }
        public int HorizontalIndent { get; set; }
        public int VerticalIndent { get; set; }
    }

    public class WinExplorerViewOptionsViewStyles
    {
        public WinExplorerViewStyleOptions Small { get; } = new WinExplorerViewStyleOptions { ImageSize = new Size(16, 16) };
        public WinExplorerViewStyleOptions Medium { get; } = new WinExplorerViewStyleOptions { ImageSize = new Size(32, 32) };
        public WinExplorerViewStyleOptions Large { get; } = new WinExplorerViewStyleOptions { ImageSize = new Size(48, 48) };
        public WinExplorerViewStyleOptions ExtraLarge { get; } = new WinExplorerViewStyleOptions { ImageSize = new Size(96, 96) };
        public WinExplorerViewStyleOptions List { get; } = new WinExplorerViewStyleOptions { ImageSize = new Size(16, 16) };
        public WinExplorerViewStyleOptions Tiles { get; } = new WinExplorerViewStyleOptions { ImageSize = new Size(48, 48) };
        public WinExplorerViewStyleOptions Content { get; } = new WinExplorerViewStyleOptions { ImageSize = new Size(32, 32) };

        public void SetItemWidth(int width)
        {
            foreach (var style in new[] { Small, Medium, Large, ExtraLarge, List, Tiles, Content })
                style.ItemWidth = width;
        }
    }

    public class WinExplorerViewOptionsView
    {
        public WinExplorerViewStyle Style { get; set; } = WinExplorerViewStyle.Medium;
        public GridAnimationType AnimationType { get; set; }
        public bool ShowExpandCollapseButtons { get; set; }
        public bool ShowViewCaption { get; set; }
        public bool DrawCheckedItemsAsSelected { get; set; }
        public bool ShowCheckBoxes { get; set; }
    }

    public class WinExplorerViewOptionsSelection : ColumnViewOptionsSelection
    {
        public IconItemSelectionMode ItemSelectionMode { get; set; }
        public bool AllowMarqueeSelection { get; set; }
    }

    public class WinExplorerViewOptionsBehavior : ColumnViewOptionsBehavior
    {
    }

    public class ContextButtonOptions
    {
        public ContextAnimationType AnimationType { get; set; }
    }

    public class OptionsImageLoad
    {
        public ImageContentAnimationType AnimationType { get; set; }
        public bool AsyncLoad { get; set; }
        public Size DesiredThumbnailSize { get; set; }
    }

    public class WinExplorerViewCustomDrawItemEventArgs : EventArgs
    {
        private readonly DrawListViewItemEventArgs source;
        private readonly WinExplorerView view;

        internal WinExplorerViewCustomDrawItemEventArgs(WinExplorerView view, DrawListViewItemEventArgs source, WinExplorerItemViewInfo itemInfo)
        {
            this.view = view;
            this.source = source;
            ItemInfo = itemInfo;
            Cache = new GraphicsCache(source.Graphics);
        }

        public WinExplorerItemViewInfo ItemInfo { get; }
        public GraphicsCache Cache { get; }
        public Rectangle Bounds => source.Bounds;
        public bool IsSelected => source.Item.Selected;
        public bool IsHovered => (source.State & ListViewItemStates.Hot) != 0;
        public int RowHandle => ItemInfo.Row.RowHandle;
        public bool Handled { get; set; }

        public void DrawItemBackground()
        {
            if (IsSelected)
                source.Graphics.FillRectangle(SystemBrushes.Highlight, source.Bounds);
        }

        public void DrawItemImage()
        {
            var image = source.Item.ImageList != null && source.Item.ImageIndex >= 0 && source.Item.ImageIndex < source.Item.ImageList.Images.Count ? source.Item.ImageList.Images[source.Item.ImageIndex] : null;
            if (image != null)
                source.Graphics.DrawImage(image, new Rectangle(source.Bounds.Left + 2, source.Bounds.Top + (source.Bounds.Height - image.Height) / 2, image.Width, image.Height));
        }

        public void DrawItemCheckBox() { }

        public void DrawItemText()
        {
            var imageWidth = source.Item.ImageList?.ImageSize.Width ?? 0;
            var bounds = new Rectangle(source.Bounds.Left + imageWidth + 6, source.Bounds.Top, Math.Max(1, source.Bounds.Width - imageWidth - 6), source.Bounds.Height);
            TextRenderer.DrawText(source.Graphics, source.Item.Text, source.Item.Font ?? view.ListFont, bounds, IsSelected ? SystemColors.HighlightText : source.Item.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }

        public void DrawItemSeparator() { }

        public void DrawContextButtons() { }

        public void DefaultDraw() => source.DrawDefault = true;
    }

    public delegate void WinExplorerViewCustomDrawItemEventHandler(object sender, WinExplorerViewCustomDrawItemEventArgs e);

    public class WinExplorerView : ColumnView
    {
        private ListView listView;
        private readonly ImageList images = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
        private bool syncing;

        public WinExplorerView() { }

        public WinExplorerView(GridControl grid) : this()
        {
            if (grid != null)
                grid.MainView = this;
        }

        public event WinExplorerViewCustomDrawItemEventHandler CustomDrawItem;
        public event EventHandler ItemClick;
        public event EventHandler ItemDoubleClick;

        public WinExplorerViewColumns ColumnSet { get; } = new WinExplorerViewColumns();
        public WinExplorerViewOptionsView OptionsView { get; } = new WinExplorerViewOptionsView();
        public WinExplorerViewOptionsViewStyles OptionsViewStyles { get; } = new WinExplorerViewOptionsViewStyles();
        public new WinExplorerViewOptionsSelection OptionsSelection { get; } = new WinExplorerViewOptionsSelection();
        public new WinExplorerViewOptionsBehavior OptionsBehavior { get; } = new WinExplorerViewOptionsBehavior();
        public ContextButtonOptions ContextButtonOptions { get; } = new ContextButtonOptions();
        public OptionsImageLoad OptionsImageLoad { get; } = new OptionsImageLoad();
        internal Font ListFont => listView?.Font ?? Control.DefaultFont;

        private WinExplorerViewStyleOptions CurrentStyle
        {
            get
            {
                switch (OptionsView.Style)
                {
                    case WinExplorerViewStyle.Small: return OptionsViewStyles.Small;
                    case WinExplorerViewStyle.Large: return OptionsViewStyles.Large;
                    case WinExplorerViewStyle.ExtraLarge: return OptionsViewStyles.ExtraLarge;
                    case WinExplorerViewStyle.List: return OptionsViewStyles.List;
                    case WinExplorerViewStyle.Tiles: return OptionsViewStyles.Tiles;
                    case WinExplorerViewStyle.Content: return OptionsViewStyles.Content;
                    default: return OptionsViewStyles.Medium;
                }
            }
        }

        private GridColumn ImageColumn => OptionsView.Style == WinExplorerViewStyle.Small || OptionsView.Style == WinExplorerViewStyle.List ? ColumnSet.SmallImageColumn ?? ColumnSet.MediumImageColumn : OptionsView.Style == WinExplorerViewStyle.Large ? ColumnSet.LargeImageColumn ?? ColumnSet.MediumImageColumn : OptionsView.Style == WinExplorerViewStyle.ExtraLarge ? ColumnSet.ExtraLargeImageColumn ?? ColumnSet.LargeImageColumn : ColumnSet.MediumImageColumn ?? ColumnSet.SmallImageColumn;

        public new WinExplorerViewHitInfo CalcHitInfo(Point point) => (WinExplorerViewHitInfo)CalcHitInfoCore(point);

        protected internal override BaseHitInfo CalcHitInfoCore(Point point)
        {
            var info = new WinExplorerViewHitInfo { HitPoint = point, View = this, RowHandle = GridControl.InvalidRowHandle };
            var item = listView?.GetItemAt(point.X, point.Y);
            if (item != null)
            {
                info.RowHandle = item.Index;
                info.ItemInfo = new WinExplorerItemViewInfo(new WinExplorerRow(item.Index, GetRow(item.Index)));
            }
            return info;
        }

        public new WinExplorerViewHitInfo CalcHitInfo(int x, int y) => (WinExplorerViewHitInfo)CalcHitInfoCore(new Point(x, y));

        protected override Control CreateViewControl()
        {
            listView = new ListView { View = View.List, HideSelection = false, BorderStyle = System.Windows.Forms.BorderStyle.None, OwnerDraw = false, VirtualMode = false };
            listView.SelectedIndexChanged += (sender, e) =>
            {
                if (syncing)
                    return;
                SetSelectionFromControl(listView.SelectedIndices.Cast<int>());
                if (listView.FocusedItem != null)
                    RaiseFocusedRowChangedFromControl(listView.FocusedItem.Index);
            };
            listView.ItemActivate += (sender, e) => ItemDoubleClick?.Invoke(this, EventArgs.Empty);
            listView.Click += (sender, e) => ItemClick?.Invoke(this, EventArgs.Empty);
            listView.DrawItem += (sender, e) =>
            {
                var args = new WinExplorerViewCustomDrawItemEventArgs(this, e, new WinExplorerItemViewInfo(new WinExplorerRow(e.ItemIndex, GetRow(e.ItemIndex))));
                CustomDrawItem?.Invoke(this, args);
                if (!args.Handled)
                    e.DrawDefault = true;
            };
            return listView;
        }

        protected override void UpdateViewControlCore()
        {
            syncing = true;
            try
            {
                var style = CurrentStyle;
                var size = style.ImageSize.IsEmpty ? new Size(16, 16) : style.ImageSize;
                images.Images.Clear();
                images.ImageSize = new Size(Math.Min(256, Math.Max(1, size.Width)), Math.Min(256, Math.Max(1, size.Height)));
                listView.SmallImageList = images;
                listView.LargeImageList = images;
                listView.View = OptionsView.Style == WinExplorerViewStyle.List || OptionsView.Style == WinExplorerViewStyle.Small ? View.List : OptionsView.Style == WinExplorerViewStyle.Tiles || OptionsView.Style == WinExplorerViewStyle.Content ? View.Tile : View.LargeIcon;
                listView.MultiSelect = OptionsSelection.MultiSelect;
                listView.OwnerDraw = CustomDrawItem != null && listView.View != View.Tile;
                listView.BeginUpdate();
                listView.Items.Clear();
                var imageColumn = ImageColumn;
                for (int handle = 0; handle < RowCount; handle++)
                {
                    var item = new ListViewItem(ColumnSet.TextColumn != null ? GetRowCellDisplayText(handle, ColumnSet.TextColumn) : Convert.ToString(GetRow(handle)));
                    if (ColumnSet.DescriptionColumn != null)
                    {
                        item.ToolTipText = GetRowCellDisplayText(handle, ColumnSet.DescriptionColumn);
                        if (listView.View == View.Tile)
                            item.SubItems.Add(item.ToolTipText);
                    }
                    if (imageColumn != null && GetRowCellValue(handle, imageColumn) is Image image)
                    {
                        images.Images.Add(image);
                        item.ImageIndex = images.Images.Count - 1;
                    }
                    if (ColumnSet.EnabledColumn != null && GetRowCellValue(handle, ColumnSet.EnabledColumn) is bool enabled && !enabled)
                        item.ForeColor = SystemColors.GrayText;
                    item.Selected = IsRowSelected(handle);
                    listView.Items.Add(item);
                }
                listView.EndUpdate();
            }
            finally
            {
                syncing = false;
            }
        }

        protected override void SyncSelectionToControl()
        {
            if (listView == null)
                return;
            syncing = true;
            try
            {
                foreach (ListViewItem item in listView.Items)
                    item.Selected = IsRowSelected(item.Index);
            }
            finally
            {
                syncing = false;
            }
        }

        public override void MakeRowVisible(int rowHandle)
        {
            if (listView != null && rowHandle >= 0 && rowHandle < listView.Items.Count)
                listView.EnsureVisible(rowHandle);
        }
    }
}
