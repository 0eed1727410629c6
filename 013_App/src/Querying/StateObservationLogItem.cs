/*
 * Adapts one state observation record DTO to GalteZa's state-observation record and runtime log
 * record interfaces. Each property reads the DTO on access: the observed object's type and name,
 * data source, category, data item, the numeric value, rate and acceleration with their unit
 * strings, a string value and a display category. IsRecorded reflects the showInGantt constructor
 * argument. Extra log expression values can be fetched by name, but only for names listed in the
 * expression array given at construction.
 */
using BrideLin.DTO;
using System;

namespace Querying
{
    internal class StateObservationLogItem : GalteZa.IStateObservationRecord, GalteZa.IRuntimeLogRecord
    {
        /// <summary>
        /// The DTO and the expressions are kept by reference. showInGantt defaults to false.
        /// </summary>
        public StateObservationLogItem(StateObservationRecordDTO dto, LogExpressionDTO[] logExpressions, bool showInGantt = false)
        {
            this.record = dto;
            this.logExpressions = logExpressions;
            this.isRecorded = showInGantt;
        }

        public StateObservationRecordDTO GetStateObservationRecord()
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

        public string ObjectType
        {
            get
            {
                return this.record.ObjectType;
            }
        }

        public string ObjectName
        {
            get
            {
                return this.record.ObjectName;
            }
        }

        public string DataSource
        {
            get
            {
                return this.record.DataSource;
            }
        }

        public string Category
        {
            get
            {
                return this.record.Category;
            }
        }

        public string DataItem
        {
            get
            {
                return this.record.DataItem;
            }
        }

        /// <summary>
        /// Value, Rate and Acceleration are each paired with a separate units string from the DTO.
        /// Nothing here converts or checks the units.
        /// </summary>
        public double Value
        {
            get
            {
                return this.record.Value;
            }
        }

        public string Units
        {
            get
            {
                return this.record.Units;
            }
        }

        public double Rate
        {
            get
            {
                return this.record.Rate;
            }
        }

        public string RateUnits
        {
            get
            {
                return this.record.RateUnits;
            }
        }

        public double Acceleration
        {
            get
            {
                return this.record.Acceleration;
            }
        }

        public string AccelerationUnits
        {
            get
            {
                return this.record.AccelerationUnits;
            }
        }

        public string StringValue
        {
            get
            {
                return this.record.StringValue;
            }
        }

        public string DisplayCategory
        {
            get
            {
                return this.record.DisplayCategory;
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
        /// Returns null when the record has no value list, when the name is not declared, or when
        /// no value uses the name. If several values share a name, the first one is returned: with
        /// declared [T] and values [T=1, T=3], asking for T gives 1.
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
        /// Alias that forwards directly to GetLogExpressionValue.
        /// </summary>
        public object ReadLogExpressionValue(string name)
        {
            return this.GetLogExpressionValue(name);
        }

        private readonly StateObservationRecordDTO record;
        private readonly LogExpressionDTO[] logExpressions;
        private readonly bool isRecorded;
    }
}
