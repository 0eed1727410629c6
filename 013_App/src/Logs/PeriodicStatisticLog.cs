/*
 * Keeps the rows of the periodic output statistic log as a bindable list and describes its columns
 * to data-bound views. Rows enter through Add, either from a loader during a run or from Load, and
 * InsertItem makes the log each row's owner so rows can reach the run context and the period start
 * time. While a run context with a facility model is present, the log listens to the model's
 * expressions. Added expressions restore saved row values, removed ones have their values captured
 * and dropped, and changed ones have cached results cleared. Each case then raises a ListChanged
 * event that names the affected column. Save and Load write and read the rows in binary form.
 */
namespace Logs {
    using App.Experimentation;
    using App.Facility;
    using App.Bindings;
    using App.Expressions2;
    using App.Expressions3;
    using App.ResourceLocations;
    using Engine;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using GalteZa;
    using GalteZa.Extensions;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using Resources;
    using Csv;
    using AddInRegistry;
    using ValueProviders;

    internal class PeriodicStatisticLog : BindingList<PeriodicStatisticRecord>, IPeriodicOutputStatisticLog, IDorvetecCollection<IPeriodicOutputStatisticRecord>, IEnumerable<IPeriodicOutputStatisticRecord>, IEnumerable, IExportableLog, IRuntimeLog<IPeriodicOutputStatisticRecord>, ITypedList {
        /// <summary>
        /// May be null when the parameterless constructor is used. ExportBindings, the export
        /// methods and RuntimeLogExpressions use it directly, so they need a log built with a run
        /// context.
        /// </summary>
        private readonly ExperimentRunner runContext;
        /// <summary>
        /// Reference time for the rows' StartTimeOffset and EndTimeOffset. It stays
        /// DateTime.MinValue until OnRunContextChanged or Load sets it, and rows treat that value
        /// as unset and report offsets of 0.
        /// </summary>
        private DateTime periodStartTime;
        /// <summary>
        /// Reflected once for the type and reused by every GetItemProperties call.
        /// </summary>
        private static readonly PropertyDescriptorCollection RecordProperties = TypeDescriptor.GetProperties(typeof(PeriodicStatisticRecord));

        /// <summary>
        /// With a null run context no handlers are attached, and GetItemProperties lists no
        /// expression columns.
        /// </summary>
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public PeriodicStatisticLog()
          : this((ExperimentRunner)null) {
        }

        /// <summary>
        /// The replacement hook is attached whenever a run context exists, even when suppressEvents
        /// is set. suppressEvents only skips the three subscriptions to the model's expression list
        /// and container, so such a log does not update its columns when expressions change.
        /// </summary>
        public PeriodicStatisticLog(ExperimentRunner runContext, bool suppressEvents = false) {
            this.runContext = runContext;
            if (this.runContext != null) {
                this.runContext.AddReplacementRequested(new EventHandler(this.OnRunContextChanged));
            }

            if (!suppressEvents && this.runContext != null && this.runContext.GetFacilityModel() != null) {
                this.runContext.GetFacilityModel().GetPeriodicOutputStatisticLogExpressions().ListChanged += new ListChangedEventHandler(this.OnExpressionListChanged);
                this.runContext.GetFacilityModel().PeriodicOutputStatistics.AddInsertedHandler(this.OnExpressionAdded);
                this.runContext.GetFacilityModel().PeriodicOutputStatistics.AddChangedHandler(this.OnExpressionRemoved);
            }
        }

        public ExperimentRunner GetRunContext() {
            return this.runContext;
        }

