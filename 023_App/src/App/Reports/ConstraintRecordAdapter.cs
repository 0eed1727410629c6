/*
 * Wraps a ConstraintRecordDTO so report code can read it as an IConstraintRecord and an
 * IRuntimeLogRecord. Each property reads straight through to the DTO on every access, so the
 * adapter keeps no copy of the record's fields. The LogExpressionDTO array given to the
 * constructor defines which log expression columns exist. GetLogExpressionValue returns a value
 * only when its name is declared there and also present in the DTO's ExpressionValues. The
 * exportedRow flag is the adapter's only state of its own and is what IsLogEnabled reports.
 */
using GalteZa;
using BrideLin.DTO;
using System;
using System.Drawing;

namespace App.Reports
{
    internal class ConstraintRecordAdapter : IConstraintRecord, IRuntimeLogRecord
    {
        // private data
        private readonly ConstraintRecordDTO _constraintRecordDTO;
        /// <summary>
        /// Lists the log expression columns the report knows about; GetLogExpressionValue searches
        /// it by name before looking at the DTO's values, and the array reference is kept as given.
        /// </summary>
        private readonly LogExpressionDTO[] _logExpressions;

        // Tells wether the row was obtained by means of an export because export orders records by time 
        private readonly bool _exportedRow; 


        /// <summary>
        /// exportedRow defaults to false, so callers that build rows outside an export get
        /// IsLogEnabled false without passing it.
        /// </summary>
        public ConstraintRecordAdapter(ConstraintRecordDTO constraintRecordsDTO, LogExpressionDTO[] logExpressions, bool exportedRow = false)
        {
            _constraintRecordDTO = constraintRecordsDTO;
            _logExpressions = logExpressions;
            _exportedRow = exportedRow;
        }

        public ConstraintRecordDTO GetConstraintRecord()
        {
            return _constraintRecordDTO;
        }

        public LogExpressionDTO[] GetLogExpressions() => _logExpressions;


        public DateTime StartTime => _constraintRecordDTO.StartTime;
        public DateTime EndTime => _constraintRecordDTO.EndTime;
        public string ConstrainedEntityId => _constraintRecordDTO.ConstrainedEntityId;
        public string ConstrainedEntityName => _constraintRecordDTO.ConstrainedEntityName;
        public int TaskId => _constraintRecordDTO.TaskId;
        /// <summary>
        /// Both color properties are read by casting the DTO to IConstraintRecord rather than
        /// through a member of the DTO's own type.
        /// </summary>
        public System.Drawing.Color ConstrainedEntityColor => ((IConstraintRecord)_constraintRecordDTO).ConstrainedEntityColor;
        public string FacilityLocationName => _constraintRecordDTO.FacilityLocationName;
        public string StationName => _constraintRecordDTO.StationName;

        public ConstraintType ConstraintType => _constraintRecordDTO.ConstraintType;

        public string ConstraintTypeId => _constraintRecordDTO.ConstraintTypeId;
        public string ConstraintItemId => _constraintRecordDTO.ConstraintItemId;

        public string ConstraintItem => _constraintRecordDTO.ConstraintItem;
        public System.Drawing.Color ConstraintItemColor => ((IConstraintRecord)_constraintRecordDTO).ConstraintItemColor;
        public string ConstraintDescription => _constraintRecordDTO.ConstraintDescription;
        public bool ShowEntityInGantt => _constraintRecordDTO.ShowEntityInGantt;


        /// <summary>
        /// Whether it is an export log record
        /// </summary>
        /// <returns>Whether it is an export log record</returns>
        public bool IsLogEnabled()
        {
            return _exportedRow;
        }

        public object GetLogExpressionValue(string logExpressionColumnName)
        {
            // A record with no expression values gives null for every column, before the column
            // list is even searched.
            if (_constraintRecordDTO.ExpressionValues == null) return null;

            // Try to guess whether column name is legitimate 

            LogExpressionDTO foundLogExpression = null;
            // Names are compared with string ==, which is ordinal and case-sensitive; the first
            // match ends the search.
            foreach (var logExpression in _logExpressions)
            {
                if (logExpression.Name == logExpressionColumnName)
                {
                    foundLogExpression = logExpression;
                    break;
                }
            }

            // A name missing from the column list gives null even if the DTO holds a value under
            // it; with columns ["Cost"] and values [{Cost: 5}, {Extra: 2}], "Cost" returns 5 and
            // "Extra" returns null.
            if (foundLogExpression == null) return null;

            // see if we can find the specified log expression in the ConstraintRecord

            foreach (var logExpressionValue in _constraintRecordDTO.ExpressionValues)
            {
                if (logExpressionValue.Name == logExpressionColumnName)
                {
                    return logExpressionValue.Value;
                }
            }

            // A declared column with no value in this record also ends here, giving the same null
            // as an unknown column.
            return null;
        }

        /// <summary>
        /// Delegates with no extra logic, so both lookup methods always return the same result.
        /// </summary>
        public object FindLogExpressionValue(string logExpressionColumnName)
        {
            return GetLogExpressionValue(logExpressionColumnName);
        }
    }
}
