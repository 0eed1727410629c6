/*
 * Holds one row of periodic state statistics. It has a time window and identifying text. Its
 * values (start, end, average, minimum and maximum) are in base units with their unit type, and it
 * stores a result for each log expression. Text fields are escaped once at construction. The
 * owning log, set when the record is inserted, supplies the start time for hour offsets and the
 * model's expressions for name lookup. WriteTo writes the binary layout that the log's Save emits.
 * An end time of DateTime.MaxValue marks a period that has not ended.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.ResourceLocations;
using Csv;
using GalteZa;

namespace Logs
{
    internal class PeriodicStateStatisticRecord : IPeriodicStateStatisticRecord, IRuntimeLogRecord, IExpressionEvaluator<PeriodicStateLogExpression>, ITimeWindow<PeriodicStateStatisticRecord>
    {
         private readonly string _timePeriod;
         /// <summary>
         /// The start and end times are not readonly because WithStartEndTime changes them on
         /// copies.
         /// </summary>
         private DateTime _startTime;
         private DateTime _endTime;
         private readonly string _objectType;
         private readonly string _objectName;
         private readonly string _dataSource;
         private readonly string _category;
         private readonly string _dataItem;
         private readonly double _startValue;
         private readonly double _endValue;
         private readonly double _average;
         private readonly double _minimum;
         private readonly double _maximum;
         private readonly Dorvetec.DorvetecEnums.UnitType _units;
         /// <summary>
         /// This is null until SetOwner runs, which happens when the record is inserted into a log.
         /// </summary>
         private PeriodicStateStatisticLog _log;
         /// <summary>
         /// Holds this record's result for each log expression. MemberwiseClone copies only the
         /// reference, so time-window copies share this store.
         /// </summary>
         private readonly LogExpressionResultStore<PeriodicStateLogExpression, PeriodicStateLogExpressions> _logExpressionValues = new LogExpressionResultStore<PeriodicStateLogExpression, PeriodicStateLogExpressions>();
         
         public PeriodicStateStatisticRecord(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, double average, double minimum, double maximum, Dorvetec.DorvetecEnums.UnitType units, ConversionContext context)
        {
            // Each text field passes through CsvEscaping.A with the given context before it is
            // stored. Numbers and times are stored as given.
            _timePeriod = CsvEscaping.A(timePeriod, context);
            _startTime = startTime;
            _endTime = endTime;
            _objectType = CsvEscaping.A(objectType, context);
            _objectName = CsvEscaping.A(objectName, context);
            _dataSource = CsvEscaping.A(dataSource, context);
            _category = CsvEscaping.A(category, context);
            _dataItem = CsvEscaping.A(dataItem, context);
            _startValue = startValue;
            _endValue = endValue;
            _average = average;
            _minimum = minimum;
            _maximum = maximum;
            _units = units;
        }
        
        /// <summary>
        /// Chains to the public constructor first, so every field is set before the expressions are
        /// evaluated.
        /// </summary>
        internal PeriodicStateStatisticRecord(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, double average, double minimum, double maximum, Dorvetec.DorvetecEnums.UnitType units, PeriodicStateLogExpressions expressions, ObjectRunSpace runSpace, ConversionContext context) : this(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, startValue, endValue, average, minimum, maximum, units, context)
        {
            // Log expression values are evaluated once, while the run space is
            // live. Records built through the other constructor, such as loaded ones, get their
            // values later through SetResult.
            _logExpressionValues.Evaluate(LogExpressionEvaluationType.StartTimeValue, expressions, runSpace, null, null, null, null);
        }
        
        internal void SetOwner(PeriodicStateStatisticLog log)
        {
            // The owner supplies the start time for the offset properties and the expression list
            // for GetLogExpressionValue.
            _log = log;
        }
        
        [DisplayName("Time Period")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string TimePeriod
        {
            get { return _timePeriod; }
        }
        
        [DisplayName("Start Time")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime StartTime
        {
            get { return _startTime; }
        }
        
        /// <summary>
        /// The raw end time is hidden from views, and DisplayableEndTime is shown in its place.
        /// </summary>
        [Browsable(false)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime EndTime
        {
            get { return _endTime; }
        }
        
        [DisplayName("End Time")]
        [Dorvetec.Containers.Comparer(typeof (EndTimeComparer), null)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime? DisplayableEndTime
        {
            get
            {
                // An open period shows an empty End Time instead of DateTime.MaxValue.
                if (_endTime != DateTime.MaxValue)
                {
                    return _endTime;
                }
                return null;
            }
        }
        
        [Dorvetec.Utils.ColumnOptions(Visible = false)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public double StartTimeOffset
        {
            get
            {
                // Without an owner, or before the log has a start time, the offset is 0.
                if (_log == null || _log.GetStartTime() == DateTime.MinValue)
                {
                    return 0d;
                }
                // The offset is measured in hours from the log's start. For example, a period
                // starting at 08:00 in a log starting at 06:00 gives 2.0. Periods before the log
                // start give negative values.
                return (_startTime - _log.GetStartTime()).TotalHours;
            }
        }
        
        [Dorvetec.Utils.ColumnOptions(Visible = false)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public double EndTimeOffset
        {
            get
            {
                if (_log == null || _log.GetStartTime() == DateTime.MinValue)
                {
                    return 0d;
                }
                // For an open record, _endTime is DateTime.MaxValue, so this gives a very large
                // number of hours.
                return (_endTime - _log.GetStartTime()).TotalHours;
            }
        }
        
        [Browsable(false)]
        public bool HasEndTime
        {
            get { return _endTime != DateTime.MaxValue; }
        }
        
        public double GetDuration(IUnitContext units)
        {
            // Hours are the base time unit. For example, a 90-minute window gives 1.5 before
            // conversion, or 1.5 itself when units is null.
            double hours = (_endTime - _startTime).TotalHours;
            if (units != null)
            {
                return UnitConverter.ConvertFromBase(Dorvetec.DorvetecEnums.UnitType.Time, units.GetUnitsFor(Dorvetec.DorvetecEnums.UnitType.Time), (IUnitFilterSource) units.UnitConversions, hours);
            }
            return hours;
        }
        
        [DisplayName("Object Type")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string ObjectType
        {
            get { return _objectType; }
        }
        
        [DisplayName("Object Name")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string ObjectName
        {
            get { return _objectName; }
        }
        
        [DisplayName("Data Source")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string DataSource
        {
            get { return _dataSource; }
        }
        
        [DisplayName("Category")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string Category
        {
            get { return _category; }
        }
        
        [DisplayName("Data Item")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string DataItem
        {
            get { return _dataItem; }
        }
        
        /// <summary>
        /// The raw base-unit amounts are hidden from browsing. The log shows converted copies of
        /// them through its own descriptors.
        /// </summary>
        [Browsable(false)]
        public double StartAmount
        {
            get { return _startValue; }
        }
        
        /// <summary>
        /// The interface members map onto these amounts unconverted, in base units.
        /// </summary>
        double IPeriodicStateStatisticRecord.StartValue
        {
            get { return StartAmount; }
        }
        
        [Browsable(false)]
        public double EndAmount
        {
            get { return _endValue; }
        }
        
        double IPeriodicStateStatisticRecord.EndValue
        {
            get { return EndAmount; }
        }
        
        [Browsable(false)]
        public double ValueChange
        {
            // The change in base units. For example, a start of 10 and an end of 14 give 4, and a
            // fall gives a negative value.
            get { return _endValue - _startValue; }
        }
        
        [Browsable(false)]
        public double AverageValue
        {
            get { return _average; }
        }
        
        double IPeriodicStateStatisticRecord.Average
        {
            get { return AverageValue; }
        }
        
        [Browsable(false)]
        public double MinimumValue
        {
            get { return _minimum; }
        }
        
        double IPeriodicStateStatisticRecord.Minimum
        {
            get { return MinimumValue; }
        }
        
        [Browsable(false)]
        public double MaximumValue
        {
            get { return _maximum; }
        }
        
        double IPeriodicStateStatisticRecord.Maximum
        {
            get { return MaximumValue; }
        }
        
        [Browsable(false)]
        public Dorvetec.DorvetecEnums.UnitType Units
        {
            get { return _units; }
        }
        
        public object GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException("columnName");
            }
            // Names are compared without case, so "cost" finds "Cost". The lookup goes through the
            // owner log's runner and model, so the record must already be in a log.
            PeriodicStateLogExpression expression = _log.GetLog().GetFacilityModel().GetPeriodicStateLogExpressions().Find(candidate => string.Compare(candidate.GetName(), columnName, true) == 0);
            if (expression == null)
            {
                // An unknown column name returns null instead of throwing.
                return null;
            }
            // No unit context is passed here, unlike GetExpressionValue. Whether the record has
            // ended is passed to the store.
            return _logExpressionValues.GetValue(expression, null, HasEndTime);
        }
        
        [Browsable(false)]
        public LogExpressionResultStore<PeriodicStateLogExpression, PeriodicStateLogExpressions> LogExpressions
        {
            get { return _logExpressionValues; }
        }
        
        public object GetExpressionValue(PeriodicStateLogExpression expression, IUnitContext units)
        {
            return _logExpressionValues.GetValue(expression, units, HasEndTime);
        }
        
        internal void WriteTo(BinaryWriter writer, PeriodicStateLogExpressions expressions)
        {
            // The same 257 marker as Save, then the fields in a fixed order. Changing this order
            // changes the stored record layout.
            writer.Write(257);
            writer.Write(_timePeriod);
            writer.Write(_startTime.ToBinary());
            writer.Write(_endTime.ToBinary());
            writer.Write(_objectType);
            writer.Write(_objectName);
            writer.Write(_dataSource);
            writer.Write(_category);
            writer.Write(_dataItem);
            writer.Write(_startValue);
            writer.Write(_endValue);
            writer.Write(_average);
            writer.Write(_minimum);
            writer.Write(_maximum);
            // The unit type is stored as its integer value.
            writer.Write((int) _units);
            // Results are written against the given collection, the same one whose names Save
            // wrote in the header.
            _logExpressionValues.WriteBinary(writer, expressions);
        }
        
        public PeriodicStateStatisticRecord WithStartEndTime(DateTime startTime, DateTime endTime)
        {
            // This is a shallow copy. The text, the owner log and the expression result store are
            // shared with the original, and only the time window differs.
            PeriodicStateStatisticRecord copy = (PeriodicStateStatisticRecord) MemberwiseClone();
            copy._startTime = startTime;
            copy._endTime = endTime;
            return copy;
        }
        
        public class EndTimeComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                PeriodicStateStatisticRecord first = x as PeriodicStateStatisticRecord;
                PeriodicStateStatisticRecord second = y as PeriodicStateStatisticRecord;
                // Rows are compared by their raw EndTime, including MaxValue for open rows.
                return first.EndTime.CompareTo(second.EndTime);
            }
        }
    }
}
