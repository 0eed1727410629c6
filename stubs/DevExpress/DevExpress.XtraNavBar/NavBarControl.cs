// Stand-in for DevExpress XtraNavBar: NavBarControl, a side bar of groups, each a header that opens a list of item
// links or a control container; laid out here as stacked header buttons with the open groups' contents below them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraNavBar.ViewInfo;

namespace DevExpress.XtraNavBar
{
    public enum NavPaneState { Expanded, Collapsed }

    public enum NavBarGroupStyle { Default, SmallIconsText, SmallIconsList, LargeIconsText, LargeIconsList, ControlContainer }

    [Flags]
    public enum NavBarDragDrop { None = 0, AllowDrag = 1, AllowDrop = 2, AllowOutsideDrop = 4, Default = AllowDrag | AllowDrop }

    public class NavBarLinkEventArgs : EventArgs
    {
        public NavBarLinkEventArgs(NavBarItemLink link)
        {
            Link = link;
        }

        public NavBarItemLink Link { get; }
    }

    public delegate void NavBarLinkEventHandler(object sender, NavBarLinkEventArgs e);

    public class NavBarGroupEventArgs : EventArgs
    {
        public NavBarGroupEventArgs(NavBarGroup group)
        {
            Group = group;
        }

        public NavBarGroup Group { get; }
    }

    public delegate void NavBarGroupEventHandler(object sender, NavBarGroupEventArgs e);

    public class CustomDrawNavBarElementEventArgs : EventArgs
    {
        public CustomDrawNavBarElementEventArgs(ObjectInfoArgs objectInfo, Rectangle realBounds, AppearanceObject appearance)
        {
            ObjectInfo = objectInfo;
            RealBounds = realBounds;
            Appearance = appearance;
        }

