/*
 * Provides a DataGridView column that edits DateTime cells with a DateTimePicker. The column
 * installs DateTimeCell as its template, and the cell names DateTimeEditingPicker as the control
 * the grid hosts while a cell is edited. When editing starts, the cell loads its value into the
 * picker and falls back to the current time for null or DBNull. Each picker change marks the
 * current cell dirty. The grid then reads the edit back as a string. Values cross between cell and
 * picker as text parsed by DateTime.Parse, so they follow the current culture.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace App.Dashboards
{
    internal class DateTimeColumn : DataGridViewColumn
    {
        public DateTimeColumn()
        {
            // Every cell the column creates is cloned from this template.
            this.CellTemplate = new DateTimeCell();
        }
    }

    internal class DateTimeCell : DataGridViewTextBoxCell
    {
        public override Type EditType
        {
            get
            {
                // The grid creates or reuses an instance of this type as its EditingControl when a
                // cell enters edit mode.
                return typeof(DateTimeEditingPicker);
            }
        }

        //Default to a DateTime value.
        public override Type ValueType
        {
            get
            {
                return typeof(DateTime);
            }
        }

        /// <summary>
        /// Called by the grid each time a cell of this type begins editing.
        /// </summary>
        public override void InitializeEditingControl(int rowIndex,
        object initialFormattedValue,
        DataGridViewCellStyle dataGridViewCellStyle)
        {
            // Call the base class method so that the base class sets up the editing control.
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // The grid's editing control is an instance of EditType, which is why this cast is
            // expected to succeed.
            DateTimeEditingPicker editTimeControl = DataGridView.EditingControl as DateTimeEditingPicker;

            // Set the value of the editing control to the current cell value.
            if (this.Value == null || this.Value is DBNull)
                editTimeControl.Value = (DateTime)this.DefaultNewRowValue;
            else
                editTimeControl.Value = DateTime.Parse(this.Value.ToString());

        }

        /// <summary>
        /// Evaluated on every read, so a new row gets the time at which it is read, not a fixed
        /// value.
        /// </summary>
        public override object DefaultNewRowValue
        {
            get
            {
                return DateTime.Now;
            }
        }
    }

    internal class DateTimeEditingPicker : DateTimePicker, IDataGridViewEditingControl
    {
        DataGridView dataGridView;
        /// <summary>
        /// Set by OnValueChanged and exposed to the grid through EditingControlValueChanged, which
        /// the grid may reset.
        /// </summary>
        private bool valueChanged = false;
        int rowIndex;

        public DateTimeEditingPicker()
        {
            Format = DateTimePickerFormat.Custom;
            // Combines the culture's short date and long time patterns; under en-US this gives
            // "M/d/yyyy h:mm:ss tt", for example 3/4/2021 2:05:09 PM.
            CustomFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DataGridView EditingControlDataGridView
        {
            get
            {
                return dataGridView;
            }
            set
            {
                dataGridView = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int EditingControlRowIndex
        {
            get
            {
                return rowIndex;
            }
            set
            {
                rowIndex = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool EditingControlValueChanged
        {
            get
            {
                return valueChanged;
            }
            set
            {
                valueChanged = value;
            }
        }

        /// <summary>
        /// NotifyCurrentCellDirty tells the grid the cell holds an uncommitted edit, so the grid
        /// later reads the new value back.
        /// </summary>
        protected override void OnValueChanged(EventArgs eventargs)
        {
            valueChanged = true;
            this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
            base.OnValueChanged(eventargs);
        }

        /// <summary>
        /// The getter uses DateTime.ToString in the current culture, and the setter silently
        /// ignores values that are not strings.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual object EditingControlFormattedValue
        {
            get
            {
                return this.Value.ToString();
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

        public virtual object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public virtual void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            this.Font = dataGridViewCellStyle.Font;
            this.CalendarForeColor = dataGridViewCellStyle.ForeColor;
            this.CalendarMonthBackground = dataGridViewCellStyle.BackColor;
        }

        /// <summary>
        /// Returning true keeps arrow, Home, End and page keys inside the picker for moving between
        /// date parts; for every other key false is returned, leaving it to the grid, whatever
        /// dataGridViewWantsInputKey says.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            Keys keyPressed = (key & Keys.KeyCode);

            // Let the DateTimePicker handle the keys listed.
            switch (keyPressed)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Down:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                case Keys.PageDown:
                case Keys.PageUp:

                    return true;

                default:

                    return false;
            }
        }

        /// <summary>
        /// Nothing needs preparing; selectAll is ignored.
        /// </summary>
        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        /// <summary>
        /// False tells the grid that a value change does not require moving or resizing the
        /// control.
        /// </summary>
        public bool RepositionEditingControlOnValueChange
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The cursor over the editing panel is the picker's own.
        /// </summary>
        public Cursor EditingPanelCursor
        {
            get
            {
                return base.Cursor;
            }
        }
    }
}
