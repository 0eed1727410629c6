/*
 * Tells, per table, whether its data is time-indexed, with a starting time of unspecified kind and
 * an interval given as a count of a time unit.
 */
using GalteZa;
using System;

namespace BrideLin.DTO
{
    public class ExperimentRunRequestTimeIndexedDataInfoDTO
    {
        public string TableName { get; set; }
        public TimeIndexedDataInfo TimeIndexedData { get; set; }
    }

    public class TimeIndexedDataInfo
    {
        public bool IsTimeIndexed { get; set; }
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartingTime { get; set; }
        public int IntervalSize { get; set; }
        public TimeUnit IntervalUnits { get; set; }
    }
}
