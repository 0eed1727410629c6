// Stand-in for DevExpress XtraBars.Ribbon and Ribbon.Gallery: galleries (groups of image items the user picks from) in the ribbon, in a
// drop-down and in a stand-alone control; shown here as menus and a flow of buttons.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars.Ribbon.Gallery;

namespace DevExpress.XtraBars.Ribbon
{
    public class GalleryItem
    {
        private bool visible = true;

        public GalleryItem() { }

        public GalleryItem(Image image, string caption, string description)
        {
            Image = image;
            Caption = caption;
            Description = description;
        }

        public string Caption { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Hint { get; set; }
        public Image Image { get; set; }
        public Image HoverImage { get; set; }
        public object Tag { get; set; }
        public object Value { get; set; }
        public bool Checked { get; set; }
        public bool Enabled { get; set; } = true;
        public SuperToolTip SuperTip { get; set; }
        public GalleryItemImageOptions ImageOptions { get; } = new GalleryItemImageOptions();
        public GalleryItemGroup GalleryGroup { get; internal set; }

        public bool Visible
        {
            get => visible;
            set { visible = value; GalleryGroup?.Gallery?.OnChanged(); }
        }
    }

    public class GalleryItemImageOptions
    {
        public Image Image { get; set; }
        public Image HoverImage { get; set; }
        public Utils.Svg.SvgImage SvgImage { get; set; }
    }

    public class GalleryItemGroup
    {
        private bool visible = true;

        public GalleryItemGroup()
        {
            Items = new GalleryItemCollection(this);
        }

        public string Caption { get; set; } = string.Empty;
        public object Tag { get; set; }
        public GalleryItemCollection Items { get; }
        public BaseGallery Gallery { get; internal set; }

        public bool Visible
        {
            get => visible;
            set { visible = value; Gallery?.OnChanged(); }
        }
    }

    public class GalleryItemClickEventArgs : EventArgs
    {
        public GalleryItemClickEventArgs(BaseGallery gallery, GalleryItem item)
        {
            Gallery = gallery;
            Item = item;
        }

        public BaseGallery Gallery { get; }
        public GalleryItem Item { get; }
    }

    public delegate void GalleryItemClickEventHandler(object sender, GalleryItemClickEventArgs e);

    public enum ItemCheckMode { None, SingleCheck, SingleRadio, Multiple, SingleRadioInGroup, SingleCheckInGroup }

    public class BaseGallery
    {
        private int updateCount;

        public BaseGallery()
        {
            Groups = new GalleryItemGroupCollection(this);
        }

        public event GalleryItemClickEventHandler ItemClick;
        public event GalleryItemClickEventHandler ItemCheckedChanged;
        internal event EventHandler Changed;

        public GalleryItemGroupCollection Groups { get; }
        public Size ImageSize { get; set; } = new Size(32, 32);
        public Size HoverImageSize { get; set; }
        public bool AllowHoverImages { get; set; }
        public bool ShowGroupCaption { get; set; }
        public bool ShowItemText { get; set; } = true;
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
        public ItemCheckMode ItemCheckMode { get; set; }
        public bool AutoFitColumns { get; set; }
        public bool AllowFilter { get; set; }
        public bool ShowScrollBar { get; set; }
        public bool FixedImageSize { get; set; }

        public void BeginUpdate() => updateCount++;

        public void EndUpdate()
        {
            updateCount = Math.Max(0, updateCount - 1);
            OnChanged();
        }

        public void Invalidate() => OnChanged();

        public GalleryItem GetItemByCaption(string caption) => Groups.SelectMany(group => group.Items).FirstOrDefault(item => item.Caption == caption);

        public GalleryItem GetItemByValue(object value) => Groups.SelectMany(group => group.Items).FirstOrDefault(item => Equals(item.Value, value));

        public System.Collections.Generic.List<GalleryItem> GetCheckedItems() => Groups.SelectMany(group => group.Items).Where(item => item.Checked).ToList();

        public System.Collections.Generic.List<GalleryItem> GetAllItems() => Groups.SelectMany(group => group.Items).ToList();

        public void SetItemCheck(GalleryItem item, bool isChecked)
        {
            if (isChecked && (ItemCheckMode == ItemCheckMode.SingleCheck || ItemCheckMode == ItemCheckMode.SingleRadio))
                foreach (var other in GetAllItems())
                    other.Checked = false;
            item.Checked = isChecked;
            ItemCheckedChanged?.Invoke(this, new GalleryItemClickEventArgs(this, item));
        }

        public void ClickItem(GalleryItem item)
        {
            if (ItemCheckMode != ItemCheckMode.None)
                SetItemCheck(item, ItemCheckMode == ItemCheckMode.SingleRadio || !item.Checked);
            ItemClick?.Invoke(this, new GalleryItemClickEventArgs(this, item));
        }

        internal void OnChanged()
        {
            if (updateCount == 0)
                Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Menu items for the visible groups and items; clicking one clicks the gallery item.</summary>
        internal void FillMenu(ToolStripItemCollection target)
        {
            foreach (var group in Groups)
            {
                if (!group.Visible)
                    continue;
                if (ShowGroupCaption && !string.IsNullOrEmpty(group.Caption))
                    target.Add(new ToolStripLabel(group.Caption) { Font = new Font(SystemFonts.MenuFont, FontStyle.Bold) });
                foreach (var item in group.Items)
                {
                    if (!item.Visible)
                        continue;
                    var galleryItem = item;
                    var menuItem = new ToolStripMenuItem(item.Caption, item.Image ?? item.ImageOptions.Image) { Checked = item.Checked, Enabled = item.Enabled, ToolTipText = item.Description };
                    menuItem.Click += (sender, e) => ClickItem(galleryItem);
                    target.Add(menuItem);
                }
            }
        }
    }

