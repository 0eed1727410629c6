/*
 * Holds the periodic tally records of one experiment run as a bindable list and describes their
 * columns to data-bound views. The constructor subscribes to the facility model's periodic-tally
 * expression list and its statistics container. The handlers keep each record's stored expression
 * values in step with expression edits, insertions and removals, and raise property-descriptor
 * list changes so grids add, drop or refresh columns. GetItemProperties builds the column set: the
 * record's own properties, a duration column, unit-converted Average, Minimum and Maximum, a Units
 * column, then one column per expression. WriteTo and ReadFrom save and restore the run start
 * time, the expression names and the records in binary form.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using App.ResourceLocations;
using AddInRegistry;
using ValueProviders;
using Resources;
using Engine;
using Dorvetec.DorvetecEnums;
using App.Bindings;
using GalteZa;
using GalteZa.Extensions;
using Csv;

namespace Logs
{
    class PeriodicTallyLog : BindingList<PeriodicTallyRecord>, IPeriodicTallyStatisticLog, IDorvetecCollection<IPeriodicTallyStatisticRecord>, IEnumerable<IPeriodicTallyStatisticRecord>, IEnumerable, IExportableLog, IRuntimeLog<IPeriodicTallyStatisticRecord>, ITypedList
    {
        /// <summary>
        /// May be null (see the parameterless constructor); the methods that use it dereference it
        /// directly, so they need a log that was built with an owner.
        /// </summary>
        private readonly ExperimentRunner owner;

        /// <summary>
        /// Stays DateTime.MinValue until UpdateRunStartTime or ReadFrom sets it; records treat
        /// MinValue as "no start known" and report zero offsets.
        /// </summary>
        private DateTime runStartTime;

        /// <summary>
        /// Read once for the record type and reused by every GetItemProperties call.
        /// </summary>
        private static readonly PropertyDescriptorCollection itemProperties = TypeDescriptor.GetProperties(typeof(PeriodicTallyRecord));

        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public PeriodicTallyLog()
            : this(null, false)
        {
        }

        /// <summary>
        /// With a null owner no handlers are attached, and runStartTime keeps its default.
        /// disableEventHandling skips only the expression subscriptions; the replacement handler is
        /// still attached whenever an owner exists.
        /// </summary>
        public PeriodicTallyLog(ExperimentRunner? modelItem, bool disableEventHandling = false)
        {
            owner = modelItem;
            if (owner != null)
            {
                owner.AddReplacementRequested(new EventHandler(UpdateRunStartTime));
            }
            if (!disableEventHandling && owner != null && owner.GetFacilityModel() != null)
            {
                owner.GetFacilityModel().GetPeriodicTallyLogExpressions().ListChanged += OnLogExpressionsListChanged;
                owner.GetFacilityModel().PeriodicTallyStatistics.AddInsertedHandler(OnLogExpressionInserted);
                // The removal handler is attached through AddChangedHandler; it captures the
                // records' values before it deletes them.
                owner.GetFacilityModel().PeriodicTallyStatistics.AddChangedHandler(OnLogExpressionRemoved);
            }
        }

        public ExperimentRunner GetOwner()
        {
            return owner;
        }

        private void OnLogExpressionsListChanged(object? sender, ListChangedEventArgs e)
        {
            // Only in-place edits of an expression are handled here; additions and removals come
            // through the statistics container handlers.
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                // e.NewIndex is the position of the edited expression in the model's list, so the
                // lookup must use that same list.
                PeriodicTallyLogExpression expression = owner.GetFacilityModel().GetPeriodicTallyLogExpressions()[e.NewIndex];
                foreach (PeriodicTallyRecord item in this)
                {
                    // Drops cached values tied to the changed property in every record; the
                    // property name is null when the event carries no descriptor.
                    item.ExpressionValues.RemoveMatching(expression, e.PropertyDescriptor?.Name);
                }
                // PropertyDescriptorChanged tells bound views to rebuild that expression's column.
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<PeriodicTallyLogExpression, PeriodicTallyRecord>(expression, owner)));
            }
        }

        private void OnLogExpressionInserted(object? sender, LogExpressionContainer<PeriodicTallyLogExpression>.LogExpressionEventArgs args)
        {
            // args.SecondaryValue holds values saved when the expression was earlier removed; each
            // one is written back into its record before the column reappears.
            LogExpressionBase.RestoreRowValues(args.SecondaryValue, this, delegate (PeriodicTallyRecord item, object value)
            {
                item.ExpressionValues.SetResultFromObject(args.Item, value);
            });
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<PeriodicTallyLogExpression, PeriodicTallyRecord>(args.Item, owner)));
        }

        private void OnLogExpressionRemoved(object? sender, LogExpressionContainer<PeriodicTallyLogExpression>.LogExpressionEventArgs args)
        {
            // The values must be captured before the loop below deletes them. The Boolean in each
            // tuple records whether a record had a value at all, so records without one are not
            // restored with an empty value later.
            args.SecondaryValue = LogExpressionBase.CaptureRowValues(this, delegate (PeriodicTallyRecord item)
            {
                LogExpressionBase.IExpressionValue value;
                return item.ExpressionValues.TryGetResult(args.Item, out value) ? Tuple.Create(true, value) : Tuple.Create(false, value);
            }, args.SecondaryValue);
            // Every record loses its entry for the expression, whether or not a value was
            // captured.
            foreach (PeriodicTallyRecord item in this)
            {
                item.ExpressionValues.Remove(args.Item);
            }
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<PeriodicTallyLogExpression, PeriodicTallyRecord>(args.Item, owner)));
        }

        private void UpdateRunStartTime(object? sender, EventArgs e)
        {
            if (owner != null)
            {
                // Called when the owner raises its replacement request, so the offsets follow the
                // current settings' start time.
                runStartTime = owner.GetSettings().StartTime;
            }
        }

        internal DateTime GetRunStartTime()
        {
            return runStartTime;
        }

        protected override void InsertItem(int index, PeriodicTallyRecord item)
        {
            // The log is attached before insertion, so a record is never in the list without a way
            // to reach the run start time and owner. BindingList.Add also goes through InsertItem,
            // so records added by ReadFrom get the log too.
            item.SetLog(this);
            base.InsertItem(index, item);
        }

        internal void RefreshBindings()
        {
            // ResetBindings raises a Reset list change, making bound views reload every row and
            // column.
            ResetBindings();
        }

        IPeriodicTallyStatisticRecord IDorvetecCollection<IPeriodicTallyStatisticRecord>.this[int index]
            => Items[index];

        IEnumerator<IPeriodicTallyStatisticRecord> IEnumerable<IPeriodicTallyStatisticRecord>.GetEnumerator() => Items.GetEnumerator();

        /// <summary>
        /// Yields the model's periodic tally log bindings only when the export settings check
        /// returns true; otherwise null.
        /// </summary>
        public IDataExportBindings? ExportBindings => ExportSettings.A(owner.aZ()).Bk() ? owner.GetFacilityModel().GetPeriodicTallyStatisticLog() : null;

        public IDataExportResult ExportForInteractive() => owner.GetFacilityModel().GetPeriodicTallyStatisticLog().A(TableExportReason.ExportForInteractive, null, null);

        public IDataExportResult ExportForPlan() => owner.GetFacilityModel().GetPeriodicTallyStatisticLog().A(TableExportReason.ExportForPlan, null, null);

        public ILogExpressions RuntimeLogExpressions => owner.GetFacilityModel().GetPeriodicTallyLogExpressions();

        public void WriteTo(BinaryWriter writer, PeriodicTallyLogExpressions exportedExpressions)
        {
            // Layout: int 257, run start as a ToBinary long, an Int16 count of exported
            // expressions, each name, an int record count, then each record's own block. A reader
            // must take the fields in exactly this order.
            writer.Write(257);
            writer.Write(runStartTime.ToBinary());
            // Convert.ToInt16 throws OverflowException above 32767 expressions.
            writer.Write(Convert.ToInt16(exportedExpressions.Count));
            foreach (PeriodicTallyLogExpression exportedExpression in exportedExpressions)
            {
                writer.Write(exportedExpression.GetName());
            }
            writer.Write(this.Count);
            foreach (PeriodicTallyRecord item in Items)
            {
                item.WriteTo(writer, exportedExpressions);
            }
        }

        /// <summary>
        /// Restores a log written by WriteTo. All records share one ConversionContext. Stored
        /// expression values attach only to expressions in exportedExpressions that the name
        /// comparer matches. With createMissingExpressions an unmatched name becomes a new
        /// parentless expression with the stored data format, added to that set. Otherwise the
        /// value is dropped, and every value is dropped when exportedExpressions is null.
        /// </summary>
        internal void ReadFrom(BinaryReader reader, IUnitContext? unitDisplayOptions, PeriodicTallyLogExpressions? exportedExpressions, bool createMissingExpressions = false)
        {
            ConversionContext errCtx = new ConversionContext();
            IEnumerable<PeriodicTallyRecord> enumerable = BinaryLogIO.A(reader, delegate (DateTime startTime)
            {
                runStartTime = startTime;
            }, new BinaryLogIO.TallyRecordSource<PeriodicTallyRecord>(delegate (string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, int observations, double average, double minimum, double maximum, UnitType unitType)
            {
                // Uses the non-evaluating constructor: values come from the stream, not from a run
                // space.
                return new PeriodicTallyRecord(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, observations, average, minimum, maximum, unitType, errCtx);
            }), new BinaryLogIO.RecordBuffer<PeriodicTallyRecord>(delegate (PeriodicTallyRecord record, string expressionName, ExpressionDataFormat dataFormat, double doubleValue, long longValue, string stringValue)
            {
                if (exportedExpressions != null)
                {
                    PeriodicTallyLogExpression? expression = exportedExpressions.Find(delegate (PeriodicTallyLogExpression e)
                    {
                        return NameComparer.a(e.GetName(), expressionName);
                    });
                    if (expression == null && createMissingExpressions)
                    {
                        expression = new PeriodicTallyLogExpression(null);
                        expression.SetName(expressionName);
                        expression.DataFormat = dataFormat;
                        exportedExpressions.Add(expression);
                    }
                    if (expression != null)
                    {
                        LogExpressionBase.IExpressionValue value = LogExpressionBase.CreateValue(dataFormat, doubleValue, longValue, stringValue);
                        record.ExpressionValues.SetResult(expression, value);
                    }
                }
            }), null, null);
            foreach (PeriodicTallyRecord item in enumerable)
            {
                // Add goes through InsertItem, so each loaded record is linked to this log.
                Add(item);
            }
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[]? listAccessors)
        {
            // A Color-typed property at the end of the accessor path has no sub-columns, so none
            // are offered.
            if (listAccessors != null && listAccessors.Length != 0
                                      && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color)))
            {
                return PropertyDescriptorCollection.Empty;
            }
            List<PropertyDescriptor> list = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor descriptor in itemProperties)
            {
                list.Add(descriptor);
            }
            // FindIndex gives -1 when the end-time column is absent, so the duration column then
            // goes to position 0. If End Time sits at index 3, the duration column lands at index
            // 4, just after it.
            int num = list.FindIndex((PropertyDescriptor pd) => pd.Name == PropertyNameResolver<PeriodicTallyRecord>.A<DateTime?>(r => r.DisplayableEndTime));
            // The owner serves as the unit context for display conversions.
            list.Insert(num + 1, new RecordItemDescriptor(owner));
            list.Add(new UnitConvertedDescriptor(owner, "Average", (PeriodicTallyRecord i) => i.UnitType, (PeriodicTallyRecord i) => i.RawAverage));
            list.Add(new UnitConvertedDescriptor(owner, "Minimum", (PeriodicTallyRecord i) => i.UnitType, (PeriodicTallyRecord i) => i.RawMinimum));
            list.Add(new UnitConvertedDescriptor(owner, "Maximum", (PeriodicTallyRecord i) => i.UnitType, (PeriodicTallyRecord i) => i.RawMaximum));
            list.Add(new UnitsDescriptor(owner));
            // Expression columns follow every fixed column, in the model's list order.
            if (owner != null)
            {
                foreach (PeriodicTallyLogExpression expression in owner.GetFacilityModel().GetPeriodicTallyLogExpressions())
                {
                    list.Add(new ExpressionPropertyDescriptor<PeriodicTallyLogExpression, PeriodicTallyRecord>(expression, owner));
                }
            }
            return new PropertyDescriptorCollection(list.ToArray());
        }

        public string? GetListName(PropertyDescriptor[]? listAccessors)
        {
            return null;
        }

        /// <summary>
        /// Duration column, shown in the unit context's time unit.
        /// </summary>
        private class RecordItemDescriptor : DurationDescriptorBase
        {
            public override Type ComponentType => typeof(PeriodicTallyRecord);

            public override object? GetValue(object? component)
            {
                PeriodicTallyRecord? record = component as PeriodicTallyRecord;
                // Open-ended records (end time DateTime.MaxValue) show an empty duration rather
                // than a huge one.
                if (record != null && record.HasEndTime)
                {
                    return record.GetDurationIn(unitContext);
                }
                return null;
            }

            public RecordItemDescriptor(IUnitContext? unitDisplayOptions)
                : base(unitDisplayOptions)
            {
            }
        }

        /// <summary>
        /// Read-only column for a record value stored in base units and shown in the display unit
        /// chosen for the record's unit type; SetValue and ResetValue ignore writes.
        /// </summary>
        private class UnitConvertedDescriptor : TypedDescriptorBase<PeriodicTallyRecord, double>
        {
            private readonly IUnitContext? unitDisplayOptions;

            private readonly Func<PeriodicTallyRecord, UnitType>? getUnitType;

            private readonly Func<PeriodicTallyRecord, double>? getValue;

            public override string DisplayName => CsvEscaping.A(base.Name);

            public UnitConvertedDescriptor(IUnitContext? unitDisplayOptions, string name, Func<PeriodicTallyRecord, UnitType>? getUnitType, Func<PeriodicTallyRecord, double>? getDuration)
                : base(name, null)
            {
                this.unitDisplayOptions = unitDisplayOptions;
                this.getUnitType = getUnitType;
                getValue = getDuration;
            }

            public override object? GetValue(object? component)
            {
                PeriodicTallyRecord? record = component as PeriodicTallyRecord;
                if (record != null)
                {
                    // The unit type is read per record, so rows of one column can convert under
                    // different unit types.
                    UnitType unitType = getUnitType!(record);
                    return UnitConverter.ConvertFromBase(unitType, unitDisplayOptions!.GetUnitsFor(unitType), (IUnitFilterSource)unitDisplayOptions.UnitConversions, getValue!(record));
                }
                return null;
            }

            public override void SetValue(object? component, object? value)
            {
            }

            public override void ResetValue(object? component)
            {
            }
        }

        /// <summary>
        /// Read-only column giving the unit label for each record's unit type under the current
        /// display choices.
        /// </summary>
        private class UnitsDescriptor : TypedDescriptorBase<PeriodicTallyRecord, string>
        {
            private readonly IUnitContext? unitDisplayOptions;

            public UnitsDescriptor(IUnitContext? unitDisplayOptions)
                : base("Units", null)
            {
                this.unitDisplayOptions = unitDisplayOptions;
            }

            public override object? GetValue(object? component)
            {
                PeriodicTallyRecord? record = component as PeriodicTallyRecord;
                if (record != null)
                {
                    return UnitConverter.A(record.UnitType, unitDisplayOptions!.GetUnitsFor(record.UnitType));
                }
                return null;
            }

            public override void SetValue(object? component, object? value)
            {
            }

            public override void ResetValue(object? component)
            {
            }
        }
    }
}
