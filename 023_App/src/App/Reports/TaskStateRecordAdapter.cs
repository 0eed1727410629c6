using GalteZa;
using BrideLin.DTO;
using System;

namespace App.Reports
{
    /// <summary>
    /// Exposes one task state record received from the server through ITaskStateRecord, and
    /// resolves its custom log expression values by column name.
    /// </summary>
    internal class TaskStateRecordAdapter : ITaskStateRecord, IRuntimeLogRecord
    {
        private readonly TaskStateRecordDTO _taskStateRecordDTO;
        private readonly LogExpressionDTO[] _logExpressions;

        // Tells wether the row was obtained by means of an export because export orders records by time 
        private readonly bool _exportedRow; 


        public TaskStateRecordAdapter(TaskStateRecordDTO taskStateRecords, LogExpressionDTO[] logExpressions, bool exportedRow = false)
        {
            _taskStateRecordDTO = taskStateRecords;
            _logExpressions = logExpressions;
            _exportedRow = exportedRow;
        }

        public DateTime StartTime => _taskStateRecordDTO.StartTime;


        public DateTime EndTime => _taskStateRecordDTO.EndTime;
        public int TaskId => _taskStateRecordDTO.TaskId;
        public string StateName => _taskStateRecordDTO.StateName;
        public string EntityId => _taskStateRecordDTO.EntityId;
        public string EntityName => _taskStateRecordDTO.EntityName;


        /// <summary>
        /// Whether it is an export log record
        /// </summary>
        /// <returns>Whether it is an export log record</returns>
        public bool IsLogEnabled()
        {
            // Returns the flag given at construction, which defaults to false; only rows built
            // from an export report true.
            return _exportedRow;
        }

        /// <summary>
        /// Returns null when the record has no expression values, the column is not a known log
        /// expression, or the record holds no value under that name. Matching is ordinal and
        /// case-sensitive; the first match wins.
        /// </summary>
        public object GetLogExpressionValue(string logExpressionColumnName)
        {
            if (_taskStateRecordDTO.ExpressionValues == null) return null;

            // Try to guess whether column name is legitimate 

            LogExpressionDTO foundLogExpression = null;
            // A null known log expression array throws here; an empty one makes every lookup
            // return null.
            foreach (var logExpression in _logExpressions)
            {
                if (logExpression.Name == logExpressionColumnName)
                {
                    foundLogExpression = logExpression;
                    break;
                }
            }

            if (foundLogExpression == null) return null;

            // see if we can find the specified log expression in the TaskStateRecord

            foreach (var logExpressionValue in _taskStateRecordDTO.ExpressionValues)
            {
                if (logExpressionValue.Name == logExpressionColumnName)
                {
                    return logExpressionValue.Value;
                }
            }

            return null;
        }

        public object FindLogExpressionValue(string logExpressionColumnName)
        {
            return GetLogExpressionValue(logExpressionColumnName);
        }
    }
}
