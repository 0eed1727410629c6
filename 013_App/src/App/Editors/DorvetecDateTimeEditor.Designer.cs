using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using DevExpress.Utils;

namespace App.Editors
{
    internal class DateTimeEditorControl : XtraUserControl
    {
        ///<summary>
        /// Required designer variable.
        ///</summary>
        private System.ComponentModel.IContainer components = null;


        bool isValueChanged;

        DateTime dateTime;

        CalendarPicker _calendarControl;

        IWindowsFormsEditorService editorService;

        public DateTimeEditorControl(DateTime dateTime, IWindowsFormsEditorService editorService, bool isDateTimeEditor)
        {
            this.InitializeComponent();

            this.dateTime = dateTime;
            this.editorService = editorService;

            _calendarControl = new CalendarPicker();

            _calendarControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Controls.Add(_calendarControl);

            _calendarControl.DateTime = this.dateTime;

            _calendarControl.CalendarTimeEditing = (isDateTimeEditor) ? DefaultBoolean.True : DefaultBoolean.Default;
            _calendarControl.OkClick += new EventHandler(OnOkClick);
            _calendarControl.CancelClick += new EventHandler(OnCancelClick);

            _calendarControl.ClearClick += new EventHandler(OnClearBtnClick);
            if (isDateTimeEditor == false)
            {
                _calendarControl.DoubleClick += new EventHandler(OnDoubleClick);
            }

            this.Size = _calendarControl.PreferredSize;
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            this.dateTime = _calendarControl.DateTime;
            this.isValueChanged = true;
            this.editorService.CloseDropDown();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            this.editorService.CloseDropDown();
        }

        private void OnClearBtnClick(object sender, EventArgs e)
        {
            this.dateTime = DateTime.MinValue;
            this.isValueChanged = true;
            this.editorService.CloseDropDown();
        }

        private void OnDoubleClick(object sender, EventArgs e)
        {
            this.dateTime = _calendarControl.DateTime;
            this.isValueChanged = true;
            this.editorService.CloseDropDown();
        }

        public DateTime SelectedDateTime
        {
            get { return this.dateTime; }
        }

        public bool HasChanged
        {
            get { return this.isValueChanged; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DateTimeEditorControl));
            this.SuspendLayout();
            // 
            // DorvetecDateTimeEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DorvetecDateTimeEditor";
            this.ResumeLayout(false);

        }
        #endregion
    }

    internal class CalendarPicker : VistaCalendarControl
    {
        internal CalendarPicker()
        {
            this.ShowClearButton = true;
        }

        public override DefaultBoolean ShowOkButton
        {
            get
            {
                return DefaultBoolean.True;
            }
        }

        EventHandler backToTodayClick;

        public event EventHandler ClearClick
        {
            add { this.backToTodayClick += value; }
            remove { this.backToTodayClick -= value; }
        }

        internal void RaiseClearClick()
        {
            if (this.backToTodayClick != null)
                this.backToTodayClick(this, EventArgs.Empty);
        }

        EventHandler doubleClick;

        public new event EventHandler DoubleClick
        {
            add { this.doubleClick += value; }
            remove { this.doubleClick -= value; }
        }

        internal void RaiseDoubleClick()
        {
            if (this.doubleClick != null)
                this.doubleClick(this, EventArgs.Empty);
        }

        protected override CalendarControlHandlerBase CreateHandler()
        {
            return new ClearButtonHandler(this);
        }

        private class ClearButtonHandler : VistaCalendarControlHandler
        {
            internal ClearButtonHandler(CalendarControlBase calendar)
                : base(calendar)
            { }


            protected override void OnClearButtonClick(object sender, EventArgs e)
            {
                base.OnClearButtonClick(sender, e);

                ((CalendarPicker)this.Calendar).RaiseClearClick();
            }

            public override void OnDoubleClick(EventArgs e)
            {
                base.OnDoubleClick(e);

                ((CalendarPicker)this.Calendar).RaiseDoubleClick();
            }
        }

        protected override DevExpress.XtraEditors.ViewInfo.BaseStyleControlViewInfo CreateViewInfo()
        {
            return new PickerViewInfo(this);
        }

        private class PickerViewInfo : VistaCalendarViewInfo
        {
            internal PickerViewInfo(CalendarControlBase calendar) : base(calendar)
            {
            }

            protected override CalendarFooterViewInfoBase CreateFooterInfo()
            {
                return new PickerFooterViewInfo(this);
            }
        }

        private class PickerFooterViewInfo : VistaCalendarFooterViewInfo
        {
            internal PickerFooterViewInfo(CalendarViewInfoBase calendar) : base(calendar)
            {

            }

            public override bool ShowCancelButton
            {
                get
                {
                    return true;
                }
            }
        }

    }
}
