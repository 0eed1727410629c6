/*
 * One row of a periodic tally statistic log: the tally's period, its time window, the object and
 * data item it describes, and its observation count with average, minimum and maximum in base
 * units. It also keeps a store of log expression values. The record learns its owning log through
 * SetLog, so offsets from the run start and lookups of expression columns by name need that link.
 * Values are fixed at construction except the time window, which WithStartEndTime changes only on
 * a copy. WriteTo emits the record's binary block for PeriodicTallyLog.WriteTo.
 */
#nullable enable
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.ResourceLocations;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using GalteZa;
using Csv;

namespace Logs
{
    class PeriodicTallyRecord : IPeriodicTallyStatisticRecord, IRuntimeLogRecord, IExpressionEvaluator<PeriodicTallyLogExpression>, ITimeWindow<PeriodicTallyRecord>
    {
        [DisplayName("Time Period")]
        [Obfuscation(Exclude = true)]
        public string TimePeriod => timePeriod;

        [DisplayName("Start Time")]
        [Obfuscation(Exclude = true)]
        public DateTime StartTime => startTime;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public DateTime EndTime => endTime;

        /// <summary>
        /// DateTime.MaxValue marks a period with no end yet; it shows as an empty cell.
        /// </summary>
        [DisplayName("End Time")]
        [Comparer(typeof(EndTimeComparer))]
        [Obfuscation(Exclude = true)]
        public Nullable<DateTime> DisplayableEndTime => endTime == DateTime.MaxValue ? null : endTime;

        /// <summary>
        /// Hours from run start: a 10:30 start with an 08:00 run start gives 2.5. When there is no
        /// log, or the run start is still DateTime.MinValue, the result is 0.
        /// </summary>
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double StartTimeOffset
            => log == null || log.GetRunStartTime() == DateTime.MinValue ? 0 : (startTime - log.GetRunStartTime()).TotalHours;

        /// <summary>
        /// Same rule as StartTimeOffset; an open-ended record measures from DateTime.MaxValue, so
        /// it gives a very large value.
        /// </summary>
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double EndTimeOffset
            => log == null || log.GetRunStartTime() == DateTime.MinValue ? 0 : (endTime - log.GetRunStartTime()).TotalHours;

        [Browsable(false)]
        public bool HasEndTime => endTime != DateTime.MaxValue;

        [DisplayName("Object Type")]
        [Obfuscation(Exclude = true)]
        public string ObjectType => objectType;

        [DisplayName("Object Name")]
        [Obfuscation(Exclude = true)]
        public string ObjectName => objectName;

        [DisplayName("Data Source")]
        [Obfuscation(Exclude = true)]
        public string DataSource => dataSource;

        [DisplayName("Category")]
        [Obfuscation(Exclude = true)]
        public string Category => category;

        [DisplayName("Data Item")]
        [Obfuscation(Exclude = true)]
        public string DataItem => dataItem;

        [DisplayName("Observations")]
        [Obfuscation(Exclude = true)]
        public int Observations => observations;

        /// <summary>
        /// Hidden because the log shows unit-converted Average, Minimum and Maximum columns
        /// instead; the interface members return these base-unit values.
        /// </summary>
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public double RawAverage => average;

        double IPeriodicTallyStatisticRecord.Average => RawAverage;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public double RawMinimum => minimum;

        double IPeriodicTallyStatisticRecord.Minimum => RawMinimum;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public double RawMaximum => maximum;

        double IPeriodicTallyStatisticRecord.Maximum => RawMaximum;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public UnitType UnitType => unitType;

