/*
 * Holds one periodic output statistic row, which gives the start and end values of a data item for
 * an object over a time period. Computed columns add the value change, the duration and hour
 * offsets from the plan result set start. End time and duration are blanked when the period runs
 * to within a day of DateTime.MaxValue. WithStartEndTime makes a shallow copy with a new period,
 * and AdditionalExpressions flattens attached log expression values into extra JSON properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{
    public class PeriodicOutputStatisticRecordDTO : ILogExpressionRecord, ILogStartEndTimeRecord<PeriodicOutputStatisticRecordDTO>
    {
        /// <summary>
        /// Set once in the constructor; the reference point for both offset properties and not
        /// serialized.
        /// </summary>
        readonly DateTime _scenarioPlanResultSetStartTime;
        public PeriodicOutputStatisticRecordDTO(DateTime scenarioPlanResultSetStartTime, string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, string units)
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
            Units = units;
        }

        [Display(Name = "Time Period")]
        public string TimePeriod { get; set; }

        [Display(Name = "Start Time")]
        [ExpectedDateTimeKind()]
        public DateTime StartTime { get; set; }


        /// <summary>
        /// The raw end is kept out of JSON and the grid; DisplayableEndTime is shown in its place.
        /// </summary>
        [JsonIgnore()]
        [Browsable(false)]
        [ExpectedDateTimeKind()]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Null when EndTime lies within one day of DateTime.MaxValue, which includes an end of
        /// exactly DateTime.MaxValue. Any earlier end is shown as is.
        /// </summary>
        [Display(Name = "End Time")]
        [ExpectedDateTimeKind()]
        public DateTime? DisplayableEndTime => (DateTime.MaxValue - EndTime).TotalDays > 1 ? (DateTime?)EndTime : default;

        /// <summary>
        /// Uses the same guard as DisplayableEndTime: an 08:00 to 20:00 period gives 12, and an end
        /// at DateTime.MaxValue gives null.
        /// </summary>
        [Display(Name = "Duration (Hours)")]
        public double? Duration => (DateTime.MaxValue - EndTime).TotalDays > 1 ? (double?)(EndTime - StartTime).TotalHours : default;

        /// <summary>
        /// Hours from the plan result set start; a start at 06:00 with a plan start of 00:00 the
        /// same day gives 6.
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
        /// End minus start, so a value going from 10 to 4 gives -6.
        /// </summary>
        [Display(Name = "Value Change")]
        public double ValueChange => EndValue - StartValue;
        [Display(Name = "Units")]
        public string Units { get; set; }
        [JsonIgnore()]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }
        /// <summary>
        /// Rebuilt on each read. Entries with no Name are dropped, duplicate Names make
        /// ToDictionary throw ArgumentException, and colors are written as ARGB integers.
        /// </summary>
        [JsonExtensionData()]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions
        {
            get
            {
                if (ExpressionValues == null)
                    return new Dictionary<string, object>();

                return ExpressionValues.Where(x => x?.Name != null).ToDictionary(x => x.Name, 
                    x =>
                    {
                        if (x.Value is Color c)
                        {
#pragma warning disable CA1416
                            return (object)JsonDocument.Parse(c.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement;
#pragma warning restore CA1416
                        }
                        return x.Value;
                    });
            }
        }

        /// <summary>
        /// MemberwiseClone copies all fields, including the plan result set start, and shares the
        /// same ExpressionValues array with the original. Only the clone's times change; the
        /// original keeps its own.
        /// </summary>
        public PeriodicOutputStatisticRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            PeriodicOutputStatisticRecordDTO clone = (PeriodicOutputStatisticRecordDTO)MemberwiseClone();
            clone.StartTime = newStartTime;
            clone.EndTime = newEndTime;
            return clone;
        }

    }
}
