// Stand-in for DevExpress XtraEditors: the check box, hyperlink, colour, progress, radio group, track bar,
// checked combo box and popup-container editors, and the list box controls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class CheckEdit : BaseEdit
    {
        private readonly CheckBox checkBox = new CheckBox { AutoSize = false };

        public CheckEdit()
        {
            checkBox.CheckStateChanged += (sender, e) =>
            {
                OnUserEdit(checkBox.CheckState == CheckState.Checked ? Properties.ValueChecked : checkBox.CheckState == CheckState.Indeterminate ? Properties.ValueGrayed : Properties.ValueUnchecked);
            };
            InnerControl = checkBox;
            EditValue = Properties.ValueUnchecked;
        }

        public event EventHandler CheckedChanged { add => Properties.CheckedChanged += value; remove => Properties.CheckedChanged -= value; }
        public event EventHandler CheckStateChanged { add => Properties.CheckStateChanged += value; remove => Properties.CheckStateChanged -= value; }

        public new RepositoryItemCheckEdit Properties => (RepositoryItemCheckEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckEdit();

        public bool Checked
        {
            get => Equals(EditValue, Properties.ValueChecked);
            set => EditValue = value ? Properties.ValueChecked : Properties.ValueUnchecked;
        }

        public CheckState CheckState
        {
            get => Checked ? CheckState.Checked : Equals(EditValue, Properties.ValueUnchecked) ? CheckState.Unchecked : CheckState.Indeterminate;
            set => EditValue = value == CheckState.Checked ? Properties.ValueChecked : value == CheckState.Unchecked ? Properties.ValueUnchecked : Properties.ValueGrayed;
        }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            Properties.RaiseCheckedChanged(this);
        }

        protected override void UpdateInnerControlCore()
        {
            checkBox.Text = Properties.Caption;
            checkBox.AutoCheck = !Properties.ReadOnly;
            checkBox.CheckState = CheckState;
        }

        public override string Text
        {
            get => Properties.Caption;
            set { Properties.Caption = value; UpdateInnerControl(); }
        }
    }

    public class HyperLinkEdit : BaseEdit
    {
        private readonly LinkLabel link = new LinkLabel { AutoSize = false };

        public HyperLinkEdit()
        {
            link.LinkClicked += (sender, e) => ShowBrowser();
            InnerControl = link;
        }

        public event OpenLinkEventHandler OpenLink { add => Properties.OpenLink += value; remove => Properties.OpenLink -= value; }

        public new RepositoryItemHyperLinkEdit Properties => (RepositoryItemHyperLinkEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemHyperLinkEdit();

        public void ShowBrowser()
        {
            if (Properties.RaiseOpenLink(this, EditValue))
                return;
            var target = Convert.ToString(EditValue);
            if (!string.IsNullOrEmpty(target))
                System.Diagnostics.Process.Start(target);
        }

        protected override void UpdateInnerControlCore()
        {
            link.Text = string.IsNullOrEmpty(Properties.Caption) ? Convert.ToString(EditValue) : Properties.Caption;
        }
    }

    public class ColorEdit : PopupBaseEdit
    {
        public new RepositoryItemColorEdit Properties => (RepositoryItemColorEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemColorEdit();

        public Color Color
        {
            get => EditValue is Color color ? color : EditValue is int argb ? Color.FromArgb(argb) : Color.Empty;
            set => EditValue = Properties.StoreColorAsInteger ? (object)value.ToArgb() : value;
        }

        public override void ShowPopup()
        {
            base.ShowPopup();
            using (var dialog = new ColorDialog { Color = Color, FullOpen = true })
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK && !Properties.ReadOnly)
                    OnUserEdit(Properties.StoreColorAsInteger ? (object)dialog.Color.ToArgb() : dialog.Color);
            ClosePopup();
        }
    }

    public class ProgressBarControl : BaseEdit
    {
        private readonly ProgressBar bar = new ProgressBar();

        public ProgressBarControl()
        {
            InnerControl = bar;
            EditValue = 0;
        }

        public new RepositoryItemProgressBar Properties => (RepositoryItemProgressBar)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemProgressBar();

        public int Position
        {
            get => EditValue == null || EditValue is DBNull ? 0 : Convert.ToInt32(EditValue);
            set => EditValue = value;
        }

        public void Increment(int value) => Position += value;

        public void PerformStep() => Position += Properties.Step;

        protected override void UpdateInnerControlCore()
        {
            bar.Minimum = Properties.Minimum;
            bar.Maximum = Math.Max(Properties.Minimum, Properties.Maximum);
            bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, Position));
        }
    }

    public class MarqueeProgressBarControl : BaseEdit
    {
        private readonly ProgressBar bar = new ProgressBar { Style = ProgressBarStyle.Marquee };

        public MarqueeProgressBarControl()
        {
            InnerControl = bar;
        }

        public new RepositoryItemMarqueeProgressBar Properties => (RepositoryItemMarqueeProgressBar)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMarqueeProgressBar();

        protected override void UpdateInnerControlCore()
        {
            bar.MarqueeAnimationSpeed = Properties.Stopped ? 0 : Math.Max(1, Properties.MarqueeAnimationSpeed);
            bar.Style = Properties.Stopped ? ProgressBarStyle.Blocks : ProgressBarStyle.Marquee;
        }
    }

    public class RadioGroup : BaseEdit
    {
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = true };

        public RadioGroup()
        {
            InnerControl = panel;
            Properties.Items.CollectionChanged += (sender, e) => UpdateInnerControl();
        }

        public event EventHandler SelectedIndexChanged { add => Properties.SelectedIndexChanged += value; remove => Properties.SelectedIndexChanged -= value; }

        public new RepositoryItemRadioGroup Properties => (RepositoryItemRadioGroup)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemRadioGroup();

        public int SelectedIndex
        {
            get
            {
                for (int i = 0; i < Properties.Items.Count; i++)
                    if (Equals(Properties.Items[i].Value, EditValue))
                        return i;
                return -1;
            }
            set => EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value].Value : null;
        }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            Properties.RaiseSelectedIndexChanged(this);
        }

        protected override void UpdateInnerControlCore()
        {
            panel.Controls.Clear();
            panel.FlowDirection = Properties.Columns > 1 || Properties.Columns == 0 && Height < 40 ? FlowDirection.LeftToRight : FlowDirection.TopDown;
            foreach (var item in Properties.Items)
            {
                var value = item.Value;
                var radio = new RadioButton { Text = item.Description, AutoSize = true, Enabled = item.Enabled && !Properties.ReadOnly, Checked = Equals(value, EditValue) };
                radio.CheckedChanged += (sender, e) =>
                {
                    if (radio.Checked)
                        OnUserEdit(value);
                };
                panel.Controls.Add(radio);
            }
        }
    }

    public class TrackBarControl : BaseEdit
    {
        private readonly TrackBar bar = new TrackBar();

        public TrackBarControl()
        {
            bar.ValueChanged += (sender, e) => OnUserEdit(bar.Value);
            InnerControl = bar;
            EditValue = 0;
        }

        public event EventHandler ValueChanged { add => EditValueChanged += value; remove => EditValueChanged -= value; }

        public new RepositoryItemTrackBar Properties => (RepositoryItemTrackBar)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemTrackBar();

        public int Value
        {
            get => EditValue == null || EditValue is DBNull ? 0 : Convert.ToInt32(EditValue);
            set => EditValue = value;
        }

        protected override void UpdateInnerControlCore()
        {
            bar.Minimum = Properties.Minimum;
            bar.Maximum = Math.Max(Properties.Minimum, Properties.Maximum);
            bar.SmallChange = Properties.SmallChange;
            bar.LargeChange = Properties.LargeChange;
            bar.TickFrequency = Properties.TickFrequency;
            bar.Orientation = Properties.Orientation;
            if (EditValue is int || EditValue is IConvertible && !(EditValue is TrackBarRange))
                bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, Value));
        }
    }

    public struct TrackBarRange
    {
        public TrackBarRange(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public int Minimum { get; set; }
        public int Maximum { get; set; }

        public override string ToString() => Minimum + " - " + Maximum;
    }

    public class RangeTrackBarControl : BaseEdit
    {
        private readonly TrackBar low = new TrackBar { Dock = DockStyle.Top };
        private readonly TrackBar high = new TrackBar { Dock = DockStyle.Top };
        private readonly Panel panel = new Panel();

        public RangeTrackBarControl()
        {
            panel.Controls.Add(high);
            panel.Controls.Add(low);
            low.ValueChanged += (sender, e) => OnThumbMoved(low);
            high.ValueChanged += (sender, e) => OnThumbMoved(high);
            InnerControl = panel;
            Height = 90;
        }

        public new RepositoryItemRangeTrackBar Properties => (RepositoryItemRangeTrackBar)base.Properties;

        private readonly ToolTip valueToolTip = new ToolTip();

        /// <summary>Takes the new range and shows its tooltip (the text can be set by BeforeShowValueToolTip).</summary>
        private void OnThumbMoved(TrackBar bar)
        {
            OnUserEdit(new TrackBarRange(Math.Min(low.Value, high.Value), Math.Max(low.Value, high.Value)));
            if (!Properties.ShowValueToolTip)
                return;
            var args = new TrackBarValueToolTipEventArgs(new ToolTipControllerShowEventArgs { ToolTip = Value.ToString() });
            Properties.RaiseBeforeShowValueToolTip(this, args);
            valueToolTip.Show(args.ShowArgs.ToolTip ?? string.Empty, bar, 0, -20, 1500);
        }

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemRangeTrackBar();

        public TrackBarRange Value
        {
            get => EditValue is TrackBarRange range ? range : new TrackBarRange(Properties.Minimum, Properties.Maximum);
            set => EditValue = value;
        }

        protected override void UpdateInnerControlCore()
        {
            foreach (var bar in new[] { low, high })
            {
                bar.Minimum = Properties.Minimum;
                bar.Maximum = Math.Max(Properties.Minimum, Properties.Maximum);
                bar.TickFrequency = Properties.TickFrequency;
            }
            var value = Value;
            low.Value = Math.Max(low.Minimum, Math.Min(low.Maximum, value.Minimum));
            high.Value = Math.Max(high.Minimum, Math.Min(high.Maximum, value.Maximum));
        }
    }

    public class ZoomTrackBarControl : TrackBarControl
    {
        public new RepositoryItemZoomTrackBar Properties => (RepositoryItemZoomTrackBar)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemZoomTrackBar();
    }

    public class CheckedComboBoxEdit : PopupBaseEdit
    {
        public new RepositoryItemCheckedComboBoxEdit Properties => (RepositoryItemCheckedComboBoxEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckedComboBoxEdit();

        public override void ShowPopup()
        {
            base.ShowPopup();
            var list = new CheckedListBox { CheckOnClick = true, Width = Math.Max(Width, 160), Height = Math.Min(20 * Math.Max(1, Properties.Items.Count) + 6, 20 * Properties.DropDownRows + 6), BorderStyle = System.Windows.Forms.BorderStyle.None };
            foreach (var item in Properties.Items)
                list.Items.Add(item, item.CheckState == CheckState.Checked);
            var dropDown = new ToolStripDropDown { Padding = Padding.Empty };
            dropDown.Items.Add(new ToolStripControlHost(list) { AutoSize = false, Size = list.Size, Padding = Padding.Empty, Margin = Padding.Empty });
            list.ItemCheck += (sender, e) =>
            {
                ((CheckedListBoxItem)list.Items[e.Index]).CheckState = e.NewValue;
                OnUserEdit(string.Join(Properties.SeparatorChar + " ", Properties.Items.Where(i => i.CheckState == CheckState.Checked).Select(i => Convert.ToString(i.Value))));
            };
            dropDown.Closed += (sender, e) => ClosePopup();
            dropDown.Show(this, new Point(0, Height));
        }

        public void SetEditValue(object value)
        {
            var parts = Convert.ToString(value)?.Split(Properties.SeparatorChar).Select(p => p.Trim()).ToList() ?? new System.Collections.Generic.List<string>();
            foreach (var item in Properties.Items)
                item.CheckState = parts.Contains(Convert.ToString(item.Value)) ? CheckState.Checked : CheckState.Unchecked;
            EditValue = value;
        }

        public void CheckAll()
        {
            foreach (var item in Properties.Items)
                item.CheckState = CheckState.Checked;
            EditValue = string.Join(Properties.SeparatorChar + " ", Properties.Items.Select(i => Convert.ToString(i.Value)));
        }
    }

    public class PopupContainerControl : Panel
    {
        public PopupContainerEdit OwnerEdit { get; internal set; }
    }

    public class PopupContainerEdit : PopupBaseEdit
    {
        private Popup.PopupContainerForm popupForm;

        public new RepositoryItemPopupContainerEdit Properties => (RepositoryItemPopupContainerEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemPopupContainerEdit();

        /// <summary>Shows the popup control in a borderless form under the editor.</summary>
        public override void ShowPopup()
        {
            var control = Properties.PopupControl;
            if (control == null || popupForm != null)
                return;
            base.ShowPopup();
            control.OwnerEdit = this;
            popupForm = new Popup.PopupContainerForm(this) { ClientSize = control.Size, Location = PointToScreen(new Point(0, Height)) };
            control.Dock = DockStyle.Fill;
            control.Visible = true;
            popupForm.Controls.Add(control);
            popupForm.Show(FindForm());
        }

        public override void ClosePopup() => popupForm?.ClosePopup();

        internal override void OnPopupFormClosed(Popup.PopupContainerForm form)
        {
            if (form != popupForm)
                return;
            popupForm = null;
            var control = Properties.PopupControl;
            if (control != null)
                form.Controls.Remove(control);
            form.Dispose();
            base.ClosePopup();
        }
    }

    /// <summary>A list box of items or data source rows.</summary>
    public class BaseListBoxControl : ListBox
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new LookAndFeel.UserLookAndFeel(null);
        public bool HotTrackItems { get; set; }
        public Controls.BorderStyles BorderStyle2 { get; set; }
        public ToolTipController ToolTipController { get; set; }
        public bool ShowFocusRect { get; set; }

        public new event EventHandler SelectedIndexChanged
        {
            add => base.SelectedIndexChanged += value;
            remove => base.SelectedIndexChanged -= value;
        }

        public string GetItemText(int index) => index >= 0 && index < Items.Count ? GetItemText(Items[index]) : string.Empty;

        public object GetItem(int index) => index >= 0 && index < Items.Count ? Items[index] : null;

        public object GetItemValue(int index) => GetItem(index);

        public int ItemCount => Items.Count;

        public void Refresh2() => Refresh();
    }

    public class ListBoxControl : BaseListBoxControl
    {
    }

    public class ImageListBoxControl : BaseListBoxControl
    {
        public object ImageList { get; set; }
    }

    /// <summary>A list of check boxes; its items (value, description, check state) are kept in Items.</summary>
    public class CheckedListBoxControl : CheckedListBox
    {
        private bool filling;

        public CheckedListBoxControl()
        {
            CheckOnClick = true;
            Items = new CheckedListBoxItemCollection();
            Items.CollectionChanged += (sender, e) => Fill();
            base.ItemCheck += (sender, e) =>
            {
                if (filling || e.Index < 0 || e.Index >= Items.Count)
                    return;
                ItemChecking?.Invoke(this, new ItemCheckingEventArgs(e.Index, e.NewValue, e.CurrentValue));
                Items[e.Index].CheckState = e.NewValue;
                var index = e.Index;
                var state = e.NewValue;
                BeginInvoke(new Action(() => ItemCheck?.Invoke(this, new Controls.ItemCheckEventArgs(index, state))));
            };
        }

        public new event Controls.ItemCheckEventHandler ItemCheck;
        public event ItemCheckingEventHandler ItemChecking;

        public new CheckedListBoxItemCollection Items { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new LookAndFeel.UserLookAndFeel(null);
        public bool HotTrackItems { get; set; }

        public void CheckAll() => SetAll(CheckState.Checked);

        public void UnCheckAll() => SetAll(CheckState.Unchecked);

        public List<object> CheckedValues => Items.GetCheckedValues();

        private void SetAll(CheckState state)
        {
            foreach (var item in Items)
                item.CheckState = state;
            Fill();
        }

        private void Fill()
        {
            filling = true;
            BeginUpdate();
            base.Items.Clear();
            foreach (var item in Items)
                base.Items.Add(item, item.CheckState);
            EndUpdate();
            filling = false;
        }
    }

    public class ItemCheckingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public ItemCheckingEventArgs(int index, CheckState newValue, CheckState oldValue)
        {
            Index = index;
            NewValue = newValue;
            OldValue = oldValue;
        }

        public int Index { get; }
        public CheckState NewValue { get; set; }
        public CheckState OldValue { get; }
    }

    public delegate void ItemCheckingEventHandler(object sender, ItemCheckingEventArgs e);
}
