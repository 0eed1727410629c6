/*
 * Presents a task DTO to the Gantt layer as a task record with runtime log columns, passing
 * timing, entity, location and naming fields straight through from the DTO. A column value is
 * found by name in two steps: the code first confirms that the column is defined, then takes the
 * matching expression value. TaskRecord and LogExpressions return the raw DTO and the column
 * definitions, and StateDetails passes through the DTO's state details.
 */
using System;
using BrideLin.DTO;

namespace Querying
{
    internal class TaskGanttRecord :
        GalteZa.ITaskRecord,
        GalteZa.IRuntimeLogRecord
    {
        private readonly TaskRecordDTO _taskRecord;

        private readonly LogExpressionDTO[] _columnDefinitions;

        public TaskGanttRecord(TaskRecordDTO taskRecord, LogExpressionDTO[] columnDefinitions, bool isRealTime = false)
        {
            _taskRecord = taskRecord;
            _columnDefinitions = columnDefinitions;
            _isRealTime = isRealTime;
        }

        public TaskRecordDTO TaskRecord() { return _taskRecord; }

        public LogExpressionDTO[] LogExpressions() { return _columnDefinitions; }

        public int TaskId => _taskRecord.TaskId;

        public DateTime StartTime => _taskRecord.StartTime;

        public DateTime EndTime => _taskRecord.EndTime;

        public string EntityId => _taskRecord.EntityId;

        public string EntityName => _taskRecord.EntityName;

        public string FacilityLocationId => _taskRecord.FacilityLocationId;

        public string FacilityLocationName => _taskRecord.FacilityLocationName;

        public string StationName => _taskRecord.StationName;

        public string TaskSequenceName => _taskRecord.TaskSequenceName;

        public string TaskName => _taskRecord.TaskName;

        public bool ShowEntityInGantt => _taskRecord.ShowEntityInGantt;

        private readonly bool _isRealTime;

        /// <summary>
        /// Visible only inside the assembly; it reports the isRealTime value given to the
        /// constructor, which is false by default.
        /// </summary>
        internal bool IsAggregate => _isRealTime;

        public object GetLogExpressionValue(string columnName)
        {
            if (_taskRecord.ExpressionValues == null)
                return null;

            LogExpressionDTO columnDefinition = null;

            // A name missing from the definitions yields null even when the DTO carries a value
            // under that name, so the definitions act as a filter on which columns can be read.
            foreach (var item in _columnDefinitions)
            {
                if (item.Name == columnName)
                {
                    columnDefinition = item;
                    break;
                }
            }

            if (columnDefinition == null)
                return null;


            foreach (var item in _taskRecord.ExpressionValues)
            {
                if (item.Name == columnName)
                {
                    return item.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Custom columns use the same lookup as log expressions, so both kinds of name resolve to
        /// the same values.
        /// </summary>
        public object GetCustomColumnValue(string customColumnName)
        {
            return GetLogExpressionValue(customColumnName);
        }

        internal TaskRecordStateDetailsDTO[] StateDetails => _taskRecord.StateDetails;
    }
}
