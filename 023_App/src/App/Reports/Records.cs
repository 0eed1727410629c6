/*
 * Read-only record views over schedule log DTOs for resource usage, task and resource info
 * entries. Each wraps one DTO, forwards its properties unchanged, and also keeps the log
 * expression definitions plus a runtime-log flag. Named custom values are resolved by
 * GetLogExpressionValue, which consults the definitions first and then the DTO's own expression
 * values; GetCustomColumnValue is the same lookup.
 */
using System;
using System.Drawing;
using GalteZa;
using BrideLin.DTO;

namespace App.Reports
{
    /// <summary>
    /// Wraps one resource usage DTO; every property reads through to it on each access, so later
    /// changes to the DTO show up here.
    /// </summary>
    class ResourceUsageRecord : IResourceUsageRecord, IRuntimeLogRecord
    {
        /// <summary>
        /// The log expression array is stored as given; the record does not copy it.
        /// </summary>
        public ResourceUsageRecord(ResourceUsageRecordDTO resourceRecordDTO, LogExpressionDTO[] logExpressionDTOs, bool isRuntimeLog = false)
        {
            mpResourceRecordDTO = resourceRecordDTO;
            mpLogExpressionDTOs = logExpressionDTOs;
            // Defaults to false when the argument is omitted; IsRuntimeLog reports it unchanged.
            mIsRuntimeLog = isRuntimeLog;
        }

        public double AverageUnitsOwned { get { return mpResourceRecordDTO.AverageUnitsOwned; } }

        public DateTime EndTime { get { return mpResourceRecordDTO.EndTime; } }

        public bool IncludeInPlanResourceConstraints { get { return mpResourceRecordDTO.IncludeInPlanResourceConstraints; } }

        public double MaximumUnitsOwned { get { return mpResourceRecordDTO.MaximumUnitsOwned; } }

        public double MinimumUnitsOwned { get { return mpResourceRecordDTO.MinimumUnitsOwned; } }

        public string NodeList { get { return mpResourceRecordDTO.NodeList; } }

        public string RoutingGroup { get { return mpResourceRecordDTO.RoutingGroup; } }

        public string SeizeLocation { get { return mpResourceRecordDTO.SeizeLocation; } }

        public Color OwnerBorderColor { get { return mpResourceRecordDTO.OwnerBorderColor; } }

        public Color OwnerColor { get { return mpResourceRecordDTO.OwnerColor; } }

        public string OwnerId { get { return mpResourceRecordDTO.OwnerId; } }

        public string OwnerName { get { return mpResourceRecordDTO.OwnerName; } }

        public int TaskId { get { return mpResourceRecordDTO.TaskId; } }

        public Color ResourceColor { get { return mpResourceRecordDTO.ResourceColor; } }

        public string ResourceId { get { return mpResourceRecordDTO.ResourceId; } }

        public string ResourceList { get { return mpResourceRecordDTO.ResourceList; } }

        public string ResourceName { get { return mpResourceRecordDTO.ResourceName; } }

        /// <summary>
        /// Unlike the neighbouring members, this is a method rather than a property.
        /// </summary>
        public string ResourceCategory() { return mpResourceRecordDTO.ResourceCategory; }

        public bool ShowOwnerInGantt { get { return mpResourceRecordDTO.ShowOwnerInGantt; } }

        public string OwnerItemText { get { return mpResourceRecordDTO.OwnerItemText; } }

        public DateTime StartTime { get { return mpResourceRecordDTO.StartTime; } }

        public bool IsRuntimeLog() { return mIsRuntimeLog; }

        /// <summary>
        /// Returns null in three cases: the DTO has no expression values, the name is not among the
        /// log expression definitions, or no value carries that name. Names compare ordinally and
        /// the first match wins. Example: definitions A and B with values {B: 5} give 5 for B, null
        /// for A (defined but no value) and null for C (not defined).
        /// </summary>
        public object GetLogExpressionValue(string name)
        {
            if (mpResourceRecordDTO.ExpressionValues == null)
                return null;

            LogExpressionDTO logExpressionDTO = null;
            // The definitions array is iterated without a null check, so it must be non-null
            // whenever the DTO has expression values.
            foreach (var aLogExpressionDTO in mpLogExpressionDTOs)
            {
                if (aLogExpressionDTO.Name == name)
                {
                    logExpressionDTO = aLogExpressionDTO;
                    break;
                }
            }
            if (logExpressionDTO == null)
                return null;

            foreach (var aVal in mpResourceRecordDTO.ExpressionValues)
            {
                if (aVal.Name == name)
                    return aVal.Value;
            }
            return null;
        }
		/// <summary>
		/// Custom columns and log expressions share one namespace: a column value is the expression
		/// value of the same name.
		/// </summary>
		public object GetCustomColumnValue(string name)
		{
			return GetLogExpressionValue(name);
		}

		/// <summary>
		/// These return the wrapped DTO and the definitions array themselves, not copies.
		/// </summary>
		public ResourceUsageRecordDTO GetDto() { return mpResourceRecordDTO; }
        public LogExpressionDTO[] GetLogExpressions() { return mpLogExpressionDTOs; }
        /// <summary>
        /// Resource usage records carry no table rows; this returns null whatever bookmarks are
        /// passed.
        /// </summary>
        public TableRowPairDTO[] GetTableRows(string rowBookmark, string tableBookmark) { return null;}