        /// <summary>
        /// The match on column name ignores case. An unknown name gives null and a null name
        /// throws. The lookup goes through the record's log and owner, so the record must already
        /// be in a log. The value is read with no unit context.
        /// </summary>
        public object? GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException(nameof(columnName));
            }
            PeriodicTallyLogExpression? expression = log.GetOwner().GetFacilityModel().GetPeriodicTallyLogExpressions().Find(e => string.Compare(e.GetName(), columnName, true) == 0);
            if (expression == null)
            {
                return null;
            }
            return expressionValues.GetValue(expression, null, HasEndTime);
        }
        [Browsable(false)]
        public LogExpressionResultStore<PeriodicTallyLogExpression, PeriodicTallyLogExpressions> ExpressionValues => expressionValues;

        public object? GetExpressionValue(PeriodicTallyLogExpression logExpression, IUnitContext? unitDisplayOptions) => expressionValues.GetValue(logExpression, unitDisplayOptions, HasEndTime);

        public class EndTimeComparer : IComparer
        {
            public int Compare(object? x, object? y)
            {
                PeriodicTallyRecord? record = x as PeriodicTallyRecord;
                PeriodicTallyRecord? record2 = y as PeriodicTallyRecord;
                // Both arguments are cast without checks, so only records may be compared.
                return record!.EndTime.CompareTo(record2!.EndTime);
            }
        }

        private readonly string timePeriod;

        /// <summary>
        /// Not readonly because WithStartEndTime sets the time window on a clone.
        /// </summary>
        private DateTime startTime;

        private DateTime endTime;

        private readonly string objectType;

        private readonly string objectName;

        private readonly string dataSource;

        private readonly string category;

        private readonly string dataItem;

        private readonly int observations;

        private readonly double average;

        private readonly double minimum;

        private readonly double maximum;

        private readonly UnitType unitType;

        /// <summary>
        /// Set by PeriodicTallyLog.InsertItem; null until the record joins a log.
        /// </summary>
        private PeriodicTallyLog? log;

        /// <summary>
        /// Each record gets its own store; only a WithStartEndTime clone shares it.
        /// </summary>
        private readonly LogExpressionResultStore<PeriodicTallyLogExpression, PeriodicTallyLogExpressions> expressionValues = new LogExpressionResultStore<PeriodicTallyLogExpression, PeriodicTallyLogExpressions>();

        public PeriodicTallyRecord(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, int observations, double average, double minimum, double maximum, UnitType unitType, ConversionContext errCtx)
        {
            // Every text field passes through CsvEscaping.A with the shared context before it is
            // stored.
            this.timePeriod = CsvEscaping.A(timePeriod, errCtx);
            this.startTime = startTime;
            this.endTime = endTime;
            this.objectType = CsvEscaping.A(objectType, errCtx);
            this.objectName = CsvEscaping.A(objectName, errCtx);
            this.dataSource = CsvEscaping.A(dataSource, errCtx);
            this.category = CsvEscaping.A(category, errCtx);
            this.dataItem = CsvEscaping.A(dataItem, errCtx);
            this.observations = observations;
            this.average = average;
            this.minimum = minimum;
            this.maximum = maximum;
            this.unitType = unitType;
        }

        internal PeriodicTallyRecord(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, int observations, double average, double minimum, double maximum, UnitType unitType, PeriodicTallyLogExpressions logExpressions, ObjectRunSpace tokens, ConversionContext errCtx)
            : this(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, observations, average, minimum, maximum, unitType, errCtx)
        {
            // Evaluates the expressions once at creation, while the run space is live, so
            // their values can be saved later without it.
            expressionValues.Evaluate(LogExpressionEvaluationType.StartTimeValue, logExpressions, tokens, null, null, null, null);
        }

        internal void SetLog(PeriodicTallyLog collection)
        {
            log = collection;
        }

        public double GetDurationIn(IUnitContext? options)
        {
            // The duration is in hours, the value passed to ConvertFromBase; 90 minutes gives 1.5.
            // Without options the hours come back as they are.
            double totalHours = (endTime - startTime).TotalHours;
            if (options != null)
            {
                return UnitConverter.ConvertFromBase(UnitType.Time, options.GetUnitsFor(UnitType.Time), (IUnitFilterSource)options.UnitConversions, totalHours);
            }
            return totalHours;
        }

        internal void WriteTo(BinaryWriter writer, PeriodicTallyLogExpressions exportedExpressions)
        {
            // Same int 257 lead value as the log block, then the fields in a fixed order; the unit
            // type is stored as its int value, and last come the values of exportedExpressions
            // only.
            writer.Write(257);
            writer.Write(timePeriod);
            writer.Write(startTime.ToBinary());
            writer.Write(endTime.ToBinary());
            writer.Write(objectType);
            writer.Write(objectName);
            writer.Write(dataSource);
            writer.Write(category);
            writer.Write(dataItem);
            writer.Write(observations);
            writer.Write(average);
            writer.Write(minimum);
            writer.Write(maximum);
            writer.Write((int)unitType);
            expressionValues.WriteBinary(writer, exportedExpressions);
        }

        public PeriodicTallyRecord WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            // MemberwiseClone is shallow: the copy shares the expression value store and log with
            // the original, while the original's time window stays as it was.
            PeriodicTallyRecord record = (PeriodicTallyRecord)MemberwiseClone();
            record.startTime = newStartTime;
            record.endTime = newEndTime;
            return record;
        }
    }
}
