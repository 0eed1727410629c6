using System;

namespace BrideLin.DTO
{
    public interface ILogStartEndTimeRecord<T>
    {
        /// <summary>The start time the event occurs</summary>
        DateTime StartTime { get; }
        /// <summary>The end time the event occurs (if different from the StartTime)</summary>
        DateTime EndTime { get; }

        /// <summary>
        /// Returns a T with the new times; the generic lets each record type return itself.
        /// </summary>
        T WithStartEndTime(DateTime newStartTime, DateTime newEndTime);
    }
}
