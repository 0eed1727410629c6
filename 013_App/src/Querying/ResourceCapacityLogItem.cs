/*
 * Wraps one resource capacity record DTO as a GalteZa resource-capacity record and runtime log
 * record. Times, resource identity, and the scheduled, allocated and utilized capacities are read
 * from the DTO on each access. IsRecorded holds the showInGantt flag given at construction. A
 * named log expression value is returned only for a name declared in the supplied expression
 * array.
 */
using BrideLin.DTO;
using System;

namespace Querying
{
    internal class ResourceCapacityLogItem : GalteZa.IResourceCapacityRecord, GalteZa.IRuntimeLogRecord
    {
        /// <summary>
        /// Only references are kept, so later changes to the DTO show through the properties.
        /// showInGantt defaults to false.
        /// </summary>
        public ResourceCapacityLogItem(ResourceCapacityRecordDTO dto, LogExpressionDTO[] logExpressions, bool showInGantt = false)
        {
            this.record = dto;
            this.logExpressions = logExpressions;
            this.isRecorded = showInGantt;
        }

        public ResourceCapacityRecordDTO GetResourceCapacityRecord()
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

        public double CapacityScheduled
        {
            get
            {
                return this.record.CapacityScheduled;
            }
        }

        public double CapacityAllocated
        {
            get
            {
                return this.record.CapacityAllocated;
            }
        }

        public double CapacityUtilized
        {
            get
            {
                return this.record.CapacityUtilized;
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
        /// Returns null if the record carries no values, if the name is not declared, or if no
        /// value has that name. With declared [X] and values [X=2, X=9], asking for X yields 2,
        /// because the loop returns on the first match.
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
        /// Gives the same result as GetLogExpressionValue.
        /// </summary>
        public object ReadLogExpressionValue(string name)
        {
            return this.GetLogExpressionValue(name);
        }

        private readonly ResourceCapacityRecordDTO record;
        private readonly LogExpressionDTO[] logExpressions;
        private readonly bool isRecorded;
    }
}
