/*
 * Represents one row of the periodic output statistic log: a named data item of an object over a
 * time window, with its start and end values, its unit type and the results of the log's
 * expressions. Rows do not change apart from the owner link, which the log sets on insertion; a
 * different time window is only set on a copy. The owner supplies the period start time used for
 * offsets and the run context used to look up expressions by name.
 */
namespace Logs {
    using App.Experimentation;
    using App.Facility;
    using App.Expressions2;
    using App.Expressions3;
    using Dorvetec;
    using Dorvetec.Containers;
    using Dorvetec.DorvetecEnums;
    using Dorvetec.Utils;
    using GalteZa;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using Csv;
    using App.ResourceLocations;
    using AutoCompleteProviders;

    internal class PeriodicStatisticRecord : IPeriodicOutputStatisticRecord, IRuntimeLogRecord, IExpressionEvaluator<PeriodicOutputStatisticLogExpression>, ITimeWindow<PeriodicStatisticRecord> {
        private readonly string timePeriod;
        /// <summary>
        /// Not readonly, so WithStartEndTime can set a copy's window. An endTime of
        /// DateTime.MaxValue marks a row that has no end yet.
        /// </summary>
        private DateTime startTime;
        private DateTime endTime;
        private readonly string objectType;
        private readonly string objectName;
        private readonly string dataSource;
        private readonly string category;
        private readonly string dataItem;
        private readonly double startValue;
        private readonly double endValue;
        private readonly UnitType units;
        /// <summary>
        /// Set by PeriodicStatisticLog.InsertItem; null until the row is in a log.
        /// </summary>
        private PeriodicStatisticLog owner;
        /// <summary>
        /// Holds one result per expression. It is filled by the evaluating constructor or by Load,
        /// or restored by the log when an expression is added back.
        /// </summary>
        private readonly LogExpressionResultStore<PeriodicOutputStatisticLogExpression, PeriodicOutputStatisticLogExpressionCollection> expressionValues = new LogExpressionResultStore<PeriodicOutputStatisticLogExpression, PeriodicOutputStatisticLogExpressionCollection>();

        /// <summary>
        /// Each text field goes through CsvEscaping.A with the shared context; numbers, times and
        /// units are kept as given. This constructor evaluates no expressions, so results start
        /// empty.
        /// </summary>
        public PeriodicStatisticRecord(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, UnitType units, ConversionContext context) {
            this.timePeriod = CsvEscaping.A(timePeriod, context);
            this.startTime = startTime;
            this.endTime = endTime;
            this.objectType = CsvEscaping.A(objectType, context);
            this.objectName = CsvEscaping.A(objectName, context);
            this.dataSource = CsvEscaping.A(dataSource, context);
            this.category = CsvEscaping.A(category, context);
            this.dataItem = CsvEscaping.A(dataItem, context);
            this.startValue = startValue;
            this.endValue = endValue;
            this.units = units;
        }

        public PeriodicStatisticRecord(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, UnitType units, PeriodicOutputStatisticLogExpressionCollection expressions, ObjectRunSpace runSpace, ConversionContext context)
          : this(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, startValue, endValue, units, context) {
            // Evaluates every expression in the collection once against the run space at creation
            // time, using the default evaluation type.
            this.expressionValues.Evaluate(default(LogExpressionEvaluationType), expressions, runSpace, null, null, null, null);
        }

        internal void SetOwner(PeriodicStatisticLog owner) {
            this.owner = owner;
        }

        [DisplayName("Time Period")]
        [Obfuscation(Exclude = true)]
        public string TimePeriod {
            get { return this.timePeriod; }
        }

