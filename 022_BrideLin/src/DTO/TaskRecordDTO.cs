/*
 * Defines records that place a task, or one state of a task, on a time line between a start and an
 * end, for display in tables and Gantt rows. Each record keeps the run's start time and derives
 * StartTimeOffset and EndTimeOffset in hours from it. An end within one day of DateTime.MaxValue
 * is treated as open-ended, which blanks the shown end time and duration. Log expression results
 * in ExpressionValues are flattened into extra JSON properties, and WithStartEndTime lets callers
 * re-time a record by taking a shallow copy with new times while the original stays unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json.Serialization;
using GalteZa;
using System.Text.Json;
using System.Drawing;
using System.ComponentModel;
using BrideLin.DTO;
using System.ComponentModel.DataAnnotations;
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    /// <summary>
    /// Represents arbitrary time based log expression values so they can be grouped in a case by case basis.  
    /// </summary>
    public interface ILogStartEndTimeRecord<T> : ILogExpressionRecord
    {
        /// <summary>
        /// Class properties do not inherit attributes from interface members, so each implementing
        /// class sets its own; TaskRecordDTO, for one, shows StartTime directly.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        DateTime StartTime { get; set; }
        [DataAnnotations.Display(Name = "Start Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]

        [ColumnVisibility(Visible = false)]
        double StartTimeOffset { get; }

        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        DateTime EndTime { get; set; }
        /// <summary>
        /// The implementations here return null for an open-ended record, meaning an end within a
        /// day of DateTime.MaxValue.
        /// </summary>
        [DataAnnotations.Display(Name = "End Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        DateTime? DisplayableEndTime { get; }
        /// <summary>
        /// In the implementations below this is null whenever DisplayableEndTime is null; otherwise
        /// it is the span in hours.
        /// </summary>
        [DataAnnotations.Display(Name = "Duration (Hours)")]
        double? Duration { get; }
        [ColumnVisibility(Visible = false)]
        double EndTimeOffset { get; }

        [JsonIgnore]
        [Browsable(false)]
        LogExpressionValueDTO[] ExpressionValues { get; set; }
        /// <summary>
        /// This collects the contents of your ILogExpressionRecord in to a dictionary when serializing, while still allowing explicit definition of select members outside of the dictionary to keep standard fields separate from any calculated from log expressions.  
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        Dictionary<string, object> AdditionalExpressions { get; }

        /// <summary>
        /// Implementations return a new record with only the two times replaced and leave this
        /// instance unchanged; the type parameter lets each class return its own type without a
        /// cast.
        /// </summary>
        T WithStartEndTime(DateTime newStartTime, DateTime newEndTime);
    }

    public class TaskRecordDTO : ILogExpressionRecord, ILogStartEndTimeRecord<TaskRecordDTO>
    {
        /// <summary>
        /// Stores the arguments unchanged except for the station name; ShowEntityInGantt can only
        /// be set here because it has no setter.
        /// </summary>
        public TaskRecordDTO(DateTime scenarioPlanResultSetStartTime, DateTime startTime, DateTime endTime, int taskId, string entityId, string entityDisplayName, string facilityLocationId, string facilityLocationName, string stationName, string taskSeqenceName, string taskName, bool bShowInGantt)
        {
            ScenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            StartTime = startTime;
            EndTime = endTime;
            TaskId = taskId;
            EntityId = entityId;
            EntityName = entityDisplayName;
            FacilityLocationId = facilityLocationId;
            FacilityLocationName = facilityLocationName;
            StationName = stationName;
            // A null, empty or whitespace station becomes "[None]" so display and grouping have a
            // label; the substitution happens only here, not when StationName is assigned later.
            if (string.IsNullOrWhiteSpace(StationName))
            {
                StationName = "[None]";
            }

            TaskSequenceName = taskSeqenceName;
            TaskName = taskName;
            ShowEntityInGantt = bShowInGantt;
        }

        [DataAnnotations.Display(Name = "Task Id")]
        public int TaskId { get; set; }
        [DataAnnotations.Display(Name = "Entity Id")]
        public string EntityId { get; set; }
        [DataAnnotations.Display(Name = "Entity")]
        public string EntityName { get; set; }
        [DataAnnotations.Display(Name = "Facility Location Id")]
        public string FacilityLocationId { get; set; }
        [DataAnnotations.Display(Name = "Facility Location")]
        public string FacilityLocationName { get; set; }
        [DataAnnotations.Display(Name = "Station")]
        public string StationName { get; set; }
        [DataAnnotations.Display(Name = "Task Sequence")]
        public string TaskSequenceName { get; set; }
        [DataAnnotations.Display(Name = "Task")]
        public string TaskName { get; set; }
        [DataAnnotations.Display(Name = "Start Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }
        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime { get; set; }
        /// <summary>
        /// Open-ended tasks carry an end at or near DateTime.MaxValue, such as the value
        /// ResolvedEndTime returns for an infinite run. When one day or less remains before that
        /// maximum, the end is shown blank; an end exactly at DateTime.MaxValue gives a gap of zero
        /// days and so yields null.
        /// </summary>
        [DataAnnotations.Display(Name = "End Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? DisplayableEndTime => ((DateTime.MaxValue - EndTime).TotalDays > 1) ? (DateTime?)EndTime : null;
        /// <summary>
        /// Uses the same open-ended test as DisplayableEndTime, so the two are null together; a
        /// start at 08:00 and an end at 11:45 give 3.75 hours.
        /// </summary>
        [DataAnnotations.Display(Name = "Duration (Hours)")]
        public double? Duration => ((DateTime.MaxValue - EndTime).TotalDays > 1) ? (double?)(EndTime - StartTime).TotalHours : null;
        /// <summary>
        /// Origin for both offsets; hidden from JSON and grids, and copied unchanged by
        /// WithStartEndTime.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime ScenarioPlanResultSetStartTime { get; set; }
        /// <summary>
        /// Hours from the run's start, negative for a task that began before it.
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double StartTimeOffset => (StartTime - ScenarioPlanResultSetStartTime).TotalHours;
        /// <summary>
        /// Not guarded like Duration, so an open-ended task gives a very large value here.
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double EndTimeOffset => (EndTime - ScenarioPlanResultSetStartTime).TotalHours;
        /// <summary>
        /// Fixed by the constructor flag; copies made by WithStartEndTime keep the same value.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public bool ShowEntityInGantt { get; }

        /// <summary>
        /// Feeds AdditionalExpressions below, which drops null entries and null names, throws on a
        /// repeated name and writes a Color as its ARGB integer.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }
        /// <summary>
        /// This collects the contents of your ILogExpressionRecord in to a dictionary when serializing, while still allowing explicit definition of select members outside of the dictionary to keep standard fields separate from any calculated from log expressions.  
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions => ExpressionValues == null ? new Dictionary<string, object>() : ExpressionValues
                                                                            .Where(x => x?.Name != null)
                                                                            .ToDictionary(x => x.Name,
                                                                                          x => x.Value is Color c ? JsonDocument.Parse(c.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value);

        /// <summary>
        /// Per-state breakdown of this task; left out of JSON, and shared rather than copied by
        /// WithStartEndTime.
        /// </summary>
        [JsonIgnore]
        public TaskRecordStateDetailsDTO[] StateDetails { get; set; }


        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the ExpressionValues and
        /// StateDetails arrays and all strings with this record; only StartTime and EndTime are
        /// replaced. Changing an element of a shared array through either record shows through
        /// both.
        /// </summary>
        public TaskRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            TaskRecordDTO rv = (TaskRecordDTO)this.MemberwiseClone();
            rv.StartTime = newStartTime;
            rv.EndTime = newEndTime;

            return rv;
        }
    }

    /// <summary>
    /// A lighter state span for a task with no log expression values; the constructor leaves
    /// EntityId and EntityName null, so callers must assign them if they need them.
    /// </summary>
    public class TaskRecordStateDetailsDTO : ITaskStateRecord, IRuntimeLogRecord
    {
        public TaskRecordStateDetailsDTO(DateTime scenarioPlanResultSetStartTime, DateTime startTime, DateTime endTime, int taskId, string stateName)
        {
            ScenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            StartTime = startTime;
            EndTime = endTime;
            TaskId = taskId;
            StateName = stateName;
        }

        [DataAnnotations.Display(Name = "Task Id")]
        public int TaskId { get; set; }

        [DataAnnotations.Display(Name = "Start Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }

        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime ScenarioPlanResultSetStartTime { get; set; }

        /// <summary>
        /// Hours from the run's start; unlike the other records, this and EndTimeOffset carry no
        /// column visibility attribute.
        /// </summary>
        public double StartTimeOffset => (StartTime - ScenarioPlanResultSetStartTime).TotalHours;

        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime { get; set; }

        public double EndTimeOffset => (EndTime - ScenarioPlanResultSetStartTime).TotalHours;

        /// <summary>
        /// Same open-ended rule as TaskRecordDTO: blank when the end is within a day of
        /// DateTime.MaxValue, and Duration follows it.
        /// </summary>
        [DataAnnotations.Display(Name = "End Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? DisplayableEndTime => ((DateTime.MaxValue - EndTime).TotalDays > 1) ? (DateTime?)EndTime : null;
        [DataAnnotations.Display(Name = "Duration (Hours)")]
        public double? Duration => ((DateTime.MaxValue - EndTime).TotalDays > 1) ? (double?)(EndTime - StartTime).TotalHours : null;

        [DataAnnotations.Display(Name = "State")]
        public string StateName { get; set; }

        [DataAnnotations.Display(Name = "Entity Id")]
        public string EntityId { get; set; }

        [DataAnnotations.Display(Name = "Entity")]
        public string EntityName { get; set; }

        public object GetLogExpressionValue(string columnName)
        {
            return null;
        }
    }

    /// <summary>
    /// State span for a task that also carries log expression results and can be re-timed through
    /// WithStartEndTime, like TaskRecordDTO.
    /// </summary>
    public class TaskStateRecordDTO : ITaskStateRecord, IRuntimeLogRecord, ILogExpressionRecord, ILogStartEndTimeRecord<TaskStateRecordDTO>
    {
        /// <summary>
        /// Unlike TaskRecordStateDetailsDTO, the entity fields are set here, and the run's start
        /// goes into a private readonly field rather than a property.
        /// </summary>
        public TaskStateRecordDTO(DateTime scenarioPlanResultSetStartTime, DateTime startTime, DateTime endTime, int taskId, string stateName, string entityId, string entityName)
        {
            _scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            StartTime = startTime;
            EndTime = endTime;
            TaskId = taskId;
            StateName = stateName;
            EntityId = entityId;
            EntityName = entityName;
        }

        [DataAnnotations.Display(Name = "Task Id")]
        public int TaskId { get; set; }

        [DataAnnotations.Display(Name = "State")]
        public string StateName { get; set; }

        [DataAnnotations.Display(Name = "Entity Id")]
        public string EntityId { get; set; }

        [DataAnnotations.Display(Name = "Entity")]
        public string EntityName { get; set; }

        [DataAnnotations.Display(Name = "Start Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }

        [JsonIgnore]
        [Browsable(false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime { get; set; }
        [DataAnnotations.Display(Name = "End Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? DisplayableEndTime => ((DateTime.MaxValue - EndTime).TotalDays > 1) ? (DateTime?)EndTime : null;
        [DataAnnotations.Display(Name = "Duration (Hours)")]
        public double? Duration => ((DateTime.MaxValue - EndTime).TotalDays > 1) ? (double?)(EndTime - StartTime).TotalHours : null;

        /// <summary>
        /// Offset from the privately held run start: a state starting at 06:00 against a run start
        /// of 08:00 gives -2.
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double StartTimeOffset => (StartTime - _scenarioPlanResultSetStartTime).TotalHours;
        [ColumnVisibility(Visible = false)]
        public double EndTimeOffset => (EndTime - _scenarioPlanResultSetStartTime).TotalHours;

        /// <summary>
        /// Readonly, but MemberwiseClone copies it into each re-timed record, so clones measure
        /// their offsets from the same origin.
        /// </summary>
        private readonly DateTime _scenarioPlanResultSetStartTime;

        /// <summary>
        /// Feeds AdditionalExpressions below, which rebuilds its dictionary on each call with the
        /// same filtering and Color handling as TaskRecordDTO.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }
        /// <summary>
        /// This collects the contents of your ILogExpressionRecord in to a dictionary when serializing, while still allowing explicit definition of select members outside of the dictionary to keep standard fields separate from any calculated from log expressions.  
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions => ExpressionValues == null ? new Dictionary<string, object>() : ExpressionValues
                                                                            .Where(x => x?.Name != null)
                                                                            .ToDictionary(x => x.Name,
                                                                                          x => x.Value is Color c ? JsonDocument.Parse(c.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value);


        public object GetLogExpressionValue(string columnName)
        {
            return null;
        }

        /// <summary>
        /// Shallow copy as in TaskRecordDTO: ExpressionValues is shared, and only the two times
        /// differ.
        /// </summary>
        public TaskStateRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            TaskStateRecordDTO rv = (TaskStateRecordDTO)this.MemberwiseClone();
            rv.StartTime = newStartTime;
            rv.EndTime = newEndTime;

            return rv;
        }
    }
}
