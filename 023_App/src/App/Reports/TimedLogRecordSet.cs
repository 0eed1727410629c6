/*
 * Adapts a formatted log view to the timed record collection base. It reads each record's start
 * and end times and rebuilds records through the record type's own WithStartEndTime. The bucket
 * granularity is passed straight to the base.
 */
using System;
using BrideLin.DTO;
using App.OwnerGantt;
using App.Services;

namespace App.Reports
{
    internal class TimedLogRecordSet<T> : TimedRecordCollectionBase<ExpressionLogView<T>, T>
        where T : class, ILogExpressionRecord, ILogStartEndTimeRecord<T>
    {
        public TimedLogRecordSet(Granularity granularity, ExpressionLogView<T> records)
        : base(granularity, records)
        {
        }

        protected override DateTime GetStartTimeOf(T input)
        {
            return ((ILogStartEndTimeRecord<T>)input).StartTime;
        }

        protected override DateTime GetEndTimeOf(T input)
        {
            return ((ILogStartEndTimeRecord<T>)input).EndTime;
        }

        /// <summary>
        /// The result is whatever the record returns.
        /// </summary>
        protected override T WithStartEndTime(T output, DateTime startTime, DateTime endTime)
        {
            return ((ILogStartEndTimeRecord<T>)output).WithStartEndTime(startTime, endTime);
        }
    }
}
