// Stand-in for DevExpress XtraEditors.Repository: RepositoryItem, the settings and events of one kind of editor,
// shared by the stand-alone editor, grid columns and bar edit items; it makes the editor that shows them.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public event EventHandler Click;
        public event EventHandler Enter;
        public event EventHandler Leave;
        public event EventHandler Validating;
        public event System.Windows.Forms.KeyEventHandler KeyDown;
        public event System.Windows.Forms.KeyPressEventHandler KeyPress;
        public event System.Windows.Forms.MouseEventHandler MouseUp;
        public event System.Windows.Forms.MouseEventHandler MouseDown;
        public event CustomDisplayTextEventHandler CustomDisplayText;
        public event ConvertEditValueEventHandler ParseEditValue;
        public event ConvertEditValueEventHandler FormatEditValue;

        public string Name { get; set; } = string.Empty;
        public object Tag { get; set; }
        public bool ReadOnly { get; set; }
        public bool AutoHeight { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string NullText { get; set; } = string.Empty;
        public BorderStyles BorderStyle { get; set; }
        public DefaultBoolean AllowFocused { get; set; }
        public bool AllowMouseWheel { get; set; } = true;
        public bool AllowHtmlDraw { get; set; }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceFocused { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();
        public AppearanceObject AppearanceReadOnly { get; } = new AppearanceObject();
        public ExportMode ExportMode { get; set; }
        public string EditorTypeName => GetType().Name.Replace("RepositoryItem", string.Empty) + "Edit";

        /// <summary>The editor that this item currently serves as Properties of, if any.</summary>
        public BaseEdit OwnerEdit { get; internal set; }

        public virtual void BeginUpdate() { }

        public virtual void EndUpdate() => OwnerEdit?.OnPropertiesChanged();

        public virtual void BeginInit() { }

        public virtual void EndInit() => EndUpdate();

        /// <summary>Makes a stand-alone editor that uses a copy of these settings.</summary>
        public virtual BaseEdit CreateEditor()
        {
            var edit = new TextEdit();
            return edit;
        }

        public virtual string GetDisplayText(object editValue) => GetDisplayText(DisplayFormat, editValue);

        public virtual string GetDisplayText(FormatInfo format, object editValue)
        {
            var text = editValue == null || editValue is DBNull ? NullText : format.GetDisplayText(editValue);
            if (CustomDisplayText != null)
            {
                var args = new CustomDisplayTextEventArgs(editValue, text);
                CustomDisplayText(this, args);
                text = args.DisplayText;
            }
            return text;
        }

        internal object ParseValue(object value)
        {
            if (ParseEditValue == null)
                return value;
            var args = new ConvertEditValueEventArgs(value);
            ParseEditValue(this, args);
            return args.Value;
        }

        internal object FormatValue(object value)
        {
            if (FormatEditValue == null)
                return value;
            var args = new ConvertEditValueEventArgs(value);
            FormatEditValue(this, args);
            return args.Value;
        }

        internal bool RaiseEditValueChanging(object sender, object oldValue, object newValue)
        {
            if (EditValueChanging == null)
                return true;
            var args = new ChangingEventArgs(oldValue, newValue);
            EditValueChanging(sender, args);
            return !args.Cancel;
        }

        internal void RaiseEditValueChanged(object sender, EventArgs e) => EditValueChanged?.Invoke(sender, e);

        internal void RaiseClick(object sender, EventArgs e) => Click?.Invoke(sender, e);

        internal void RaiseKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) => KeyDown?.Invoke(sender, e);

        internal void RaiseKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) => KeyPress?.Invoke(sender, e);

        internal void RaiseEnter(object sender, EventArgs e) => Enter?.Invoke(sender, e);

        internal void RaiseLeave(object sender, EventArgs e) => Leave?.Invoke(sender, e);

        internal void RaiseMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) => MouseUp?.Invoke(sender, e);

        internal void RaiseMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) => MouseDown?.Invoke(sender, e);

        public virtual void Assign(RepositoryItem item)
        {
            ReadOnly = item.ReadOnly;
            AutoHeight = item.AutoHeight;
            NullText = item.NullText;
            BorderStyle = item.BorderStyle;
            DisplayFormat.FormatType = item.DisplayFormat.FormatType;
            DisplayFormat.FormatString = item.DisplayFormat.FormatString;
            EditFormat.FormatType = item.EditFormat.FormatType;
            EditFormat.FormatString = item.EditFormat.FormatString;
            Appearance.Assign(item.Appearance);
            EditValueChanged += item.EditValueChanged;
            EditValueChanging += item.EditValueChanging;
            CustomDisplayText += item.CustomDisplayText;
        }

        public virtual RepositoryItem Clone()
        {
            var clone = (RepositoryItem)Activator.CreateInstance(GetType());
            clone.Assign(this);
            return clone;
        }
    }

    public enum ExportMode { Default, Value, DisplayText }

    public class RepositoryItemCollection : Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        public RepositoryItem Add(string editorName)
        {
            var type = Type.GetType("DevExpress.XtraEditors.Repository.RepositoryItem" + editorName.Replace("Edit", string.Empty) + "Edit") ?? Type.GetType("DevExpress.XtraEditors.Repository.RepositoryItem" + editorName);
            var item = type == null ? new RepositoryItemTextEdit() : (RepositoryItem)Activator.CreateInstance(type);
            Add(item);
            return item;
        }
    }

    public class PersistentRepository : Component
    {
        public PersistentRepository() { }

        public PersistentRepository(IContainer container) : this()
        {
            container?.Add(this);
        }

        public RepositoryItemCollection Items { get; } = new RepositoryItemCollection();
    }
}
