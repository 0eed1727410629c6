/*
 * Describes an exception for a resource over a start and end time, with a numeric type, a value
 * and a cost multiplier that is carried as text.
 */
using System;

namespace BrideLin.DTO
{
    public class ExperimentRunRequestGeneralExceptionDTO
    {
        public string ResourceName { get; set; }
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime Start { get; set; }
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime End { get; set; }
        public int Type { get; set; }
        public string Value { get; set; }
        public string CostMultiplier { get; set; }
    }
}
