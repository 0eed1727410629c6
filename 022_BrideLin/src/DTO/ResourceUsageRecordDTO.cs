/*
 * Records one span in which an owner held units of a resource, for plan result tables and a Gantt
 * view. Besides the visible columns, it carries colors both as strings and as Color values, Gantt
 * flags and owner text, all hidden from JSON and property grids. It also carries a link back to
 * source table rows. Times are exposed raw, as hours from the result set's start, and as a
 * duration that is null for an open end. WithStartEndTime produces shallow copies with new bounds,
 * and named expression values serialize as extra JSON properties.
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
    public class ResourceUsageRecordDTO : ILogExpressionRecord, ILogStartEndTimeRecord<ResourceUsageRecordDTO>
    {
        /// <summary>
        /// Origin for the offset properties. It is set once in the constructor and carried into
        /// copies made by WithStartEndTime.
        /// </summary>
        private readonly DateTime _scenarioPlanResultSetStartTime;

        /// <summary>
        /// Takes the result set's start first and the record's own start second, which is the
        /// reverse of ResourceStateRecordDTO; both are DateTime, so a swap compiles. The color,
        /// Gantt and owner-text values passed here cannot be changed later, because their
        /// properties have no setter.
        /// </summary>
        public ResourceUsageRecordDTO(
            DateTime scenarioPlanResultSetStartTime,
            DateTime startTime,
            DateTime endTime,
            string resourceId,
            string resourceName,
            string nodeList,
            string routingGroup,
            string resourceList,
            string seizeLocation,
            string ownerId,
            string ownerName,
            int taskId,
            bool ownerIsEntity,
            double averageUnitsOwned,
            double minimumUnitsOwned,
            double maximumUnitsOwned,
            string resourceColorString,
            string ownerColorString,
            string ownerBorderColorString,
            string ownerItemText,
            Color resourceColor,
            Color ownerColor,
            Color ownerBorderColor,
            bool includeInPlanResourceConstraints,
            string resourceCategory,
            bool bShowOwnerInGantt)
        {
            _scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            StartTime = startTime;
            EndTime = endTime;
            ResourceId = resourceId;
            ResourceName = resourceName;
            NodeList = nodeList;
            RoutingGroup = routingGroup;
            SeizeLocation = seizeLocation;
            ResourceList = resourceList;
            OwnerId = ownerId;
            OwnerName = ownerName;
            TaskId = taskId;
            OwnerIsEntity = ownerIsEntity;
            AverageUnitsOwned = averageUnitsOwned;
            MinimumUnitsOwned = minimumUnitsOwned;
            MaximumUnitsOwned = maximumUnitsOwned;
            ResourceColorString = resourceColorString;
            OwnerColorString = ownerColorString;
            OwnerBorderColorString = ownerBorderColorString;
            ResourceColor = resourceColor;
            OwnerColor = ownerColor;
            OwnerBorderColor = ownerBorderColor;
            IncludeInPlanResourceConstraints = includeInPlanResourceConstraints;
            ResourceCategory = resourceCategory;
            ShowOwnerInGantt = bShowOwnerInGantt;
            OwnerItemText = ownerItemText;
        }

        [Display(Name = "Resource Id")]
        public string ResourceId { get; set; }

        [Display(Name = "Resource")]
        public string ResourceName { get; set; }

        [Display(Name = "Resource List")]
        public string ResourceList { get; set; }

        [Display(Name = "Node List")]
        public string NodeList { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public string RoutingGroup { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public string SeizeLocation { get; set; }

        [Display(Name = "Owner Id")]
        public string OwnerId { get; set; }

        [Display(Name = "Owner")]
        public string OwnerName { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public bool OwnerIsEntity { get; set; }

        [Display(Name = "Task Id")]
        public int TaskId { get; set; }

        /// <summary>
        /// Gives OwnerName when the owner is an entity and an empty string otherwise. It is hidden
        /// as a column by default.
        /// </summary>
        [Display(Name = "Entity")]
        [ColumnVisibility(Visible = false)]
        public string EntityName => OwnerIsEntity
            ? OwnerName
            : string.Empty;

        [Display(Name = "StartTime")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }

        [Display(Name = "EndTime")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Hours between StartTime and EndTime, or null when EndTime lies within a day of
        /// DateTime.MaxValue, which marks an open end. A span from 09:00 to 13:45 gives 4.75.
        /// </summary>
        [Display(Name = "Duration (Hours)")]
        public double? Duration => (DateTime.MaxValue - EndTime).TotalDays <= 1 ? (double?)null : (EndTime - StartTime).TotalHours;
        /// <summary>
        /// Implemented explicitly, so it is reachable only through the ILogStartEndTimeRecord
        /// interface and is not seen by reflection over public properties such as System.Text.Json.
        /// It applies the same open-end test as Duration and returns EndTime otherwise.
        /// </summary>
        DateTime? ILogStartEndTimeRecord<ResourceUsageRecordDTO>.DisplayableEndTime => (DateTime.MaxValue - EndTime).TotalDays <= 1 ? (DateTime?)null : EndTime;

        /// <summary>
        /// Hours from the result set's start to StartTime. A start of 06:00 in a set that starts at
        /// midnight gives 6.0, and a start before the set's start gives a negative number.
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double StartTimeOffset => (StartTime - _scenarioPlanResultSetStartTime).TotalHours;

        [ColumnVisibility(Visible = false)]
        public double EndTimeOffset => (EndTime - _scenarioPlanResultSetStartTime).TotalHours;

        [Display(Name = "Avg")]
        public double AverageUnitsOwned { get; set; }

        [Display(Name = "Min")]
        public double MinimumUnitsOwned { get; set; }

        [Display(Name = "Max")]
        public double MaximumUnitsOwned { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public string ResourceColorString { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public string OwnerColorString { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public string OwnerBorderColorString { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }

        [JsonExtensionData]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions
        {
            get
            {
                // Built anew on each get. Null entries and entries with no name are skipped, and a
                // repeated name throws from ToDictionary. A Color is converted to its ARGB integer
                // and parsed into a JsonElement, so it serializes as a number rather than as an
                // object.
                return ExpressionValues == null
                    ? new Dictionary<string, object>()
                    : ExpressionValues.Where(x => x?.Name != null).ToDictionary(
                        x => x.Name,
                        x => x.Value is Color color ? JsonDocument.Parse(color.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value);
            }
        }

        [JsonIgnore]
        [Browsable(false)]
        public string ResourceCategory { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public bool IncludeInPlanResourceConstraints { get; set; }

        /// <summary>
        /// Get-only and fixed by the constructor alongside ResourceColorString. This class does not
        /// keep the two in step.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public Color ResourceColor { get; }

        [JsonIgnore]
        [Browsable(false)]
        public Color OwnerColor { get; }

        [JsonIgnore]
        [Browsable(false)]
        public Color OwnerBorderColor { get; }

        [JsonIgnore]
        [Browsable(false)]
        public bool ShowOwnerInGantt { get; }

        [JsonIgnore]
        [Browsable(false)]
        public string OwnerItemText { get; }

        /// <summary>
        /// The data column the record's row came from; the readers look its table up by this
        /// name when they pair the record with its table and row.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public string DataAttribute { get; set; }

        /// <summary>
        /// The row, in the table named for DataAttribute, that the record refers to.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public int ResourceCapacityRecordIndex { get; set; }

        /// <summary>
        /// Pairs of source table and row for the record. The array is shared with any copy made by
        /// WithStartEndTime.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public TableRowPairDTO[] TableNameRowPair { get; set; }

        /// <summary>
        /// Returns a shallow copy with new bounds and leaves the original untouched. The
        /// ExpressionValues and TableNameRowPair arrays are shared, and the get-only color and
        /// Gantt values are copied as they are. The copy's Duration and offsets follow its new
        /// times.
        /// </summary>
        public ResourceUsageRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            var res = (ResourceUsageRecordDTO)MemberwiseClone();
            res.StartTime = newStartTime;
            res.EndTime = newEndTime;
            return res;
        }
    }
}
