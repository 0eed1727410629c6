/*
 * Lets a time-range list base read and rewrite record times by delegating to each record's
 * StartTime, EndTime and WithStartEndTime members. The read mode and the view are passed straight
 * through to the base.
 */
using System;
using BrideLin.DTO;

namespace ScriptHost;

internal class TimedRecordAdapter<TRecord>(App.ResourceLocations.ReadMode readMode, ExpressionLogView<TRecord> view) : Resources.TimeRangeListBase<ExpressionLogView<TRecord>, TRecord>(readMode, view) where TRecord : class, ILogExpressionRecord, ILogStartEndTimeRecord<TRecord>
{
    protected override DateTime GetStartTimeOf(TRecord record)
    {
        return record.StartTime;
    }

    protected override DateTime GetEndTimeOf(TRecord record)
    {
        return record.EndTime;
    }

    protected override TRecord WithStartEndTime(TRecord record, DateTime startTime, DateTime endTime)
    {
        return record.WithStartEndTime(startTime, endTime);
    }
}
