/*
 * Carries one row of tally statistics for a data item over a period: how many observations fell in
 * it, their average, minimum and maximum, and the units, object and data source. Offsets are
 * measured in hours from the result set's start time, which is given to the constructor. End Time
 * and Duration go blank when EndTime lies within a day of DateTime.MaxValue. Expression values are
 * exposed as extra JSON properties, and WithStartEndTime yields a shallow copy with new bounds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{
    public class PeriodicTallyStatisticRecordDTO : ILogExpressionRecord, ILogStartEndTimeRecord<PeriodicTallyStatisticRecordDTO>
    {
        /// <summary>
        /// Set once in the constructor and used only by the two offset properties. Clones keep the
        /// same value.
        /// </summary>
        private readonly DateTime _scenarioPlanResultSetStartTime;

        public PeriodicTallyStatisticRecordDTO(
            DateTime scenarioPlanResultSetStartTime,
            string timePeriod,
            DateTime startTime,
            DateTime endTime,
            string objectType,
            string objectName,
            string dataSource,
            string category,
            string dataItem,
            int observations,
            double average,
            double minimum,
            double maximum,
            string units)
        {
            _scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            TimePeriod = timePeriod;
            StartTime = startTime;
            EndTime = endTime;
            ObjectType = objectType;
            ObjectName = objectName;
            DataSource = dataSource;
            Category = category;
            DataItem = dataItem;
            Observations = observations;
            Average = average;
            Minimum = minimum;
            Maximum = maximum;
            Units = units;
        }

        [Display(Name = "Time Period")]
        public string TimePeriod { get; set; }

        [Display(Name = "Start Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Hidden from the property grid but, unlike in the state-statistic record, not marked
        /// JsonIgnore. JSON therefore carries both EndTime and DisplayableEndTime.
        /// </summary>
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Returns null when EndTime is within one day of DateTime.MaxValue, e.g. an EndTime of
        /// DateTime.MaxValue differs by 0 days. Any earlier end is shown as it is.
        /// </summary>
        [Display(Name = "End Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? DisplayableEndTime => (DateTime.MaxValue - EndTime).TotalDays > 1 ? EndTime : (DateTime?)null;

        /// <summary>
        /// Hours between start and end, e.g. 00:00 to 01:45 gives 1.75. It goes blank under the
        /// same test as DisplayableEndTime.
        /// </summary>
        [Display(Name = "Duration (Hours)")]
        public double? Duration => (DateTime.MaxValue - EndTime).TotalDays > 1 ? (EndTime - StartTime).TotalHours : (double?)null;

        /// <summary>
        /// Hours since the result set began, e.g. 2.5 when StartTime is 02:30 after a set start at
        /// midnight.
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double StartTimeOffset => (StartTime - _scenarioPlanResultSetStartTime).TotalHours;

        [ColumnVisibility(Visible = false)]
        public double EndTimeOffset => (EndTime - _scenarioPlanResultSetStartTime).TotalHours;

        [Display(Name = "Object Type")]
        public string ObjectType { get; set; }

        [Display(Name = "Object Name")]
        public string ObjectName { get; set; }

        [Display(Name = "Data Source")]
        public string DataSource { get; set; }

        [Display(Name = "Category")]
        public string Category { get; set; }

        [Display(Name = "Data Item")]
        public string DataItem { get; set; }

        /// <summary>
        /// An integer count, where the state-statistic record keeps start and end values instead.
        /// </summary>
        [Display(Name = "Observations")]
        public int Observations { get; set; }

        [Display(Name = "Average")]
        public double Average { get; set; }

        [Display(Name = "Minimum")]
        public double Minimum { get; set; }

        [Display(Name = "Maximum")]
        public double Maximum { get; set; }

        [Display(Name = "Units")]
        public string Units { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }

        /// <summary>
        /// Built anew on each read. Null or unnamed entries are skipped, Color values become their
        /// ARGB integer as a JSON number, and repeated names make ToDictionary throw. With no
        /// ExpressionValues the result is empty.
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions =>
            ExpressionValues?.Where(x => x?.Name != null).ToDictionary(x => x.Name, x => x.Value is Color color ? JsonDocument.Parse(color.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value) ?? new Dictionary<string, object>();

        /// <summary>
        /// A shallow copy: only StartTime and EndTime differ from the source, and the
        /// ExpressionValues array is the same instance in both.
        /// </summary>
        public PeriodicTallyStatisticRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            var cloned = (PeriodicTallyStatisticRecordDTO)MemberwiseClone();
            cloned.StartTime = newStartTime;
            cloned.EndTime = newEndTime;
            return cloned;
        }
    }
}
