/*
 * Records one span during which a resource was in a named state, for a plan's result logs. Times
 * are kept as given and are also exposed as hours from the result set's start, which is fixed at
 * construction. An end time within a day of DateTime.MaxValue marks a state that is still open, so
 * the displayed end and the duration come out null. WithStartEndTime makes a shallow copy with new
 * bounds, and named expression values serialize as extra JSON properties in the same way as in the
 * other record types.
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

namespace BrideLin.DTO
{
    public class ResourceStateRecordDTO : IResourceStateRecord, IRuntimeLogRecord, ILogExpressionRecord, ILogStartEndTimeRecord<ResourceStateRecordDTO>
    {
        /// <summary>
        /// Origin for StartTimeOffset and EndTimeOffset. It is readonly and copied by
        /// WithStartEndTime, so a clone keeps measuring from the same start.
        /// </summary>
        private readonly DateTime _scenarioPlanResultSetStartTime;

        /// <summary>
        /// The record's own start comes first and the result set's start second, which is the
        /// reverse of ResourceUsageRecordDTO's constructor. Both parameters are DateTime, so
        /// swapping them still compiles.
        /// </summary>
        public ResourceStateRecordDTO(
            DateTime startTime,
            DateTime scenarioPlanResultSetStartTime,
            DateTime endTime,
            string resourceId,
            string resourceName,
            string resourceCategory,
            string stateName,
            string autoStateName)
        {
            StartTime = startTime;
            _scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            EndTime = endTime;
            ResourceId = resourceId;
            ResourceName = resourceName;
            ResourceCategory = resourceCategory;
            StateName = stateName;
            AutoStateName = autoStateName;
        }

        /// <inheritdoc />
        [Display(Name = "Resource Id")]
        public string ResourceId { get; set; }

        /// <inheritdoc />
        [Display(Name = "Resource")]
        public string ResourceName { get; set; }

        /// <inheritdoc />
        [JsonIgnore]
        [Browsable(false)]
        public string ResourceCategory { get; set; }

        /// <inheritdoc />
        [Display(Name = "State")]
        public string StateName { get; set; }

        /// <inheritdoc />
        [Display(Name = "AutoState")]
        public string AutoStateName { get; set; }

        /// <inheritdoc />
        [Display(Name = "Start Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }

        /// <inheritdoc />
        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime { get; set; }

        [Display(Name = "End Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? DisplayableEndTime
        {
            // An EndTime at or within one day of DateTime.MaxValue counts as no end and gives
            // null. EndTime = DateTime.MaxValue gives 0 days and therefore null, while an end two
            // days short of it is shown as it is.
            get => (DateTime.MaxValue - EndTime).TotalDays <= 1 ? (DateTime?)null : EndTime;
        }

        /// <summary>
        /// Hours from StartTime to EndTime, or null under the same open-end test as
        /// DisplayableEndTime. A state from 08:00 to 10:30 gives 2.5, and an EndTime before
        /// StartTime yields a negative value.
        /// </summary>
        [Display(Name = "Duration (Hours)")]
        public double? Duration => (DateTime.MaxValue - EndTime).TotalDays <= 1 ? (double?)null : (EndTime - StartTime).TotalHours;

        /// <inheritdoc />
        [ColumnVisibility(Visible = false)]
        public double StartTimeOffset => (StartTime - _scenarioPlanResultSetStartTime).TotalHours;

        /// <inheritdoc />
        [ColumnVisibility(Visible = false)]
        public double EndTimeOffset => (EndTime - _scenarioPlanResultSetStartTime).TotalHours;

        /// <summary>
        /// The record's number, from 1, in the order the stream reader returned it.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public int RecordLoadIndex { get; set; }

        /// <summary>
        /// The column of the source data the record was read from, as the stream reader sets it.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public int SourceColumnIndex { get; set; }

        /// <summary>
        /// The record's number, from 1, in the order the binary reader returned it.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public int RowIndex { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }

        /// <summary>
        /// Uses the same conversion as ResourceInfoRecordDTO. The dictionary is built fresh on each
        /// get, null or unnamed entries are skipped, a duplicate name throws from ToDictionary, and
        /// a Color becomes its ARGB integer written as a JSON number.
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions
        {
            get
            {
                return ExpressionValues == null
                    ? new Dictionary<string, object>()
                    : ExpressionValues.Where(x => x?.Name != null).ToDictionary(
                        x => x.Name,
                        x => x.Value is Color ? JsonDocument.Parse((x.Value as Color?).Value.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value);
            }
        }

        public object GetLogExpressionValue(string columnName)
        {
            return null;
        }

        /// <summary>
        /// Returns a shallow copy with new bounds and leaves this record unchanged.
        /// ExpressionValues is the same array in both, so changing an element through one shows in
        /// the other. The copy's offsets and duration follow its new times, because they are
        /// computed on read.
        /// </summary>
        public ResourceStateRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            var res = (ResourceStateRecordDTO)MemberwiseClone();
            res.StartTime = newStartTime;
            res.EndTime = newEndTime;
            return res;
        }
    }
}
