// Stand-in for DevExpress XtraBars: BarManager (the items of a form and the tool bars that show them, here as
// ToolStrips docked on the form), Bar, BarAndDockingController and the docking enums.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class BarItems : Collection<BarItem>
    {
        private readonly object owner;

        internal BarItems(object owner)
        {
            this.owner = owner;
        }

        public void AddRange(BarItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        public BarItem FindById(int id)
        {
            foreach (var item in this)
                if (item.Id == id)
                    return item;
            return null;
        }

        protected override void InsertItem(int index, BarItem item)
        {
            if (item == null || Contains(item))
                return;
            base.InsertItem(index, item);
            Attach(item);
        }

        protected override void SetItem(int index, BarItem item)
        {
            base.SetItem(index, item);
            Attach(item);
        }

        private void Attach(BarItem item)
        {
            if (owner is BarManager manager)
            {
                item.Manager = manager;
                if (item.Id < 0)
                    item.Id = manager.GetNewItemId();
            }
            else if (owner is Ribbon.RibbonControl ribbon)
            {
                item.Ribbon = ribbon;
                if (item.Id < 0)
                    item.Id = ribbon.GetNewItemId();
            }
        }
    }

    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }

    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; } = true;
        public bool DrawDragBorder { get; set; } = true;
        public bool UseWholeRow { get; set; }
        public bool MultiLine { get; set; }
        public bool DrawSizeGrip { get; set; }
        public bool AllowRename { get; set; }
    }

    public class Bar
    {
        private readonly ToolStrip strip = new ToolStrip();

        public Bar()
        {
            ItemLinks = new BarItemLinks(this);
            LinksPersistInfo = new LinksInfo(ItemLinks);
            ItemLinks.CollectionChanged += (sender, e) => Rebuild();
        }

        public Bar(BarManager manager, string name) : this()
        {
            BarName = name;
            Text = name;
            manager?.Bars.Add(this);
        }

        public BarManager Manager { get; internal set; }
        public string BarName { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public BarItemLinks ItemLinks { get; }
        public LinksInfo LinksPersistInfo { get; }
        public BarOptions OptionsBar { get; } = new BarOptions();
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public bool Visible { get => strip.Visible; set => strip.Visible = value; }

        public BarDockStyle DockStyle
        {
            get => strip.Dock == System.Windows.Forms.DockStyle.Bottom ? BarDockStyle.Bottom : strip.Dock == System.Windows.Forms.DockStyle.Left ? BarDockStyle.Left : strip.Dock == System.Windows.Forms.DockStyle.Right ? BarDockStyle.Right : BarDockStyle.Top;
            set => strip.Dock = value == BarDockStyle.Bottom ? System.Windows.Forms.DockStyle.Bottom : value == BarDockStyle.Left ? System.Windows.Forms.DockStyle.Left : value == BarDockStyle.Right ? System.Windows.Forms.DockStyle.Right : System.Windows.Forms.DockStyle.Top;
        }

        internal ToolStrip Strip => strip;

        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);

        public void AddItems(BarItem[] items) => ItemLinks.AddRange(items);

        internal void Rebuild()
        {
            strip.Items.Clear();
            ItemLinks.FillToolStrip(strip.Items, false, strip);
        }
    }

    public class Bars : Collection<Bar>
    {
        private readonly BarManager manager;

        internal Bars(BarManager manager)
        {
            this.manager = manager;
        }

        public void AddRange(Bar[] bars)
        {
            foreach (var bar in bars)
                Add(bar);
        }

        protected override void InsertItem(int index, Bar bar)
        {
            base.InsertItem(index, bar);
            bar.Manager = manager;
            manager.AttachBar(bar);
        }
    }

    public class BarManager : Component, ISupportInitialize
    {
        private Control form;
        private int maxItemId;

        public BarManager()
        {
            Items = new BarItems(this);
            Bars = new Bars(this);
        }

        public BarManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        public event ItemClickEventHandler ItemClick;
        public event EventHandler HighlightedLinkChanged;

        public BarItems Items { get; }
        public Bars Bars { get; }
        public DevExpress.XtraEditors.Repository.RepositoryItemCollection RepositoryItems { get; } = new DevExpress.XtraEditors.Repository.RepositoryItemCollection();
        public object Images { get; set; }
        public object LargeImages { get; set; }
        public BarAndDockingController Controller { get; set; }
        public bool AllowCustomization { get; set; }
        public bool AllowQuickCustomization { get; set; }
        public bool AllowShowToolbarsPopup { get; set; }
        public bool ShowFullMenus { get; set; }
        public Bar MainMenu { get; set; }
        public Bar StatusBar { get; set; }
        public Docking.DockManager DockManager { get; set; }
        public DevExpress.Utils.ToolTipController ToolTipController { get; set; }
        public bool ShowScreenTipsInToolbars { get; set; } = true;
        public bool ShowShortcutInScreenTips { get; set; } = true;

        public int MaxItemId
        {
            get => maxItemId;
            set => maxItemId = Math.Max(maxItemId, value);
        }

        public Control Form
        {
            get => form;
            set
            {
                form = value;
                foreach (var bar in Bars)
                    AttachBar(bar);
            }
        }

        public int GetNewItemId() => maxItemId++;

        public void BeginUpdate() { }

        public void EndUpdate()
        {
            foreach (var bar in Bars)
                bar.Rebuild();
        }

        public void BeginInit() { }

        public void EndInit() => EndUpdate();

        public void ForceInitialize() => EndUpdate();

        public void SetPopupContextMenu(Control control, PopupMenuBase menu)
        {
            control.MouseUp += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right)
                    menu.ShowPopup(control.PointToScreen(e.Location));
            };
        }

        internal void AttachBar(Bar bar)
        {
            bar.Rebuild();
            if (form != null && bar.Strip.Parent != form)
                form.Controls.Add(bar.Strip);
        }

        internal void RaiseItemClick(ItemClickEventArgs args) => ItemClick?.Invoke(this, args);
    }

    public class BarAndDockingController : Component
    {
        public BarAndDockingController() { }

        public BarAndDockingController(IContainer container) : this()
        {
            container?.Add(this);
        }

        public static BarAndDockingController Default { get; } = new BarAndDockingController();

        public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel(null);
        public BarAndDockingAppearances AppearancesBar { get; } = new BarAndDockingAppearances();
        public BarPropertiesBar PropertiesBar { get; } = new BarPropertiesBar();
    }

    public class BarAndDockingAppearances
    {
        public DevExpress.Utils.AppearanceObject MainMenu { get; } = new DevExpress.Utils.AppearanceObject();
        public DevExpress.Utils.AppearanceObject Bar { get; } = new DevExpress.Utils.AppearanceObject();
        public DevExpress.Utils.AppearanceObject StatusBar { get; } = new DevExpress.Utils.AppearanceObject();
        public BarMenuAppearance SubMenu { get; } = new BarMenuAppearance();
        public DevExpress.Utils.AppearanceObject ItemsFont { get; } = new DevExpress.Utils.AppearanceObject();
    }

    public class BarPropertiesBar
    {
        public bool AllowLinkLighting { get; set; } = true;
        public BarItemPaintStyle DefaultGlyphSize { get; set; }
        public System.Drawing.Size DefaultLargeGlyphSize { get; set; }
    }
}
