/*
 * Holds one transporter usage record from plan results, with transporter, rider, task, nodes and
 * four times, and derives display values from them. Ride and end times that lie within one day of
 * DateTime.MaxValue display as null. Offsets express each time in hours from the result set start
 * passed to the constructor. Raw times and colors are excluded from JSON, while the display
 * properties, duration, offsets and extra expression values are serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{
    public class TransporterUsageRecordDTO : GalteZa.ITransporterUsageRecord, GalteZa.IRuntimeLogRecord, ILogExpressionRecord, ILogStartEndTimeRecord<TransporterUsageRecordDTO>
    {
        readonly DateTime _scenarioPlanResultSetStartTime;

        public TransporterUsageRecordDTO(
            DateTime startTime,
            DateTime scenarioPlanResultSetStartTime,
            DateTime startRideTime,
            DateTime endRideTime,
            DateTime endTime,
            string transporterId,
            string transporterName,
            string transporterColorString,
            System.Drawing.Color transporterColor,
            bool transporterIsResource,
            string riderId,
            string riderName,
            string riderColorString,
            System.Drawing.Color riderColor,
            int taskId,
            string fromNodeName,
            string toNodeName,
            bool bShowInGantt)
        {
            // Arguments are assigned by name, not by position, and the bShowInGantt argument
            // becomes ShowRiderInGantt. The two colors and ShowRiderInGantt are getter-only, so
            // they can be set only here.
            StartTime = startTime;
            _scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            StartRideTime = startRideTime;
            EndRideTime = endRideTime;
            EndTime = endTime;
            TransporterId = transporterId;
            TransporterName = transporterName;
            TransporterColor = transporterColor;
            TransporterColorString = transporterColorString;
            TransporterIsResource = transporterIsResource;
            RiderId = riderId;
            RiderName = riderName;
            RiderColor = riderColor;
            RiderColorString = riderColorString;
            TaskId = taskId;
            FromNodeName = fromNodeName;
            ToNodeName = toNodeName;
            ShowRiderInGantt = bShowInGantt;
        }

        [Display(Name = "Transporter Id")]
        public string TransporterId { get; set; }

        [Display(Name = "Transporter")]
        public string TransporterName { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public string TransporterColorString { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public bool TransporterIsResource { get; set; }

        /// <summary>
        /// Empty unless TransporterIsResource is true, in which case it repeats TransporterName.
        /// </summary>
        [Display(Name = "Resource")]
        [ColumnVisibility(Visible = false)]
        public string ResourceName => TransporterIsResource ? TransporterName : string.Empty;

        [Display(Name = "Rider Id")]
        public string RiderId { get; set; }

        [Display(Name = "Rider")]
        public string RiderName { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        public string RiderColorString { get; set; }

        [Display(Name = "Task Id")]
        public int TaskId { get; set; }

        [Display(Name = "Entity")]
        [ColumnVisibility(Visible = false)]
        public string EntityName => RiderName;

        [Display(Name = "From Node")]
        public string FromNodeName { get; set; }

        [Display(Name = "To Node")]
        public string ToNodeName { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }

        [Display(Name = "Start Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTimeDisplay => StartTime;

        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartRideTime { get; set; }

        /// <summary>
        /// Null when StartRideTime is at most one day before DateTime.MaxValue. For example,
        /// MaxValue itself gives a difference of 0 days and so null, while an ordinary date shows
        /// unchanged. EndRideTime and EndTime use the same test.
        /// </summary>
        [Display(Name = "Start Ride Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? StartRideTimeDisplay => (DateTime.MaxValue - StartRideTime).TotalDays > 1 ? StartRideTime : (DateTime?)null;

        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndRideTime { get; set; }

        [Display(Name = "End Ride Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? EndRideTimeDisplay => (DateTime.MaxValue - EndRideTime).TotalDays > 1 ? EndRideTime : (DateTime?)null;

        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime { get; set; }

        [Display(Name = "End Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? EndTimeDisplay => (DateTime.MaxValue - EndTime).TotalDays > 1 ? EndTime : (DateTime?)null;
        /// <summary>
        /// Explicit interface member, so the interface sees the same near-MaxValue-as-null end time
        /// as the EndTimeDisplay column.
        /// </summary>
        DateTime? ILogStartEndTimeRecord<TransporterUsageRecordDTO>.DisplayableEndTime => EndTimeDisplay;

        /// <summary>
        /// Only EndTime is tested for null. For example, StartTime 08:00 and EndTime 10:30 give 2.5
        /// hours, an EndTime at MaxValue gives null, and a StartTime after EndTime gives a negative
        /// value.
        /// </summary>
        [Display(Name = "Duration (Hours)")]
        public double? Duration => (DateTime.MaxValue - EndTime).TotalDays > 1 ? (EndTime - StartTime).TotalHours : (double?)null;

        /// <summary>
        /// A result set starting at 06:00 with a StartTime of 09:30 gives 3.5, and an earlier time
        /// gives a negative offset. Offsets skip the MaxValue test, so such a time yields a very
        /// large number.
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double StartTimeOffset => (StartTime - _scenarioPlanResultSetStartTime).TotalHours;

        [ColumnVisibility(Visible = false)]
        public double StartRideTimeOffset => (StartRideTime - _scenarioPlanResultSetStartTime).TotalHours;

        [ColumnVisibility(Visible = false)]
        public double EndRideTimeOffset => (EndRideTime - _scenarioPlanResultSetStartTime).TotalHours;

        [ColumnVisibility(Visible = false)]
        public double EndTimeOffset => (EndTime - _scenarioPlanResultSetStartTime).TotalHours;

        [JsonIgnore]
        [Browsable(false)]
        public Color TransporterColor { get; }

        [JsonIgnore]
        [Browsable(false)]
        public Color RiderColor { get; }

        [JsonIgnore]
        [Browsable(false)]
        public bool ShowRiderInGantt { get; }

        [JsonIgnore]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }
        /// <summary>
        /// Flattens ExpressionValues into the record's JSON object. Null items and items with null
        /// names are skipped, and a null array gives an empty dictionary. A Color value is written
        /// as its ARGB integer by parsing that integer's invariant-culture text into a JSON
        /// element. Two items with the same name make ToDictionary throw ArgumentException.
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions => ExpressionValues?.Where(x => x?.Name != null).ToDictionary(x => x.Name, x => x.Value is Color c ? System.Text.Json.JsonDocument.Parse(c.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value) ?? new Dictionary<string, object>();

        public object GetLogExpressionValue(string columnName)
        {
            return null;
        }

        public TransporterUsageRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            // MemberwiseClone makes a shallow copy, so the copy shares the ExpressionValues array
            // and keeps the ride times, colors and base start time; only StartTime and EndTime
            // change.
            var newRecord = (TransporterUsageRecordDTO)this.MemberwiseClone();
            newRecord.StartTime = newStartTime;
            newRecord.EndTime = newEndTime;
            return newRecord;
        }
   }
}
