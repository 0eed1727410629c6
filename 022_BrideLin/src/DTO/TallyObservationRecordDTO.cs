/*
 * Holds one tally observation from a log: a timestamped value with its object, source, category
 * and units, plus any log expression results computed for it. The run's start time is kept
 * privately so TimeOffset can give each observation's position in hours from that start.
 * ExpressionValues is flattened into AdditionalExpressions, so those results serialize as extra
 * JSON properties beside the fixed fields.
 */
using GalteZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using DataAnnotations = System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrideLin.DTO
{
    public class TallyObservationRecordDTO : ILogExpressionRecord
    {
        /// <summary>
        /// Reference point for TimeOffset; being a private field, it stays out of the displayed
        /// columns and the default JSON output.
        /// </summary>
        private readonly DateTime _scenarioPlanResultSetStartTime;

        /// <summary>
        /// Stores every argument as given with no checks, so null strings stay null.
        /// </summary>
        public TallyObservationRecordDTO(DateTime scenarioPlanResultSetStartTime, DateTime time, string objectType, string objectName, string dataSource, string category, string dataItem, double value, string units)
        {
            _scenarioPlanResultSetStartTime = scenarioPlanResultSetStartTime;
            Time = time;
            ObjectType = objectType;
            ObjectName = objectName;
            DataSource = dataSource;
            Category = category;
            DataItem = dataItem;   
            Value = value;
            Units = units;
        }

        [DataAnnotations.Display(Name = "Time")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime Time { get; set; }

        [DataAnnotations.Display(Name = "ObjectType")]
        public string ObjectType { get; set; }

        [DataAnnotations.Display(Name = "ObjectName")]
        public string ObjectName { get; set; }

        [DataAnnotations.Display(Name = "DataSource")]
        public string DataSource { get; set; }

        [DataAnnotations.Display(Name = "Category")]
        public string Category { get; set; }

        [DataAnnotations.Display(Name = "DataItem")]
        public string DataItem { get; set; }

        /// <summary>
        /// Hours from the run's start to Time, fractions included and negative when Time is
        /// earlier: a start at 08:00 and a Time of 09:30 give 1.5.
        /// </summary>
        [ColumnVisibility(Visible = false)]
        public double TimeOffset => (Time - _scenarioPlanResultSetStartTime).TotalHours;

        [DataAnnotations.Display(Name = "Value")]
        public double Value { get; set; }

        [DataAnnotations.Display(Name = "Units")]
        public string Units { get; set; }

        /// <summary>
        /// The record's number, from 1, in the order the reader returned it.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public int EnumerationIndex { get; set; }

        /// <summary>
        /// The AdditionalExpressions getter below reads this array afresh on every call and builds
        /// a new dictionary, so edits to a returned dictionary are lost. Null entries and entries
        /// with a null Name are dropped, a repeated Name makes ToDictionary throw, and a Color
        /// value is written as its ARGB integer, so an opaque colour becomes a negative number
        /// because its alpha byte fills the top bits.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public LogExpressionValueDTO[] ExpressionValues { get; set; }
        /// <summary>
        /// This collects the contents of your ILogExpressionRecord in to a dictionary when serializing, while still allowing explicit definition of select members outside of the dictionary to keep standard fields separate from any calculated from log expressions.  
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        public Dictionary<string, object> AdditionalExpressions => ExpressionValues == null ? new Dictionary<string, object>() : ExpressionValues
                                                                            .Where(x => x?.Name != null)
                                                                            .ToDictionary(x => x.Name,
                                                                                          x => x.Value is Color c ? JsonDocument.Parse(c.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture)).RootElement : x.Value);
    }
}