        public ObjectInfoArgs ObjectInfo { get; }
        public Rectangle RealBounds { get; }
        public AppearanceObject Appearance { get; }
        public GraphicsCache Cache => ObjectInfo.Cache;
        public Graphics Graphics => ObjectInfo.Graphics;
        public string Caption { get; set; }
        public Image Image { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawNavBarElementEventHandler(object sender, CustomDrawNavBarElementEventArgs e);

    public class NavBarItem : Component
    {
        private string caption = string.Empty;
        private bool visible = true;
        private bool enabled = true;

        public NavBarItem() { }

        public NavBarItem(string caption)
        {
            this.caption = caption ?? string.Empty;
        }

        public event NavBarLinkEventHandler LinkClicked;
        public event NavBarLinkEventHandler LinkPressed;
        internal event EventHandler Changed;

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public string Hint { get; set; }
        public Image SmallImage { get; set; }
        public Image LargeImage { get; set; }
        public NavBarImageOptions ImageOptions { get; } = new NavBarImageOptions();
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public SuperToolTip SuperTip { get; set; }

        public string Caption
        {
            get => caption;
            set { caption = value ?? string.Empty; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public bool Visible
        {
            get => visible;
            set { visible = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public bool Enabled
        {
            get => enabled;
            set { enabled = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        internal void RaiseLinkPressed(NavBarItemLink link) => LinkPressed?.Invoke(this, new NavBarLinkEventArgs(link));

        internal void RaiseLinkClicked(NavBarItemLink link) => LinkClicked?.Invoke(this, new NavBarLinkEventArgs(link));
    }

    public class NavBarImageOptions
    {
        public Image SmallImage { get; set; }
        public Image LargeImage { get; set; }
    }

    public class NavBarItemLink
    {
        internal NavBarItemLink(NavBarItem item, NavBarGroup group)
        {
            Item = item;
            Group = group;
        }

        public NavBarItem Item { get; }
        public NavBarGroup Group { get; }
        public string Caption => Item.Caption;
        public bool Visible { get; set; } = true;
        public bool Enabled => Item.Enabled;
        public NavBarControl NavBar => Group?.NavBar;
    }

    public class NavBarItemLinkCollection : Collection<NavBarItemLink>
    {
        private readonly NavBarGroup group;

        internal NavBarItemLinkCollection(NavBarGroup group)
        {
            this.group = group;
        }

        public NavBarItemLink Add(NavBarItem item)
        {
            var link = new NavBarItemLink(item, group);
            Add(link);
            return link;
        }

        public void AddRange(NavBarItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, NavBarItemLink link)
        {
            base.InsertItem(index, link);
            link.Item.Changed += OnItemChanged;
            if (group.NavBar != null && !group.NavBar.Items.Contains(link.Item))
                group.NavBar.Items.Add(link.Item);
            group.NavBar?.RequestLayout();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Item.Changed -= OnItemChanged;
            base.RemoveItem(index);
            group.NavBar?.RequestLayout();
        }

        protected override void ClearItems()
        {
            foreach (var link in this)
                link.Item.Changed -= OnItemChanged;
            base.ClearItems();
            group.NavBar?.RequestLayout();
        }

        private void OnItemChanged(object sender, EventArgs e) => group.NavBar?.RequestLayout();
    }

    public class NavBarGroupControlContainer : Panel
    {
        public NavBarGroup OwnerGroup { get; internal set; }
    }

    public class NavBarGroup : Component
    {
        private string caption = string.Empty;
        private bool expanded;
        private bool visible = true;

        public NavBarGroup()
        {
            ItemLinks = new NavBarItemLinkCollection(this);
        }

        public NavBarGroup(string caption) : this()
        {
            this.caption = caption ?? string.Empty;
        }

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public NavBarItemLinkCollection ItemLinks { get; }
        public NavBarGroupStyle GroupStyle { get; set; }
        public int GroupClientHeight { get; set; } = 100;
        public Image SmallImage { get; set; }
        public Image LargeImage { get; set; }
        public NavBarImageOptions ImageOptions { get; } = new NavBarImageOptions();
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public NavBarControl NavBar { get; internal set; }
        public string Hint { get; set; }

        public NavBarGroupControlContainer ControlContainer { get; set; }

        public string Caption
        {
            get => caption;
            set { caption = value ?? string.Empty; NavBar?.RequestLayout(); }
        }

        public bool Expanded
        {
            get => expanded;
            set
            {
                if (expanded == value)
                    return;
                expanded = value;
                NavBar?.OnGroupExpandedChanged(this);
            }
        }

        public bool Visible
        {
            get => visible;
            set { visible = value; NavBar?.RequestLayout(); }
        }
    }

    public class NavBarGroupCollection : Collection<NavBarGroup>
    {
        private readonly NavBarControl owner;

        internal NavBarGroupCollection(NavBarControl owner)
        {
            this.owner = owner;
        }

        public NavBarGroup Add() => Add(string.Empty);

        public NavBarGroup Add(string caption)
        {
            var group = new NavBarGroup(caption);
            Add(group);
            return group;
        }

        public void AddRange(NavBarGroup[] groups)
        {
            foreach (var group in groups)
                Add(group);
        }

        protected override void InsertItem(int index, NavBarGroup group)
        {
            base.InsertItem(index, group);
            group.NavBar = owner;
            foreach (var link in group.ItemLinks)
                if (!owner.Items.Contains(link.Item))
                    owner.Items.Add(link.Item);
            owner.RequestLayout();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            owner.RequestLayout();
        }
    }

    public class NavPaneOptions
    {
        private readonly NavBarControl owner;
        private NavPaneState navPaneState;

        internal NavPaneOptions(NavBarControl owner)
        {
            this.owner = owner;
        }

        public int ExpandedWidth { get; set; } = 200;
        public bool ShowOverflowPanel { get; set; } = true;
        public bool ShowSplitter { get; set; } = true;
        public bool ShowExpandButton { get; set; } = true;
        public bool AllowOptionsMenuItem { get; set; }
        public bool ShowGroupImageInHeader { get; set; }
        public int CollapsedWidth { get; set; }

        public NavPaneState NavPaneState
        {
            get => navPaneState;
            set
            {
                if (navPaneState == value)
                    return;
                if (value == NavPaneState.Collapsed && owner.Width > 0)
                    ExpandedWidth = owner.Width;
                navPaneState = value;
                owner.OnNavPaneStateChanged();
            }
        }
    }

    public class NavBarViewCollection : Collection<BaseViewInfoRegistrator>
    {
    }

    public class NavBarControl : Control, ISupportInitialize
    {
        private readonly Panel content = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly Button paneButton = new Button { Dock = DockStyle.Top, Height = 22, FlatStyle = FlatStyle.Flat, Text = "«" };
        private NavBarGroup activeGroup;
        private BaseViewInfoRegistrator view;
        private NavBarViewInfo viewInfo;
        private bool layoutPosted;
        private int updateCount;

        public NavBarControl()
        {
            Groups = new NavBarGroupCollection(this);
            paneButton.Click += (sender, e) => OptionsNavPane.NavPaneState = OptionsNavPane.NavPaneState == NavPaneState.Expanded ? NavPaneState.Collapsed : NavPaneState.Expanded;
            base.Controls.Add(content);
            base.Controls.Add(paneButton);
            OptionsNavPane = new NavPaneOptions(this);
            RegisterAvailableNavBarViews();
            Width = 200;
        }

        public event NavBarLinkEventHandler LinkClicked;
        public event NavBarLinkEventHandler LinkPressed;
        public event NavBarGroupEventHandler ActiveGroupChanged;
        public event NavBarGroupEventHandler GroupExpanded;
        public event NavBarGroupEventHandler GroupCollapsed;
        public event EventHandler NavPaneStateChanged;
        public event CustomDrawNavBarElementEventHandler CustomDrawLink;
        public event CustomDrawNavBarElementEventHandler CustomDrawGroupCaption;

        public NavBarGroupCollection Groups { get; }
        public Collection<NavBarItem> Items { get; } = new Collection<NavBarItem>();
        public NavPaneOptions OptionsNavPane { get; }
        public NavBarViewCollection AvailableNavBarViews { get; } = new NavBarViewCollection();
        public NavBarDragDrop DragDropFlags { get; set; } = NavBarDragDrop.Default;
        public string ContentButtonHint { get; set; }
        public int NavigationPaneMaxVisibleGroups { get; set; } = -1;
        public string PaintStyleName { get; set; }
        public ToolTipController ToolTipController { get; set; }
        public bool ShowGroupHint { get; set; } = true;
        public bool ShowLinkHint { get; set; } = true;
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new LookAndFeel.UserLookAndFeel(null);
        public NavBarViewInfo ViewInfo => viewInfo ?? (viewInfo = (view ?? AvailableNavBarViews.FirstOrDefault(v => v.ViewName == PaintStyleName) ?? AvailableNavBarViews.FirstOrDefault())?.CreateViewInfo(this) ?? new NavBarViewInfo(this));

        public BaseViewInfoRegistrator View
        {
            get => view;
            set
            {
                view = value;
                viewInfo = null;
                RequestLayout();
            }
        }

        public NavBarGroup ActiveGroup
        {
            get => activeGroup ?? Groups.FirstOrDefault(group => group.Visible);
            set
            {
                if (activeGroup == value)
                    return;
                activeGroup = value;
                if (value != null)
                    value.Expanded = true;
                RequestLayout();
                ActiveGroupChanged?.Invoke(this, new NavBarGroupEventArgs(value));
            }
        }

        protected virtual void RegisterAvailableNavBarViews()
        {
            AvailableNavBarViews.Add(new SkinNavigationPaneViewInfoRegistrator());
        }

        /// <summary>The views a designer offers; nothing calls it while the program runs.</summary>
        protected virtual void RegisterDesignTimeViews()
        {
            AvailableNavBarViews.Add(new SkinNavigationPaneViewInfoRegistrator());
        }

        public int CalcCollapsedPaneWidth() => OptionsNavPane.CollapsedWidth > 0 ? OptionsNavPane.CollapsedWidth : 40;

        public NavBarHitInfo CalcHitInfo(Point point) => ViewInfo.CalcHitInfo(point);

        public void BeginUpdate() => updateCount++;

        public void EndUpdate()
        {
            updateCount = Math.Max(0, updateCount - 1);
            RequestLayout();
        }

        public void BeginInit() => BeginUpdate();

        public void EndInit() => EndUpdate();

        internal void OnNavPaneStateChanged()
        {
            Width = OptionsNavPane.NavPaneState == NavPaneState.Collapsed ? CalcCollapsedPaneWidth() : Math.Max(OptionsNavPane.ExpandedWidth, 40);
            paneButton.Text = OptionsNavPane.NavPaneState == NavPaneState.Collapsed ? "»" : "«";
            RequestLayout();
            NavPaneStateChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnGroupExpandedChanged(NavBarGroup group)
        {
            RequestLayout();
            if (group.Expanded)
                GroupExpanded?.Invoke(this, new NavBarGroupEventArgs(group));
            else
                GroupCollapsed?.Invoke(this, new NavBarGroupEventArgs(group));
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is NavBarGroupControlContainer container)
            {
                base.Controls.Remove(container);
                content.Controls.Add(container);
                RequestLayout();
            }
        }

        internal void RequestLayout()
        {
            if (updateCount > 0 || layoutPosted || !IsHandleCreated)
                return;
            layoutPosted = true;
            BeginInvoke(new Action(() =>
            {
                layoutPosted = false;
                ArrangeGroups();
            }));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ArrangeGroups();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ArrangeGroups();
        }

        /// <summary>Lays out the groups: a header per group, the open groups' links or containers below it; the content is hidden while the pane is collapsed.</summary>
        private void ArrangeGroups()
        {
            if (updateCount > 0)
                return;
            content.SuspendLayout();
            foreach (Control control in content.Controls.Cast<Control>().ToList())
                if (!(control is NavBarGroupControlContainer))
                {
                    content.Controls.Remove(control);
                    control.Dispose();
                }
            var collapsed = OptionsNavPane.NavPaneState == NavPaneState.Collapsed;
            var groups = Groups.Where(group => group.Visible).ToList();
            var headerHeight = 24;
            var fixedHeight = groups.Count * (groups.Count > 1 ? headerHeight : 0);
            var stretchGroups = groups.Where(group => group.Expanded && group.GroupStyle == NavBarGroupStyle.ControlContainer && group.ControlContainer != null).ToList();
            var linkHeights = groups.ToDictionary(group => group, group => group.Expanded && group.GroupStyle != NavBarGroupStyle.ControlContainer ? group.ItemLinks.Count(link => link.Visible && link.Item.Visible) * 22 + 4 : 0);
            var free = Math.Max(0, content.ClientSize.Height - fixedHeight - linkHeights.Values.Sum());
            var y = 0;
            foreach (var group in groups)
            {
                if (groups.Count > 1)
                {
                    var currentGroup = group;
                    var header = new Button { Text = collapsed ? string.Empty : group.Caption, Image = group.SmallImage ?? group.ImageOptions.SmallImage, TextAlign = ContentAlignment.MiddleLeft, ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, FlatStyle = FlatStyle.Flat, Bounds = new Rectangle(0, y, content.ClientSize.Width, headerHeight) };
                    header.Click += (sender, e) => currentGroup.Expanded = !currentGroup.Expanded;
                    content.Controls.Add(header);
                    y += headerHeight;
                }
                if (group.GroupStyle == NavBarGroupStyle.ControlContainer && group.ControlContainer != null)
                {
                    var container = group.ControlContainer;
                    container.OwnerGroup = group;
                    if (container.Parent != content)
                        content.Controls.Add(container);
                    container.Visible = group.Expanded && !collapsed;
                    if (container.Visible)
                    {
                        var height = stretchGroups.Count > 0 ? Math.Max(group.GroupClientHeight, free / stretchGroups.Count) : group.GroupClientHeight;
                        container.Bounds = new Rectangle(0, y, content.ClientSize.Width, height);
                        y += height;
                    }
                    continue;
                }
                if (!group.Expanded || collapsed)
                    continue;
                foreach (var link in group.ItemLinks.Where(l => l.Visible && l.Item.Visible))
                {
                    var currentLink = link;
                    var button = new NavLinkButton(this, link) { Bounds = new Rectangle(8, y + 2, content.ClientSize.Width - 12, 20) };
                    content.Controls.Add(button);
                    y += 22;
                }
                y += 4;
            }
            content.ResumeLayout();
        }

        internal void RaiseLinkPressed(NavBarItemLink link)
        {
            link.Item.RaiseLinkPressed(link);
            LinkPressed?.Invoke(this, new NavBarLinkEventArgs(link));
            link.Item.RaiseLinkClicked(link);
            LinkClicked?.Invoke(this, new NavBarLinkEventArgs(link));
        }

        /// <summary>The link shown at a point of this control, if any.</summary>
        internal NavBarItemLink LinkAt(Point point)
        {
            var child = content.GetChildAtPoint(content.PointToClient(PointToScreen(point)));
            return child?.Tag as NavBarItemLink;
        }

        /// <summary>Shows a link's hint through the tooltip controller, which may fill it in (BeforeShow gets a NavBarHintInfo).</summary>
        internal void ShowHint(NavBarItemLink link, Control shownOn)
        {
            if (ToolTipController == null || !ShowLinkHint)
                return;
            var args = ToolTipController.CreateShowArgs();
            args.SelectedObject = new NavBarHintInfo(link);
            args.SelectedControl = shownOn;
            args.ToolTip = link.Item.Hint;
            args.SuperTip = link.Item.SuperTip;
            ToolTipController.ShowHint(args, Control.MousePosition);
        }

        internal bool RaiseCustomDrawLink(NavLinkInfoArgs info, Graphics graphics)
        {
            if (CustomDrawLink == null)
                return false;
            info.Cache = new GraphicsCache(graphics);
            var args = new CustomDrawNavBarElementEventArgs(info, info.Bounds, new AppearanceObject()) { Caption = info.Link.Caption };
            CustomDrawLink(this, args);
            return args.Handled;
        }

        /// <summary>A link shown as a flat button; it can be dragged out as its NavBarItemLink.</summary>
        private sealed class NavLinkButton : Button
        {
            private readonly NavBarControl owner;
            private readonly NavBarItemLink link;
            private Point pressedAt;
            private bool pressed;

            public NavLinkButton(NavBarControl owner, NavBarItemLink link)
            {
                this.owner = owner;
                this.link = link;
                Tag = link;
                Text = link.Caption;
                Image = link.Item.SmallImage ?? link.Item.ImageOptions.SmallImage;
                Enabled = link.Item.Enabled;
                FlatStyle = FlatStyle.Flat;
                FlatAppearance.BorderSize = 0;
                TextAlign = ContentAlignment.MiddleLeft;
                ImageAlign = ContentAlignment.MiddleLeft;
                TextImageRelation = TextImageRelation.ImageBeforeText;
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
                pressed = e.Button == MouseButtons.Left;
                pressedAt = e.Location;
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                if (pressed && (owner.DragDropFlags & NavBarDragDrop.AllowDrag) != 0 && (Math.Abs(e.X - pressedAt.X) > SystemInformation.DragSize.Width || Math.Abs(e.Y - pressedAt.Y) > SystemInformation.DragSize.Height))
                {
                    pressed = false;
                    DoDragDrop(new DataObject(typeof(NavBarItemLink).FullName, link), DragDropEffects.Copy | DragDropEffects.Move);
                }
            }

            protected override void OnMouseHover(EventArgs e)
            {
                base.OnMouseHover(e);
                owner.ShowHint(link, this);
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);
                owner.ToolTipController?.HideHint();
            }

            protected override void OnClick(EventArgs e)
            {
                base.OnClick(e);
                pressed = false;
                owner.RaiseLinkPressed(link);
            }

            protected override void OnPaint(PaintEventArgs pevent)
            {
                var info = new NavLinkInfoArgs(link) { Bounds = ClientRectangle, State = Focused ? ObjectState.Selected : ObjectState.Normal };
                if (!owner.RaiseCustomDrawLink(info, pevent.Graphics))
                    base.OnPaint(pevent);
            }
        }
    }
}
