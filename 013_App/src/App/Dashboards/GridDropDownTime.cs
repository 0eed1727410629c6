using System;
using System.ComponentModel;
using System.Windows.Forms;
using App.Dashboards;
using App.Grid.TimeEditors;

namespace App.Dashboards
{
    //A DataGridViewColumn whose cells show the time of day
    //and use a time-only editing control.
    internal class TimeColumn : DataGridViewColumn
    {
        public TimeColumn() : base(new TimeCell())
        { }

    }
}

namespace App.Grid.TimeEditors
{
    //A DataGridViewTextBoxCell that is designed to hold
    //an DateTime that concentrates on hours and minutes.
    internal class TimeCell : DateTimeCell
    {
        /// <summary>
        /// DateTime values are shown as a short time only; the date part is hidden but kept in the
        /// value.
        /// </summary>
        protected override object GetFormattedValue(object value,
            int rowIndex, ref DataGridViewCellStyle cellStyle,
            TypeConverter valueTypeConverter,
            TypeConverter formattedValueTypeConverter,
            DataGridViewDataErrorContexts context)
        {
            //Treat the value as if it were time only,
            //and allow our users to displaying time only.
            if (value is DateTime)
                return ((DateTime)value).ToShortTimeString();

            // When there is no value or parsing fails, a blank is shown.
            System.DateTime returnDate = DateTime.MinValue;
            if (value != null && System.DateTime.TryParse(value.ToString(), out returnDate))
                return returnDate.ToShortTimeString();
            return string.Empty;
        }

        public override Type EditType
        {
            get
            {
                //return target class for custom date&time editing control
                return typeof(TimeEditingControl);
            }
        }
    }

    /// <summary>
    /// Editor for TimeCell that edits only the time of day, with an up-down control in place of the
    /// calendar drop-down.
    /// </summary>
    internal class TimeEditingControl : DateTimeEditingPicker, IDataGridViewEditingControl
    {
        //Change value of time picker because by default
        //it inherited from DateTimePicker and its behavior 
        //related to date.
        public override void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            this.Font = dataGridViewCellStyle.Font;
            this.CalendarForeColor = dataGridViewCellStyle.ForeColor;
            this.CalendarMonthBackground = dataGridViewCellStyle.BackColor;
            // The time format and up-down buttons are set each time a style is applied, so they
            // override the base date and time settings.
            this.Format = DateTimePickerFormat.Time;
            this.ShowUpDown = true;
        }

        //Change value for formatting as text
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override object EditingControlFormattedValue
        {
            get
            {
                // The short time text drops the seconds, so a value of 10:15:42 is committed as
                // 10:15.
                return this.Value.ToShortTimeString();
            }
            set
            {
                string newValue = value as string;
                if (newValue != null)
                {
                    this.Value = DateTime.Parse(newValue);
                }
            }
        }

        //Change formatting behavior
        public override object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return this.Value.ToShortTimeString();
        }
    }

}
