// Stand-in for DevExpress XtraEditors: BaseEdit, the editor control with an EditValue and shared settings
// (Properties); each editor shows itself through a WinForms control it holds.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class BaseEdit : Control, ISupportLookAndFeel, ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() => UpdateInnerControl();

        private RepositoryItem properties;
        private object editValue;
        private bool updating;
        private Control inner;

        public BaseEdit()
        {
            properties = CreateRepositoryItem();
            properties.OwnerEdit = this;
            Size = new Size(100, 20);
        }

        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public event EventHandler Modified;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RepositoryItem Properties => properties;
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public bool IgnoreChildren => false;
        public bool IsModified { get; set; }
        public IStyleController StyleController { get; set; }
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
        public string ErrorText { get; set; } = string.Empty;
        public ToolTipController ToolTipController { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public string ToolTip { get; set; }
        public ToolTipIconType ToolTipIconType { get; set; }
        public ToolTipLocation ToolTipLocation { get; set; }
        public DefaultBoolean AllowHtmlTextInToolTip { get; set; }
        public BorderStyles BorderStyle { get => properties.BorderStyle; set => properties.BorderStyle = value; }
        public bool InplaceType => false;
        public bool EditorContainsFocus => ContainsFocus;
        public virtual string EditorTypeName => GetType().Name;
        public bool IsEditorActive => Focused || ContainsFocus;

        public bool ReadOnly
        {
            get => properties.ReadOnly;
            set { properties.ReadOnly = value; OnPropertiesChanged(); }
        }

        [Bindable(true)]
        public virtual object EditValue
        {
            get => editValue;
            set => SetEditValue(value, true);
        }

        public object OldEditValue { get; private set; }

        public override string Text
        {
            get => properties.GetDisplayText(EditValue);
            set => EditValue = value;
        }

        /// <summary>The WinForms control that shows and edits the value.</summary>
        protected Control InnerControl
        {
            get => inner;
            set
            {
                if (inner != null)
                {
                    Controls.Remove(inner);
                    inner.Dispose();
                }
                inner = value;
                if (inner != null)
                {
                    inner.Dock = DockStyle.Fill;
                    inner.KeyDown += (sender, e) => { OnKeyDown(e); properties.RaiseKeyDown(this, e); };
                    inner.KeyPress += (sender, e) => { OnKeyPress(e); properties.RaiseKeyPress(this, e); };
                    inner.KeyUp += (sender, e) => OnKeyUp(e);
                    inner.Click += (sender, e) => { OnClick(e); properties.RaiseClick(this, e); };
                    inner.DoubleClick += (sender, e) => OnDoubleClick(e);
                    inner.MouseUp += (sender, e) => { OnMouseUp(e); properties.RaiseMouseUp(this, e); };
                    inner.MouseDown += (sender, e) => { OnMouseDown(e); properties.RaiseMouseDown(this, e); };
                    inner.Enter += (sender, e) => properties.RaiseEnter(this, e);
                    inner.Leave += (sender, e) => properties.RaiseLeave(this, e);
                    inner.Validating += (sender, e) => OnValidating(e);
                    inner.Enabled = Enabled;
                    Controls.Add(inner);
                    UpdateInnerControl();
                }
            }
        }

        protected virtual RepositoryItem CreateRepositoryItem() => new RepositoryItemTextEdit();

        /// <summary>Sets the value; raising tells whether the change comes from outside (events fire in both cases when it differs).</summary>
        protected void SetEditValue(object value, bool fromCode)
        {
            value = properties.FormatValue(value);
            if (Equals(editValue, value))
                return;
            if (!RaiseEditValueChanging(editValue, value))
            {
                UpdateInnerControl();
                return;
            }
            OldEditValue = editValue;
            editValue = value;
            if (!fromCode)
            {
                IsModified = true;
                Modified?.Invoke(this, EventArgs.Empty);
            }
            if (fromCode)
                UpdateInnerControl();
            OnEditValueChanged();
        }

        /// <summary>Called by the inner control when the user changed the value.</summary>
        protected void OnUserEdit(object value)
        {
            if (updating)
                return;
            SetEditValue(properties.ParseValue(value), false);
        }

        private bool RaiseEditValueChanging(object oldValue, object newValue)
        {
            var args = new ChangingEventArgs(oldValue, newValue);
            EditValueChanging?.Invoke(this, args);
            return !args.Cancel && properties.RaiseEditValueChanging(this, oldValue, newValue);
        }

        protected virtual void OnEditValueChanged()
        {
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            properties.RaiseEditValueChanged(this, EventArgs.Empty);
            OnTextChanged(EventArgs.Empty);
        }

        internal void OnPropertiesChanged() => UpdateInnerControl();

        /// <summary>Shows the value and settings on the inner control.</summary>
        protected void UpdateInnerControl()
        {
            if (inner == null)
                return;
            updating = true;
            try
            {
                UpdateInnerControlCore();
            }
            finally
            {
                updating = false;
            }
        }

        protected virtual void UpdateInnerControlCore()
        {
            inner.Text = properties.GetDisplayText(EditValue);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            if (inner != null)
                inner.Enabled = Enabled;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            inner?.Focus();
        }

        public virtual bool DoValidate() => Validate();

        public bool Validate()
        {
            var args = new CancelEventArgs();
            OnValidating(args);
            if (!args.Cancel)
                OnValidated(EventArgs.Empty);
            return !args.Cancel;
        }

        public virtual void Reset() => EditValue = null;

        public virtual void SelectAll() { }

        /// <summary>Processes a key as if the user pressed it in the editor.</summary>
        public void SendKey(KeyEventArgs e)
        {
            OnKeyDown(e);
            properties.RaiseKeyDown(this, e);
        }

        public void BeginUpdate() { }

        public void EndUpdate() => UpdateInnerControl();

        public void ClosePopup() { }

        public bool IsNeedFocus => true;
    }
}
