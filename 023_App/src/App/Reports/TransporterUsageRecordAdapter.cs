/*
 * Presents a TransporterUsageRecordDTO as an ITransporterUsageRecord and IRuntimeLogRecord by
 * reading each value from the DTO on demand. A usage record pairs a transporter with a rider over
 * a time span and a separate ride span, between a from node and a to node. Colors come in two
 * forms, a Color value and its text form, both taken as-is from the DTO. Log expression lookups
 * first confirm the name against the column array passed at construction, then take the value from
 * the DTO's ExpressionValues. The exportedRow flag set at construction is what IsLogEnabled
 * reports.
 */
using GalteZa;
using BrideLin.DTO;
using System;
using System.Drawing;

namespace App.Reports
{
    internal class TransporterUsageRecordAdapter : ITransporterUsageRecord, IRuntimeLogRecord
    {
        // private data
        private readonly TransporterUsageRecordDTO _transporterUsageRecordDTO;
        /// <summary>
        /// The known log expression columns; a requested name must appear here before the record's
        /// own values are consulted.
        /// </summary>
        private readonly LogExpressionDTO[] _logExpressions;

        // Tells wether the row was obtained by means of an export because export orders records by time 
        private readonly bool _exportedRow; 

        /// <summary>
        /// exportedRow is optional and false unless the row was built by an export.
        /// </summary>
        public TransporterUsageRecordAdapter(TransporterUsageRecordDTO transporterUsageRecordsDTO, LogExpressionDTO[] logExpressions, bool exportedRow = false)
        {
            _transporterUsageRecordDTO = transporterUsageRecordsDTO;
            _logExpressions = logExpressions;
            _exportedRow = exportedRow;
        }

        public TransporterUsageRecordDTO GetUsageRecord()
        {
            return _transporterUsageRecordDTO;
        }

        public LogExpressionDTO[] GetLogExpressions() => _logExpressions;

        public DateTime StartTime => _transporterUsageRecordDTO.StartTime;

        public DateTime EndTime => _transporterUsageRecordDTO.EndTime;

        /// <summary>
        /// A ride span separate from StartTime and EndTime; both pairs are read unchanged from the
        /// DTO.
        /// </summary>
        public DateTime StartRideTime => _transporterUsageRecordDTO.StartRideTime;

        public DateTime EndRideTime => _transporterUsageRecordDTO.EndRideTime;

        public string TransporterId => _transporterUsageRecordDTO.TransporterId;

        public string TransporterName => _transporterUsageRecordDTO.TransporterName;

        /// <summary>
        /// The Color value; GetTransporterColorText returns the DTO's separate string form, and
        /// neither is derived from the other here.
        /// </summary>
        public System.Drawing.Color TransporterColor => _transporterUsageRecordDTO.TransporterColor;

        public string GetTransporterColorText() => _transporterUsageRecordDTO.TransporterColorString;


        /// <summary>
        /// Reads the DTO's TransporterIsResource flag directly.
        /// </summary>
        public bool IsTransporterResource() => _transporterUsageRecordDTO.TransporterIsResource;

        public string RiderId => _transporterUsageRecordDTO.RiderId;

        public string RiderName => _transporterUsageRecordDTO.RiderName;

        public System.Drawing.Color RiderColor => _transporterUsageRecordDTO.RiderColor;

        public string GetRiderColorText() => _transporterUsageRecordDTO.RiderColorString;


        // internal 
        public int GetTaskId() => _transporterUsageRecordDTO.TaskId;

        public string FromNodeName => _transporterUsageRecordDTO.FromNodeName;

        public string ToNodeName => _transporterUsageRecordDTO.ToNodeName;
        /// <summary>
        /// Forwards the DTO's flag controlling whether the rider is shown in the Gantt view.
        /// </summary>
        public bool ShowRiderInGantt => _transporterUsageRecordDTO.ShowRiderInGantt;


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
            // A null ExpressionValues on the DTO makes every column read as null.
            if (_transporterUsageRecordDTO.ExpressionValues == null) return null;

            // Try to guess whether column name is legitimate 

            LogExpressionDTO foundLogExpression = null;
            // Only the first column whose Name equals the request by ordinal, case-sensitive
            // comparison is taken.
            foreach (var logExpression in _logExpressions)
            {
                if (logExpression.Name == logExpressionColumnName)
                {
                    foundLogExpression = logExpression;
                    break;
                }
            }

            // Unknown column names stop here, so a value stored under a name not in the column
            // list is never returned.
            if (foundLogExpression == null) return null;

            // see if we can find the specified log expression in the TransporterUsageRecord

            foreach (var logExpressionValue in _transporterUsageRecordDTO.ExpressionValues)
            {
                if (logExpressionValue.Name == logExpressionColumnName)
                {
                    return logExpressionValue.Value;
                }
            }

            // Reached when the column is known but this record has no value with that name.
            return null;
        }

        /// <summary>
        /// Thin alias of GetLogExpressionValue with the same null rules.
        /// </summary>
        public object FindLogExpressionValue(string logExpressionColumnName)
        {
            return GetLogExpressionValue(logExpressionColumnName);
        }
    }
}
