using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalteZa;
using BrideLin.DTO;

namespace BrideLin.DTO
{
    /// <summary>
    /// A Log Record capturing a State, its start and end time in simulation time and its statistics.
    /// </summary>
    public class StateObservationRecordDTO : IStateObservationRecord, IRuntimeLogRecord, ILogExpressionRecord, ILogStartEndTimeRecord<StateObservationRecordDTO>
    {
        /// <summary>
        /// Base for StartTimeOffset and EndTimeOffset, fixed at construction because it has no
        /// setter.
        /// </summary>
        private readonly DateTime _scenarioPlanResultSetStartTime;

        /// <summary>
        /// StateObservationRecordDTO personalized constructor
        /// </summary>
        /// <param name="scenarioPlanResultSetStartTime"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="objectType"></param>
        /// <param name="objectName"></param>
        /// <param name="dataSource"></param>
        /// <param name="category"></param>
        /// <param name="dataItem"></param>
        /// <param name="value"></param>
        /// <param name="units"></param>
        /// <param name="rate"></param>
        /// <param name="rateUnits"></param>
        /// <param name="acceleration"></param>
        /// <param name="accelerationUnits"></param>
        /// <param name="stringValue"></param>
        /// <param name="displayCategory"></param>
        public StateObservationRecordDTO(
            DateTime scenarioPlanResultSetStartTime,
            DateTime startTime,
            DateTime endTime,
            string objectType,
            string objectName,
            string dataSource,
            string category,
            string dataItem,
            double value,
            string units,
            double rate,
            string rateUnits,
            double acceleration,
            string accelerationUnits,
            string stringValue,
            string displayCategory)
        {
            // Every constructor argument is stored as given, with no validation or normalisation.
            _scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            StartTime = startTime;
            EndTime = endTime;
            ObjectType = objectType;
            ObjectName = objectName;
            DataSource = dataSource;
            Category = category;
            DataItem = dataItem;
            Value = value;
            Units = units;
            Rate = rate;
            RateUnits = rateUnits;
            Acceleration = acceleration;
            AccelerationUnits = accelerationUnits;
            StringValue = stringValue;
            DisplayCategory = displayCategory;
        }

