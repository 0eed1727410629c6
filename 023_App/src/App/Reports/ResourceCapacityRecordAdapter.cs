using GalteZa;
using BrideLin.DTO;
using System;

namespace App.Reports
{
    /// <summary>
    /// Exposes one resource capacity record received from the server through
    /// IResourceCapacityRecord, with scheduled, allocated and utilized capacity, and resolves its
    /// custom log expression values by column name.
    /// </summary>
    internal class ResourceCapacityRecordAdapter : IResourceCapacityRecord, IRuntimeLogRecord
    {
        // private data
        private readonly ResourceCapacityRecordDTO _resourceCapacityRecordDTO;
        private readonly LogExpressionDTO[] _logExpressions;

        // Tells wether the row was obtained by means of an export because export orders records by time 
        private readonly bool _exportedRow; 


        public ResourceCapacityRecordAdapter(ResourceCapacityRecordDTO resourceCapacityRecordsDTO, LogExpressionDTO[] logExpressions, bool exportedRow = false)
        {
            _resourceCapacityRecordDTO = resourceCapacityRecordsDTO;
            _logExpressions = logExpressions;
            _exportedRow = exportedRow;

        }

        public ResourceCapacityRecordDTO GetCapacityRecord()
        {
            return _resourceCapacityRecordDTO;
        }

        public LogExpressionDTO[] GetLogExpressions() => _logExpressions;


        public DateTime StartTime => _resourceCapacityRecordDTO.StartTime;
        public DateTime EndTime => _resourceCapacityRecordDTO.EndTime;
        public string ResourceId => _resourceCapacityRecordDTO.ResourceId;
        public string ResourceName => _resourceCapacityRecordDTO.ResourceName;
        public double CapacityScheduled => _resourceCapacityRecordDTO.CapacityScheduled;
        public double CapacityAllocated => _resourceCapacityRecordDTO.CapacityAllocated;
        public double CapacityUtilized => _resourceCapacityRecordDTO.CapacityUtilized;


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
            if (_resourceCapacityRecordDTO.ExpressionValues == null) return null;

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

            // see if we can find the specified log expression in the ResourceCapacityRecord

            foreach (var logExpressionValue in _resourceCapacityRecordDTO.ExpressionValues)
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
