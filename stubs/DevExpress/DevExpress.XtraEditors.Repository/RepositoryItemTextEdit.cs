// Stand-in for DevExpress XtraEditors.Repository: the settings of the text-based editors (text, button, combo box,
// date, spin, memo, lookup) and the editors they make.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemTextEdit : RepositoryItem
    {
        public int MaxLength { get; set; }
        public char PasswordChar { get; set; }
        public bool UseSystemPasswordChar { get; set; }
        public CharacterCasing CharacterCasing { get; set; }
        public MaskProperties Mask { get; } = new MaskProperties();
        public MaskSettings MaskSettings { get; } = new MaskSettings();
        public string NullValuePrompt { get; set; } = string.Empty;
        public bool NullValuePromptShowForEmptyValue { get; set; }
        public bool ShowNullValuePromptWhenFocused { get; set; }
        public DevExpress.Utils.DefaultBoolean AllowNullInput { get; set; }
        public ContextImageOptions ContextImageOptions { get; } = new ContextImageOptions();
        public bool HideSelection { get; set; } = true;
        public HorizontalAlignment TextAlignment { get; set; }
        public ContextMenuStrip ContextMenuStrip { get; set; }
        public DevExpress.Utils.DefaultBoolean AllowNullInputDefault { get; set; }

        public override BaseEdit CreateEditor() => new TextEdit();
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public RepositoryItemButtonEdit()
        {
            Buttons.Add(new EditorButton(DefaultButtonKind));
        }

        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;

        protected virtual ButtonPredefines DefaultButtonKind => ButtonPredefines.Ellipsis;

        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public TextEditStyles TextEditStyle { get; set; }
        public DevExpress.Utils.DefaultBoolean UseAdvancedMode { get; set; }
        public BorderStyles ButtonsStyle { get; set; }

        internal void RaiseButtonClick(object sender, EditorButton button)
        {
            var args = new ButtonPressedEventArgs(button);
            ButtonPressed?.Invoke(sender, args);
            ButtonClick?.Invoke(sender, args);
        }

        public override BaseEdit CreateEditor() => new ButtonEdit();

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemButtonEdit source)
            {
                TextEditStyle = source.TextEditStyle;
                ButtonClick += source.ButtonClick;
                ButtonPressed += source.ButtonPressed;
            }
        }
    }

    public class RepositoryItemPopupBase : RepositoryItemButtonEdit
    {
        public event EventHandler Popup;
        public event CloseUpEventHandler CloseUp;
        public event EventHandler Closed;
        public event System.ComponentModel.CancelEventHandler QueryPopUp;

        protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.Combo;

        public Size PopupFormSize { get; set; }
        public Size PopupFormMinSize { get; set; }
        public ShowDropDown ShowDropDown { get; set; } = ShowDropDown.SingleClick;
        public bool ShowPopupCloseButton { get; set; }
        public PopupBorderStyles PopupBorderStyle { get; set; }
        public DevExpress.Utils.DefaultBoolean CloseOnOuterMouseClick { get; set; }
        public bool ImmediatePopup { get; set; }
        public int PopupWidth { get; set; }

        internal bool RaiseQueryPopUp(object sender)
        {
            var args = new System.ComponentModel.CancelEventArgs();
            QueryPopUp?.Invoke(sender, args);
            return !args.Cancel;
        }

        internal void RaisePopup(object sender) => Popup?.Invoke(sender, EventArgs.Empty);

        internal void RaiseCloseUp(object sender, CloseUpEventArgs args)
        {
            CloseUp?.Invoke(sender, args);
            Closed?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class RepositoryItemComboBox : RepositoryItemPopupBase
    {
        public event EventHandler SelectedIndexChanged;
        public event EventHandler SelectedValueChanged;
        public event DrawItemEventHandler DrawItem;

        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public int DropDownRows { get; set; } = 7;
        public int DropDownItemHeight { get; set; }
        public bool Sorted { get; set; }
        public bool AutoComplete { get; set; } = true;
        public bool CaseSensitiveSearch { get; set; }
        public bool UseCtrlScroll { get; set; }
        public bool HighlightedItemStyle { get; set; }
        public object SmallImages { get; set; }
        public object LargeImages { get; set; }

        internal void RaiseSelectedIndexChanged(object sender)
        {
            SelectedIndexChanged?.Invoke(sender, EventArgs.Empty);
            SelectedValueChanged?.Invoke(sender, EventArgs.Empty);
        }

        public override BaseEdit CreateEditor() => new ComboBoxEdit();

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemComboBox source)
            {
                foreach (var entry in source.Items)
                    Items.Add(entry);
                TextEditStyle = source.TextEditStyle;
                SelectedIndexChanged += source.SelectedIndexChanged;
            }
        }
    }

    public class RepositoryItemImageComboBox : RepositoryItemComboBox
    {
        public new ImageComboBoxItemCollection Items { get; } = new ImageComboBoxItemCollection();
        public HorizontalAlignment GlyphAlignment { get; set; }

        public override BaseEdit CreateEditor() => new ImageComboBoxEdit();

        public override string GetDisplayText(DevExpress.Utils.FormatInfo format, object editValue)
        {
            var item = Items.GetItem(editValue);
            return item != null ? item.Description : base.GetDisplayText(format, editValue);
        }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemImageComboBox source)
            {
                foreach (var entry in source.Items)
                    Items.Add(entry);
                SmallImages = source.SmallImages;
            }
        }
    }

    public class RepositoryItemDateEdit : RepositoryItemPopupBase
    {
        public DateTime MinValue { get; set; } = DateTime.MinValue;
        public DateTime MaxValue { get; set; } = DateTime.MaxValue;
        public DevExpress.Utils.DefaultBoolean CalendarTimeEditing { get; set; }
        public DevExpress.Utils.DefaultBoolean VistaEditTime { get; set; }
        public DevExpress.Utils.DefaultBoolean VistaDisplayMode { get; set; }
        public bool ShowToday { get; set; } = true;
        public bool ShowClear { get; set; } = true;
        public DateTime NullDate { get; set; } = DateTime.MinValue;
        public DevExpress.XtraEditors.Repository.CalendarView CalendarView { get; set; }
        public RepositoryItemTimeEdit CalendarTimeProperties { get; } = new RepositoryItemTimeEdit();

        public override BaseEdit CreateEditor() => new DateEdit();
    }

    public enum CalendarView { Default, Classic, Vista, TouchUI, Fluent }

    public class RepositoryItemTimeEdit : RepositoryItemButtonEdit
    {
        protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.SpinUp;

        public bool TimeEditStyle { get; set; }

        public string EditMask { get => Mask.EditMask; set => Mask.EditMask = value; }

        public override BaseEdit CreateEditor() => new TimeEdit();
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.SpinUp;

        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public decimal Increment { get; set; } = 1m;
        public bool IsFloatValue { get; set; } = true;
        public SpinStyles SpinStyle { get; set; }
        public bool AllowMouseWheelSpin { get; set; } = true;

        public event EventHandler ValueChanged
        {
            add => EditValueChanged += value;
            remove => EditValueChanged -= value;
        }

        public override BaseEdit CreateEditor() => new SpinEdit();

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemSpinEdit source)
            {
                MinValue = source.MinValue;
                MaxValue = source.MaxValue;
                Increment = source.Increment;
                IsFloatValue = source.IsFloatValue;
            }
        }
    }

    public enum SpinStyles { Vertical, Horizontal }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        public bool WordWrap { get; set; } = true;
        public ScrollBars ScrollBars { get; set; } = ScrollBars.Vertical;
        public bool AcceptsReturn { get; set; } = true;
        public bool AcceptsTab { get; set; }
        public int LinesCount { get; set; }

        public override BaseEdit CreateEditor() => new MemoEdit();
    }

    public class RepositoryItemMemoExEdit : RepositoryItemPopupBase
    {
        public bool WordWrap { get; set; } = true;
        public ScrollBars ScrollBars { get; set; } = ScrollBars.Vertical;
        public bool ShowIcon { get; set; } = true;

        public override BaseEdit CreateEditor() => new MemoExEdit();
    }

    public class RepositoryItemLookUpEditBase : RepositoryItemPopupBase
    {
        public object DataSource { get; set; }
        public string DisplayMember { get; set; } = string.Empty;
        public string ValueMember { get; set; } = string.Empty;
        public int DropDownRows { get; set; } = 7;
        public SearchMode SearchMode { get; set; }

        /// <summary>The rows of the data source, for the list and the display text.</summary>
        internal System.Collections.IEnumerable GetRows()
        {
            if (DataSource is System.Data.DataTable table)
                return table.DefaultView;
            if (DataSource is System.ComponentModel.IListSource source)
                return source.GetList();
            return DataSource as System.Collections.IEnumerable;
        }

        internal static object GetMember(object row, string member)
        {
            if (row == null || string.IsNullOrEmpty(member))
                return row;
            var property = System.ComponentModel.TypeDescriptor.GetProperties(row)[member];
            return property == null ? row : property.GetValue(row);
        }

        public override string GetDisplayText(DevExpress.Utils.FormatInfo format, object editValue)
        {
            var rows = GetRows();
            if (rows != null)
                foreach (var row in rows)
                    if (Equals(GetMember(row, ValueMember), editValue))
                        return Convert.ToString(GetMember(row, DisplayMember));
            return base.GetDisplayText(format, editValue);
        }
    }

    public enum SearchMode { OnlyInPopup, AutoComplete, AutoFilter, AutoSearch }

    public class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase
    {
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;

        public override BaseEdit CreateEditor() => new LookUpEdit();
    }

    public class LookUpColumnInfoCollection : System.Collections.ObjectModel.Collection<DevExpress.XtraEditors.Controls.LookUpColumnInfo>
    {
        public void AddRange(DevExpress.XtraEditors.Controls.LookUpColumnInfo[] columns)
        {
            foreach (var column in columns)
                Add(column);
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>A combo box of the installed font families.</summary>
    public class RepositoryItemFontEdit : RepositoryItemComboBox
    {
        public RepositoryItemFontEdit()
        {
            foreach (var family in System.Drawing.FontFamily.Families)
                Items.Add(family.Name);
        }

        public bool ShowOnlyTrueTypeFonts { get; set; }
    }

    /// <summary>The clear button of a search box.</summary>
    public class ClearButton : DevExpress.XtraEditors.Controls.EditorButton
    {
        public ClearButton() : base(DevExpress.XtraEditors.Controls.ButtonPredefines.Clear) { }
    }

    /// <summary>The search button of a search box.</summary>
    public class SearchButton : DevExpress.XtraEditors.Controls.EditorButton
    {
        public SearchButton() : base(DevExpress.XtraEditors.Controls.ButtonPredefines.Search) { }
    }
}
