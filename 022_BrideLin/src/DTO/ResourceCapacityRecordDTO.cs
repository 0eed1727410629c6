/*
 * Holds one resource's capacity over an interval: scheduled, allocated and utilized amounts, with
 * start and end times. Offset columns give hours from the result set's start. End Time and
 * Duration go blank when EndTime is within a day of DateTime.MaxValue. Named expression values
 * surface as extra JSON properties. WithStartEndTime returns a shallow copy with new times.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalteZa;
using Dorvetec.DorvetecEnums;

namespace BrideLin.DTO
{
    public class ResourceCapacityRecordDTO : IResourceCapacityRecord, IRuntimeLogRecord, ILogExpressionRecord, ILogStartEndTimeRecord<ResourceCapacityRecordDTO>
    {
        private readonly DateTime _scenarioPlanResultSetStartTime;

        /// <summary>
        /// Takes startTime before the result-set start, unlike the statistic records, where the
        /// result-set start comes first. Callers must keep the two DateTime arguments in that
        /// order, because swapping them compiles fine but shifts every offset.
        /// </summary>
        public ResourceCapacityRecordDTO(DateTime startTime, DateTime scenarioPlanResultSetStartTime, DateTime endTime, string resourceId, string resourceName, double capacityScheduled, double capacityAllocated, double capacityUtilized)
        {
            StartTime = startTime;
            _scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            EndTime = endTime;
            ResourceId = resourceId;
            ResourceName = resourceName;
            CapacityScheduled = capacityScheduled;
            CapacityAllocated = capacityAllocated;
            CapacityUtilized = capacityUtilized;
        }

        [Display(Name = "Resource Id")]
        public string ResourceId { get; set; }

        [Display(Name = "Resource")]
        public string ResourceName { get; set; }

        /// <summary>
        /// The three capacity figures are stored as given, with no check of how they compare.
        /// </summary>
        [Display(Name ="Scheduled")]
        public double CapacityScheduled { get; set; }

        [Display(Name="Allocated")]
        public double CapacityAllocated { get; set; }

        [Display(Name="Utilized")]
        public double CapacityUtilized { get; set; }

        [Display(Name = "Start Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Not serialized and hidden from the grid, so JSON shows the end only through
        /// DisplayableEndTime.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Null when EndTime is DateTime.MaxValue or within a day of it, e.g. MaxValue minus 12
        /// hours gives 0.5 days. Otherwise it is EndTime itself.
        /// </summary>
        [Display(Name = "End Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? DisplayableEndTime => (DateTime.MaxValue - EndTime).TotalDays > 1 ? EndTime : (DateTime?)null;

        /// <summary>
        /// Blank under the same test as DisplayableEndTime. Otherwise hours from start to end, e.g.
        /// 10:00 to 22:00 gives 12.
        /// </summary>
        [Display(Name = "Duration (Hours)")]
        public double? Duration => (DateTime.MaxValue - EndTime).TotalDays > 1 ? (EndTime - StartTime).TotalHours : (double?)null;

        /// <summary>
        /// Hours from the result-set start, e.g. 48 when StartTime is two days after it.
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double StartTimeOffset => (StartTime - _scenarioPlanResultSetStartTime).TotalHours;

        [ColumnVisibility(Visible = false)]
        public double EndTimeOffset => (EndTime - _scenarioPlanResultSetStartTime).TotalHours;

        [JsonIgnore]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }

        /// <summary>
        /// Rebuilt on each read. Null or unnamed values are dropped, and a Color is written as its
        /// ARGB integer parsed into a JSON number. Two values with the same name make ToDictionary
        /// throw. When ExpressionValues is null the result is an empty dictionary.
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions =>
            ExpressionValues?.Where(x => x?.Name != null).ToDictionary(x => x.Name, x => x.Value is Color color ? JsonDocument.Parse(color.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value) ?? new Dictionary<string, object>();

        public object GetLogExpressionValue(string columnName)
        {
            return null;
        }

        /// <summary>
        /// MemberwiseClone copies all fields, including the resource details and the result-set
        /// start, and then only the two times are replaced. The expression array is shared, not
        /// copied.
        /// </summary>
        public ResourceCapacityRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            var cloned = (ResourceCapacityRecordDTO)MemberwiseClone();
            cloned.StartTime = newStartTime;
            cloned.EndTime = newEndTime;
            return cloned;
        }
    }
}