    public class InplaceGalleryEventArgs : EventArgs
    {
        public InplaceGalleryEventArgs(InRibbonGallery gallery, InDropDownGallery popupGallery)
        {
            Gallery = gallery;
            PopupGallery = popupGallery;
        }

        public InRibbonGallery Gallery { get; }
        public InDropDownGallery PopupGallery { get; }
    }

    public delegate void InplaceGalleryEventHandler(object sender, InplaceGalleryEventArgs e);

    public class InRibbonGallery : BaseGallery
    {
        public event InplaceGalleryEventHandler InitDropDownGallery;

        public RibbonGalleryBarItem OwnerItem { get; internal set; }
        public bool AllowDrawSelection { get; set; }

        internal InDropDownGallery CreateDropDownGallery()
        {
            var dropDown = new InDropDownGallery { ShowGroupCaption = ShowGroupCaption };
            foreach (var group in Groups)
                dropDown.Groups.Add(group);
            InitDropDownGallery?.Invoke(this, new InplaceGalleryEventArgs(this, dropDown));
            return dropDown;
        }
    }

    public class InDropDownGallery : BaseGallery
    {
        public GalleryDropDown GalleryDropDown { get; internal set; }
        public bool ShowItemText2 { get; set; }
    }

    public class GalleryControlGallery : BaseGallery
    {
    }

    public class GalleryDropDown : PopupMenu
    {
        public GalleryDropDown()
        {
            Gallery = new InDropDownGallery { GalleryDropDown = this };
        }

        public GalleryDropDown(IContainer container) : this()
        {
            container?.Add(this);
        }

        public InDropDownGallery Gallery { get; }
    }

    public class RibbonGalleryBarItem : BarItem
    {
        public RibbonGalleryBarItem()
        {
            Gallery = new InRibbonGallery { OwnerItem = this };
            Gallery.ItemClick += (sender, e) => GalleryItemClick?.Invoke(this, e);
        }

        public RibbonGalleryBarItem(BarManager manager) : this()
        {
            manager?.Items.Add(this);
        }

        public event GalleryItemClickEventHandler GalleryItemClick;
        public event InplaceGalleryEventHandler GalleryInitDropDownGallery { add => Gallery.InitDropDownGallery += value; remove => Gallery.InitDropDownGallery -= value; }

        public InRibbonGallery Gallery { get; }
        public GalleryDropDown GalleryDropDown { get; set; }

        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            ToolStripDropDownItem item = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
            BarItemLink.BindToolStripItem(this, link, item, inMenu);
            item.DropDownItems.Add(new ToolStripMenuItem());
            item.DropDownOpening += (sender, e) =>
            {
                item.DropDownItems.Clear();
                Gallery.CreateDropDownGallery();
                Gallery.FillMenu(item.DropDownItems);
            };
            return item;
        }
    }

    public class GalleryControl : Control
    {
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };

        public GalleryControl()
        {
            Gallery = new GalleryControlGallery();
            Gallery.Changed += (sender, e) => Rebuild();
            Controls.Add(panel);
        }

        public GalleryControlGallery Gallery { get; }

        private void Rebuild()
        {
            panel.Controls.Clear();
            foreach (var group in Gallery.Groups)
            {
                if (!group.Visible)
                    continue;
                if (Gallery.ShowGroupCaption && !string.IsNullOrEmpty(group.Caption))
                    panel.Controls.Add(new Label { Text = group.Caption, AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
                panel.SetFlowBreak(panel.Controls.Count > 0 ? panel.Controls[panel.Controls.Count - 1] : panel, true);
                foreach (var item in group.Items)
                {
                    if (!item.Visible)
                        continue;
                    var galleryItem = item;
                    var button = new Button { Text = Gallery.ShowItemText ? item.Caption : string.Empty, Image = item.Image ?? item.ImageOptions.Image, TextImageRelation = TextImageRelation.ImageAboveText, AutoSize = true, FlatStyle = FlatStyle.Flat };
                    button.Click += (sender, e) => Gallery.ClickItem(galleryItem);
                    panel.Controls.Add(button);
                }
            }
        }
    }
}

namespace DevExpress.XtraBars.Ribbon.Gallery
{
    public class GalleryItemCollection : Collection<GalleryItem>
    {
        private readonly GalleryItemGroup group;

        internal GalleryItemCollection(GalleryItemGroup group)
        {
            this.group = group;
        }

        public void AddRange(GalleryItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, GalleryItem item)
        {
            item.GalleryGroup?.Items.Remove(item);
            base.InsertItem(index, item);
            item.GalleryGroup = group;
            group.Gallery?.OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].GalleryGroup = null;
            base.RemoveItem(index);
            group.Gallery?.OnChanged();
        }
    }

    public class GalleryItemGroupCollection : Collection<GalleryItemGroup>
    {
        private readonly BaseGallery gallery;

        internal GalleryItemGroupCollection(BaseGallery gallery)
        {
            this.gallery = gallery;
        }

        public void AddRange(GalleryItemGroup[] groups)
        {
            foreach (var group in groups)
                Add(group);
        }

        protected override void InsertItem(int index, GalleryItemGroup group)
        {
            base.InsertItem(index, group);
            group.Gallery = gallery;
            gallery.OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            gallery.OnChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            gallery.OnChanged();
        }
    }
}
