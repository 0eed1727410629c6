// Stand-in for DevExpress XtraEditors.Controls: the calendar controls (a month calendar with an optional time
// editor and a footer of Today/Clear/OK/Cancel buttons), their handler of user actions and their view infos, which
// subclasses replace to change the footer.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors.Controls
{
    public class CalendarViewInfoBase : BaseStyleControlViewInfo
    {
        private CalendarFooterViewInfoBase footer;

        public CalendarViewInfoBase(CalendarControlBase calendar) : base(calendar)
        {
            Calendar = calendar;
        }

        public CalendarControlBase Calendar { get; }

        public CalendarFooterViewInfoBase FooterInfo => footer ?? (footer = CreateFooterInfo());

        protected virtual CalendarFooterViewInfoBase CreateFooterInfo() => new CalendarFooterViewInfoBase(this);
    }

    public class CalendarFooterViewInfoBase
    {
        public CalendarFooterViewInfoBase(CalendarViewInfoBase calendarInfo)
        {
            CalendarInfo = calendarInfo;
        }

        public CalendarViewInfoBase CalendarInfo { get; }

        public virtual bool ShowTodayButton => CalendarInfo.Calendar.ShowTodayButton;
        public virtual bool ShowClearButton => CalendarInfo.Calendar.ShowClearButton;
        public virtual bool ShowOkButton => CalendarInfo.Calendar.ShowOkButton == DefaultBoolean.True;
        public virtual bool ShowCancelButton => CalendarInfo.Calendar.ShowCancelButton == DefaultBoolean.True;
    }

    public class VistaCalendarViewInfo : CalendarViewInfoBase
    {
        public VistaCalendarViewInfo(CalendarControlBase calendar) : base(calendar) { }
    }

    public class VistaCalendarFooterViewInfo : CalendarFooterViewInfoBase
    {
        public VistaCalendarFooterViewInfo(CalendarViewInfoBase calendarInfo) : base(calendarInfo) { }
    }

    /// <summary>Turns the user's actions on a calendar into its events.</summary>
    public class CalendarControlHandlerBase
    {
        public CalendarControlHandlerBase(CalendarControlBase calendar)
        {
            Calendar = calendar;
        }

        public CalendarControlBase Calendar { get; }

        protected virtual void OnTodayButtonClick(object sender, EventArgs e) => Calendar.DateTime = DateTime.Today + (Calendar.CalendarTimeEditing == DefaultBoolean.True ? Calendar.DateTime.TimeOfDay : TimeSpan.Zero);

        protected virtual void OnClearButtonClick(object sender, EventArgs e) => Calendar.EditValue = null;

        protected virtual void OnOkButtonClick(object sender, EventArgs e) => Calendar.RaiseOkClick();

        protected virtual void OnCancelButtonClick(object sender, EventArgs e) => Calendar.RaiseCancelClick();

        public virtual void OnDoubleClick(EventArgs e) { }

        internal void TodayClicked() => OnTodayButtonClick(Calendar, EventArgs.Empty);

        internal void ClearClicked() => OnClearButtonClick(Calendar, EventArgs.Empty);

        internal void OkClicked() => OnOkButtonClick(Calendar, EventArgs.Empty);

        internal void CancelClicked() => OnCancelButtonClick(Calendar, EventArgs.Empty);
    }

    public class VistaCalendarControlHandler : CalendarControlHandlerBase
    {
        public VistaCalendarControlHandler(CalendarControlBase calendar) : base(calendar) { }
    }

    public class CalendarControlBase : Control
    {
        private readonly MonthCalendar month = new MonthCalendar { MaxSelectionCount = 1, Dock = DockStyle.Top };
        private readonly DateTimePicker time = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Dock = DockStyle.Top, Visible = false };
        private readonly FlowLayoutPanel footer = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
        private CalendarControlHandlerBase handler;
        private CalendarViewInfoBase viewInfo;
        private object editValue = DateTime.Today;
        private bool updating;
        private DefaultBoolean calendarTimeEditing;

        public CalendarControlBase()
        {
            Controls.Add(footer);
            Controls.Add(time);
            Controls.Add(month);
            month.DateSelected += (sender, e) => SetFromControls();
            month.DoubleClick += (sender, e) => Handler.OnDoubleClick(e);
            month.MouseDoubleClick += (sender, e) => Handler.OnDoubleClick(e);
            time.ValueChanged += (sender, e) => SetFromControls();
            HandleCreated += (sender, e) => BuildFooter();
        }

        public event EventHandler EditDateModified;
        public event EventHandler DateTimeChanged;
        public event EventHandler OkClick;
        public event EventHandler CancelClick;

        public bool ShowTodayButton { get; set; } = true;
        public bool ShowClearButton { get; set; }
        public virtual DefaultBoolean ShowOkButton { get; set; }
        public virtual DefaultBoolean ShowCancelButton { get; set; }

        public DefaultBoolean CalendarTimeEditing
        {
            get => calendarTimeEditing;
            set
            {
                calendarTimeEditing = value;
                time.Visible = value == DefaultBoolean.True;
            }
        }

        public object EditValue
        {
            get => editValue;
            set
            {
                editValue = value;
                UpdateControls();
                DateTimeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DateTime DateTime
        {
            get => editValue is DateTime value ? value : DateTime.MinValue;
            set => EditValue = value;
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            var height = month.Height + (time.Visible ? time.Height : 0) + footer.GetPreferredSize(Size.Empty).Height + 4;
            return new Size(Math.Max(month.Width, 220), height);
        }

        internal CalendarControlHandlerBase Handler => handler ?? (handler = CreateHandler());

        internal CalendarViewInfoBase ViewInfo => viewInfo ?? (viewInfo = CreateViewInfo() as CalendarViewInfoBase ?? new CalendarViewInfoBase(this));

        protected virtual CalendarControlHandlerBase CreateHandler() => new CalendarControlHandlerBase(this);

        protected virtual BaseStyleControlViewInfo CreateViewInfo() => new CalendarViewInfoBase(this);

        internal void RaiseOkClick() => OkClick?.Invoke(this, EventArgs.Empty);

        internal void RaiseCancelClick() => CancelClick?.Invoke(this, EventArgs.Empty);

        private void BuildFooter()
        {
            footer.Controls.Clear();
            var info = ViewInfo.FooterInfo;
            if (info.ShowCancelButton)
                footer.Controls.Add(FooterButton("Cancel", () => Handler.CancelClicked()));
            if (info.ShowOkButton)
                footer.Controls.Add(FooterButton("OK", () => Handler.OkClicked()));
            if (info.ShowClearButton)
                footer.Controls.Add(FooterButton("Clear", () => Handler.ClearClicked()));
            if (info.ShowTodayButton)
                footer.Controls.Add(FooterButton("Today", () => Handler.TodayClicked()));
        }

        private static Button FooterButton(string text, Action click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (sender, e) => click();
            return button;
        }

        private void SetFromControls()
        {
            if (updating)
                return;
            var date = month.SelectionStart.Date;
            if (time.Visible)
                date += time.Value.TimeOfDay;
            else if (editValue is DateTime old)
                date += old.TimeOfDay;
            editValue = date;
            EditDateModified?.Invoke(this, EventArgs.Empty);
            DateTimeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateControls()
        {
            if (!(editValue is DateTime value) || value < month.MinDate || value > month.MaxDate)
                return;
            updating = true;
            month.SetDate(value.Date);
            if (value >= time.MinDate && value <= time.MaxDate)
                time.Value = value;
            updating = false;
        }
    }

    public class CalendarControl : CalendarControlBase
    {
    }

    public class VistaCalendarControl : CalendarControl
    {
    }
}
