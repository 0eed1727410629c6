/*
 * Holds a schedule entry with start and end dates, a priority and three text fields, as a mutable
 * record whose properties only read and write their fields.
 */
using System;

namespace ScriptHost
{
    internal class ScheduleRecord
    {
        /// <summary>
        /// Both dates default to DateTime.MinValue, and nothing checks that the end date falls on
        /// or after the start date.
        /// </summary>
        private DateTime _startDate;
        private DateTime _endDate;
        /// <summary>
        /// Defaults to zero and accepts any int; this class gives no meaning to larger or smaller
        /// values.
        /// </summary>
        private int _priority;
        private string _code;
        private string _label;
        private string _notes;

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
            }
        }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
            }
        }

        public int Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                _priority = value;
            }
        }

        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        public string Notes
        {
            get
            {
                return _notes;
            }
            set
            {
                _notes = value;
            }
        }
    }
}
