/*
 * Exposes a StateObservationRecordDTO as an IStateObservationRecord and IRuntimeLogRecord by
 * forwarding every property to the DTO on each read. The observation carries a numeric value with
 * its rate and acceleration, each with its units, plus a string value and descriptive fields. Log
 * expression values are looked up by name in two steps: the name must appear in the column array
 * passed to the constructor, and then in the DTO's ExpressionValues. IsLogEnabled reports only the
 * exportedRow flag fixed at construction.
 */
using GalteZa;
using BrideLin.DTO;
using System;

namespace App.Reports
{
    internal class StateObservationRecordAdapter : IStateObservationRecord, IRuntimeLogRecord
    {
        // private data
        private readonly StateObservationRecordDTO _stateObservationRecordDTO;
        /// <summary>
        /// Column definitions shared with the other rows of the same report; used only to check
        /// that a requested name is a known column.
        /// </summary>
        private readonly LogExpressionDTO[] _logExpressions;

        // Tells wether the row was obtained by means of an export because export orders records by time 
        private readonly bool _exportedRow; 

        /// <summary>
        /// Leaving exportedRow out marks the row as not coming from an export, which IsLogEnabled
        /// then reports as false.
        /// </summary>
        public StateObservationRecordAdapter(StateObservationRecordDTO stateObservationRecordDTO, LogExpressionDTO[] logExpressions, bool exportedRow = false)
        {
            _stateObservationRecordDTO = stateObservationRecordDTO;
            _logExpressions = logExpressions;
            _exportedRow = exportedRow;
        }

        public StateObservationRecordDTO GetObservationRecord()
        {
            return _stateObservationRecordDTO;
        }

        public LogExpressionDTO[] GetLogExpressions() => _logExpressions;




        public DateTime StartTime => _stateObservationRecordDTO.StartTime;

        public DateTime EndTime => _stateObservationRecordDTO.EndTime;

        public string ObjectType => _stateObservationRecordDTO.ObjectType;

        public string ObjectName => _stateObservationRecordDTO.ObjectName;

        public string DataSource => _stateObservationRecordDTO.DataSource;

        public string Category => _stateObservationRecordDTO.Category;

        public string DataItem => _stateObservationRecordDTO.DataItem;


        public double Value => _stateObservationRecordDTO.Value;

        /// <summary>
        /// Units for Value are exposed as a method rather than a property; the rate and
        /// acceleration units below follow the same pattern.
        /// </summary>
        public string GetUnits() => _stateObservationRecordDTO.Units;


        public double Rate => _stateObservationRecordDTO.Rate;

        public string GetRateUnits() => _stateObservationRecordDTO.RateUnits;


        public double Acceleration => _stateObservationRecordDTO.Acceleration;

        public string GetAccelerationUnits() => _stateObservationRecordDTO.AccelerationUnits;


        /// <summary>
        /// Text form of the observation, kept separate from the numeric Value; both come unchanged
        /// from the DTO.
        /// </summary>
        public string StringValue => _stateObservationRecordDTO.StringValue;

        public string DisplayCategory => _stateObservationRecordDTO.DisplayCategory;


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
            // Without expression values on the DTO, every lookup returns null immediately.
            if (_stateObservationRecordDTO.ExpressionValues == null) return null;

            // Try to guess whether column name is legitimate 

            LogExpressionDTO foundLogExpression = null;
            // Exact, case-sensitive match on Name; a name that differs only in case is treated as
            // unknown.
            foreach (var logExpression in _logExpressions)
            {
                if (logExpression.Name == logExpressionColumnName)
                {
                    foundLogExpression = logExpression;
                    break;
                }
            }

            // For example, with columns ["Speed"], asking for "speed" returns null here even if
            // the DTO stores a value named "speed".
            if (foundLogExpression == null) return null;

            // see if we can find the specified log expression in the StateObservationRecord

            foreach (var logExpressionValue in _stateObservationRecordDTO.ExpressionValues)
            {
                if (logExpressionValue.Name == logExpressionColumnName)
                {
                    return logExpressionValue.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Alternate entry point with no logic of its own; its results are identical to
        /// GetLogExpressionValue.
        /// </summary>
        public object FindLogExpressionValue(string logExpressionColumnName)
        {
            return GetLogExpressionValue(logExpressionColumnName);
        }
    }
}
