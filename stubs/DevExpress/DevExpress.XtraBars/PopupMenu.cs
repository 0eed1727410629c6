// Stand-in for DevExpress XtraBars: PopupMenu, a context menu of bar item links (shown here as a ContextMenuStrip),
// and PopupControlContainer, a panel dropped down under a button.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class PopupMenuBase : Component, ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() { }

        private ContextMenuStrip shown;

        public PopupMenuBase()
        {
            ItemLinks = new BarItemLinks(this);
            LinksPersistInfo = new LinksInfo(ItemLinks);
        }

        public event CancelEventHandler BeforePopup;
        public event EventHandler Popup;
        public event EventHandler CloseUp;

        public BarItemLinks ItemLinks { get; }
        public LinksInfo LinksPersistInfo { get; }
        public string Name { get; set; } = string.Empty;
        public BarManager Manager { get; set; }
        public Ribbon.RibbonControl Ribbon { get; set; }
        public bool Opened => shown != null && shown.Visible;
        public BarMenuAppearance MenuAppearance { get; } = new BarMenuAppearance();
        public bool DrawMenuSideStrip { get; set; }
        public string MenuCaption { get; set; }
        public bool ShowCaption { get; set; }
        public bool ShowNavigationHeader { get; set; }
        public object Tag { get; set; }

        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);

        public void AddItems(BarItem[] items) => ItemLinks.AddRange(items);

        public void ClearLinks() => ItemLinks.Clear();

        public void BeginUpdate() { }

        public void EndUpdate() { }

        public void ShowPopup(Point screenPoint) => ShowPopup(null, screenPoint);

        public void ShowPopup(BarManager manager, Point screenPoint)
        {
            var cancel = new CancelEventArgs();
            BeforePopup?.Invoke(this, cancel);
            if (cancel.Cancel)
                return;
            HidePopup();
            shown = CreateContextMenu(null);
            shown.Closed += (sender, e) => CloseUp?.Invoke(this, EventArgs.Empty);
            Popup?.Invoke(this, EventArgs.Empty);
            shown.Show(screenPoint);
        }

        public void HidePopup()
        {
            if (shown != null && !shown.IsDisposed)
                shown.Close();
            shown = null;
        }

        internal ContextMenuStrip CreateContextMenu(Control shownOn)
        {
            var menu = new ContextMenuStrip();
            ItemLinks.FillToolStrip(menu.Items, true, shownOn);
            return menu;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                HidePopup();
            base.Dispose(disposing);
        }
    }

    public class PopupMenu : PopupMenuBase
    {
        public PopupMenu() { }

        public PopupMenu(IContainer container) : this()
        {
            container?.Add(this);
        }

        public PopupMenu(BarManager manager) : this()
        {
            Manager = manager;
        }
    }

    /// <summary>A panel shown as a drop-down; its controls are what the user sees.</summary>
    public class PopupControlContainer : Panel
    {
        private ToolStripDropDown dropDown;

        public event EventHandler Popup;
        public event EventHandler CloseUp;
        public event CancelEventHandler BeforePopup;

        public BarManager Manager { get; set; }
        public Ribbon.RibbonControl Ribbon { get; set; }
        public bool ShowCloseButton { get; set; }
        public bool ShowSizeGrip { get; set; }
        public bool CloseOnOuterMouseClick { get; set; } = true;
        public bool CloseOnLostFocus { get; set; } = true;

        public void ShowPopup(Point screenPoint)
        {
            var cancel = new CancelEventArgs();
            BeforePopup?.Invoke(this, cancel);
            if (cancel.Cancel)
                return;
            HidePopup();
            Visible = true;
            dropDown = new ToolStripDropDown { Padding = Padding.Empty, AutoClose = CloseOnOuterMouseClick };
            var host = new ToolStripControlHost(this) { AutoSize = false, Size = Size, Margin = Padding.Empty, Padding = Padding.Empty };
            dropDown.Items.Add(host);
            dropDown.Closed += (sender, e) => CloseUp?.Invoke(this, EventArgs.Empty);
            Popup?.Invoke(this, EventArgs.Empty);
            dropDown.Show(screenPoint);
        }

        public void ShowPopup(BarManager manager, Point screenPoint) => ShowPopup(screenPoint);

        public void HidePopup()
        {
            if (dropDown != null && !dropDown.IsDisposed)
            {
                dropDown.Close();
                dropDown.Items.Clear();
                dropDown.Dispose();
            }
            dropDown = null;
        }
    }
}
