/*
 * Presents one transporter usage record DTO through GalteZa's transporter-usage record and runtime
 * log record interfaces. It covers the overall start and end, the ride start and end, the
 * transporter and the rider with their colors and color text, the task id, the from and to node
 * names, and whether the rider shows in the Gantt view. Each of these is read from the DTO on
 * access. IsRecorded comes from the showInGantt constructor argument instead. Named log expression
 * values are returned only when the name is declared in the expression array passed at
 * construction.
 */
using BrideLin.DTO;
using System;
using System.Drawing;

namespace Querying
{
    internal class TransporterUsageLogItem : GalteZa.ITransporterUsageRecord, GalteZa.IRuntimeLogRecord
    {
        /// <summary>
        /// Only references are stored, so later edits to the DTO show through every property.
        /// showInGantt defaults to false.
        /// </summary>
        public TransporterUsageLogItem(TransporterUsageRecordDTO dto, LogExpressionDTO[] logExpressions, bool showInGantt = false)
        {
            this.record = dto;
            this.logExpressions = logExpressions;
            this.isRecorded = showInGantt;
        }

        public TransporterUsageRecordDTO GetTransporterUsageRecord()
        {
            return this.record;
        }

        public LogExpressionDTO[] GetLogExpressions()
        {
            return this.logExpressions;
        }

        public DateTime StartTime
        {
            get
            {
                return this.record.StartTime;
            }
        }

        public DateTime EndTime
        {
            get
            {
                return this.record.EndTime;
            }
        }

        /// <summary>
        /// The ride times are separate fields from StartTime and EndTime and come straight from the
        /// DTO. Nothing here relates or orders the two pairs.
        /// </summary>
        public DateTime StartRideTime
        {
            get
            {
                return this.record.StartRideTime;
            }
        }

        public DateTime EndRideTime
        {
            get
            {
                return this.record.EndRideTime;
            }
        }

        public string TransporterId
        {
            get
            {
                return this.record.TransporterId;
            }
        }

        public string TransporterName
        {
            get
            {
                return this.record.TransporterName;
            }
        }

        public Color TransporterColor
        {
            get
            {
                return this.record.TransporterColor;
            }
        }

        /// <summary>
        /// The text comes from the DTO's TransporterColorString field rather than being built from
        /// TransporterColor. RiderColorText works the same way.
        /// </summary>
        public string TransporterColorText
        {
            get
            {
                return this.record.TransporterColorString;
            }
        }

        public bool TransporterIsResource
        {
            get
            {
                return this.record.TransporterIsResource;
            }
        }

        public string RiderId
        {
            get
            {
                return this.record.RiderId;
            }
        }

        public string RiderName
        {
            get
            {
                return this.record.RiderName;
            }
        }

        public Color RiderColor
        {
            get
            {
                return this.record.RiderColor;
            }
        }

        public string RiderColorText
        {
            get
            {
                return this.record.RiderColorString;
            }
        }

        public int TaskId
        {
            get
            {
                return this.record.TaskId;
            }
        }

        public string FromNodeName
        {
            get
            {
                return this.record.FromNodeName;
            }
        }

        public string ToNodeName
        {
            get
            {
                return this.record.ToNodeName;
            }
        }

        public bool ShowRiderInGantt
        {
            get
            {
                return this.record.ShowRiderInGantt;
            }
        }

        public bool IsRecorded
        {
            get
            {
                return this.isRecorded;
            }
        }

        /// <summary>
        /// The lookup returns null when the record has no value list, when the name is not among
        /// the declared expressions, or when no value carries the name. The first matching value
        /// wins: with declared [D] and values [D=10, D=20], asking for D returns 10.
        /// </summary>
        public object GetLogExpressionValue(string name)
        {
            if (this.record.ExpressionValues == null)
            {
                return null;
            }

            LogExpressionDTO expr = null;
            foreach (LogExpressionDTO e in this.logExpressions)
            {
                if (e.Name == name)
                {
                    expr = e;
                    break;
                }
            }

            if (expr == null)
            {
                return null;
            }

            foreach (LogExpressionValueDTO v in this.record.ExpressionValues)
            {
                if (v.Name == name)
                {
                    return v.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Alias whose result is identical to GetLogExpressionValue.
        /// </summary>
        public object ReadLogExpressionValue(string name)
        {
            return this.GetLogExpressionValue(name);
        }

        private readonly TransporterUsageRecordDTO record;
        private readonly LogExpressionDTO[] logExpressions;
        private readonly bool isRecorded;
    }
}