        /// <summary>
        /// Start time of the record in experiment units (HH:mm:ss is the MinimumTransactionTimeResolution)
        /// </summary>
        [Display(Name = "Start Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime
        {
            // Model time with an unspecified kind; it must not be converted to UTC or to local
            // time.
            get; set;
        }

        /// <summary>
        /// End time of the record in experiment units (HH:mm:ss is the MinimumTransactionTimeResolution)
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime EndTime
        {
            // Hidden from JSON and from property grids; clients get DisplayableEndTime, which
            // blanks open-ended records.
            get; set;
        }

        /// <summary>
        /// End time of the record in experiment units (HH:mm:ss is the MinimumTransactionTimeResolution)
        /// </summary>
        [Display(Name = "End Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? DisplayableEndTime
        {
            get
            {
                // An EndTime within one day of DateTime.MaxValue marks a record with no end yet,
                // so null is shown.
                return (DateTime.MaxValue - EndTime).TotalDays > 1 ? EndTime : (DateTime?)null;
            }
        }

        /// <summary>
        /// Duration in the selected time unit (hour, minute, day, etc)
        /// </summary>
        [Display(Name = "Duration (Hours)")]
        public double? Duration
        {
            get
            {
                // Always in hours despite the summary, and null for open-ended records. Example:
                // 08:00 to 09:30 gives 1.5.
                return (DateTime.MaxValue - EndTime).TotalDays > 1 ? (EndTime - StartTime).TotalHours : (double?)null;
            }
        }

        /// <summary>
        /// Object Type of the model element
        /// </summary>
        [Display(Name = "ObjectType")]
        public string ObjectType
        {
            get; set;
        }

        /// <summary>
        /// Object Name of the model element
        /// </summary>
        [Display(Name = "ObjectName")]
        public string ObjectName
        {
            get; set;
        }

        /// <summary>
        /// For States this is the State Name, for expressions and variables it is DataSource, for counter statistics it is the statistic name.
        /// </summary>
        [Display(Name = "DataSource")]
        public string DataSource
        {
            get; set;
        }

        /// <summary>
        /// For internal steps and no user supplied expressions this defaults to "Statistic Category". For all other cases this may be user supplied.
        /// </summary>
        [Display(Name = "Category")]
        public string Category
        {
            get; set;
        }

        /// <summary>
        /// For internal statistics this is the statistic name.  For counters thiscolumn might be Count,Value,Level,Rate,Acceleration.</br>
        /// For Variabeles and States this column might be during, value, rate, or acceleration.
        /// </summary>
        [Display(Name = "DataItem")]
        public string DataItem
        {
            get; set;
        }

        /// <summary>
        /// Display Category for a given State/Variable.
        /// </summary>
        [Display(Name = "DisplayCategory")]
        public string DisplayCategory
        {
            get; set;
        }

        /// <summary>
        /// Start time offset from the scenario start time
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double StartTimeOffset
        {
            get
            {
                // Hours from the result set start. Example: a start at 02:30 on a set starting at
                // 00:00 gives 2.5.
                return (StartTime - _scenarioPlanResultSetStartTime).TotalHours;
            }
        }

        /// <summary>
        /// End time offset from the scenario start time
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double EndTimeOffset
        {
            get
            {
                // An open-ended record gives a very large offset here, because EndTime is near
                // MaxValue.
                return (EndTime - _scenarioPlanResultSetStartTime).TotalHours;
            }
        }

        /// <summary>
        /// Time
        /// </summary>
        [ColumnVisibility(Visible = false)]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime Time
        {
            get
            {
                // Alias of StartTime so that code reading records through the interfaces has one
                // common time field.
                return StartTime;
            }
        }

        /// <summary>
        /// Offset time from Scenario Planresult set start time
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double TimeOffset
        {
            get
            {
                // Alias of StartTimeOffset, for the same reason as Time.
                return StartTimeOffset;
            }
        }

        /// <summary>
        /// Value of the data item at the specified time.
        /// </summary>
        [Display(Name = "Value")]
        public double Value
        {
            get; set;
        }

        /// <summary>
        /// Units - Some Statistics do not have units, for these YourDataType.None is returned
        /// </summary>
        [Display(Name = "Units")]
        public string Units
        {
            get; set;
        }

        /// <summary>
        /// Rate of the data item.
        /// </summary>
        [Display(Name = "Rate")]
        public double Rate
        {
            get; set;
        }

        /// <summary>
        /// Rate Units - Some Statistics do not have units, for these YourDataType.None is returned
        /// </summary>
        [Display(Name = "Units")]
        public string RateUnits
        {
            get; set;
        }

        /// <summary>
        /// Acceleration of the data item.
        /// </summary>
        [Display(Name = "Acceleration")]
        public double Acceleration
        {
            get; set;
        }

        /// <summary>
        /// Accleration units - Some Statistics do not have units, for these YourDataType.None is returned
        /// </summary>
        [Display(Name = "Units")]
        public string AccelerationUnits
        {
            get; set;
        }

        /// <summary>
        /// String Value of the data item.
        /// </summary>
        [Display(Name = "String Value")]
        public string StringValue
        {
            get; set;
        }

        /// <summary>
        /// The record's number, from 1, in the order the reader returned it.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public int EnumerationIndex
        {
            get; set;
        }

        /// <summary>
        /// Expression Values
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public LogExpressionValueDTO[] ExpressionValues
        {
            // Not serialised itself; the values reach JSON through AdditionalExpressions as
            // top-level properties.
            get; set;
        }

        /// <summary>
        /// Additional expression values formatted as a dictionary with key/value pairs
        /// </summary>
        [Browsable(false)]
        [JsonExtensionData]
        public Dictionary<string, object> AdditionalExpressions
        {
            get
            {
                // Entries with a null name are dropped, and a Color becomes a JSON number from
                // ToArgb. ToDictionary throws on duplicate names.
                return ExpressionValues?.Where(x => x?.Name != null).ToDictionary(x => x.Name, x => x.Value is System.Drawing.Color color ? (object)JsonDocument.Parse(color.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value) ?? new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// GetLogExpressionValue
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public object GetLogExpressionValue(string columnName)
        {
            // This always returns null; expression values are reached through ExpressionValues.
            return null;
        }

        /// <summary>
        /// Return a copy of the record with the start and end times changed (used for splitting records due to partial overlap with a replication end time)
        /// </summary>
        /// <param name="newStartTime"></param>
        /// <param name="newEndTime"></param>
        /// <returns></returns>
        public StateObservationRecordDTO WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            // The copy is shallow, so ExpressionValues and the start-time base stay shared with
            // the original record.
            var r = (StateObservationRecordDTO)MemberwiseClone();
            r.StartTime = newStartTime;
            r.EndTime = newEndTime;
            return r;
        }
    }
}
