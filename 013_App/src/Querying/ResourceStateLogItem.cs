/*
 * Exposes one resource state record DTO as a GalteZa resource-state record and runtime log record.
 * Times, resource identity and category, the state name and the automatic state name are forwarded
 * from the DTO on every read. IsRecorded is the showInGantt flag supplied at construction. Log
 * expression values are looked up by name and must first match a declared expression.
 */
using BrideLin.DTO;
using System;

namespace Querying
{
    internal class ResourceStateLogItem : GalteZa.IResourceStateRecord, GalteZa.IRuntimeLogRecord
    {
        /// <summary>
        /// The DTO and the expression array are held by reference, not copied. showInGantt defaults
        /// to false.
        /// </summary>
        public ResourceStateLogItem(ResourceStateRecordDTO dto, LogExpressionDTO[] logExpressions, bool showInGantt = false)
        {
            this.record = dto;
            this.logExpressions = logExpressions;
            this.isRecorded = showInGantt;
        }

        public ResourceStateRecordDTO GetResourceStateRecord()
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

        public string ResourceId
        {
            get
            {
                return this.record.ResourceId;
            }
        }

        public string ResourceName
        {
            get
            {
                return this.record.ResourceName;
            }
        }

        public string ResourceCategory
        {
            get
            {
                return this.record.ResourceCategory;
            }
        }

        public string StateName
        {
            get
            {
                return this.record.StateName;
            }
        }

        public string AutoStateName
        {
            get
            {
                return this.record.AutoStateName;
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
        /// The declared-name check runs before the value scan, so an undeclared name yields null
        /// even when the record holds a value for it. Matching is case-sensitive: with declared
        /// "Load" and values [Load=4], "Load" gives 4 and "load" gives null.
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
        /// Returns exactly what GetLogExpressionValue returns.
        /// </summary>
        public object ReadLogExpressionValue(string name)
        {
            return this.GetLogExpressionValue(name);
        }

        private readonly ResourceStateRecordDTO record;
        private readonly LogExpressionDTO[] logExpressions;
        private readonly bool isRecorded;
    }
}
