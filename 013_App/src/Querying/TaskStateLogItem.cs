/*
 * Wraps one task state record DTO as a GalteZa task-state record and runtime log record. Times,
 * task id, state name and entity identity are read from the DTO on each access. IsRecorded is the
 * showInGantt constructor flag. Named log expression values are returned only for names present in
 * the supplied expression array.
 */
using BrideLin.DTO;
using System;

namespace Querying
{
    internal class TaskStateLogItem : GalteZa.ITaskStateRecord, GalteZa.IRuntimeLogRecord
    {
        /// <summary>
        /// showInGantt defaults to false. The DTO and the expressions are held by reference.
        /// </summary>
        public TaskStateLogItem(TaskStateRecordDTO dto, LogExpressionDTO[] logExpressions, bool showInGantt = false)
        {
            this.record = dto;
            this.logExpressions = logExpressions;
            this.isRecorded = showInGantt;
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

        public int TaskId
        {
            get
            {
                return this.record.TaskId;
            }
        }

        public string StateName
        {
            get
            {
                return this.record.StateName;
            }
        }

        public string EntityId
        {
            get
            {
                return this.record.EntityId;
            }
        }

        public string EntityName
        {
            get
            {
                return this.record.EntityName;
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
        /// Null results mean either no value list, an undeclared name, or no value with that name.
        /// A declared name with duplicate values returns the first one; for example, [S=8, S=9]
        /// gives 8 for S.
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
        /// Returns the same as GetLogExpressionValue.
        /// </summary>
        public object ReadLogExpressionValue(string name)
        {
            return this.GetLogExpressionValue(name);
        }

        private readonly TaskStateRecordDTO record;
        private readonly LogExpressionDTO[] logExpressions;
        private readonly bool isRecorded;
    }
}
