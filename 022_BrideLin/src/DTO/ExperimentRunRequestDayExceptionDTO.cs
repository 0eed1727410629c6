/*
 * Gives a resource a day pattern for one date, with the date expected to have an unspecified kind.
 */
using System;

namespace BrideLin.DTO
{
    public class ExperimentRunRequestDayExceptionDTO
    {
        public string ResourceName { get; set; }
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime Date { get; set; }
        public string DayPattern { get; set; }
    }
}
