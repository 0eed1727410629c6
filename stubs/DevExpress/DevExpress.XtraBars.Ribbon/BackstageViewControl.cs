// Stand-in for DevExpress XtraBars.Ribbon: the backstage view (a full-window page of buttons and tabs on the left and
// the selected tab's content on the right, shown here as a panel over its form) and the recent-items control.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars.Ribbon
{
    public class BackstageViewItemEventArgs : EventArgs
    {
        public BackstageViewItemEventArgs(BackstageViewItemBase item)
        {
            Item = item;
        }

        public BackstageViewItemBase Item { get; }
    }

    public delegate void BackstageViewItemEventHandler(object sender, BackstageViewItemEventArgs e);

    public class BackstageViewItemBase : Component
    {
        private bool enabled = true;
        private bool visible = true;

        public event EventHandler Changed;

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public BackstageViewControl Backstage { get; internal set; }
        public SuperToolTip SuperTip { get; set; }

        public bool Enabled
        {
            get => enabled;
            set { enabled = value; OnChanged(); }
        }

        public bool Visible
        {
            get => visible;
            set { visible = value; OnChanged(); }
        }

        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class BackstageViewItem : BackstageViewItemBase
    {
        private string caption = string.Empty;

        public event BackstageViewItemEventHandler ItemPressed;

        public BackstageViewItemImageOptions ImageOptions { get; } = new BackstageViewItemImageOptions();
        public Image Glyph { get => ImageOptions.Image; set => ImageOptions.Image = value; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public string Caption
        {
            get => caption;
            set { caption = value ?? string.Empty; OnChanged(); }
        }

        internal void RaiseItemPressed() => ItemPressed?.Invoke(this, new BackstageViewItemEventArgs(this));
    }

    public class BackstageViewItemImageOptions
    {
        public Image Image { get; set; }
        public Image ItemNormal { get; set; }
        public Utils.Svg.SvgImage SvgImage { get; set; }
    }

    public class BackstageViewButtonItem : BackstageViewItem
    {
        public event BackstageViewItemEventHandler ItemClick;

        public void PerformClick()
        {
            if (!Enabled)
                return;
            RaiseItemPressed();
            ItemClick?.Invoke(this, new BackstageViewItemEventArgs(this));
        }
    }

    public class BackstageViewTabItem : BackstageViewItem
    {
        private BackstageViewClientControl contentControl;

        public event EventHandler SelectedChanged;

        public bool Selected { get; internal set; }

        public BackstageViewClientControl ContentControl
        {
            get => contentControl;
            set { contentControl = value; OnChanged(); }
        }

        internal void RaiseSelectedChanged() => SelectedChanged?.Invoke(this, EventArgs.Empty);
    }

    public class BackstageViewItemSeparator : BackstageViewItemBase
    {
    }

    public class BackstageViewClientControl : Panel
    {
    }

    public class BackstageViewItemCollection : Collection<BackstageViewItemBase>
    {
        internal Action Changed;

        public void AddRange(BackstageViewItemBase[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, BackstageViewItemBase item)
        {
            base.InsertItem(index, item);
            Changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed?.Invoke();
        }
    }

    public class BackstageViewControl : Control
    {
        private readonly FlowLayoutPanel menu = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 180, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = SystemColors.ControlDark };
        private readonly Panel content = new Panel { Dock = DockStyle.Fill };
        private BackstageViewTabItem selectedTab;

        public BackstageViewControl()
        {
            Items = new BackstageViewItemCollection();
            Items.Changed = Rebuild;
            Controls.Add(content);
            Controls.Add(menu);
            Dock = DockStyle.Fill;
            Visible = false;
        }

        public event EventHandler Shown;
        public event EventHandler Hidden;
        public event BackstageViewItemEventHandler ItemClick;
        public event EventHandler SelectedTabChanged;

        public BackstageViewItemCollection Items { get; }
        public RibbonControl Ribbon { get; set; }
        public object OwnerControl { get; set; }
        public bool IsFullScreen { get; set; }
        public BackstageViewStyle Style { get; set; }

        public BackstageViewTabItem SelectedTab
        {
            get => selectedTab;
            set
            {
                if (selectedTab == value)
                    return;
                if (selectedTab != null)
                {
                    selectedTab.Selected = false;
                    selectedTab.RaiseSelectedChanged();
                }
                selectedTab = value;
                content.Controls.Clear();
                if (selectedTab != null)
                {
                    selectedTab.Selected = true;
                    if (selectedTab.ContentControl != null)
                    {
                        selectedTab.ContentControl.Dock = DockStyle.Fill;
                        content.Controls.Add(selectedTab.ContentControl);
                    }
                    selectedTab.RaiseSelectedChanged();
                }
                SelectedTabChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int SelectedTabIndex
        {
            get => selectedTab == null ? -1 : Items.IndexOf(selectedTab);
            set => SelectedTab = value >= 0 && value < Items.Count ? Items[value] as BackstageViewTabItem : null;
        }

        public void ShowPopup()
        {
            Visible = true;
            BringToFront();
            Rebuild();
            Shown?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            Visible = false;
            Hidden?.Invoke(this, EventArgs.Empty);
        }

        public void HidePopup() => Close();

        private void Rebuild()
        {
            menu.Controls.Clear();
            foreach (var item in Items)
            {
                item.Backstage = this;
                if (!item.Visible)
                    continue;
                if (item is BackstageViewItemSeparator)
                {
                    menu.Controls.Add(new Label { Height = 2, Width = menu.Width - 8, BorderStyle = BorderStyle.Fixed3D });
                    continue;
                }
                var viewItem = (BackstageViewItem)item;
                var button = new Button { Text = viewItem.Caption, Image = viewItem.ImageOptions.Image, ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, TextAlign = ContentAlignment.MiddleLeft, Width = menu.Width - 8, Height = 32, FlatStyle = FlatStyle.Flat, Enabled = viewItem.Enabled };
                button.Click += (sender, e) =>
                {
                    if (viewItem is BackstageViewTabItem tab)
                        SelectedTab = tab;
                    else if (viewItem is BackstageViewButtonItem buttonItem)
                    {
                        buttonItem.PerformClick();
                        ItemClick?.Invoke(this, new BackstageViewItemEventArgs(buttonItem));
                        Close();
                    }
                };
                viewItem.Changed += (sender, e) =>
                {
                    button.Text = viewItem.Caption;
                    button.Enabled = viewItem.Enabled;
                    button.Visible = viewItem.Visible;
                };
                menu.Controls.Add(button);
            }
            if (selectedTab == null)
                foreach (var item in Items)
                    if (item is BackstageViewTabItem tab && tab.Visible)
                    {
                        SelectedTab = tab;
                        break;
                    }
        }
    }

    public enum BackstageViewStyle { Default, Office2010, Office2013 }
}