        readonly ResourceUsageRecordDTO mpResourceRecordDTO;
        readonly LogExpressionDTO[] mpLogExpressionDTOs;
        readonly bool mIsRuntimeLog;
    }

    /// <summary>
    /// Task counterpart of the resource usage record, with the same pass-through properties and
    /// expression lookup over a task DTO.
    /// </summary>
    class TaskLogRecord : ITaskRecord, IRuntimeLogRecord
    {
        public TaskLogRecord(TaskRecordDTO taskRecord, LogExpressionDTO[] logExpressionDTOs, bool isRuntimeLog = false)
        {
            mpTaskRecord = taskRecord;
            mpLogExpressionDTOs = logExpressionDTOs;
            mIsRuntimeLog = isRuntimeLog;
        }

        public TaskRecordDTO GetDto() { return mpTaskRecord; }
        public LogExpressionDTO[] GetLogExpressions() { return mpLogExpressionDTOs; }

        public int TaskId { get { return mpTaskRecord.TaskId; } }

        public DateTime StartTime { get { return mpTaskRecord.StartTime; } }

        public DateTime EndTime { get { return mpTaskRecord.EndTime; } }

        public string EntityId { get { return mpTaskRecord.EntityId; } }

        public string EntityName { get { return mpTaskRecord.EntityName; } }

        public string FacilityLocationId { get { return mpTaskRecord.FacilityLocationId; } }

        public string FacilityLocationName { get { return mpTaskRecord.FacilityLocationName; } }

        public string StationName { get { return mpTaskRecord.StationName; } }

        public string TaskSequenceName { get { return mpTaskRecord.TaskSequenceName; } }

        public string TaskName { get { return mpTaskRecord.TaskName; } }

        public bool ShowEntityInGantt { get { return mpTaskRecord.ShowEntityInGantt; } }

        /// <summary>
        /// Same three-step lookup as the resource usage record, reading the task DTO's expression
        /// values.
        /// </summary>
        public object GetLogExpressionValue(string name)
        {
            if (mpTaskRecord.ExpressionValues == null)
                return null;

            LogExpressionDTO logExpressionDTO = null;
            foreach (var aLogExpressionDTO in mpLogExpressionDTOs)
            {
                if (aLogExpressionDTO.Name == name)
                {
                    logExpressionDTO = aLogExpressionDTO;
                    break;
                }
            }
            if (logExpressionDTO == null)
                return null;

            foreach (var aVal in mpTaskRecord.ExpressionValues)
            {
                if (aVal.Name == name)
                    return aVal.Value;
            }
            return null;
        }
		public object GetCustomColumnValue(string name)
		{
			return GetLogExpressionValue(name);
		}

        /// <summary>
        /// Internal access to the task's per-state breakdown, returned as the DTO's own array.
        /// </summary>
        internal TaskRecordStateDetailsDTO[] GetStateDetails() { return mpTaskRecord.StateDetails; }

        public bool IsRuntimeLog() { return mIsRuntimeLog; }

        readonly TaskRecordDTO mpTaskRecord;
        readonly LogExpressionDTO[] mpLogExpressionDTOs;
        readonly bool mIsRuntimeLog;
    }

    /// <summary>
    /// Lightest wrapper: only identity and display category come through as properties; anything
    /// else is reached by name via the expression lookup.
    /// </summary>
    class ResourceInfoRecord : IResourceInfoRecord, IRuntimeLogRecord
    {
        public ResourceInfoRecord(ResourceInfoRecordDTO resourceRecord, LogExpressionDTO[] logExpressionDTOs, bool isRuntimeLog = false)
        {
            mpResourceRecord = resourceRecord;
            mpLogExpressionDTOs = logExpressionDTOs;
            mIsRuntimeLog = isRuntimeLog;
        }

        public string ResourceId { get { return mpResourceRecord.ResourceId; } }

        public string ResourceName { get { return mpResourceRecord.ResourceName; } }

        public string DisplayCategory { get { return mpResourceRecord.DisplayCategory; } }

        public bool IsRuntimeLog() { return mIsRuntimeLog; }

        /// <summary>
        /// Same lookup again against the resource info DTO; an empty definitions array makes every
        /// name resolve to null.
        /// </summary>
        public object GetLogExpressionValue(string name)
        {
            if (mpResourceRecord.ExpressionValues == null)
                return null;

            LogExpressionDTO logExpressionDTO = null;
            foreach (var aLogExpressionDTO in mpLogExpressionDTOs)
            {
                if (aLogExpressionDTO.Name == name)
                {
                    logExpressionDTO = aLogExpressionDTO;
                    break;
                }
            }
            if (logExpressionDTO == null)
                return null;

            foreach (var aVal in mpResourceRecord.ExpressionValues)
            {
                if (aVal.Name == name)
                    return aVal.Value;
            }
            return null;
        }
		public object GetCustomColumnValue(string name)
		{
			return GetLogExpressionValue(name);
		}

        readonly ResourceInfoRecordDTO mpResourceRecord;
        readonly LogExpressionDTO[] mpLogExpressionDTOs;
        readonly bool mIsRuntimeLog;
    }
}