        /// <summary>
        /// Reacts only to ItemChanged; additions and removals arrive through OnExpressionAdded and
        /// OnExpressionRemoved instead. RemoveMatching gets the changed property's name, or null
        /// when the event names no property.
        /// </summary>
        private void OnExpressionListChanged(object sender, ListChangedEventArgs e) {
            if (e.ListChangedType == ListChangedType.ItemChanged) {
                // NewIndex is used to find the changed expression. Its cached results are cleared
                // on every record, and the grid is then told the column changed.
                PeriodicOutputStatisticLogExpression expression = this.runContext.GetFacilityModel().GetPeriodicOutputStatisticLogExpressions()[e.NewIndex];
                foreach (PeriodicStatisticRecord record in this) {
                    record.ExpressionValues.RemoveMatching(expression, (e.PropertyDescriptor != null) ? e.PropertyDescriptor.Name : null);
                }
                // PropertyDescriptorChanged tells bound views that this expression's column has
                // changed, so they refresh it.
                this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<PeriodicOutputStatisticLogExpression, PeriodicStatisticRecord>(expression, this.runContext)));
            }
        }

        private void OnExpressionAdded(object sender, LogExpressionContainer<PeriodicOutputStatisticLogExpression>.LogExpressionEventArgs e) {
            // Values captured when the expression was removed arrive in e.SecondaryValue. They are
            // written back row by row before the column is announced, so the new column shows them
            // at once.
            LogExpressionBase.RestoreRowValues<PeriodicStatisticRecord>(e.SecondaryValue, this, (PeriodicStatisticRecord record, object value) => record.ExpressionValues.SetResultFromObject(e.Item, value));
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<PeriodicOutputStatisticLogExpression, PeriodicStatisticRecord>(e.Item, this.runContext)));
        }

        private void OnExpressionRemoved(object sender, LogExpressionContainer<PeriodicOutputStatisticLogExpression>.LogExpressionEventArgs e) {
            // Captures each row's result before the loop below deletes it, and stores the snapshot
            // back in e.SecondaryValue so a later insertion can restore it. Rows with no result
            // are marked with a false flag. The previous SecondaryValue is passed in as well.
            e.SecondaryValue = LogExpressionBase.CaptureRowValues<PeriodicStatisticRecord>(this, (Func<PeriodicStatisticRecord, Tuple<bool, LogExpressionBase.IExpressionValue>>)delegate (PeriodicStatisticRecord record) {
                LogExpressionBase.IExpressionValue value = null;
                return (!record.ExpressionValues.TryGetResult(e.Item, out value)) ? Tuple.Create<bool, LogExpressionBase.IExpressionValue>(false, value) : Tuple.Create<bool, LogExpressionBase.IExpressionValue>(true, value);
            }, e.SecondaryValue);
            foreach (PeriodicStatisticRecord item in this) {
                item.ExpressionValues.Remove(e.Item);
            }

            // Announced only after the values are removed, so views drop the column.
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<PeriodicOutputStatisticLogExpression, PeriodicStatisticRecord>(e.Item, this.runContext)));
        }

        /// <summary>
        /// Runs when the run context asks for replacement and copies the settings' StartTime into
        /// periodStartTime, the base of every row offset.
        /// </summary>
        private void OnRunContextChanged(object sender, EventArgs e) {
            if (this.runContext != null) {
                this.periodStartTime = this.runContext.GetSettings().StartTime;
            }
        }

        internal DateTime GetPeriodStartTime() {
            return this.periodStartTime;
        }

        /// <summary>
        /// BindingList.Add also calls InsertItem, so every row added by Load or a loader gets this
        /// log as its owner. Setting the owner before base.InsertItem means ListChanged listeners
        /// already see a row that can compute offsets and look up expressions.
        /// </summary>
        protected override void InsertItem(int index, PeriodicStatisticRecord item) {
            item.SetOwner(this);
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Raises a Reset ListChanged so bound views reload all rows and columns.
        /// </summary>
        internal void RefreshBindings() {
            this.ResetBindings();
        }

        IPeriodicOutputStatisticRecord IDorvetecCollection<IPeriodicOutputStatisticRecord>.this[int index] {
            get { return this.Items[index]; }
        }

        IEnumerator<IPeriodicOutputStatisticRecord> IEnumerable<IPeriodicOutputStatisticRecord>.GetEnumerator() {
            return this.Items.GetEnumerator();
        }

        /// <summary>
        /// Returns the model's periodic output statistic log as bindings only when
        /// ExportSettings.A(...).Bk() holds for the run context; otherwise it returns null.
        /// </summary>
        public IDataExportBindings ExportBindings {
            get { return ExportSettings.A(this.runContext.aZ()).Bk() ? this.runContext.GetFacilityModel().GetPeriodicOutputStatisticLog() : (IDataExportBindings)null; }
        }

        /// <summary>
        /// The interactive export and the plan export differ only in the TableExportReason they
        /// pass to the model's log.
        /// </summary>
        public IDataExportResult ExportForInteractive() {
            return this.runContext.GetFacilityModel().GetPeriodicOutputStatisticLog().A(TableExportReason.InteractiveRun, null, null);
        }

        public IDataExportResult ExportForPlan() {
            return this.runContext.GetFacilityModel().GetPeriodicOutputStatisticLog().A(TableExportReason.WideInteractivePlan, null, null);
        }

        public ILogExpressions RuntimeLogExpressions {
            get { return this.runContext.GetFacilityModel().GetPeriodicOutputStatisticLogExpressions(); }
        }

        /// <summary>
        /// Writes, in order: the constant 257, periodStartTime as DateTime.ToBinary, the expression
        /// count as Int16, each expression name, the row count as Int32, and then each row through
        /// PeriodicStatisticRecord.Save with the same collection. Convert.ToInt16 throws
        /// OverflowException if there are more than 32767 expressions.
        /// </summary>
        public void Save(BinaryWriter writer, PeriodicOutputStatisticLogExpressionCollection expressions) {
            writer.Write(257);
            writer.Write(this.periodStartTime.ToBinary());
            writer.Write(Convert.ToInt16(expressions.Count));
            foreach (PeriodicOutputStatisticLogExpression expression in expressions) {
                writer.Write(expression.GetName());
            }

            writer.Write(this.Count);
            foreach (PeriodicStatisticRecord record in this.Items) {
                record.Save(writer, expressions);
            }
        }

        /// <summary>
        /// Reads rows through BinaryLogIO.A using three callbacks. One receives the saved period
        /// start time, one builds a row without evaluating expressions, and one applies each stored
        /// expression value to its row. A single ConversionContext is shared by every row built
        /// here.
        /// </summary>
        internal void Load(BinaryReader reader, IUnitContext unitContext, PeriodicOutputStatisticLogExpressionCollection expressions, bool createMissing = false) {
            ConversionContext context = new ConversionContext();
            foreach (PeriodicStatisticRecord loaded in BinaryLogIO.A<PeriodicStatisticRecord>(reader, (Action<DateTime>)delegate (DateTime startTime) {
                this.periodStartTime = startTime;
            }, (BinaryLogIO.PeriodicRecordReadHandler<PeriodicStatisticRecord>)delegate (string timePeriod, DateTime start, DateTime end, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, UnitType units) {
                return new PeriodicStatisticRecord(timePeriod, start, end, objectType, objectName, dataSource, category, dataItem, startValue, endValue, units, context);
            }, (BinaryLogIO.RecordBuffer<PeriodicStatisticRecord>)delegate (PeriodicStatisticRecord target, string name, ExpressionDataFormat dataFormat, double numericValue, long integerValue, string textValue) {
                // With no collection, every stored expression value is dropped and the rows keep
                // empty results.
                if (expressions == null) {
                    return;
                }

                PeriodicOutputStatisticLogExpression expression = expressions.Find((Predicate<PeriodicOutputStatisticLogExpression>)delegate (PeriodicOutputStatisticLogExpression candidate) {
                    return NameComparer.a(candidate.GetName(), name);
                });

                // Only when createMissing is set does an unknown name become a new expression with
                // no model, taking the stored name and data format. Adding it to the collection
                // lets later values with the same name find it, so no duplicate is created.
                // Without createMissing, values for unknown names are skipped.
                if (expression == null & createMissing) {
                    expression = new PeriodicOutputStatisticLogExpression(null);
                    expression.SetName(name);
                    expression.DataFormat = dataFormat;
                    expressions.Add(expression);
                }

                if (expression != null) {
                    LogExpressionBase.IExpressionValue value = LogExpressionBase.CreateValue(dataFormat, numericValue, integerValue, textValue);
                    target.ExpressionValues.SetResult(expression, value);
                }
            }, (BinaryLogIO.RecordWriter<PeriodicStatisticRecord>)null, null)) {
                // Add goes through InsertItem, so each loaded row gets this log as its owner.
                this.Add(loaded);
            }
        }

        /// <summary>
        /// Columns come in this order: the record's reflected properties, a duration column
        /// inserted just after End Time, the converted start, end and change values, the units
        /// text, and then one column per model expression when a run context exists.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
            // A last accessor of type Color asks for the child properties of a color value; none
            // are offered.
            if (listAccessors != null && listAccessors.Length != 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color))) {
                return PropertyDescriptorCollection.Empty;
            }

            List<PropertyDescriptor> properties = new();
            foreach (PropertyDescriptor property in PeriodicStatisticLog.RecordProperties) {
                properties.Add(property);
            }

            // If DisplayableEndTime were not found, FindIndex would return -1 and the duration
            // column would be inserted at position 0.
            int endTimeIndex = properties.FindIndex((PropertyDescriptor d) => d.Name == PropertyNameResolver<PeriodicStatisticRecord>.A<DateTime?>((o => o.DisplayableEndTime)));
            // The run context is passed as the descriptor's IUnitContext, as it is for the
            // descriptors below.
            properties.Insert(endTimeIndex + 1, (PropertyDescriptor)new PeriodicStatisticLog.PeriodicRecordDescriptor(this.runContext));
            properties.Add((PropertyDescriptor)new PeriodicStatisticLog.UnitConvertedValueDescriptor(this.runContext, "StartValue", (PeriodicStatisticRecord record) => record.Units, (PeriodicStatisticRecord record) => record.StartQuantity));
            properties.Add((PropertyDescriptor)new PeriodicStatisticLog.UnitConvertedValueDescriptor(this.runContext, "EndValue", (PeriodicStatisticRecord record) => record.Units, (PeriodicStatisticRecord record) => record.EndQuantity));
            properties.Add((PropertyDescriptor)new PeriodicStatisticLog.UnitConvertedValueDescriptor(this.runContext, "ValueChange", (PeriodicStatisticRecord record) => record.Units, (PeriodicStatisticRecord record) => record.ValueChange));
            properties.Add((PropertyDescriptor)new UnitsDescriptor(this.runContext));
            // Without a run context, no expression columns are listed.
            if (this.runContext != null) {
                foreach (PeriodicOutputStatisticLogExpression expression in this.runContext.GetFacilityModel().GetPeriodicOutputStatisticLogExpressions()) {
                    properties.Add((PropertyDescriptor)new ExpressionPropertyDescriptor<PeriodicOutputStatisticLogExpression, PeriodicStatisticRecord>(expression, this.runContext));
                }
            }

            return new PropertyDescriptorCollection(properties.ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors) {
            return null;
        }

        /// <summary>
        /// Duration column: the hours between start and end, converted to the context's time unit.
        /// It gives null for an open row (end time DateTime.MaxValue), whose span would otherwise
        /// be huge.
        /// </summary>
        private class PeriodicRecordDescriptor : DurationDescriptorBase {
            public PeriodicRecordDescriptor(IUnitContext unitContext)
              : base(unitContext) {
            }

            public override Type ComponentType {
                get { return typeof(PeriodicStatisticRecord); }
            }

            public override object GetValue(object component) {
                PeriodicStatisticRecord record = component as PeriodicStatisticRecord;
                return (record != null && record.HasEndTime) ? record.GetDuration(base.unitContext) : (object)null;
            }
        }

        /// <summary>
        /// Read-only numeric column. The value getter's base-unit number is converted from the
        /// record's unit type to the unit the context chooses for that type. SetValue and
        /// ResetValue do nothing.
        /// </summary>
        private class UnitConvertedValueDescriptor : TypedDescriptorBase<PeriodicStatisticRecord, double> {
            private readonly IUnitContext unitContext;
            private readonly Func<PeriodicStatisticRecord, UnitType> unitGetter;
            private readonly Func<PeriodicStatisticRecord, double> valueGetter;

            public UnitConvertedValueDescriptor(IUnitContext unitContext, string name, Func<PeriodicStatisticRecord, UnitType> unitGetter, Func<PeriodicStatisticRecord, double> valueGetter)
              : base(name, null) {
                this.unitContext = unitContext;
                this.unitGetter = unitGetter;
                this.valueGetter = valueGetter;
            }

            public override object GetValue(object component) {
                PeriodicStatisticRecord record = component as PeriodicStatisticRecord;
                return (record == null) ? (object)null : ((object)UnitConverter.ConvertFromBase(this.unitGetter(record), this.unitContext.GetUnitsFor(this.unitGetter(record)), (IUnitFilterSource)this.unitContext.UnitConversions, this.valueGetter(record)));
            }

            public override void SetValue(object component, object value) {
            }

            public override string DisplayName {
                // The header text is Name passed through CsvEscaping.A.
                get { return CsvEscaping.A(base.Name); }
            }

            public override void ResetValue(object component) {
            }
        }

        /// <summary>
        /// Read-only text column built by UnitConverter.A from the record's unit type and the unit
        /// the context picks for it.
        /// </summary>
        private class UnitsDescriptor : TypedDescriptorBase<PeriodicStatisticRecord, string> {
            private readonly IUnitContext unitContext;

            public UnitsDescriptor(IUnitContext unitContext)
              : base("Units", null) {
                this.unitContext = unitContext;
            }

            public override object GetValue(object component) {
                PeriodicStatisticRecord record = component as PeriodicStatisticRecord;
                return (record == null) ? (object)null : ((object)UnitConverter.A(record.Units, this.unitContext.GetUnitsFor(record.Units)));
            }

            public override void SetValue(object component, object value) {
            }

            public override void ResetValue(object component) {
            }
        }
    }
}
