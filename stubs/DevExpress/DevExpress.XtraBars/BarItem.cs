// Stand-in for DevExpress XtraBars: BarItem, the command item shown on bars, ribbons and menus (caption, images,
// shortcut, tooltip) that raises ItemClick when the user picks one of its links.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

    public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }

    public enum BarButtonStyle { Default, DropDown, Check, CheckDropDown }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link)
        {
            Item = item;
            Link = link;
        }

        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        public ItemCancelEventArgs(BarItem item, BarItemLink link)
        {
            Item = item;
            Link = link;
        }

        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }

    public delegate void ItemCancelEventHandler(object sender, ItemCancelEventArgs e);

    public class BarItemAppearance
    {
        public AppearanceObject Normal { get; } = new AppearanceObject();
        public AppearanceObject Hovered { get; } = new AppearanceObject();
        public AppearanceObject Pressed { get; } = new AppearanceObject();
        public AppearanceObject Disabled { get; } = new AppearanceObject();
    }

    public class BarItemImageOptions
    {
        public event EventHandler Changed;

        private Image image;
        private Image largeImage;
        private Utils.Svg.SvgImage svgImage;

        public Image Image { get => image; set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public Image LargeImage { get => largeImage; set { largeImage = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public Utils.Svg.SvgImage SvgImage { get => svgImage; set { svgImage = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public Size SvgImageSize { get; set; }
        public int ImageIndex { get; set; } = -1;
        public int LargeImageIndex { get; set; } = -1;
        public object Images { get; set; }
        public object LargeImages { get; set; }
        public bool AllowGlyphSkinning { get; set; }
        public bool AllowStubGlyph { get; set; }

        public Image GetImage() => image ?? ImageCollection.GetImageListImage(Images, ImageIndex);

        public Image GetLargeImage() => largeImage ?? ImageCollection.GetImageListImage(LargeImages, LargeImageIndex) ?? GetImage();
    }

    [ToolboxItem(false)]
    public class BarItem : Component
    {
        private string caption = string.Empty;
        private bool enabled = true;
        private BarItemVisibility visibility = BarItemVisibility.Always;
        internal readonly List<BarItemLink> links = new List<BarItemLink>();

        public BarItem() { }

        public BarItem(BarManager manager) : this()
        {
            manager?.Items.Add(this);
        }

        public event ItemClickEventHandler ItemClick;
        public event ItemClickEventHandler ItemDoubleClick;
        public event ItemClickEventHandler ItemPress;
        public event EventHandler Changed;

        public string Name { get; set; } = string.Empty;
        public int Id { get; set; } = -1;
        public object Tag { get; set; }
        public string Hint { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int DescriptionMaxWidth { get; set; }
        public Guid CategoryGuid { get; set; }
        public bool CloseSubMenuOnClick { get; set; } = true;
        public SuperToolTip SuperTip { get; set; }
        public BarShortcut ItemShortcut { get; set; } = BarShortcut.Empty;
        public bool ShowItemShortcut { get; set; } = true;
        public bool AllowHtmlText { get; set; }
        public BarItemPaintStyle PaintStyle { get; set; }
        public Ribbon.RibbonItemStyles RibbonStyle { get; set; }
        public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();
        public BarItemAppearance ItemAppearance { get; } = new BarItemAppearance();
        public BarItemAppearance ItemInMenuAppearance { get; } = new BarItemAppearance();
        public AppearanceObject Appearance => ItemAppearance.Normal;
        public bool AllowRightClickInMenu { get; set; } = true;
        public bool CausesValidation { get; set; }
        public int Width { get; set; }
        public int SmallWithTextWidth { get; set; }
        public int SmallWithoutTextWidth { get; set; }
        public int LargeWidth { get; set; }
        public BarItemLinkAlignment Alignment { get; set; }
        public string AccessibleName { get; set; }
        public string AccessibleDescription { get; set; }
        public MergeType MergeType { get; set; }
        public int MergeOrder { get; set; }
        public object Category { get; set; }
        public BarManager Manager { get; internal set; }
        public Ribbon.RibbonControl Ribbon { get; internal set; }

        public virtual string Caption
        {
            get => caption;
            set { caption = value ?? string.Empty; OnChanged(); }
        }

        public bool Enabled
        {
            get => enabled;
            set { enabled = value; OnChanged(); }
        }

        public BarItemVisibility Visibility
        {
            get => visibility;
            set { visibility = value; OnChanged(); }
        }

        public Image Glyph { get => ImageOptions.Image; set { ImageOptions.Image = value; OnChanged(); } }
        public Image LargeGlyph { get => ImageOptions.LargeImage; set { ImageOptions.LargeImage = value; OnChanged(); } }
        public int ImageIndex { get => ImageOptions.ImageIndex; set => ImageOptions.ImageIndex = value; }
        public int LargeImageIndex { get => ImageOptions.LargeImageIndex; set => ImageOptions.LargeImageIndex = value; }

        public IList<BarItemLink> Links => links.AsReadOnly();

        public bool IsVisible => visibility == BarItemVisibility.Always || visibility == BarItemVisibility.OnlyInRuntime;

        public void Refresh() => OnChanged();

        public void BeginUpdate() { }

        public void EndUpdate() => OnChanged();

        public void ResetSuperTip() => SuperTip = null;

        /// <summary>Raises ItemClick as a click on the item's first link would.</summary>
        public virtual void PerformClick()
        {
            PerformClick(links.Count > 0 ? links[0] : null);
        }

        internal virtual void PerformClick(BarItemLink link)
        {
            if (!enabled)
                return;
            OnClick(link);
            var args = new ItemClickEventArgs(this, link);
            ItemPress?.Invoke(this, args);
            ItemClick?.Invoke(this, args);
            Manager?.RaiseItemClick(args);
            Ribbon?.RaiseItemClick(args);
        }

        internal void PerformDoubleClick(BarItemLink link)
        {
            ItemDoubleClick?.Invoke(this, new ItemClickEventArgs(this, link));
        }

        protected virtual void OnClick(BarItemLink link) { }

        protected virtual void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The WinForms item that shows one link of this item on a tool strip or in a menu.</summary>
        internal virtual ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            var button = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
            BarItemLink.BindToolStripItem(this, link, button, inMenu);
            button.Click += (sender, e) => PerformClick(link);
            return button;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Manager?.Items.Remove(this);
            base.Dispose(disposing);
        }
    }

    public enum BarItemLinkAlignment { Default, Left, Right }

    public enum MergeType { Add, Replace, MergeItems, Remove }
}
