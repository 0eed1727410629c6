using GalteZa;
using BrideLin.DTO;
using System;

namespace App.Reports
{
    /// <summary>
    /// Exposes one resource state record received from the server through IResourceStateRecord, and
    /// resolves its custom log expression values by column name.
    /// </summary>
    internal class ResourceStateRecordAdapter : IResourceStateRecord, IRuntimeLogRecord
    {
        // private data
        private readonly ResourceStateRecordDTO _resourceStateRecordDTO;
        private readonly LogExpressionDTO[] _logExpressions;

        // Tells wether the row was obtained by means of an export because export orders records by time 
        private readonly bool _exportedRow; 


        public ResourceStateRecordAdapter(ResourceStateRecordDTO resourceStateRecordsDTO, LogExpressionDTO[] logExpressions, bool exportedRow = false)
        {
            _resourceStateRecordDTO = resourceStateRecordsDTO;
            _logExpressions = logExpressions;
            _exportedRow = exportedRow;
        }

        public ResourceStateRecordDTO GetStateRecord()
        {
            return _resourceStateRecordDTO;
        }

        public LogExpressionDTO[] GetLogExpressions() => _logExpressions;

        public DateTime StartTime => _resourceStateRecordDTO.StartTime;
        public DateTime EndTime => _resourceStateRecordDTO.EndTime;

        public string ResourceId => _resourceStateRecordDTO.ResourceId;
        public string ResourceName => _resourceStateRecordDTO.ResourceName;

        public string ResourceCategory => _resourceStateRecordDTO.ResourceCategory;

        public string StateName => _resourceStateRecordDTO.StateName;
        public string AutoStateName => _resourceStateRecordDTO.AutoStateName;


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
            if (_resourceStateRecordDTO.ExpressionValues == null) return null;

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

            // see if we can find the specified log expression in the ResourceStateRecord

            foreach (var logExpressionValue in _resourceStateRecordDTO.ExpressionValues)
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
