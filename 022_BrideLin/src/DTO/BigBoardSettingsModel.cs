using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{
    /// <summary>
    /// Fixed window dates are marked Unspecified while the logout times are marked Utc, so the two
    /// groups are not in the same time basis. The format uses hh with tt, a 12-hour clock with
    /// AM/PM.
    /// </summary>
    public class BigBoardSettingsModel
    {
        /// <summary>
        /// Start date for start at when timeframe is fixed
        /// </summary>
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:MM/dd/yyyy hh:mm tt}")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? StartDateForFixedTimeframe { get; set; }

        /// <summary>
        /// End date for start at when timeframe is fixed
        /// </summary>
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:MM/dd/yyyy hh:mm tt}")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? EndDateForFixedTimeframe { get; set; }

        /// <summary>
        /// Start time unit for start at when timeframe is variable
        /// </summary>
        public TimeframeUnitForVariable StartUnitForVariableTimeframe { get; set; }

        /// <summary>
        /// Start date for start at when timeframe is variable
        /// </summary>
        public int StartTimeForVariableTimeframe { get; set; }

        /// <summary>
        /// End time unit for start at when timeframe is variable
        /// </summary>
        public TimeframeUnitForVariable EndUnitForVariableTimeframe { get; set; }

        /// <summary>
        /// End date for start at when timeframe is variable
        /// </summary>
        public int EndTimeForVariableTimeframe { get; set; }

        /// <summary>
        /// New instances start as PlanStartEnd, not as a fixed or variable window.
        /// </summary>
        public TimeframeType TimeframeType { get; set; } = TimeframeType.PlanStartEnd;

        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:MM/dd/yyyy hh:mm tt}")]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? LogOutSpecificTime { get; set; }

        /// <summary>
        /// Only the time of day is formatted here, so any date part is not shown.
        /// </summary>
        [DataType(DataType.Time)]
        [DisplayFormat(DataFormatString = "{0:hh:mm tt}")]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? LogOutDailyTime { get; set; }

        public LogoutOption LogoutOption { get; set; } = LogoutOption.Default;

        /// <summary>
        /// Defaults to 300 seconds, which is one refresh every five minutes.
        /// </summary>
        public int RefreshRateinSeconds { get; set; } = 300;

        public bool DisableRefresh { get; set; }

        public bool ShowFullBarLabels { get; set; }

        /// <summary>
        /// Defaults to true, the same default as in GanttTypeDisplaySettings.
        /// </summary>
        public bool ShowHatchForUnproductiveTime { get; set; } = true;

    }
}
