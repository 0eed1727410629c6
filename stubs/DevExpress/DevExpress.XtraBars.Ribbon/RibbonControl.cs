// Stand-in for DevExpress XtraBars.Ribbon: RibbonControl, the command ribbon of a form. Shown here as a tab strip of
// the visible pages, each page a tool strip of its groups' items, with the quick access toolbar above it.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars.Ribbon
{
    public enum ShowPageHeadersMode { Default, Show, Hide, ShowOnMultiplePages }

    public enum RibbonQuickAccessToolbarLocation { Default, Above, Below, Hidden }

    public enum RibbonControlStyle { Default, Office2007, Office2010, Office2013, Office2019, MacOffice, TabletOffice, OfficeUniversal }

    public enum RibbonVisibility { Auto, Visible, Hidden }

    public enum CommandLayout { Auto, Classic, Simplified }

    public enum RibbonControlColorScheme { Default, Blue, Yellow, Green, Orange, Purple }

    public class RibbonOptionsAnimation
    {
        public DefaultBoolean PageCategoryShowAnimation { get; set; }
        public DefaultBoolean Reduction { get; set; }
    }

    public class RibbonEmptyAreaImageOptions
    {
        public Image Image { get; set; }
        public Padding ImagePadding { get; set; }
        public bool ImageToolTip { get; set; }
    }

    public class RibbonQuickAccessToolbar
    {
        internal RibbonQuickAccessToolbar(RibbonControl ribbon)
        {
            Ribbon = ribbon;
            ItemLinks = new BarItemLinks(this);
            ItemLinks.CollectionChanged += (sender, e) => ribbon.InvalidateRibbon();
        }

        public RibbonControl Ribbon { get; }
        public BarItemLinks ItemLinks { get; }
        public bool ShowCustomizeItem { get; set; } = true;
    }

    public class RibbonBarManager : BarManager
    {
        public RibbonBarManager(RibbonControl ribbon)
        {
            Ribbon = ribbon;
        }

        public RibbonControl Ribbon { get; }
        public bool ShowScreenTipsInMenus { get; set; }

        /// <summary>The editor of a bar edit item that has the focus, if any.</summary>
        public DevExpress.XtraEditors.BaseEdit ActiveEditor => FindFocused(Ribbon) as DevExpress.XtraEditors.BaseEdit;

        public BarItemLink ActiveEditItemLink
        {
            get
            {
                var editor = ActiveEditor;
                if (editor == null)
                    return null;
                foreach (var item in Ribbon.Items)
                    if (item is BarEditItem edit && edit.Links.Count > 0 && edit.Edit == editor.Properties.Tag)
                        return edit.Links[0];
                return null;
            }
        }

        private static Control FindFocused(Control control)
        {
            if (control == null)
                return null;
            foreach (Control child in control.Controls)
            {
                if (child is DevExpress.XtraEditors.BaseEdit && child.ContainsFocus)
                    return child;
                var found = FindFocused(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        public event ItemClickEventHandler ItemPress;
        public event ShortcutItemClickEventHandler ShortcutItemClick;
    }

    public class ShortcutItemClickEventArgs : CancelEventArgs
    {
        public ShortcutItemClickEventArgs(BarItem item, BarShortcut shortcut)
        {
            Item = item;
            Shortcut = shortcut;
        }

        public BarItem Item { get; }
        public BarShortcut Shortcut { get; }
    }

    public delegate void ShortcutItemClickEventHandler(object sender, ShortcutItemClickEventArgs e);

    public class RibbonExpandCollapseItem : BarButtonItem
    {
    }

    public class RibbonHitInfo
    {
        public RibbonPage Page { get; internal set; }
        public RibbonPageGroup PageGroup { get; internal set; }
        public BarItemLink Item { get; internal set; }
        public RibbonPageCategory PageCategory { get; internal set; }
        public BaseGallery Gallery { get; internal set; }
        public GalleryItem GalleryItem { get; internal set; }
        public bool InGalleryItem => GalleryItem != null;
        public bool InPage => Page != null;
        public bool InPageGroup => PageGroup != null;
        public bool InItem => Item != null;
        public bool InPageCategory => PageCategory != null;
        public RibbonHitTest HitTest { get; internal set; }
        public Point HitPoint { get; internal set; }
    }

    public enum RibbonHitTest { None, PageHeader, PageGroup, Item, PageHeaderCategory, Panel }

    public class RibbonCustomizationMenuEventArgs : EventArgs
    {
        public RibbonCustomizationMenuEventArgs(PopupMenu menu, BarItemLink link)
        {
            CustomizationMenu = menu;
            Link = link;
        }

        public PopupMenu CustomizationMenu { get; }
        public BarItemLink Link { get; }
        public RibbonHitInfo HitInfo { get; set; }
        public bool ShowCustomizationMenu { get; set; } = true;
    }

    public delegate void RibbonCustomizationMenuEventHandler(object sender, RibbonCustomizationMenuEventArgs e);

    public class CustomizeQatMenuEventArgs : EventArgs
    {
        public CustomizeQatMenuEventArgs(BarItemLinks itemLinks)
        {
            ItemLinks = itemLinks;
        }

        public BarItemLinks ItemLinks { get; }
    }

    public delegate void CustomizeQatMenuEventHandler(object sender, CustomizeQatMenuEventArgs e);

    public class RibbonPageChangingEventArgs : CancelEventArgs
    {
        public RibbonPageChangingEventArgs(RibbonPage page)
        {
            Page = page;
        }

        public RibbonPage Page { get; }
    }

    public delegate void RibbonPageChangingEventHandler(object sender, RibbonPageChangingEventArgs e);

    [Designer("System.Windows.Forms.Design.ControlDesigner, System.Design")]
    public class RibbonControl : Control, ISupportInitialize
    {
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill, Appearance = TabAppearance.Normal };
        private readonly ToolStrip quickAccess = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, RenderMode = ToolStripRenderMode.System };
        private RibbonPage selectedPage;
        private bool dirty = true;
        private bool rebuildPosted;
        private bool minimized;
        private bool updatingTabs;
        private int maxItemId;
        private int updateCount;

        /// <summary>The screen's dots per inch, which menus scale their widths by (Mono's Control has no DeviceDpi).</summary>
        public new int DeviceDpi
        {
            get
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    return (int)graphics.DpiX;
            }
        }

        public RibbonControl()
        {
            Items = new BarItems(this);
            Manager = new RibbonBarManager(this);
            Toolbar = new RibbonQuickAccessToolbar(this);
            ExpandCollapseItem = new RibbonExpandCollapseItem();
            Items.Add(ExpandCollapseItem);
            ExpandCollapseItem.ItemClick += (sender, e) => Minimized = !Minimized;
            Pages = new RibbonPageCollection();
            Pages.Attached = page => page.Ribbon = this;
            Pages.Changed = InvalidateRibbon;
            PageCategories = new RibbonPageCategoryCollection();
            PageCategories.Attached = category =>
            {
                category.Ribbon = this;
                foreach (var page in category.Pages)
                    page.Ribbon = this;
            };
            PageCategories.Changed = InvalidateRibbon;
            Dock = DockStyle.Top;
            Height = 120;
            Controls.Add(tabs);
            Controls.Add(quickAccess);
            tabs.SelectedIndexChanged += OnTabSelected;
            tabs.MouseDoubleClick += (sender, e) => Minimized = !Minimized;
            quickAccess.MouseUp += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right)
                    ShowQatMenu(e.Location);
            };
        }

        public event EventHandler SelectedPageChanged;
        public event RibbonPageChangingEventHandler SelectedPageChanging;
        public event ItemClickEventHandler ItemClick;
        public event EventHandler MinimizedChanged;
        public event RibbonCustomizationMenuEventHandler ShowCustomizationMenu;
        public event CustomizeQatMenuEventHandler CustomizeQatMenu;
        public event EventHandler ApplicationButtonClick;
        public event EventHandler Merge;
        public event EventHandler UnMerge;

        public BarItems Items { get; }
        public RibbonBarManager Manager { get; }
        public RibbonPageCollection Pages { get; }
        public RibbonPageCategoryCollection PageCategories { get; }
        public RibbonQuickAccessToolbar Toolbar { get; }
        public RibbonExpandCollapseItem ExpandCollapseItem { get; }
        public RepositoryItemCollection RepositoryItems => Manager.RepositoryItems;
        public RibbonOptionsAnimation OptionsAnimation { get; } = new RibbonOptionsAnimation();
        public RibbonEmptyAreaImageOptions EmptyAreaImageOptions { get; } = new RibbonEmptyAreaImageOptions();
        public RibbonStatusBar StatusBar { get; set; }
        public RibbonQuickAccessToolbarLocation ToolbarLocation { get; set; }
        public ShowPageHeadersMode ShowPageHeadersMode { get; set; }
        public RibbonControlStyle RibbonStyle { get; set; }
        public RibbonVisibility RibbonVisibility { get; set; }
        public CommandLayout CommandLayout { get; set; }
        public RibbonControlColorScheme ColorScheme { get; set; }
        public string ApplicationButtonText { get; set; }
        public Image ApplicationIcon { get; set; }
        public object ApplicationButtonDropDownControl { get; set; }
        public DefaultBoolean ShowApplicationButton { get; set; }
        public DefaultBoolean ShowExpandCollapseButton { get; set; }
        public DefaultBoolean ShowToolbarCustomizeItem { get; set; }
        public DefaultBoolean ShowDisplayOptionsMenuButton { get; set; }
        public DefaultBoolean ShowQatLocationSelector { get; set; }
        public bool ShowCategoryInCaption { get; set; }
        public bool ShowItemCaptionsInQAT { get; set; }
        public bool ShowSearchItem { get; set; }
        public bool AllowCustomization { get; set; }
        public bool AllowMinimizeRibbon { get; set; } = true;
        public bool AllowKeyTips { get; set; } = true;
        public bool AllowTrimPageText { get; set; }
        public bool AutoSizeItems { get; set; }
        public int OptionsMenuMinWidth { get; set; }
        public object Images { get; set; }
        public object LargeImages { get; set; }
        public SuperToolTip ApplicationButtonSuperTip { get; set; }
        public DevExpress.Utils.ToolTipController ToolTipController { get; set; }
        public RibbonControl MergedRibbon { get; private set; }
        public RibbonPageCategoryCollection MergedCategories => PageCategories;
        public RibbonPageCollection MergedPages => Pages;
        public ViewInfo.RibbonViewInfo ViewInfo => viewInfo ?? (viewInfo = new ViewInfo.RibbonViewInfo(this));
        private ViewInfo.RibbonViewInfo viewInfo;

        public int MaxItemId
        {
            get => maxItemId;
            set => maxItemId = Math.Max(maxItemId, value);
        }

        public bool Minimized
        {
            get => minimized;
            set
            {
                if (minimized == value)
                    return;
                minimized = value;
                Height = minimized ? quickAccess.Height + tabs.ItemSize.Height + 6 : 120;
                MinimizedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The page shown; only pages that are visible (and whose category is) can be selected.</summary>
        public RibbonPage SelectedPage
        {
            get => selectedPage;
            set
            {
                if (selectedPage == value)
                    return;
                var args = new RibbonPageChangingEventArgs(value);
                SelectedPageChanging?.Invoke(this, args);
                if (args.Cancel)
                    return;
                selectedPage = value;
                SyncSelectedTab();
                SelectedPageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>All pages: the ribbon's own, then each category's.</summary>
        public System.Collections.Generic.IEnumerable<RibbonPage> TotalPages => Pages.Concat(PageCategories.SelectMany(category => category.Pages));

        public int GetNewItemId() => maxItemId++;

        public void BeginInit() => updateCount++;

        public void EndInit()
        {
            updateCount = Math.Max(0, updateCount - 1);
            InvalidateRibbon();
        }

        public void BeginUpdate() => updateCount++;

        public void EndUpdate() => EndInit();

        public void ForceInitialize() => Rebuild();

        public void Refresh(bool force) => Rebuild();

        public void HideApplicationButtonContentControl() { }

        public void MergeRibbon(RibbonControl child)
        {
            MergedRibbon = child;
            Merge?.Invoke(this, EventArgs.Empty);
        }

        public void UnMergeRibbon()
        {
            MergedRibbon = null;
            UnMerge?.Invoke(this, EventArgs.Empty);
        }

        public void SetPopupContextMenu(Control control, PopupMenuBase menu) => Manager.SetPopupContextMenu(control, menu);

        public RibbonHitInfo CalcHitInfo(Point point)
        {
            var hit = new RibbonHitInfo { HitPoint = point };
            for (int i = 0; i < tabs.TabCount; i++)
            {
                if (tabs.GetTabRect(i).Contains(tabs.PointToClient(PointToScreen(point))))
                {
                    hit.Page = tabs.TabPages[i].Tag as RibbonPage;
                    hit.PageCategory = hit.Page?.Category;
                    hit.HitTest = RibbonHitTest.PageHeader;
                }
            }
            return hit;
        }

        public RibbonPage GetPageByName(string name) => TotalPages.FirstOrDefault(page => page.Name == name);

        internal void RaiseItemClick(ItemClickEventArgs args) => ItemClick?.Invoke(this, args);

        /// <summary>Shows the quick access toolbar's menu, which handlers may add links to.</summary>
        private void ShowQatMenu(Point location)
        {
            var menu = new PopupMenu { Ribbon = this };
            var args = new RibbonCustomizationMenuEventArgs(menu, null) { HitInfo = CalcHitInfo(location) };
            ShowCustomizationMenu?.Invoke(this, args);
            CustomizeQatMenu?.Invoke(this, new CustomizeQatMenuEventArgs(menu.ItemLinks));
            if (args.ShowCustomizationMenu && menu.ItemLinks.Count > 0)
                menu.ShowPopup(quickAccess.PointToScreen(location));
        }

        internal void RaiseApplicationButtonClick() => ApplicationButtonClick?.Invoke(this, EventArgs.Empty);

        /// <summary>Marks the ribbon's view out of date; it is built anew when the message loop is next free.</summary>
        internal void InvalidateRibbon()
        {
            dirty = true;
            if (updateCount > 0 || rebuildPosted || !IsHandleCreated)
                return;
            rebuildPosted = true;
            BeginInvoke(new Action(() =>
            {
                rebuildPosted = false;
                if (dirty)
                    Rebuild();
            }));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Rebuild();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            foreach (var item in Items)
                if (item.ItemShortcut != null && item.ItemShortcut.Key == keyData && keyData != Keys.None && item.Enabled && item.IsVisible)
                {
                    item.PerformClick();
                    return true;
                }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void Rebuild()
        {
            dirty = false;
            quickAccess.Items.Clear();
            Toolbar.ItemLinks.FillToolStrip(quickAccess.Items, false, quickAccess);
            quickAccess.Visible = ToolbarLocation != RibbonQuickAccessToolbarLocation.Hidden && quickAccess.Items.Count > 0;
            updatingTabs = true;
            tabs.SuspendLayout();
            foreach (TabPage old in tabs.TabPages)
                old.Dispose();
            tabs.TabPages.Clear();
            foreach (var page in TotalPages)
            {
                if (!page.IsShown)
                    continue;
                var tab = new TabPage(page.Text) { Tag = page };
                if (page.Category != null && !page.Category.Color.IsEmpty)
                    tab.ToolTipText = page.Category.Text;
                var strip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.Flow, RenderMode = ToolStripRenderMode.System };
                foreach (var group in page.Groups)
                {
                    if (!group.Visible)
                        continue;
                    if (strip.Items.Count > 0)
                        strip.Items.Add(new ToolStripSeparator());
                    if (!string.IsNullOrEmpty(group.Text))
                        strip.Items.Add(new ToolStripLabel(group.Text + ":") { ForeColor = SystemColors.GrayText });
                    group.ItemLinks.FillToolStrip(strip.Items, false, strip);
                }
                tab.Controls.Add(strip);
                tabs.TabPages.Add(tab);
            }
            tabs.ResumeLayout();
            updatingTabs = false;
            tabs.Visible = ShowPageHeadersMode != ShowPageHeadersMode.Hide || tabs.TabCount > 0;
            if (selectedPage == null || !selectedPage.IsShown)
                selectedPage = tabs.TabCount > 0 ? (RibbonPage)tabs.TabPages[0].Tag : null;
            SyncSelectedTab();
        }

        private void SyncSelectedTab()
        {
            updatingTabs = true;
            foreach (TabPage tab in tabs.TabPages)
                if (tab.Tag == selectedPage)
                    tabs.SelectedTab = tab;
            updatingTabs = false;
        }

        private void OnTabSelected(object sender, EventArgs e)
        {
            if (updatingTabs)
                return;
            SelectedPage = tabs.SelectedTab?.Tag as RibbonPage;
        }
    }
}
