// Stand-in for DevExpress XtraBars.Ribbon: the ribbon's pages, page groups and page categories, and their collections.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Utils;

namespace DevExpress.XtraBars.Ribbon
{
    [Flags]
    public enum RibbonItemStyles { Default = 0, Large = 1, SmallWithText = 2, SmallWithoutText = 4, All = 7 }

    /// <summary>A collection that tells its ribbon to show itself anew when it changes.</summary>
    public class RibbonCollection<T> : Collection<T>
    {
        internal Action<T> Attached;
        internal Action Changed;

        public void AddRange(T[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        public void AddRange(System.Collections.Generic.IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Attached?.Invoke(item);
            Changed?.Invoke();
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            Attached?.Invoke(item);
            Changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed?.Invoke();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed?.Invoke();
        }
    }

    public class RibbonPageGroupItemLinkCollection : BarItemLinks
    {
        internal RibbonPageGroupItemLinkCollection(RibbonPageGroup owner) : base(owner) { }
    }

    public class RibbonPageGroup : Component
    {
        private string text = string.Empty;
        private bool visible = true;

        public RibbonPageGroup()
        {
            ItemLinks = new RibbonPageGroupItemLinkCollection(this);
            ItemLinks.CollectionChanged += (sender, e) => Page?.Ribbon?.InvalidateRibbon();
        }

        public RibbonPageGroup(string text) : this()
        {
            this.text = text;
        }

        public event RibbonPageGroupEventHandler CaptionButtonClick;

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public RibbonPageGroupItemLinkCollection ItemLinks { get; }
        public bool ShowCaptionButton { get; set; } = true;
        public DevExpress.Utils.DefaultBoolean CaptionButtonVisible { get; set; }
        public bool AllowTextClipping { get; set; } = true;
        public bool AllowMinimize { get; set; } = true;
        public RibbonPageGroupState State { get; set; }
        public Image Glyph { get; set; }
        public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();
        public RibbonPageGroupItemsLayout ItemsLayout { get; set; }
        public int MergeOrder { get; set; }
        public string KeyTip { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public RibbonPage Page { get; internal set; }
        public RibbonControl Ribbon => Page?.Ribbon;

        /// <summary>The items linked in this group.</summary>
        public System.Collections.Generic.List<BarItem> Items
        {
            get
            {
                var items = new System.Collections.Generic.List<BarItem>();
                foreach (var link in ItemLinks)
                    items.Add(link.Item);
                return items;
            }
        }

        public string Text
        {
            get => text;
            set { text = value; Page?.Ribbon?.InvalidateRibbon(); }
        }

        public bool Visible
        {
            get => visible;
            set { visible = value; Page?.Ribbon?.InvalidateRibbon(); }
        }

        internal void RaiseCaptionButtonClick() => CaptionButtonClick?.Invoke(this, new RibbonPageGroupEventArgs(this));
    }

    public enum RibbonPageGroupState { Auto, Expanded, Collapsed }

    public enum RibbonPageGroupItemsLayout { Default, OneRow, TwoRows, ThreeRows }

    public class RibbonPageGroupEventArgs : EventArgs
    {
        public RibbonPageGroupEventArgs(RibbonPageGroup group)
        {
            PageGroup = group;
        }

        public RibbonPageGroup PageGroup { get; }
    }

    public delegate void RibbonPageGroupEventHandler(object sender, RibbonPageGroupEventArgs e);

    public class RibbonPageGroupCollection : RibbonCollection<RibbonPageGroup>
    {
        public RibbonPageGroup GetGroupByName(string name)
        {
            foreach (var group in this)
                if (group.Name == name)
                    return group;
            return null;
        }
    }

    public class RibbonPage : Component
    {
        private string text = string.Empty;
        private bool visible = true;

        public RibbonPage()
        {
            Groups = new RibbonPageGroupCollection();
            Groups.Attached = group => group.Page = this;
            Groups.Changed = () => Ribbon?.InvalidateRibbon();
        }

        public RibbonPage(string text) : this()
        {
            this.text = text;
        }

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public RibbonPageGroupCollection Groups { get; }
        public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();
        public Image Image { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public string KeyTip { get; set; }
        public int MergeOrder { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public RibbonPageCategory Category { get; internal set; }
        public RibbonControl Ribbon { get; internal set; }

        public string Text
        {
            get => text;
            set { text = value; Ribbon?.InvalidateRibbon(); }
        }

        public bool Visible
        {
            get => visible;
            set { visible = value; Ribbon?.InvalidateRibbon(); }
        }

        /// <summary>Shown when it is visible and, for a page of a category, when the category is.</summary>
        internal bool IsShown => visible && (Category == null || Category.Visible);

        public RibbonPageGroup GetGroupByName(string name) => Groups.GetGroupByName(name);
    }

    public class RibbonPageCollection : RibbonCollection<RibbonPage>
    {
        public RibbonPage this[string text]
        {
            get
            {
                foreach (var page in this)
                    if (page.Text == text)
                        return page;
                return null;
            }
        }

        public RibbonPage GetPageByName(string name)
        {
            foreach (var page in this)
                if (page.Name == name)
                    return page;
            return null;
        }
    }

    public class RibbonPageCategory : Component
    {
        private string text = string.Empty;
        private bool visible = true;

        public RibbonPageCategory()
        {
            Pages = new RibbonPageCollection();
            Pages.Attached = page =>
            {
                page.Category = this;
                page.Ribbon = Ribbon;
            };
            Pages.Changed = () => Ribbon?.InvalidateRibbon();
        }

        public RibbonPageCategory(string text, Color color) : this()
        {
            this.text = text;
            Color = color;
        }

        public RibbonPageCategory(string text, Color color, bool visible) : this(text, color)
        {
            this.visible = visible;
        }

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public Color Color { get; set; }
        public RibbonPageCollection Pages { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool AutoStretchPageHeaders { get; set; }
        public RibbonControl Ribbon { get; internal set; }

        public string Text
        {
            get => text;
            set { text = value; Ribbon?.InvalidateRibbon(); }
        }

        public bool Visible
        {
            get => visible;
            set { visible = value; Ribbon?.InvalidateRibbon(); }
        }
    }

    public class RibbonPageCategoryCollection : RibbonCollection<RibbonPageCategory>
    {
        public RibbonPageCategory this[string text]
        {
            get
            {
                foreach (var category in this)
                    if (category.Text == text)
                        return category;
                return null;
            }
        }
    }
}
