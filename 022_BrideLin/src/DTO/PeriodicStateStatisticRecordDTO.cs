/*
 * Carries one row of statistics for a data item over a period: its start and end values, average,
 * minimum, maximum and units, plus the object and data source it belongs to. The constructor fixes
 * the result set's start time, and the hidden offset columns measure hours from it. The visible
 * End Time and Duration columns go blank when EndTime lies within a day of DateTime.MaxValue.
 * Named expression values are flattened into top-level JSON properties through
 * AdditionalExpressions. WithStartEndTime returns a shallow copy with new bounds and leaves the
 * original row as it was.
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
    public class PeriodicStateStatisticRecordDTO : ILogExpressionRecord, ILogStartEndTimeRecord<PeriodicStateStatisticRecordDTO>
    {
        /// <summary>
        /// Reference instant for StartTimeOffset and EndTimeOffset. It is set only by the
        /// constructor and is carried unchanged into clones made by WithStartEndTime.
        /// </summary>
        private readonly DateTime _scenarioPlanResultSetStartTime;

        public PeriodicStateStatisticRecordDTO(
            DateTime scenarioPlanResultSetStartTime,
            string timePeriod,
            DateTime startTime,
            DateTime endTime,
            string objectType,
            string objectName,
            string dataSource,
            string category,
            string dataItem,
            double startValue,
            double endValue,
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
            StartValue = startValue;
            EndValue = endValue;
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
        /// Kept out of JSON and the property grid, so the End Time column comes from
        /// DisplayableEndTime instead.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Returns EndTime only when it is more than one day before DateTime.MaxValue. An EndTime
        /// of DateTime.MaxValue gives 0 days and yields null, as does midnight of that last day,
        /// which gives just under 1 day.
        /// </summary>
        [Display(Name = "End Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? DisplayableEndTime => (DateTime.MaxValue - EndTime).TotalDays > 1 ? EndTime : (DateTime?)null;

        /// <summary>
        /// Uses the same one-day test as DisplayableEndTime, so the two go blank together.
        /// Otherwise it is the gap in hours, e.g. start 08:00 and end 14:30 give 6.5.
        /// </summary>
        [Display(Name = "Duration (Hours)")]
        public double? Duration => (DateTime.MaxValue - EndTime).TotalDays > 1 ? (EndTime - StartTime).TotalHours : (double?)null;

        /// <summary>
        /// Hours from the result set's start, e.g. a set starting at midnight and a StartTime at
        /// 06:00 the next day give 30. Earlier times give negative values.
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

        [Display(Name = "Start Value")]
        public double StartValue { get; set; }

        [Display(Name = "End Value")]
        public double EndValue { get; set; }

        /// <summary>
        /// Derived on each read, e.g. a start of 12.5 and an end of 20 give 7.5.
        /// </summary>
        [Display(Name = "Value Change")]
        public double ValueChange => EndValue - StartValue;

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
        /// Rebuilt on every read from ExpressionValues. Null entries and entries without a name are
        /// dropped, and a Color becomes a JSON number holding its ARGB integer. A duplicate name
        /// makes ToDictionary throw. A null array gives an empty dictionary, and JsonExtensionData
        /// writes each entry as its own top-level property.
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions =>
            ExpressionValues?.Where(x => x?.Name != null).ToDictionary(x => x.Name, x => x.Value is Color color ? JsonDocument.Parse(color.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value) ?? new Dictionary<string, object>();

        /// <summary>
        /// MemberwiseClone copies every field, including the result-set start, and then only the
        /// two times are replaced. The ExpressionValues array is shared between the original and
        /// the clone, not copied.
        /// </summary>
        public PeriodicStateStatisticRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            var cloned = (PeriodicStateStatisticRecordDTO)MemberwiseClone();
            cloned.StartTime = newStartTime;
            cloned.EndTime = newEndTime;
            return cloned;
        }
    }
}