        [DisplayName("Start Time")]
        [Obfuscation(Exclude = true)]
        public DateTime StartTime {
            get { return this.startTime; }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public DateTime EndTime {
            get { return this.endTime; }
        }

        [DisplayName("End Time")]
        [Comparer(typeof(EndTimeComparer), null)]
        [Obfuscation(Exclude = true)]
        public DateTime? DisplayableEndTime {
            // An open row (end DateTime.MaxValue) shows an empty end time. Sorting uses
            // EndTimeComparer on the raw EndTime, so in ascending order open rows come after all
            // closed rows.
            get { return (this.endTime == DateTime.MaxValue) ? (DateTime?)null : this.endTime; }
        }

        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double StartTimeOffset {
            // Hours from the owner's period start. It is 0 when there is no owner or that start is
            // still MinValue. Example: a period start of 06:00 and a row start of 08:30 give 2.5.
            get { return (this.owner == null || this.owner.GetPeriodStartTime() == DateTime.MinValue) ? 0.0 : (this.startTime - this.owner.GetPeriodStartTime()).TotalHours; }
        }

        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double EndTimeOffset {
            get { return (this.owner == null || this.owner.GetPeriodStartTime() == DateTime.MinValue) ? 0.0 : (this.endTime - this.owner.GetPeriodStartTime()).TotalHours; }
        }

        [Browsable(false)]
        public bool HasEndTime {
            // An end time of DateTime.MaxValue is the open-row marker used throughout this class.
            get { return this.endTime != DateTime.MaxValue; }
        }

        /// <summary>
        /// Takes the raw hours between start and end and converts them to the context's time unit
        /// when a context is given. Example: 06:00 to 07:30 gives 1.5 hours before conversion. For
        /// an open row the span runs to DateTime.MaxValue, which is why the duration column checks
        /// HasEndTime first.
        /// </summary>
        public double GetDuration(IUnitContext unitContext) {
            double hours = (this.endTime - this.startTime).TotalHours;
            return (unitContext == null) ? hours : UnitConverter.ConvertFromBase(UnitType.Time, unitContext.GetUnitsFor(UnitType.Time), (IUnitFilterSource)unitContext.UnitConversions, hours);
        }

        [DisplayName("Object Type")]
        [Obfuscation(Exclude = true)]
        public string ObjectType {
            get { return this.objectType; }
        }

        [DisplayName("Object Name")]
        [Obfuscation(Exclude = true)]
        public string ObjectName {
            get { return this.objectName; }
        }

        [DisplayName("Data Source")]
        [Obfuscation(Exclude = true)]
        public string DataSource {
            get { return this.dataSource; }
        }

        [DisplayName("Category")]
        [Obfuscation(Exclude = true)]
        public string Category {
            get { return this.category; }
        }

        [DisplayName("Data Item")]
        [Obfuscation(Exclude = true)]
        public string DataItem {
            get { return this.dataItem; }
        }

        [Browsable(false)]
        public double StartQuantity {
            get { return this.startValue; }
        }

        double IPeriodicOutputStatisticRecord.StartValue {
            get { return this.StartQuantity; }
        }

        [Browsable(false)]
        public double EndQuantity {
            get { return this.endValue; }
        }

        double IPeriodicOutputStatisticRecord.EndValue {
            get { return this.EndQuantity; }
        }

        [Browsable(false)]
        public double ValueChange {
            // Example: a start value of 10 and an end value of 14 give 4, in base units.
            get { return this.endValue - this.startValue; }
        }

        [Browsable(false)]
        public UnitType Units {
            get { return this.units; }
        }

        /// <summary>
        /// Finds the expression by a case-insensitive name match in the owner's run context, so the
        /// row must already be in a log built with a run context. Returns null when no expression
        /// has that name; otherwise the store gets the expression together with HasEndTime.
        /// </summary>
        public object GetLogExpressionValue(string columnName) {
            if (columnName == null) {
                throw new ArgumentNullException("columnName");
            }

            PeriodicOutputStatisticLogExpression expression = this.owner.GetRunContext().GetFacilityModel().GetPeriodicOutputStatisticLogExpressions().Find(
              delegate (PeriodicOutputStatisticLogExpression b) {
                  return string.Compare(b.GetName(), columnName, ignoreCase: true) == 0;
              });
            if (expression == null) {
                return null;
            }

            return this.expressionValues.GetValue(expression, null, this.HasEndTime);
        }

        [Browsable(false)]
        public LogExpressionResultStore<PeriodicOutputStatisticLogExpression, PeriodicOutputStatisticLogExpressionCollection> ExpressionValues {
            get { return this.expressionValues; }
        }

        public object GetExpressionValue(PeriodicOutputStatisticLogExpression expression, IUnitContext unitContext) {
            return this.expressionValues.GetValue(expression, unitContext, this.HasEndTime);
        }

        /// <summary>
        /// Writes the constant 257, then the fields in a fixed order with times as
        /// DateTime.ToBinary and units as Int32, and last the expression results written by the
        /// store against the same collection. This order is the row's binary layout.
        /// </summary>
        internal void Save(BinaryWriter writer, PeriodicOutputStatisticLogExpressionCollection expressions) {
            writer.Write(257);
            writer.Write(this.timePeriod);
            writer.Write(this.startTime.ToBinary());
            writer.Write(this.endTime.ToBinary());
            writer.Write(this.objectType);
            writer.Write(this.objectName);
            writer.Write(this.dataSource);
            writer.Write(this.category);
            writer.Write(this.dataItem);
            writer.Write(this.startValue);
            writer.Write(this.endValue);
            writer.Write((int)this.units);
            this.expressionValues.WriteBinary(writer, expressions);
        }

        public PeriodicStatisticRecord WithStartEndTime(DateTime startTime, DateTime endTime) {
            // MemberwiseClone makes a shallow copy, so the copy shares the owner and the same
            // expression result store with the original. Results set through either row are seen
            // by both.
            PeriodicStatisticRecord copy = (PeriodicStatisticRecord)this.MemberwiseClone();
            copy.startTime = startTime;
            copy.endTime = endTime;
            return copy;
        }

        /// <summary>
        /// Orders by the raw EndTime. Both arguments are cast with as and used directly, so each
        /// must be a PeriodicStatisticRecord.
        /// </summary>
        public class EndTimeComparer : System.Collections.IComparer {
            public int Compare(object x, object y) {
                PeriodicStatisticRecord first = x as PeriodicStatisticRecord;
                PeriodicStatisticRecord second = y as PeriodicStatisticRecord;
                return first.EndTime.CompareTo(second.EndTime);
            }
        }
    }
}
