// Stand-in for DevExpress XtraBars: BarItemLink (one place where a BarItem shows: a bar, page group, menu),
// the link collections, LinkPersistInfo and BarShortcut.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class BarItemLink
    {
        internal BarItemLink(BarItem item, BarItemLinks owner)
        {
            Item = item;
            Owner = owner;
        }

        public BarItem Item { get; }
        internal BarItemLinks Owner { get; }
        public bool BeginGroup { get; set; }
        public object Data { get; set; }
        public string Caption { get => Item.Caption; set => Item.Caption = value; }
        public bool Visible { get; set; } = true;
        public bool Enabled => Item.Enabled;
        public Ribbon.RibbonItemStyles UserRibbonStyle { get; set; }
        public BarItemPaintStyle UserPaintStyle { get; set; }
        public string UserCaption { get; set; }
        public Rectangle ScreenBounds => Rectangle.Empty;
        public Rectangle Bounds => Rectangle.Empty;
        public bool IsLinkInMenu => Owner?.Owner is PopupMenuBase || Owner?.Owner is BarSubItem;

        /// <summary>Where the link's container is, as a control on screen (for menus dropped from it).</summary>
        internal Control ShownOn { get; set; }

        public void Focus() { }

        public void ShowPopup() => (Item as BarSubItem)?.ShowPopup(this);

        internal static void BindToolStripItem(BarItem item, BarItemLink link, ToolStripItem stripItem, bool inMenu)
        {
            void Update()
            {
                stripItem.Text = (string.IsNullOrEmpty(link?.UserCaption) ? item.Caption : link.UserCaption).Replace("&&", "&");
                stripItem.Image = inMenu ? item.ImageOptions.GetImage() : item.ImageOptions.GetImage() ?? item.ImageOptions.GetLargeImage();
                stripItem.Enabled = item.Enabled;
                stripItem.Visible = item.IsVisible && (link == null || link.Visible);
                stripItem.ToolTipText = string.IsNullOrEmpty(item.Hint) ? item.SuperTip?.ToString() ?? item.Description : item.Hint;
                stripItem.DisplayStyle = stripItem.Image == null || inMenu ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.ImageAndText;
                if (stripItem is ToolStripMenuItem menuItem && item.ItemShortcut != null && item.ItemShortcut.Key != Keys.None)
                    menuItem.ShortcutKeyDisplayString = item.ItemShortcut.ToString();
                if (item is BarButtonItem button)
                {
                    if (stripItem is ToolStripButton toolButton)
                        toolButton.Checked = button.Down;
                    else if (stripItem is ToolStripMenuItem menuButton)
                        menuButton.Checked = button.Down;
                }
                else if (item is BarCheckItem check)
                {
                    if (stripItem is ToolStripButton toolButton)
                        toolButton.Checked = check.Checked;
                    else if (stripItem is ToolStripMenuItem menuButton)
                        menuButton.Checked = check.Checked;
                }
            }
            Update();
            EventHandler changed = (sender, e) => Update();
            item.Changed += changed;
            stripItem.Disposed += (sender, e) => item.Changed -= changed;
        }
    }

    public class BarEditItemLink : BarItemLink
    {
        internal BarEditItemLink(BarEditItem item, BarItemLinks owner) : base(item, owner) { }

        public new BarEditItem Item => (BarEditItem)base.Item;

        public void ShowEditor() { }

        public void CloseEditor() { }
    }

    /// <summary>An ordered list of links; the owner (a bar, page group, sub-menu or popup menu) rebuilds its view when it changes.</summary>
    public class BarItemLinks : IEnumerable<BarItemLink>
    {
        private readonly List<BarItemLink> links = new List<BarItemLink>();

        internal BarItemLinks(object owner)
        {
            Owner = owner;
        }

        internal object Owner { get; }

        public event EventHandler CollectionChanged;

        public int Count => links.Count;

        public BarItemLink this[int index] => links[index];

        public BarItemLink Add(BarItem item) => Insert(links.Count, item);

        public BarItemLink Add(BarItem item, bool beginGroup)
        {
            var link = Add(item);
            link.BeginGroup = beginGroup;
            return link;
        }

        public BarItemLink AddItem(BarItem item) => Add(item);

        public void AddRange(BarItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        public BarItemLink Insert(int index, BarItem item)
        {
            var link = item is BarEditItem edit ? new BarEditItemLink(edit, this) : new BarItemLink(item, this);
            links.Insert(Math.Max(0, Math.Min(index, links.Count)), link);
            item.links.Add(link);
            OnChanged();
            return link;
        }

        public BarItemLink Insert(BarItemLink before, BarItem item) => Insert(before == null ? links.Count : links.IndexOf(before), item);

        public void Remove(BarItemLink link)
        {
            if (link != null && links.Remove(link))
            {
                link.Item.links.Remove(link);
                OnChanged();
            }
        }

        public void Remove(BarItem item)
        {
            foreach (var link in links.FindAll(l => l.Item == item))
                Remove(link);
        }

        public void RemoveAt(int index) => Remove(links[index]);

        public void Clear()
        {
            foreach (var link in links)
                link.Item.links.Remove(link);
            links.Clear();
            OnChanged();
        }

        public bool Contains(BarItem item) => links.Exists(l => l.Item == item);

        public int IndexOf(BarItemLink link) => links.IndexOf(link);

        public IEnumerator<BarItemLink> GetEnumerator() => links.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnChanged() => CollectionChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>Fills a tool strip item list with one WinForms item per visible link, separators before group starts.</summary>
        internal void FillToolStrip(ToolStripItemCollection target, bool inMenu, Control shownOn)
        {
            foreach (var link in links)
            {
                if (!link.Item.IsVisible || !link.Visible)
                    continue;
                if (link.BeginGroup && target.Count > 0)
                    target.Add(new ToolStripSeparator());
                link.ShownOn = shownOn;
                target.Add(link.Item.CreateToolStripItem(link, inMenu));
            }
        }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }

        public LinkPersistInfo(BarItem item, bool beginGroup)
        {
            Item = item;
            BeginGroup = beginGroup;
        }

        public LinkPersistInfo(BarLinkUserDefines userDefines, BarItem item, bool beginGroup) : this(item, beginGroup) { }

        public LinkPersistInfo(BarLinkUserDefines userDefines, BarItem item, string caption, bool beginGroup, bool visible, bool userVisible, int width, BarItemPaintStyle paintStyle) : this(item, beginGroup)
        {
            Visible = visible;
        }

        public BarItem Item { get; set; }
        public bool BeginGroup { get; set; }
        public bool Visible { get; set; } = true;
    }

    [Flags]
    public enum BarLinkUserDefines { None = 0, Caption = 1, Glyph = 2, PaintStyle = 4, Width = 8 }

    /// <summary>LinksPersistInfo: links given in a designer's form, turned into links of the owner.</summary>
    public class LinksInfo : List<LinkPersistInfo>
    {
        private readonly BarItemLinks links;

        internal LinksInfo(BarItemLinks links)
        {
            this.links = links;
        }

        public new void Add(LinkPersistInfo info)
        {
            base.Add(info);
            links.Add(info.Item, info.BeginGroup).Visible = info.Visible;
        }

        public new void AddRange(IEnumerable<LinkPersistInfo> infos)
        {
            foreach (var info in infos)
                Add(info);
        }
    }

    public class BarShortcut
    {
        public static readonly BarShortcut Empty = new BarShortcut(Keys.None);

        public BarShortcut(Keys key)
        {
            Key = key;
        }

        public BarShortcut(Keys key, Keys secondKey) : this(key)
        {
            SecondKey = secondKey;
        }

        public BarShortcut(Shortcut shortcut) : this((Keys)shortcut) { }

        public Keys Key { get; }
        public Keys SecondKey { get; }
        public bool IsExist => Key != Keys.None;

        public override bool Equals(object obj) => obj is BarShortcut other && other.Key == Key && other.SecondKey == SecondKey;

        public override int GetHashCode() => Key.GetHashCode() ^ SecondKey.GetHashCode();

        public static bool operator ==(BarShortcut left, BarShortcut right) => ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));

        public static bool operator !=(BarShortcut left, BarShortcut right) => !(left == right);

        public override string ToString()
        {
            if (Key == Keys.None)
                return string.Empty;
            var converter = new KeysConverter();
            var text = converter.ConvertToString(Key);
            return SecondKey == Keys.None ? text : text + ", " + converter.ConvertToString(SecondKey);
        }
    }
}
