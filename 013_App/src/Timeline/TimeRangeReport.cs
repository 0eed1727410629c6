/*
 * Adds a start time and an end time to a schedule item, which is built from a record passed
 * straight to the base constructor.
 */
using System;

namespace Timeline
{
    internal class TimeRangeReport : App.Interop.ScheduleItemBase
    {
        /// <summary>
        /// Both times stay at DateTime.MinValue until they are set, and no ordering between
        /// StartTime and EndTime is enforced here.
        /// </summary>
        DateTime startTime;

        DateTime endTime;

        public TimeRangeReport(object record) : base(record)
        {
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
            set
            {
                startTime = value;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime EndTime
        {
            get
            {
                return endTime;
            }
            set
            {
                endTime = value;
            }
        }
    }
}
