// Stand-in for DevExpress XtraEditors.Repository: the settings of the check, list, progress, colour, hyperlink,
// track bar and popup-container editors.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public event EventHandler CheckedChanged;
        public event EventHandler CheckStateChanged;

        public string Caption { get; set; } = string.Empty;
        public object ValueChecked { get; set; } = true;
        public object ValueUnchecked { get; set; } = false;
        public object ValueGrayed { get; set; }
        public bool AllowGrayed { get; set; }
        public Controls.CheckStyles CheckStyle { get; set; }
        public CheckBoxStyle CheckBoxStyle { get; set; }
        public DevExpress.Utils.HorzAlignment GlyphAlignment { get; set; }
        public StyleIndeterminate NullStyle { get; set; }
        public int RadioGroupIndex { get; set; } = -1;
        public bool AutoWidth { get; set; }
        public CheckBoxOptions CheckBoxOptions { get; } = new CheckBoxOptions();

        internal void RaiseCheckedChanged(object sender)
        {
            CheckedChanged?.Invoke(sender, EventArgs.Empty);
            CheckStateChanged?.Invoke(sender, EventArgs.Empty);
        }

        public override BaseEdit CreateEditor() => new CheckEdit();

        public override string GetDisplayText(DevExpress.Utils.FormatInfo format, object editValue) => Equals(editValue, ValueChecked) ? "Checked" : "Unchecked";
    }

    public class CheckBoxOptions
    {
        public CheckBoxStyle Style { get; set; }
        public Color SvgColorChecked { get; set; }
        public Color SvgColorUnchecked { get; set; }
        public Color SvgColorGrayed { get; set; }
    }

    public enum StyleIndeterminate { Inactive, Unchecked, Checked }

    public class RepositoryItemHyperLinkEdit : RepositoryItemButtonEdit
    {
        public event OpenLinkEventHandler OpenLink;

        public string Caption { get; set; }
        public bool SingleClick { get; set; }
        public Color LinkColor { get; set; }

        internal bool RaiseOpenLink(object sender, object value)
        {
            var args = new OpenLinkEventArgs(value);
            OpenLink?.Invoke(sender, args);
            return args.Handled;
        }

        public override BaseEdit CreateEditor() => new HyperLinkEdit();
    }

    public class RepositoryItemColorEdit : RepositoryItemPopupBase
    {
        public bool ShowSystemColors { get; set; } = true;
        public bool ShowWebColors { get; set; } = true;
        public bool StoreColorAsInteger { get; set; }

        public override BaseEdit CreateEditor() => new ColorEdit();
    }

    public class RepositoryItemProgressBar : RepositoryItem
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; } = 100;
        public int Step { get; set; } = 10;
        public bool ShowTitle { get; set; }
        public bool PercentView { get; set; } = true;
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
        public ProgressViewStyle ProgressViewStyle { get; set; }

        public override BaseEdit CreateEditor() => new ProgressBarControl();
    }

    public enum ProgressViewStyle { Broken, Solid }

    public class RepositoryItemMarqueeProgressBar : RepositoryItem
    {
        public int MarqueeAnimationSpeed { get; set; } = 100;
        public bool Stopped { get; set; }
        public bool ShowTitle { get; set; }
        public int MarqueeWidth { get; set; }
        public ProgressViewStyle ProgressViewStyle { get; set; }

        public override BaseEdit CreateEditor() => new MarqueeProgressBarControl();
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        public event EventHandler SelectedIndexChanged;

        public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
        public int Columns { get; set; }

        internal void RaiseSelectedIndexChanged(object sender) => SelectedIndexChanged?.Invoke(sender, EventArgs.Empty);

        public override BaseEdit CreateEditor() => new RadioGroup();
    }

    public class RadioGroupItemCollection : Collection<RadioGroupItem>
    {
        public event EventHandler CollectionChanged;

        public void AddRange(RadioGroupItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, RadioGroupItem item)
        {
            base.InsertItem(index, item);
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RepositoryItemTrackBar : RepositoryItem
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; } = 10;
        public int SmallChange { get; set; } = 1;
        public int LargeChange { get; set; } = 5;
        public int TickFrequency { get; set; } = 1;
        public System.Windows.Forms.TickStyle TickStyle { get; set; }
        public bool ShowValueToolTip { get; set; }
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
        public System.Windows.Forms.Orientation Orientation { get; set; }

        public override BaseEdit CreateEditor() => new TrackBarControl();
    }

    public class RepositoryItemRangeTrackBar : RepositoryItemTrackBar
    {
        public event TrackBarValueToolTipEventHandler BeforeShowValueToolTip;

        internal void RaiseBeforeShowValueToolTip(object sender, TrackBarValueToolTipEventArgs args) => BeforeShowValueToolTip?.Invoke(sender, args);

        public override BaseEdit CreateEditor() => new RangeTrackBarControl();
    }

    public class RepositoryItemZoomTrackBar : RepositoryItemTrackBar
    {
        public int Middle { get; set; }
        public bool ScrollThumbStyle { get; set; }

        public override BaseEdit CreateEditor() => new ZoomTrackBarControl();
    }

    public class RepositoryItemCheckedComboBoxEdit : RepositoryItemPopupBase
    {
        public CheckedListBoxItemCollection Items { get; } = new CheckedListBoxItemCollection();
        public char SeparatorChar { get; set; } = ',';
        public bool SelectAllItemVisible { get; set; } = true;
        public string SelectAllItemCaption { get; set; }
        public object DataSource { get; set; }
        public string DisplayMember { get; set; } = string.Empty;
        public string ValueMember { get; set; } = string.Empty;
        public int DropDownRows { get; set; } = 7;
        public bool AllowMultiSelect { get; set; }
        public EditValueTypeCollection EditValueType { get; set; }
        public bool IncrementalSearch { get; set; }

        /// <summary>The values of the checked items, joined by the separator.</summary>
        public object GetCheckedItems() => string.Join(SeparatorChar + " ", Items.GetCheckedValues());

        public override BaseEdit CreateEditor() => new CheckedComboBoxEdit();
    }

    public enum EditValueTypeCollection { CSV, List }

    public class CheckedListBoxItemCollection : Collection<DevExpress.XtraEditors.Controls.CheckedListBoxItem>
    {
        public event EventHandler CollectionChanged;

        public CheckedListBoxItem Add(object value, string description) => AddItem(new CheckedListBoxItem(value, description));

        public CheckedListBoxItem Add(object value, bool isChecked) => AddItem(new CheckedListBoxItem(value, isChecked));

        public CheckedListBoxItem Add(object value, string description, System.Windows.Forms.CheckState state, bool enabled) => AddItem(new CheckedListBoxItem(value, description, state, enabled));

        public void Add(object value) => AddItem(value as CheckedListBoxItem ?? new CheckedListBoxItem(value));

        public void AddRange(CheckedListBoxItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        /// <summary>Removes the item of this value.</summary>
        public void Remove(object value)
        {
            foreach (var item in this)
                if (ReferenceEquals(item, value) || Equals(item.Value, value))
                {
                    base.Remove(item);
                    return;
                }
        }

        private CheckedListBoxItem AddItem(CheckedListBoxItem item)
        {
            base.Add(item);
            return item;
        }

        public void BeginUpdate() { }

        public void EndUpdate() => CollectionChanged?.Invoke(this, EventArgs.Empty);

        public System.Collections.Generic.List<object> GetCheckedValues()
        {
            var values = new System.Collections.Generic.List<object>();
            foreach (var item in this)
                if (item.CheckState == System.Windows.Forms.CheckState.Checked)
                    values.Add(item.Value);
            return values;
        }

        protected override void InsertItem(int index, CheckedListBoxItem item)
        {
            base.InsertItem(index, item);
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RepositoryItemPopupContainerEdit : RepositoryItemPopupBase
    {
        public PopupContainerControl PopupControl { get; set; }
        public bool ShowPopupShadow { get; set; }
        public bool CloseOnOuterMouseClick2 { get; set; }

        public override BaseEdit CreateEditor() => new PopupContainerEdit();
    }
}
