// Stand-in for DevExpress XtraEditors: the text-based editors (text, button, popup, combo box, image combo box,
// lookup, date, time, spin, memo), each shown with the nearest WinForms control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class TextEdit : BaseEdit
    {
        public TextEdit()
        {
            InnerControl = CreateTextBox();
        }

        public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemTextEdit();

        internal TextBox TextBox => InnerControl as TextBox;

        /// <summary>The text box in which the user types.</summary>
        public TextBox MaskBox => TextBox;

        protected virtual TextBox CreateTextBox()
        {
            var textBox = new TextBox { BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle };
            textBox.TextChanged += (sender, e) => OnUserEdit(textBox.Text);
            return textBox;
        }

        public int SelectionStart { get => TextBox?.SelectionStart ?? 0; set { if (TextBox != null) TextBox.SelectionStart = value; } }
        public int SelectionLength { get => TextBox?.SelectionLength ?? 0; set { if (TextBox != null) TextBox.SelectionLength = value; } }
        public string SelectedText { get => TextBox?.SelectedText ?? string.Empty; set { if (TextBox != null) TextBox.SelectedText = value; } }
        public bool CanUndo => TextBox?.CanUndo ?? false;

        public override void SelectAll() => TextBox?.SelectAll();

        public void Select(int start, int length) => TextBox?.Select(start, length);

        public void DeselectAll() => TextBox?.DeselectAll();

        public void Copy() => TextBox?.Copy();

        public void Cut() => TextBox?.Cut();

        public void Paste() => TextBox?.Paste();

        public void Undo() => TextBox?.Undo();

        public void ScrollToCaret() => TextBox?.ScrollToCaret();

        protected override void UpdateInnerControlCore()
        {
            if (TextBox == null)
            {
                base.UpdateInnerControlCore();
                return;
            }
            var properties = Properties;
            TextBox.ReadOnly = properties.ReadOnly;
            TextBox.MaxLength = properties.MaxLength > 0 ? properties.MaxLength : 32767;
            TextBox.PasswordChar = properties.PasswordChar;
            TextBox.UseSystemPasswordChar = properties.UseSystemPasswordChar;
            TextBox.CharacterCasing = properties.CharacterCasing;
            TextBox.TextAlign = properties.TextAlignment;
            if (properties.ContextMenuStrip != null)
                TextBox.ContextMenuStrip = properties.ContextMenuStrip;
            var text = EditValue == null || EditValue is DBNull ? string.Empty : ContainsFocus ? Convert.ToString(EditValue, CultureInfo.CurrentCulture) : properties.GetDisplayText(EditValue);
            if (TextBox.Text != text)
                TextBox.Text = text;
        }
    }

    public class ButtonEdit : TextEdit
    {
        private readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = Padding.Empty, Padding = Padding.Empty };

        public ButtonEdit()
        {
            Controls.Add(buttonPanel);
            Properties.Buttons.CollectionChanged += (sender, e) => RebuildButtons();
            RebuildButtons();
        }

        public event ButtonPressedEventHandler ButtonClick { add => Properties.ButtonClick += value; remove => Properties.ButtonClick -= value; }
        public event ButtonPressedEventHandler ButtonPressed { add => Properties.ButtonPressed += value; remove => Properties.ButtonPressed -= value; }

        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemButtonEdit();

        /// <summary>Whether the editor's buttons show; editors whose WinForms control has its own drop-down button hide them.</summary>
        protected bool ShowButtons
        {
            get => buttonPanel.Visible;
            set => buttonPanel.Visible = value;
        }

        public void PerformClick(EditorButton button) => OnButtonClick(button);

        protected virtual void OnButtonClick(EditorButton button)
        {
            button.RaiseClick(this);
            Properties.RaiseButtonClick(this, button);
        }

        protected void RebuildButtons()
        {
            buttonPanel.Controls.Clear();
            foreach (var editorButton in Properties.Buttons)
            {
                if (!editorButton.Visible)
                    continue;
                var button = new Button
                {
                    Text = editorButton.Image == null && editorButton.ImageOptions.Image == null ? editorButton.DisplayText : string.Empty,
                    Image = editorButton.Image ?? editorButton.ImageOptions.Image,
                    Enabled = editorButton.Enabled,
                    Width = editorButton.Width > 0 ? editorButton.Width : 22,
                    Height = Math.Max(18, Height - 2),
                    Margin = Padding.Empty,
                    FlatStyle = FlatStyle.Flat,
                    Tag = editorButton
                };
                button.Click += (sender, e) => OnButtonClick(editorButton);
                buttonPanel.Controls.Add(button);
            }
        }

        protected override void UpdateInnerControlCore()
        {
            base.UpdateInnerControlCore();
            if (TextBox != null)
                TextBox.ReadOnly = Properties.ReadOnly || Properties.TextEditStyle != TextEditStyles.Standard;
            foreach (Control button in buttonPanel.Controls)
                button.Enabled = !Properties.ReadOnly && ((EditorButton)button.Tag).Enabled;
        }
    }

    public class PopupBaseEdit : ButtonEdit
    {
        public event EventHandler Popup { add => Properties.Popup += value; remove => Properties.Popup -= value; }
        public event CloseUpEventHandler CloseUp { add => Properties.CloseUp += value; remove => Properties.CloseUp -= value; }
        public event EventHandler Closed { add => Properties.Closed += value; remove => Properties.Closed -= value; }
        public event CancelEventHandler QueryPopUp { add => Properties.QueryPopUp += value; remove => Properties.QueryPopUp -= value; }

        public new RepositoryItemPopupBase Properties => (RepositoryItemPopupBase)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemPopupBase();

        public bool IsPopupOpen { get; protected set; }

        public virtual void ShowPopup()
        {
            if (!Properties.RaiseQueryPopUp(this))
                return;
            IsPopupOpen = true;
            Properties.RaisePopup(this);
        }

        public new virtual void ClosePopup()
        {
            if (!IsPopupOpen)
                return;
            IsPopupOpen = false;
            Properties.RaiseCloseUp(this, new CloseUpEventArgs(true) { Value = EditValue });
        }

        public void CancelPopup() => ClosePopup();

        /// <summary>Called when a popup form of this editor has closed.</summary>
        internal virtual void OnPopupFormClosed(Popup.PopupContainerForm form) => ClosePopup();

        protected override void OnButtonClick(EditorButton button)
        {
            base.OnButtonClick(button);
            if (button.Kind == ButtonPredefines.Combo || button.Kind == ButtonPredefines.DropDown)
            {
                if (IsPopupOpen)
                    ClosePopup();
                else
                    ShowPopup();
            }
        }
    }

    public class ComboBoxEdit : PopupBaseEdit
    {
        public ComboBoxEdit()
        {
            InnerControl = CreateComboBox();
            Properties.Items.CollectionChanged += (sender, e) => FillItems();
            FillItems();
            ShowButtons = false;
        }

        public event EventHandler SelectedIndexChanged { add => Properties.SelectedIndexChanged += value; remove => Properties.SelectedIndexChanged -= value; }
        public event EventHandler SelectedValueChanged { add => Properties.SelectedValueChanged += value; remove => Properties.SelectedValueChanged -= value; }

        public new RepositoryItemComboBox Properties => (RepositoryItemComboBox)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemComboBox();

        internal ComboBox ComboBox => InnerControl as ComboBox;

        protected virtual System.Collections.IList ItemList => Properties.Items;

        protected virtual ComboBox CreateComboBox()
        {
            var comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown, FlatStyle = FlatStyle.Flat };
            comboBox.SelectedIndexChanged += (sender, e) =>
            {
                if (comboBox.SelectedIndex >= 0)
                    OnUserEdit(ValueAt(comboBox.SelectedIndex));
                Properties.RaiseSelectedIndexChanged(this);
            };
            comboBox.TextChanged += (sender, e) =>
            {
                if (comboBox.DropDownStyle == ComboBoxStyle.DropDown && comboBox.SelectedIndex < 0)
                    OnUserEdit(comboBox.Text);
            };
            comboBox.DropDown += (sender, e) => { IsPopupOpen = true; Properties.RaisePopup(this); };
            comboBox.DropDownClosed += (sender, e) => { IsPopupOpen = false; Properties.RaiseCloseUp(this, new CloseUpEventArgs(true) { Value = EditValue }); };
            return comboBox;
        }

        protected virtual object ValueAt(int index) => ItemList[index];

        protected virtual int IndexOfValue(object value)
        {
            for (int i = 0; i < ItemList.Count; i++)
                if (Equals(ValueAt(i), value))
                    return i;
            return -1;
        }

        protected void FillItems()
        {
            if (ComboBox == null)
                return;
            ComboBox.BeginUpdate();
            ComboBox.Items.Clear();
            foreach (var item in ItemList)
                ComboBox.Items.Add(item ?? string.Empty);
            ComboBox.EndUpdate();
            UpdateInnerControl();
        }

        public int SelectedIndex
        {
            get => IndexOfValue(EditValue);
            set => EditValue = value >= 0 && value < ItemList.Count ? ValueAt(value) : null;
        }

        public object SelectedItem
        {
            get
            {
                var index = SelectedIndex;
                return index >= 0 ? ItemList[index] : null;
            }
            set => EditValue = value;
        }

        public override void ShowPopup()
        {
            if (ComboBox != null)
                ComboBox.DroppedDown = true;
        }

        public override void ClosePopup()
        {
            if (ComboBox != null)
                ComboBox.DroppedDown = false;
        }

        protected override void UpdateInnerControlCore()
        {
            if (ComboBox == null)
                return;
            ComboBox.DropDownStyle = Properties.TextEditStyle == TextEditStyles.Standard && !Properties.ReadOnly ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            ComboBox.Enabled = Enabled && !Properties.ReadOnly;
            ComboBox.MaxDropDownItems = Math.Max(1, Properties.DropDownRows);
            var index = IndexOfValue(EditValue);
            if (ComboBox.Items.Count != ItemList.Count)
                return;
            if (index >= 0)
                ComboBox.SelectedIndex = index;
            else
            {
                ComboBox.SelectedIndex = -1;
                if (ComboBox.DropDownStyle == ComboBoxStyle.DropDown)
                    ComboBox.Text = Properties.GetDisplayText(EditValue);
            }
        }
    }

    public class ImageComboBoxEdit : ComboBoxEdit
    {
        public new RepositoryItemImageComboBox Properties => (RepositoryItemImageComboBox)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemImageComboBox();

        protected override System.Collections.IList ItemList => Properties.Items;

        protected override object ValueAt(int index) => ((ImageComboBoxItem)Properties.Items[index]).Value;

        public ImageComboBoxItem SelectedItem2 => Properties.Items.GetItem(EditValue);
    }

    public class LookUpEditBase : PopupBaseEdit
    {
        public new RepositoryItemLookUpEditBase Properties => (RepositoryItemLookUpEditBase)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemLookUpEditBase();
    }

    public class LookUpEdit : LookUpEditBase
    {
        private readonly ComboBox comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat };
        private bool filling;

        public LookUpEdit()
        {
            comboBox.SelectedIndexChanged += (sender, e) =>
            {
                if (!filling && comboBox.SelectedItem is Entry entry)
                    OnUserEdit(entry.Value);
            };
            comboBox.DropDown += (sender, e) => Fill();
            InnerControl = comboBox;
            ShowButtons = false;
        }

        public new RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemLookUpEdit();

        public object GetSelectedDataRow()
        {
            var rows = Properties.GetRows();
            if (rows != null)
                foreach (var row in rows)
                    if (Equals(RepositoryItemLookUpEditBase.GetMember(row, Properties.ValueMember), EditValue))
                        return row;
            return null;
        }

        public object GetColumnValue(string fieldName) => RepositoryItemLookUpEditBase.GetMember(GetSelectedDataRow(), fieldName);

        private void Fill()
        {
            filling = true;
            comboBox.Items.Clear();
            var rows = Properties.GetRows();
            if (rows != null)
                foreach (var row in rows)
                    comboBox.Items.Add(new Entry(RepositoryItemLookUpEditBase.GetMember(row, Properties.ValueMember), Convert.ToString(RepositoryItemLookUpEditBase.GetMember(row, Properties.DisplayMember))));
            filling = false;
        }

        protected override void UpdateInnerControlCore()
        {
            Fill();
            filling = true;
            comboBox.SelectedIndex = -1;
            for (int i = 0; i < comboBox.Items.Count; i++)
                if (Equals(((Entry)comboBox.Items[i]).Value, EditValue))
                    comboBox.SelectedIndex = i;
            comboBox.Enabled = Enabled && !Properties.ReadOnly;
            filling = false;
        }

        private sealed class Entry
        {
            public Entry(object value, string text)
            {
                Value = value;
                Text = text;
            }

            public object Value { get; }
            public string Text { get; }

            public override string ToString() => Text;
        }
    }

    public class DateEdit : PopupBaseEdit
    {
        private readonly DateTimePicker picker = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = false };

        public DateEdit()
        {
            picker.ValueChanged += (sender, e) => OnUserEdit(picker.Value);
            InnerControl = picker;
            ShowButtons = false;
        }

        public new RepositoryItemDateEdit Properties => (RepositoryItemDateEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemDateEdit();

        public DateTime DateTime
        {
            get => EditValue is DateTime value ? value : DateTime.MinValue;
            set => EditValue = value;
        }

        protected override void UpdateInnerControlCore()
        {
            if (!string.IsNullOrEmpty(Properties.DisplayFormat.FormatString) || !string.IsNullOrEmpty(Properties.Mask.EditMask))
            {
                picker.Format = DateTimePickerFormat.Custom;
                picker.CustomFormat = !string.IsNullOrEmpty(Properties.Mask.EditMask) ? Properties.Mask.EditMask : Properties.DisplayFormat.FormatString;
            }
            picker.Enabled = Enabled && !Properties.ReadOnly;
            if (EditValue is DateTime value && value >= picker.MinDate && value <= picker.MaxDate)
                picker.Value = value;
        }
    }

    public class TimeEdit : BaseEdit
    {
        private readonly DateTimePicker picker = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true };

        public TimeEdit()
        {
            picker.ValueChanged += (sender, e) => OnUserEdit(picker.Value);
            InnerControl = picker;
        }

        public new RepositoryItemTimeEdit Properties => (RepositoryItemTimeEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemTimeEdit();

        public DateTime Time
        {
            get => EditValue is DateTime value ? value : DateTime.MinValue;
            set => EditValue = value;
        }

        protected override void UpdateInnerControlCore()
        {
            picker.Enabled = Enabled && !Properties.ReadOnly;
            if (EditValue is DateTime value && value >= picker.MinDate && value <= picker.MaxDate)
                picker.Value = value;
        }
    }

    public class SpinEdit : BaseEdit
    {
        private readonly NumericUpDown upDown = new NumericUpDown { BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle };

        public SpinEdit()
        {
            upDown.ValueChanged += (sender, e) => OnUserEdit(upDown.Value);
            InnerControl = upDown;
            EditValue = 0m;
        }

        public new RepositoryItemSpinEdit Properties => (RepositoryItemSpinEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemSpinEdit();

        public decimal Value
        {
            get => EditValue == null || EditValue is DBNull ? 0m : Convert.ToDecimal(EditValue, CultureInfo.InvariantCulture);
            set => EditValue = value;
        }

        protected override void UpdateInnerControlCore()
        {
            var properties = Properties;
            var unbounded = properties.MinValue == 0m && properties.MaxValue == 0m;
            upDown.Minimum = unbounded ? decimal.MinValue : properties.MinValue;
            upDown.Maximum = unbounded ? decimal.MaxValue : properties.MaxValue;
            upDown.Increment = properties.Increment;
            upDown.DecimalPlaces = properties.IsFloatValue ? 2 : 0;
            upDown.ReadOnly = properties.ReadOnly;
            var value = Value;
            upDown.Value = Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, value));
        }
    }

    public class MemoEdit : TextEdit
    {
        public new RepositoryItemMemoEdit Properties => (RepositoryItemMemoEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMemoEdit();

        protected override TextBox CreateTextBox()
        {
            var textBox = base.CreateTextBox();
            textBox.Multiline = true;
            textBox.AcceptsReturn = true;
            return textBox;
        }

        public string[] Lines
        {
            get => TextBox.Lines;
            set => EditValue = string.Join(Environment.NewLine, value);
        }

        protected override void UpdateInnerControlCore()
        {
            base.UpdateInnerControlCore();
            TextBox.WordWrap = Properties.WordWrap;
            TextBox.ScrollBars = Properties.ScrollBars;
            TextBox.AcceptsTab = Properties.AcceptsTab;
        }
    }

    public class MemoExEdit : PopupBaseEdit
    {
        public new RepositoryItemMemoExEdit Properties => (RepositoryItemMemoExEdit)base.Properties;

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMemoExEdit();

        public override void ShowPopup()
        {
            base.ShowPopup();
            using (var form = new Form { Text = string.Empty, Size = new Size(Math.Max(Width, 300), 200), StartPosition = FormStartPosition.Manual, Location = PointToScreen(new Point(0, Height)), FormBorderStyle = FormBorderStyle.SizableToolWindow })
            using (var textBox = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = Properties.ScrollBars, WordWrap = Properties.WordWrap, Text = Convert.ToString(EditValue), ReadOnly = Properties.ReadOnly })
            {
                form.Controls.Add(textBox);
                form.ShowDialog(FindForm());
                if (!Properties.ReadOnly)
                    OnUserEdit(textBox.Text);
            }
            ClosePopup();
        }
    }
}
