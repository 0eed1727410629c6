// Stand-in for DevExpress XtraBars.Ribbon: RecentItemControl (the list of recent files in the backstage view),
// its panels and pin items.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars.Ribbon
{
    public class RecentItemEventArgs : EventArgs
    {
        public RecentItemEventArgs(RecentItemBase item)
        {
            Item = item;
        }

        public RecentItemBase Item { get; }
    }

    public delegate void RecentItemEventHandler(object sender, RecentItemEventArgs e);

    public enum RecentPinItemGlyphAlignment { Default, Top, Center, Bottom }

    public enum RecentPinButtonVisibility { Auto, Always, Never }

    public class RecentItemBase
    {
        private bool visible = true;

        public event RecentItemEventHandler ItemClick;
        internal event EventHandler Changed;

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public RecentItemControl RecentControl { get; internal set; }

        public bool Visible
        {
            get => visible;
            set { visible = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public void PerformClick() => ItemClick?.Invoke(this, new RecentItemEventArgs(this));

        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class RecentPinItemImageOptions
    {
        public ImageAndState ItemNormal { get; } = new ImageAndState();
        public Image Image { get => ItemNormal.Image; set => ItemNormal.Image = value; }
    }

    public class ImageAndState
    {
        public Image Image { get; set; }
    }

    public class RecentPinItem : RecentItemBase
    {
        private string caption = string.Empty;
        private string description = string.Empty;

        public RecentPinItemImageOptions ImageOptions { get; } = new RecentPinItemImageOptions();
        public RecentPinItemGlyphAlignment GlyphAlignment { get; set; }
        public RecentPinButtonVisibility PinButtonVisibility { get; set; }
        public bool PinButtonChecked { get; set; }
        public bool ShowDescription { get; set; } = true;

        public string Caption
        {
            get => caption;
            set { caption = value ?? string.Empty; OnChanged(); }
        }

        public string Description
        {
            get => description;
            set { description = value ?? string.Empty; OnChanged(); }
        }
    }

    public class RecentLabelItem : RecentItemBase
    {
        public string Caption { get; set; } = string.Empty;
    }

    public class RecentSeparatorItem : RecentItemBase
    {
    }

    public class RecentItemCollection : Collection<RecentItemBase>
    {
        internal Action Changed;

        public void AddRange(RecentItemBase[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, RecentItemBase item)
        {
            base.InsertItem(index, item);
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

    public class RecentPanelBase
    {
        public string Caption { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }

    public class RecentStackPanel : RecentPanelBase
    {
        public RecentStackPanel()
        {
            Items = new RecentItemCollection();
        }

        public RecentItemCollection Items { get; }
        public RecentItemControl RecentControl { get; internal set; }
    }

    public class RecentItemControl : Control
    {
        private readonly FlowLayoutPanel list = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        private RecentStackPanel mainPanel;

        public RecentItemControl()
        {
            Controls.Add(list);
            MainPanel = new RecentStackPanel();
        }

        public event RecentItemEventHandler ItemClick;

        public string Title { get; set; } = string.Empty;

        public RecentStackPanel MainPanel
        {
            get => mainPanel;
            set
            {
                mainPanel = value;
                if (mainPanel != null)
                {
                    mainPanel.RecentControl = this;
                    mainPanel.Items.Changed = Rebuild;
                }
                Rebuild();
            }
        }

        private void Rebuild()
        {
            list.Controls.Clear();
            if (mainPanel == null)
                return;
            foreach (var item in mainPanel.Items)
            {
                item.RecentControl = this;
                if (!item.Visible)
                    continue;
                if (item is RecentPinItem pin)
                {
                    var button = new Button { Text = pin.ShowDescription && !string.IsNullOrEmpty(pin.Description) ? pin.Caption + "\n" + pin.Description : pin.Caption, Image = pin.ImageOptions.Image, ImageAlign = ContentAlignment.MiddleLeft, TextImageRelation = TextImageRelation.ImageBeforeText, TextAlign = ContentAlignment.MiddleLeft, Width = Math.Max(200, list.ClientSize.Width - 24), Height = 44, FlatStyle = FlatStyle.Flat };
                    button.Click += (sender, e) =>
                    {
                        pin.PerformClick();
                        ItemClick?.Invoke(this, new RecentItemEventArgs(pin));
                    };
                    list.Controls.Add(button);
                }
                else if (item is RecentLabelItem label)
                    list.Controls.Add(new Label { Text = label.Caption, AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
            }
        }
    }
}
