// Stand-in for DevExpress XtraLayout: LayoutControl, which places controls in a tree of items and groups (each item
// a caption and its control). Laid out here row by row: items whose designer positions share a top edge stand side
// by side, rows stack downwards, and the space left over goes to expanded groups and to items holding large controls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout
{
    public enum TextAlignModeItem { UseParentOptions, AutoSize, CustomSize, AlignInGroups, AlignInLayoutControl, AutoSizeAndCustomSize }

    public enum TextAlignModeGroup { UseParentOptions, AlignLocal, AlignWithChildren, AutoSize, CustomSize }

    public enum SizeConstraintsType { Default, SupportHorzAlignment, Custom }

    public enum GroupStyle { Inherited, Light, Title, Card }

    public class BaseLayoutItemOptionsToolTip
    {
        public string ToolTip { get; set; }
        public string ToolTipTitle { get; set; }
    }

    public abstract class BaseLayoutItem : Component, ISupportInitialize
    {
        private string text = string.Empty;
        private LayoutVisibility visibility;

        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseDown;

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Size MinSize { get; set; }
        public Size MaxSize { get; set; }
        public SizeConstraintsType SizeConstraintsType { get; set; }
        /// <summary>The item's share of the free space when its group is best-fitted.</summary>
        public int BestFitWeight { get; set; } = 100;
        public XtraLayout.Utils.Padding Padding { get; set; } = new XtraLayout.Utils.Padding(2);
        public XtraLayout.Utils.Padding Spacing { get; set; }
        public bool TextVisible { get; set; } = true;
        public Size TextSize { get; set; }
        public int TextToControlDistance { get; set; } = 5;
        public Locations TextLocation { get; set; }
        public AppearanceObject AppearanceItemCaption { get; } = new AppearanceObject();
        public BaseLayoutItemOptionsToolTip OptionsToolTip { get; } = new BaseLayoutItemOptionsToolTip();
        public LayoutGroup Parent { get; internal set; }
        public LayoutControl Owner => Parent?.Owner ?? (this as LayoutGroup)?.OwnerControl;
        public bool IsGroup => this is LayoutGroup;
        public Image Image { get; set; }
        public string CustomizationFormText { get; set; }
        public int Width => Size.Width;
        public int Height => Size.Height;

        public string Text
        {
            get => text;
            set { text = value ?? string.Empty; Owner?.RequestLayout(); }
        }

        public LayoutVisibility Visibility
        {
            get => visibility;
            set { visibility = value; Owner?.RequestLayout(); }
        }

        public bool Visible => visibility == LayoutVisibility.Always || visibility == LayoutVisibility.OnlyInRuntime;

        public void BeginInit() { }

        public void EndInit() => Owner?.RequestLayout();

        /// <summary>Moves this item next to another one (before or after it in the target's group).</summary>
        public void Move(BaseLayoutItem target, InsertType insertType)
        {
            if (target?.Parent == null)
                return;
            Parent?.Items.Remove(this);
            var items = target.Parent.Items;
            var index = items.IndexOf(target);
            items.Insert(insertType == InsertType.Top || insertType == InsertType.Left ? index : index + 1, this);
            Location = Point.Empty;
            Size = Size.Empty;
        }

        internal void RaiseMouseUp(MouseEventArgs e) => MouseUp?.Invoke(this, e);

        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);

        internal void RaiseDoubleClick() => DoubleClick?.Invoke(this, EventArgs.Empty);

        internal abstract int PreferredHeight(int width);

        /// <summary>Whether the item can take more height than it needs.</summary>
        internal abstract bool CanStretch { get; }

        internal abstract void Arrange(Rectangle bounds, Control host);

        internal abstract void Hide(Control host);
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        private Control control;
        private Label caption;

        public Control Control
        {
            get => control;
            set
            {
                control = value;
                Owner?.RequestLayout();
            }
        }

        public TextAlignModeItem TextAlignMode { get; set; }
        public bool AllowHtmlStringInCaption { get; set; }
        public HorzAlignment ControlAlignment { get; set; }

        private bool ShowsText => TextVisible && !string.IsNullOrEmpty(Text);

        internal override bool CanStretch => control != null && !(control is BaseEdit) && !(control is Label) && !(control is ButtonBase) && (MaxSize.Height == 0 || MaxSize.Height > PreferredHeight(0));

        internal override int PreferredHeight(int width)
        {
            if (!Visible)
                return 0;
            var height = Size.Height > 0 ? Size.Height : (control?.Height ?? 20) + Padding.Height;
            if (control is BaseEdit || control is ButtonBase)
                height = Math.Max(control.Height + Padding.Height, Math.Min(height, control.Height + Padding.Height + 8));
            if (ShowsText && TextLocation == Locations.Top)
                height += TextHeight + TextToControlDistance;
            if (MinSize.Height > 0)
                height = Math.Max(height, MinSize.Height);
            return height;
        }

        private int TextHeight => TextSize.Height > 0 ? TextSize.Height : 14;

        internal override void Arrange(Rectangle bounds, Control host)
        {
            if (control == null)
                return;
            if (control.Parent != host)
                host.Controls.Add(control);
            control.Visible = Visible;
            var inner = new Rectangle(bounds.Left + Padding.Left, bounds.Top + Padding.Top, Math.Max(0, bounds.Width - Padding.Width), Math.Max(0, bounds.Height - Padding.Height));
            if (ShowsText)
            {
                if (caption == null)
                {
                    caption = new Label { AutoSize = false, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
                    host.Controls.Add(caption);
                }
                caption.Text = Text;
                caption.Visible = Visible;
                if (TextLocation == Locations.Top)
                {
                    caption.Bounds = new Rectangle(inner.Left, inner.Top, inner.Width, TextHeight);
                    inner = new Rectangle(inner.Left, inner.Top + TextHeight + TextToControlDistance, inner.Width, Math.Max(0, inner.Height - TextHeight - TextToControlDistance));
                }
                else
                {
                    var textWidth = TextSize.Width > 0 ? TextSize.Width : TextRenderer.MeasureText(Text, caption.Font).Width + 4;
                    caption.Bounds = new Rectangle(inner.Left, inner.Top, textWidth, Math.Min(inner.Height, Math.Max(20, control.Height)));
                    inner = new Rectangle(inner.Left + textWidth + TextToControlDistance, inner.Top, Math.Max(0, inner.Width - textWidth - TextToControlDistance), inner.Height);
                }
            }
            else if (caption != null)
                caption.Visible = false;
            if (control is BaseEdit || control is ButtonBase || control is Label && control.Height < inner.Height)
                inner.Height = Math.Min(inner.Height, Math.Max(control.Height, 20));
            control.Bounds = inner;
        }

        internal override void Hide(Control host)
        {
            if (control != null)
                control.Visible = false;
            if (caption != null)
                caption.Visible = false;
        }
    }

    public class EmptySpaceItem : BaseLayoutItem
    {
        internal override bool CanStretch => true;

        internal override int PreferredHeight(int width) => Visible ? Math.Max(0, Size.Height > 0 ? Math.Min(Size.Height, 10) : 10) : 0;

        internal override void Arrange(Rectangle bounds, Control host) { }

        internal override void Hide(Control host) { }
    }

    public class SimpleSeparator : EmptySpaceItem
    {
    }

    public class SimpleLabelItem : LayoutControlItem
    {
    }

    public class SplitterItem : BaseLayoutItem
    {
        internal override bool CanStretch => false;

        internal override int PreferredHeight(int width) => Visible ? 6 : 0;

        internal override void Arrange(Rectangle bounds, Control host) { }

        internal override void Hide(Control host) { }
    }

    public class LayoutItemCollection : Collection<BaseLayoutItem>
    {
        private readonly LayoutGroup group;

        internal LayoutItemCollection(LayoutGroup group)
        {
            this.group = group;
        }

        public void AddRange(BaseLayoutItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        public BaseLayoutItem FindByName(string name) => this.FirstOrDefault(item => item.Name == name);

        protected override void InsertItem(int index, BaseLayoutItem item)
        {
            item.Parent?.Items.Remove(item);
            base.InsertItem(index, item);
            item.Parent = group;
            group.Owner?.RequestLayout();
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            var owner = group.Owner;
            base.RemoveItem(index);
            if (owner != null)
                item.Hide(owner);
            item.Parent = null;
            owner?.RequestLayout();
        }

        protected override void ClearItems()
        {
            while (Count > 0)
                RemoveItem(Count - 1);
        }
    }

    public class LayoutGroup : BaseLayoutItem
    {
        private const int CaptionHeight = 22;
        private bool expanded = true;
        private bool enabled = true;
        private Panel header;

        public LayoutGroup()
        {
            Items = new LayoutItemCollection(this);
        }

        public event EventHandler GroupExpandChanged;
        public event DevExpress.XtraBars.Docking2010.BaseButtonEventHandler CustomButtonClick;

        public LayoutItemCollection Items { get; }
        public bool GroupBordersVisible { get; set; } = true;
        public bool ExpandButtonVisible { get; set; }
        public bool ExpandOnDoubleClick { get; set; }
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                SetEnabled(this, value);
            }
        }
        public Image CaptionImage { get; set; }
        public TextAlignModeGroup TextAlignMode { get; set; }
        public GroupStyle GroupStyle { get; set; }
        public AppearanceObject AppearanceGroup { get; } = new AppearanceObject();
        public DevExpress.XtraEditors.ButtonsPanelControl.GroupBoxButtonCollection CustomHeaderButtons { get; } = new DevExpress.XtraEditors.ButtonsPanelControl.GroupBoxButtonCollection();
        public GroupElementLocation HeaderButtonsLocation { get; set; }
        public LayoutMode LayoutMode { get; set; }
        internal LayoutControl OwnerControl { get; set; }
        public int GroupClientHeight => Math.Max(0, Size.Height - (ShowsCaption ? CaptionHeight : 0));

        public bool Expanded
        {
            get => expanded;
            set
            {
                if (expanded == value)
                    return;
                expanded = value;
                Owner?.RequestLayout();
                GroupExpandChanged?.Invoke(this, EventArgs.Empty);
                Owner?.RaiseGroupExpandChanged(this);
            }
        }

        private bool ShowsCaption => GroupBordersVisible && TextVisible;

        public LayoutControlItem AddItem() => AddItem(string.Empty);

        public LayoutControlItem AddItem(string text)
        {
            var item = new LayoutControlItem { Text = text };
            Items.Add(item);
            return item;
        }

        public LayoutControlItem AddItem(string text, Control control)
        {
            var item = AddItem(text);
            item.Control = control;
            return item;
        }

        public BaseLayoutItem AddItem(BaseLayoutItem item)
        {
            Items.Add(item);
            return item;
        }

        public BaseLayoutItem AddItem(BaseLayoutItem item, BaseLayoutItem baseItem, InsertType insertType)
        {
            Items.Add(item);
            item.Move(baseItem, insertType);
            return item;
        }

        public LayoutControlGroup AddGroup() => AddGroup(string.Empty);

        public LayoutControlGroup AddGroup(string text)
        {
            var group = new LayoutControlGroup { Text = text };
            Items.Add(group);
            return group;
        }

        public LayoutGroup AddGroup(LayoutGroup group)
        {
            Items.Add(group);
            return group;
        }

        public void Remove(BaseLayoutItem item) => Items.Remove(item);

        public void RemoveAt(int index) => Items.RemoveAt(index);

        public void Clear() => Items.Clear();

        public void BestFit() => Owner?.RequestLayout();

        public void BeginUpdate() { }

        public void EndUpdate() => Owner?.RequestLayout();

        private static void SetEnabled(LayoutGroup group, bool value)
        {
            foreach (var item in group.Items)
            {
                if (item is LayoutControlItem controlItem && controlItem.Control != null)
                    controlItem.Control.Enabled = value;
                else if (item is LayoutGroup child)
                    SetEnabled(child, value);
            }
        }

        internal void RaiseCustomButtonClick(DevExpress.XtraEditors.ButtonPanel.IBaseButton button) => CustomButtonClick?.Invoke(this, new DevExpress.XtraBars.Docking2010.BaseButtonEventArgs(button));

        internal override bool CanStretch => expanded && Items.Any(item => item.Visible && item.CanStretch);

        private List<List<BaseLayoutItem>> Rows()
        {
            var rows = new List<List<BaseLayoutItem>>();
            foreach (var item in Items.Where(i => i.Visible).OrderBy(i => i.Size.IsEmpty ? int.MaxValue : i.Location.Y).ThenBy(i => i.Location.X))
            {
                var last = rows.LastOrDefault();
                if (last != null && !item.Size.IsEmpty && !last[0].Size.IsEmpty && last[0].Location.Y == item.Location.Y)
                    last.Add(item);
                else
                    rows.Add(new List<BaseLayoutItem> { item });
            }
            return rows;
        }

        internal override int PreferredHeight(int width)
        {
            if (!Visible)
                return 0;
            var caption = ShowsCaption ? CaptionHeight : 0;
            if (!expanded)
                return caption;
            return caption + Rows().Sum(row => row.Max(item => item.PreferredHeight(width))) + (GroupBordersVisible ? 4 : 0);
        }

        internal override void Arrange(Rectangle bounds, Control host)
        {
            var top = bounds.Top;
            if (ShowsCaption)
            {
                if (header == null)
                {
                    header = new Panel { BackColor = SystemColors.ControlLight };
                    header.Paint += (sender, e) =>
                    {
                        var x = 4;
                        if (ExpandButtonVisible)
                        {
                            TextRenderer.DrawText(e.Graphics, expanded ? "▾" : "▸", header.Font, new Point(x, 4), SystemColors.ControlText);
                            x += 14;
                        }
                        if (CaptionImage != null)
                        {
                            e.Graphics.DrawImage(CaptionImage, new Rectangle(x, 3, 16, 16));
                            x += 20;
                        }
                        TextRenderer.DrawText(e.Graphics, Text, new Font(header.Font, FontStyle.Bold), new Point(x, 4), SystemColors.ControlText);
                    };
                    header.MouseUp += (sender, e) =>
                    {
                        if (ExpandButtonVisible && e.Button == MouseButtons.Left && e.X < 18)
                            Expanded = !Expanded;
                        RaiseMouseUp(e);
                    };
                    header.DoubleClick += (sender, e) =>
                    {
                        if (ExpandOnDoubleClick)
                            Expanded = !Expanded;
                        RaiseDoubleClick();
                    };
                    host.Controls.Add(header);
                }
                header.Bounds = new Rectangle(bounds.Left, top, bounds.Width, CaptionHeight);
                header.Visible = true;
                header.Invalidate();
                top += CaptionHeight;
            }
            else if (header != null)
                header.Visible = false;
            if (!expanded)
            {
                foreach (var item in Items)
                    item.Hide(host);
                return;
            }
            var inset = GroupBordersVisible ? 2 : 0;
            var inner = new Rectangle(bounds.Left + inset, top + inset, Math.Max(0, bounds.Width - 2 * inset), Math.Max(0, bounds.Bottom - top - 2 * inset));
            foreach (var item in Items.Where(i => !i.Visible))
                item.Hide(host);
            var rows = Rows();
            var heights = rows.Select(row => row.Max(item => item.PreferredHeight(inner.Width))).ToList();
            var stretchable = rows.Select(row => row.Any(item => item.CanStretch)).ToList();
            var extra = inner.Height - heights.Sum();
            var count = stretchable.Count(s => s);
            if (extra > 0 && count > 0)
                for (int i = 0; i < rows.Count; i++)
                    if (stretchable[i])
                        heights[i] += extra / count;
            var y = inner.Top;
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                var totalWidth = row.Sum(item => Math.Max(1, item.Size.Width));
                var x = inner.Left;
                for (int j = 0; j < row.Count; j++)
                {
                    var width = j == row.Count - 1 ? inner.Right - x : (int)((long)inner.Width * Math.Max(1, row[j].Size.Width) / totalWidth);
                    row[j].Arrange(new Rectangle(x, y, width, heights[i]), host);
                    x += width;
                }
                y += heights[i];
            }
        }

        internal override void Hide(Control host)
        {
            if (header != null)
                header.Visible = false;
            foreach (var item in Items)
                item.Hide(host);
        }
    }

    public enum LayoutMode { Regular, Flow, Table }

    public class LayoutControlGroup : LayoutGroup
    {
    }

    public class TabbedControlGroup : LayoutGroup
    {
        public int SelectedTabPageIndex { get; set; }
        public LayoutGroup SelectedTabPage { get; set; }
    }

    public class OptionsCustomizationForm
    {
        public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; }
        public bool ShowLoadButton { get; set; } = true;
        public bool ShowSaveButton { get; set; } = true;
    }

    public class OptionsFocus
    {
        public bool EnableAutoTabOrder { get; set; } = true;
        public bool AllowFocusGroups { get; set; } = true;
    }

    public class LayoutControlOptionsView
    {
        public bool RightToLeftMirroringApplied { get; set; }
        public bool UseDefaultDragAndDropRendering { get; set; } = true;
        public bool AlwaysScrollActiveControlIntoView { get; set; } = true;
        public bool ShareLookAndFeelWithChildren { get; set; } = true;
    }

    public class LayoutHitInfo
    {
        public BaseLayoutItem Item { get; internal set; }
        public bool IsGroup => Item is LayoutGroup;
    }

    public class LayoutControl : ContainerControl, IStyleController, ISupportInitialize
    {
        private LayoutControlGroup root;
        private int updateCount;
        private bool layoutPosted;

        public LayoutControl()
        {
            Root = new LayoutControlGroup { Name = "Root", GroupBordersVisible = false, TextVisible = false };
            AutoScroll = true;
        }

        public event EventHandler PropertiesChanged;
        public event LayoutGroupEventHandler GroupExpandChanged;

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new LookAndFeel.UserLookAndFeel(null);
        public Control Control => this;
        public OptionsCustomizationForm OptionsCustomizationForm { get; } = new OptionsCustomizationForm();
        public OptionsFocus OptionsFocus { get; } = new OptionsFocus();
        public LayoutControlOptionsView OptionsView { get; } = new LayoutControlOptionsView();
        public bool AllowCustomization { get; set; }
        public bool AllowCustomizationMenu { get; set; }
        public object MenuManager { get; set; }

        public LayoutControlGroup Root
        {
            get => root;
            set
            {
                root = value;
                if (root != null)
                    root.OwnerControl = this;
                RequestLayout();
            }
        }

        public IEnumerable<BaseLayoutItem> Items => AllItems(root);

        private static IEnumerable<BaseLayoutItem> AllItems(LayoutGroup group)
        {
            if (group == null)
                yield break;
            foreach (var item in group.Items)
            {
                yield return item;
                if (item is LayoutGroup child)
                    foreach (var nested in AllItems(child))
                        yield return nested;
            }
        }

        public LayoutControlItem GetItemByControl(Control control) => Items.OfType<LayoutControlItem>().FirstOrDefault(item => item.Control == control);

        public LayoutHitInfo CalcHitInfo(Point point)
        {
            var control = GetChildAtPoint(point);
            return new LayoutHitInfo { Item = control == null ? null : GetItemByControl(control) };
        }

        public void BeginUpdate() => updateCount++;

        public void EndUpdate()
        {
            updateCount = Math.Max(0, updateCount - 1);
            RequestLayout();
        }

        public void BeginInit() => BeginUpdate();

        public void EndInit() => EndUpdate();

        public new void Refresh()
        {
            ArrangeItems();
            base.Refresh();
        }

        public void BestFit() => RequestLayout();

        internal void RequestLayout()
        {
            if (updateCount > 0 || layoutPosted)
                return;
            if (!IsHandleCreated)
            {
                ArrangeItems();
                return;
            }
            layoutPosted = true;
            BeginInvoke(new Action(() =>
            {
                layoutPosted = false;
                ArrangeItems();
            }));
        }

        internal void RaiseGroupExpandChanged(LayoutGroup group) => GroupExpandChanged?.Invoke(this, new LayoutGroupEventArgs(group));

        private void ArrangeItems()
        {
            if (root == null || updateCount > 0)
                return;
            SuspendLayout();
            var width = ClientSize.Width;
            var height = Math.Max(ClientSize.Height, root.PreferredHeight(width));
            root.Arrange(new Rectangle(AutoScrollPosition.X, AutoScrollPosition.Y, width, height), this);
            AutoScrollMinSize = height > ClientSize.Height ? new Size(0, height) : Size.Empty;
            ResumeLayout(false);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ArrangeItems();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ArrangeItems();
        }

        public void SetDefaultLayout() => RequestLayout();

        public void SaveLayoutToXml(string path) { }

        public void RestoreLayoutFromXml(string path) { }
    }
}
