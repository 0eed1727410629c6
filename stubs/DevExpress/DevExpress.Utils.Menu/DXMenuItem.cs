// Stand-in for DevExpress Utils.Menu: DXMenuItem and its kinds, the menus that grids and editors show on right
// click (shown here as a ContextMenuStrip), and IDXMenuManager.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils.Menu
{
    public interface IDXMenuManager
    {
        void ShowPopupMenu(DXPopupMenu menu, Control control, Point position);
    }

    public class DXMenuItem
    {
        public DXMenuItem() { }

        public DXMenuItem(string caption)
        {
            Caption = caption;
        }

        public DXMenuItem(string caption, EventHandler click) : this(caption)
        {
            if (click != null)
                Click += click;
        }

        public DXMenuItem(string caption, EventHandler click, Image image) : this(caption, click)
        {
            Image = image;
        }

        public DXMenuItem(string caption, EventHandler click, Image image, Image imageDisabled) : this(caption, click, image) { }

        public event EventHandler Click;

        public string Caption { get; set; } = string.Empty;
        public Image Image { get; set; }
        public Image ImageDisabled { get; set; }
        public DXMenuItemImageOptions ImageOptions { get; } = new DXMenuItemImageOptions();
        public Utils.Svg.SvgImage SvgImage { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool BeginGroup { get; set; }
        public object Tag { get; set; }
        public Keys Shortcut { get; set; }
        public DXSubMenuItem Collection { get; internal set; }
        public SuperToolTip SuperTip { get; set; }
        public DXMenuItemPriority Priority { get; set; }

        public void GenerateClickEvent() => OnClick();

        protected virtual void OnClick() => Click?.Invoke(this, EventArgs.Empty);

        internal virtual ToolStripItem CreateToolStripItem()
        {
            var item = new ToolStripMenuItem(Caption, Image ?? ImageOptions.Image) { Enabled = Enabled, Visible = Visible, ShortcutKeys = IsValidShortcut(Shortcut) ? Shortcut : Keys.None };
            item.Click += (sender, e) => OnClick();
            return item;
        }

        private static bool IsValidShortcut(Keys keys) => keys != Keys.None && (keys & Keys.Modifiers) != 0;
    }

    public enum DXMenuItemPriority { Normal, High, Low }

    public class DXMenuItemImageOptions
    {
        public Image Image { get; set; }
        public Utils.Svg.SvgImage SvgImage { get; set; }
    }

    public class DXMenuCheckItem : DXMenuItem
    {
        public DXMenuCheckItem() { }

        public DXMenuCheckItem(string caption) : base(caption) { }

        public DXMenuCheckItem(string caption, bool isChecked) : base(caption)
        {
            Checked = isChecked;
        }

        public DXMenuCheckItem(string caption, bool isChecked, Image image, EventHandler checkedChanged) : this(caption, isChecked)
        {
            Image = image;
            if (checkedChanged != null)
                CheckedChanged += checkedChanged;
        }

        public event EventHandler CheckedChanged;

        public bool Checked { get; set; }

        protected override void OnClick()
        {
            Checked = !Checked;
            base.OnClick();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        internal override ToolStripItem CreateToolStripItem()
        {
            var item = (ToolStripMenuItem)base.CreateToolStripItem();
            item.Checked = Checked;
            return item;
        }
    }

    public class DXMenuItemCollection : Collection<DXMenuItem>
    {
        private readonly DXSubMenuItem owner;

        internal DXMenuItemCollection(DXSubMenuItem owner)
        {
            this.owner = owner;
        }

        public void AddRange(DXMenuItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        public DXMenuItem this[string caption]
        {
            get
            {
                foreach (var item in this)
                    if (item.Caption == caption)
                        return item;
                return null;
            }
        }

        protected override void InsertItem(int index, DXMenuItem item)
        {
            base.InsertItem(index, item);
            item.Collection = owner;
        }
    }

    public class DXSubMenuItem : DXMenuItem
    {
        public DXSubMenuItem()
        {
            Items = new DXMenuItemCollection(this);
        }

        public DXSubMenuItem(string caption) : this()
        {
            Caption = caption;
        }

        public DXSubMenuItem(string caption, EventHandler beforePopup) : this(caption)
        {
            if (beforePopup != null)
                BeforePopup += beforePopup;
        }

        public event EventHandler BeforePopup;
        public event EventHandler CloseUp;

        public DXMenuItemCollection Items { get; }

        internal void RaiseBeforePopup() => BeforePopup?.Invoke(this, EventArgs.Empty);

        internal void RaiseCloseUp() => CloseUp?.Invoke(this, EventArgs.Empty);

        internal void FillToolStrip(ToolStripItemCollection target)
        {
            foreach (var item in Items)
            {
                if (!item.Visible)
                    continue;
                if (item.BeginGroup && target.Count > 0)
                    target.Add(new ToolStripSeparator());
                target.Add(item.CreateToolStripItem());
            }
        }

        internal override ToolStripItem CreateToolStripItem()
        {
            var item = new ToolStripMenuItem(Caption, Image ?? ImageOptions.Image) { Enabled = Enabled, Visible = Visible };
            item.DropDownItems.Add(new ToolStripMenuItem());
            item.DropDownOpening += (sender, e) =>
            {
                RaiseBeforePopup();
                item.DropDownItems.Clear();
                FillToolStrip(item.DropDownItems);
            };
            item.DropDownClosed += (sender, e) => RaiseCloseUp();
            return item;
        }
    }

    public enum MenuViewType { Menu, RibbonMiniToolbar, Toolbar }

    public class DXPopupMenu : DXSubMenuItem
    {
        public DXPopupMenu() { }

        public DXPopupMenu(EventHandler beforePopup) : this()
        {
            if (beforePopup != null)
                BeforePopup += beforePopup;
        }

        public MenuViewType MenuViewType { get; set; }
        public bool ShowCaption { get; set; }

        /// <summary>Shows the menu at a point of a control.</summary>
        public void ShowPopup(Control control, Point position)
        {
            RaiseBeforePopup();
            var menu = new ContextMenuStrip();
            FillToolStrip(menu.Items);
            menu.Closed += (sender, e) => RaiseCloseUp();
            menu.Show(control, position);
        }
    }

    public static class MenuManagerHelper
    {
        public static void ShowMenu(DXPopupMenu menu, LookAndFeel.UserLookAndFeel lookAndFeel, IDXMenuManager manager, Control control, Point position)
        {
            if (manager != null)
                manager.ShowPopupMenu(menu, control, position);
            else
                menu.ShowPopup(control, position);
        }
    }
}
