// Stand-in for DevExpress XtraBars: the button-like bar items (button, check, static text, header, button group,
// link container, sub-menu) that the ribbon, bars and menus show.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class BarBaseButtonItem : BarItem
    {
        private bool down;

        public event ItemClickEventHandler DownChanged;

        public BarButtonStyle ButtonStyle { get; set; }
        public int GroupIndex { get; set; }
        public bool AllowAllUp { get; set; }
        public bool ActAsDropDown { get; set; }
        public bool RememberLastCommand { get; set; }
        public object DropDownControl { get; set; }
        public bool DropDownEnabled { get; set; } = true;

        public bool Down
        {
            get => down;
            set
            {
                if (down == value)
                    return;
                down = value;
                if (down && GroupIndex != 0 && Manager != null)
                    foreach (var other in Manager.Items)
                        if (other != this && other is BarBaseButtonItem button && button.GroupIndex == GroupIndex)
                            button.Down = false;
                OnChanged();
                DownChanged?.Invoke(this, new ItemClickEventArgs(this, null));
            }
        }

        protected override void OnClick(BarItemLink link)
        {
            if (ButtonStyle == BarButtonStyle.Check || ButtonStyle == BarButtonStyle.CheckDropDown)
            {
                if (!Down)
                    Down = true;
                else if (GroupIndex == 0 || AllowAllUp)
                    Down = false;
            }
        }

        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            var popup = DropDownControl as PopupMenuBase;
            if ((ButtonStyle == BarButtonStyle.DropDown || ButtonStyle == BarButtonStyle.CheckDropDown) && popup != null)
            {
                ToolStripDropDownItem dropDown = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : ActAsDropDown ? new ToolStripDropDownButton() : new ToolStripSplitButton();
                BarItemLink.BindToolStripItem(this, link, dropDown, inMenu);
                dropDown.DropDown = popup.CreateContextMenu(link?.ShownOn);
                if (dropDown is ToolStripSplitButton split)
                    split.ButtonClick += (sender, e) => PerformClick(link);
                else if (!ActAsDropDown)
                    dropDown.Click += (sender, e) => PerformClick(link);
                dropDown.DropDownOpening += (sender, e) => dropDown.DropDown = popup.CreateContextMenu(link?.ShownOn);
                return dropDown;
            }
            if ((ButtonStyle == BarButtonStyle.DropDown || ButtonStyle == BarButtonStyle.CheckDropDown) && DropDownControl is PopupControlContainer container)
            {
                var button = (ToolStripItem)base.CreateToolStripItem(link, inMenu);
                button.Click += (sender, e) => container.ShowPopup(Control.MousePosition);
                return button;
            }
            return base.CreateToolStripItem(link, inMenu);
        }
    }

    public class BarButtonItem : BarBaseButtonItem
    {
        public BarButtonItem() { }

        public BarButtonItem(BarManager manager, string caption) : base()
        {
            manager?.Items.Add(this);
            Caption = caption;
        }

        public BarButtonItem(BarManager manager, string caption, int imageIndex) : this(manager, caption)
        {
            ImageIndex = imageIndex;
        }

        public BarButtonItem(BarManager manager, string caption, int imageIndex, BarShortcut shortcut) : this(manager, caption, imageIndex)
        {
            ItemShortcut = shortcut;
        }
    }

    public enum CheckBoxVisibility { None, BeforeText, AfterText }

    public class ItemCheckedEventArgs : ItemClickEventArgs
    {
        public ItemCheckedEventArgs(BarItem item, BarItemLink link) : base(item, link) { }
    }

    public class BarCheckItem : BarBaseButtonItem
    {
        public BarCheckItem() { }

        public BarCheckItem(BarManager manager) : base()
        {
            manager?.Items.Add(this);
        }

        public BarCheckItem(BarManager manager, bool isChecked) : this(manager)
        {
            Checked = isChecked;
        }

        public event ItemClickEventHandler CheckedChanged;

        public CheckBoxVisibility CheckBoxVisibility { get; set; }
        public CheckStyles CheckStyle { get; set; }

        public bool Checked
        {
            get => Down;
            set
            {
                if (Down == value)
                    return;
                Down = value;
                CheckedChanged?.Invoke(this, new ItemClickEventArgs(this, null));
            }
        }

        protected override void OnClick(BarItemLink link)
        {
            if (!Checked)
                Checked = true;
            else if (GroupIndex == 0 || AllowAllUp)
                Checked = false;
        }
    }

    public enum CheckStyles { Standard, Radio }

    public enum BarStaticItemSize { None, Content, Spring }

    public class BarStaticItem : BarItem
    {
        public BarStaticItemSize AutoSize { get; set; } = BarStaticItemSize.Content;
        public StringAlignment TextAlignment { get; set; }
        public bool ShowImageInToolbar { get; set; } = true;
        public int LeftIndent { get; set; }
        public int RightIndent { get; set; }
        public bool AllowHtmlTextInToolTip { get; set; }

        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            var label = new ToolStripLabel();
            BarItemLink.BindToolStripItem(this, link, label, inMenu);
            label.Click += (sender, e) => PerformClick(link);
            return label;
        }
    }

    public class BarHeaderItem : BarStaticItem
    {
        public int MultiColumn { get; set; }

        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            var label = (ToolStripLabel)base.CreateToolStripItem(link, inMenu);
            label.Font = new Font(label.Font, FontStyle.Bold);
            return label;
        }
    }

    public class BarLinkContainerItem : BarItem
    {
        public BarLinkContainerItem()
        {
            ItemLinks = new BarItemLinks(this);
            LinksPersistInfo = new LinksInfo(ItemLinks);
        }

        public BarItemLinks ItemLinks { get; }
        public LinksInfo LinksPersistInfo { get; }

        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);

        public void AddItems(BarItem[] items) => ItemLinks.AddRange(items);

        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            var item = new ToolStripMenuItem();
            BarItemLink.BindToolStripItem(this, link, item, true);
            ItemLinks.FillToolStrip(item.DropDownItems, true, link?.ShownOn);
            return item;
        }
    }

    public class BarSubItem : BarLinkContainerItem
    {
        public BarSubItem() { }

        public BarSubItem(BarManager manager, string caption) : this()
        {
            manager?.Items.Add(this);
            Caption = caption;
        }

        public event EventHandler Popup;
        public event EventHandler CloseUp;
        public event ItemClickEventHandler GetItemData;

        public BarMenuAppearance MenuAppearance { get; } = new BarMenuAppearance();
        public bool ShowNavigationHeader { get; set; }
        public DevExpress.Utils.DefaultBoolean AllowDrawArrow { get; set; }

        internal void ShowPopup(BarItemLink link)
        {
            OnPopup();
            var menu = new ContextMenuStrip();
            ItemLinks.FillToolStrip(menu.Items, true, link?.ShownOn);
            menu.Closed += (sender, e) => CloseUp?.Invoke(this, EventArgs.Empty);
            menu.Show(Control.MousePosition);
        }

        internal void OnPopup()
        {
            GetItemData?.Invoke(this, new ItemClickEventArgs(this, null));
            Popup?.Invoke(this, EventArgs.Empty);
        }

        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            ToolStripDropDownItem item = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
            BarItemLink.BindToolStripItem(this, link, item, inMenu);
            item.DropDownItems.Add(new ToolStripMenuItem());
            item.DropDownOpening += (sender, e) =>
            {
                OnPopup();
                item.DropDownItems.Clear();
                ItemLinks.FillToolStrip(item.DropDownItems, true, link?.ShownOn);
            };
            item.DropDownClosed += (sender, e) => CloseUp?.Invoke(this, EventArgs.Empty);
            return item;
        }
    }

    public class BarMenuAppearance
    {
        public DevExpress.Utils.AppearanceObject Menu { get; } = new DevExpress.Utils.AppearanceObject();
        public DevExpress.Utils.AppearanceObject MenuCaption { get; } = new DevExpress.Utils.AppearanceObject();
        public DevExpress.Utils.AppearanceObject SideStrip { get; } = new DevExpress.Utils.AppearanceObject();
        public DevExpress.Utils.AppearanceObject HeaderItemAppearance { get; } = new DevExpress.Utils.AppearanceObject();
    }

    public class BarButtonGroup : BarLinkContainerItem
    {
        public BarButtonGroup() { }

        public BarButtonGroup(IContainer container) : this()
        {
            container?.Add(this);
        }

        public DevExpress.Utils.DefaultBoolean ButtonGroupsLayout { get; set; }

        internal override ToolStripItem CreateToolStripItem(BarItemLink link, bool inMenu)
        {
            if (inMenu)
                return base.CreateToolStripItem(link, inMenu);
            // On a tool strip the group's buttons stand side by side in a host panel.
            var strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, AutoSize = true, BackColor = Color.Transparent };
            ItemLinks.FillToolStrip(strip.Items, false, link?.ShownOn);
            return new ToolStripControlHost(strip) { AutoSize = true };
        }
    }
}
