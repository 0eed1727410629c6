/*
 * Presents one constraint record DTO through GalteZa's constraint-record and runtime-log-record
 * interfaces. Every property forwards to the wrapped DTO on each read, and the two color
 * properties go through the DTO's GalteZa.IConstraintRecord view. IsRecorded comes from the
 * showInGantt constructor argument, not from the DTO. A log expression value is returned only when
 * its name appears among the expressions given at construction; the lookup then returns the first
 * record value with that name.
 */
using BrideLin.DTO;
using System;
using System.Drawing;

namespace Querying
{
    internal class ConstraintRecordLogItem : GalteZa.IConstraintRecord, GalteZa.IRuntimeLogRecord
    {
        /// <summary>
        /// showInGantt defaults to false and is stored as IsRecorded. Only references are kept, so
        /// the item reflects any later changes to the DTO.
        /// </summary>
        public ConstraintRecordLogItem(ConstraintRecordDTO dto, LogExpressionDTO[] logExpressions, bool showInGantt = false)
        {
            this.record = dto;
            this.logExpressions = logExpressions;
            this.isRecorded = showInGantt;
        }

        public ConstraintRecordDTO GetConstraintRecord()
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

        public string ConstrainedEntityId
        {
            get
            {
                return this.record.ConstrainedEntityId;
            }
        }

        public string ConstrainedEntityName
        {
            get
            {
                return this.record.ConstrainedEntityName;
            }
        }

        public int TaskId
        {
            get
            {
                return this.record.TaskId;
            }
        }

        public Color ConstrainedEntityColor
        {
            get
            {
                // The cast reads the color through the interface. It throws InvalidCastException
                // if the record's class does not implement GalteZa.IConstraintRecord.
                return ((GalteZa.IConstraintRecord)this.record).ConstrainedEntityColor;
            }
        }

        public string FacilityLocationName
        {
            get
            {
                return this.record.FacilityLocationName;
            }
        }

        public string StationName
        {
            get
            {
                return this.record.StationName;
            }
        }

        public GalteZa.ConstraintType ConstraintType
        {
            get
            {
                return this.record.ConstraintType;
            }
        }

        public string ConstraintTypeId
        {
            get
            {
                return this.record.ConstraintTypeId;
            }
        }

        public string ConstraintItemId
        {
            get
            {
                return this.record.ConstraintItemId;
            }
        }

        public string ConstraintItem
        {
            get
            {
                return this.record.ConstraintItem;
            }
        }

        public Color ConstraintItemColor
        {
            get
            {
                return ((GalteZa.IConstraintRecord)this.record).ConstraintItemColor;
            }
        }

        public string ConstraintDescription
        {
            get
            {
                return this.record.ConstraintDescription;
            }
        }

        public bool ShowEntityInGantt
        {
            get
            {
                return this.record.ShowEntityInGantt;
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
        /// Returns null in three cases: the record has no value list, the name is not among the
        /// declared log expressions, or no value carries the name. Names are compared with ordinal,
        /// case-sensitive string equality. For declared expressions A and B and values [B=5, B=7],
        /// asking for B returns 5, and asking for C returns null even if a C value exists.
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
        /// Alias that returns exactly what GetLogExpressionValue returns.
        /// </summary>
        public object ReadLogExpressionValue(string name)
        {
            return this.GetLogExpressionValue(name);
        }

        private readonly ConstraintRecordDTO record;
        private readonly LogExpressionDTO[] logExpressions;
        private readonly bool isRecorded;
    }
}
