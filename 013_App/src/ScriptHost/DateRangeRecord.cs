/*
 * Holds a start date with a code and a description as a mutable record with plain get/set
 * properties and no validation.
 */
using System;

namespace ScriptHost
{
    internal class DateRangeRecord
    {
        /// <summary>
        /// Defaults to DateTime.MinValue until set, because the field is a value type with no
        /// initializer.
        /// </summary>
        private DateTime _startDate;
        private string _code;
        private string _description;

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

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }
    }
}
