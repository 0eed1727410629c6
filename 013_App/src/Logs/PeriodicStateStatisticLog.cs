/*
 * Holds periodic state statistic records as a bindable list, and through ITypedList it supplies
 * its own column set. With a runner, it refreshes its start time whenever a runner replacement is
 * requested. Unless subscriptions are skipped, it also follows the model's log expressions: it
 * updates each record's stored results and raises property-descriptor list changes so that bound
 * views add, drop or refresh that expression's column. Save and Load move the log through a binary
 * stream of start time, expression names and records. GetItemProperties builds the column list
 * from the record's properties, computed duration and unit-converted value columns, and one column
 * per expression.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using AddInRegistry;
using App.Bindings;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using App.ResourceLocations;
using Csv;
using Engine;
using Resources;
using GalteZa;
using GalteZa.Extensions;
using ValueProviders;

namespace Logs
{
    internal class PeriodicStateStatisticLog : BindingList<PeriodicStateStatisticRecord>, IPeriodicStateStatisticLog, IRuntimeLog<IPeriodicStateStatisticRecord>, ITypedList
    {
        /// <summary>
        /// Record properties are read through TypeDescriptor once, and every log instance shares
        /// them.
        /// </summary>
        private static readonly PropertyDescriptorCollection _recordProperties = TypeDescriptor.GetProperties(typeof (PeriodicStateStatisticRecord));
        private readonly ExperimentRunner _runner;
        /// <summary>
        /// This stays DateTime.MinValue until UpdateStartTime or Load sets it. Records read
        /// MinValue as "no start" and report offsets of 0.
        /// </summary>
        private DateTime _startTime;
        
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public PeriodicStateStatisticLog() : this(null, false)
        {
        }
        public PeriodicStateStatisticLog(ExperimentRunner runner, bool skipSubscriptions = false)
        {
            _runner = runner;
            // With a null runner there is no replacement handler, so the start time changes only
            // through Load.
            _runner?.AddReplacementRequested(new EventHandler(UpdateStartTime));
            // The model must exist when the log is constructed. A model attached later is never
            // subscribed to.
            if (!skipSubscriptions && _runner != null && _runner.GetFacilityModel() != null)
            {
                _runner.GetFacilityModel().GetPeriodicStateLogExpressions().ListChanged += OnLogExpressionsListChanged;
                // The model's inserted and changed notifications go to the handlers that restore
                // and capture per-row expression values.
                _runner.GetFacilityModel().PeriodicStateStatistics.AddInsertedHandler(OnLogExpressionInserted);
                _runner.GetFacilityModel().PeriodicStateStatistics.AddChangedHandler(OnLogExpressionRemoved);
            }
        }
        
        public ExperimentRunner GetLog()
        {
            return _runner;
        }
        
        private void OnLogExpressionsListChanged(object sender, ListChangedEventArgs e)
        {
            // Only in-place edits are handled here. Additions and removals arrive through the
            // model handlers subscribed in the constructor.
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                // The changed expression is looked up by the event's NewIndex in the work set.
                PeriodicStateLogExpression expression = _runner.GetFacilityModel().GetPeriodicStateLogExpressions()[e.NewIndex];
                foreach (PeriodicStateStatisticRecord record in this)
                {
                    // The name of the changed property is passed along, or null when the event
                    // names no property, so RemoveMatching can act on just that part of the stored
                    // results.
                    record.LogExpressions.RemoveMatching(expression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }
                // PropertyDescriptorChanged makes bound views rebuild the column for this
                // expression.
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<PeriodicStateLogExpression, PeriodicStateStatisticRecord>(expression, _runner)));
            }
        }
        
        private void OnLogExpressionInserted(object sender, LogExpressionContainer<PeriodicStateLogExpression>.LogExpressionEventArgs e)
        {
            // e.SecondaryValue carries per-row values. RestoreRowValues hands each value to its
            // record, and the record stores it as the result for e.Item.
            LogExpressionBase.RestoreRowValues<PeriodicStateStatisticRecord>(e.SecondaryValue, this, (record, value) => record.LogExpressions.SetResultFromObject(e.Item, value));
            // Bound views receive a new column descriptor for the inserted expression.
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<PeriodicStateLogExpression, PeriodicStateStatisticRecord>(e.Item, _runner)));
        }
        
        private void OnLogExpressionRemoved(object sender, LogExpressionContainer<PeriodicStateLogExpression>.LogExpressionEventArgs e)
        {
            // Values are captured before the removal loop below. After that loop, the records no
            // longer hold results for e.Item. Each row gives whether it had a result and what that
            // result was, and the previous SecondaryValue is passed in.
            e.SecondaryValue = LogExpressionBase.CaptureRowValues<PeriodicStateStatisticRecord>(this, record =>
            {
                LogExpressionBase.IExpressionValue value;
                bool found = record.LogExpressions.TryGetResult(e.Item, out value);
                return Tuple.Create(found, value);
            }, e.SecondaryValue);
            foreach (PeriodicStateStatisticRecord record in this)
            {
                // Each record drops its result for the removed expression.
                record.LogExpressions.Remove(e.Item);
            }
            // PropertyDescriptorDeleted tells bound views to drop the expression's column.
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<PeriodicStateLogExpression, PeriodicStateStatisticRecord>(e.Item, _runner)));
        }
        
        private void UpdateStartTime(object sender, EventArgs e)
        {
            if (_runner != null)
            {
                // A replacement request copies the runner's configured start time. Record offsets
                // are then measured from that time.
                _startTime = _runner.GetSettings().StartTime;
            }
        }
        
        internal DateTime GetStartTime()
        {
            return _startTime;
        }
        
        protected override void InsertItem(int index, PeriodicStateStatisticRecord item)
        {
            // The owner is set before the record enters the list. BindingList's Add also goes
            // through InsertItem, so every added record can reach this log for offsets and
            // expression lookup.
            item.SetOwner(this);
            base.InsertItem(index, item);
        }
        
        internal void RefreshBindings()
        {
            // ResetBindings raises a Reset list change, so bound views re-read every row.
            ResetBindings();
        }
        IPeriodicStateStatisticRecord IDorvetecCollection<IPeriodicStateStatisticRecord>.this[int index] => this[index];
        /// <summary>
        /// The typed enumerator walks the underlying Items list.
        /// </summary>
        IEnumerator<IPeriodicStateStatisticRecord> IEnumerable<IPeriodicStateStatisticRecord>.GetEnumerator() => Items.GetEnumerator();
        public IDataExportBindings ExportBindings
        {
            get
            {
                // The model's log object is returned only when the check on the export settings
                // for _runner.aZ() passes. Otherwise there are no export bindings.
                if (ExportSettings.A(_runner.aZ()).Bk())
                {
                    return _runner.GetFacilityModel().GetPeriodicStateStatisticLog();
                }
                return null;
            }
        }
        
        public IDataExportResult ExportForInteractive()
        {
            // Both export methods call the same export on the model's log, and only the
            // TableExportReason differs.
            return _runner.GetFacilityModel().GetPeriodicStateStatisticLog().A(TableExportReason.InteractiveViewer, null, null);
        }
        
        public IDataExportResult ExportForPlan()
        {
            return _runner.GetFacilityModel().GetPeriodicStateStatisticLog().A(TableExportReason.PlanServerLogs, null, null);
        }
        
        public ILogExpressions RuntimeLogExpressions
        {
            get { return _runner.GetFacilityModel().GetPeriodicStateLogExpressions(); }
        }
        
        public void Save(BinaryWriter writer, PeriodicStateLogExpressions expressions)
        {
            // The value 257 is written as a four-byte int. Each record's WriteTo also begins with
            // it.
            writer.Write(257);
            // ToBinary keeps the DateTime Kind along with the ticks.
            writer.Write(_startTime.ToBinary());
            // The expression count is stored as a 16-bit value. Convert.ToInt16 throws
            // OverflowException for more than 32767 expressions.
            writer.Write(Convert.ToInt16(expressions.Count));
            foreach (PeriodicStateLogExpression expression in expressions)
            {
                // Names are written in collection order as length-prefixed strings. WriteTo is
                // given the same collection, so record values line up with these names.
                writer.Write(expression.GetName());
            }
            // The record count follows the names, and then each record in list order.
            writer.Write((int)Count);
            foreach (PeriodicStateStatisticRecord record in Items)
            {
                record.WriteTo(writer, expressions);
            }
        }
        
        internal void Load(BinaryReader reader, IUnitContext units, PeriodicStateLogExpressions expressions, bool createMissing = false)
        {
            // Every record built during this load shares one ConversionContext for its text
            // escaping.
            ConversionContext context = new ConversionContext();
            // BinaryLogIO.A reads the stream and takes callbacks. One sets _startTime. One builds
            // each record with the constructor that evaluates no expressions. One handles each
            // stored expression column for a record.
            foreach (PeriodicStateStatisticRecord record in BinaryLogIO.A<PeriodicStateStatisticRecord>(reader, startTime => _startTime = startTime, (timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, startValue, endValue, average, minimum, maximum, unitType) => new PeriodicStateStatisticRecord(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, startValue, endValue, average, minimum, maximum, unitType, context), (target, columnName, dataFormat, value, count, text) =>
                                                                                                             {
                                                                                                                 // When no expression collection is given, stored
                                                                                                                 // expression values are read and discarded.
                                                                                                                 if (expressions != null)
                                                                                                                 {
                                                                                                                     PeriodicStateLogExpression expression = expressions.Find(candidate => NameComparer.a(candidate.GetName(), columnName));
                                                                                                                     // A new expression is created only when no name
                                                                                                                     // matches and createMissing is set. For example, a
                                                                                                                     // column "Cost" with no match gets a new expression
                                                                                                                     // named "Cost" with the stored data format. Later
                                                                                                                     // columns that the comparer matches to that name
                                                                                                                     // find it instead of creating another.
                                                                                                                     if (expression == null & createMissing)
                                                                                                                     {
                                                                                                                         // The created expression gets a null model, so it
                                                                                                                         // has no model behind it when it joins the
                                                                                                                         // collection.
                                                                                                                         expression = new PeriodicStateLogExpression(null);
                                                                                                                         expression.SetName(columnName);
                                                                                                                         expression.DataFormat = dataFormat;
                                                                                                                         expressions.Add(expression);
                                                                                                                     }
                                                                                                                     if (expression != null)
                                                                                                                     {
                                                                                                                         // The stored format, value, count and text are
                                                                                                                         // turned back into a result value and attached to
                                                                                                                         // the record being read.
                                                                                                                         LogExpressionBase.IExpressionValue expressionValue = LogExpressionBase.CreateValue(dataFormat, value, count, text);
                                                                                                                         target.LogExpressions.SetResult(expression, expressionValue);
                                                                                                                     }
                                                                                                                 }
                                                                                                             }, null, null))
            {
                // Add goes through InsertItem, so each loaded record gets this log as its owner.
                Add(record);
            }
        }
        
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // When a view asks for the child columns of a Color-typed property, it gets none.
            if (listAccessors != null && listAccessors.Length != 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof (Color)))
            {
                return PropertyDescriptorCollection.Empty;
            }
            List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor property in _recordProperties)
            {
                properties.Add(property);
            }
            // The duration column is placed just after the End Time column. If that property were
            // not found, FindIndex would return -1 and the duration column would go first.
            int index = properties.FindIndex(property => property.Name == PropertyNameResolver<PeriodicStateStatisticRecord>.A<DateTime?>(r => r.DisplayableEndTime));
            // The runner is passed as the unit context, so durations show in the units it selects
            // for time.
            properties.Insert(index + 1, new CurrentValueDescriptor(_runner));
            // These read-only columns show the raw amounts, which are hidden from browsing,
            // converted from base units into each record's display unit.
            properties.Add(new UnitAwareDescriptor(_runner, "StartValue", r => r.Units, r => r.StartAmount));
            properties.Add(new UnitAwareDescriptor(_runner, "EndValue", r => r.Units, r => r.EndAmount));
            properties.Add(new UnitAwareDescriptor(_runner, "ValueChange", r => r.Units, r => r.ValueChange));
            properties.Add(new UnitAwareDescriptor(_runner, "Average", r => r.Units, r => r.AverageValue));
            properties.Add(new UnitAwareDescriptor(_runner, "Minimum", r => r.Units, r => r.MinimumValue));
            properties.Add(new UnitAwareDescriptor(_runner, "Maximum", r => r.Units, r => r.MaximumValue));
            // The units column comes after the value columns. It names the unit those columns are
            // shown in.
            properties.Add(new UnitsDescriptor(_runner));
            // Without a runner, the list shows no expression columns.
            if (_runner != null)
            {
                foreach (PeriodicStateLogExpression expression in _runner.GetFacilityModel().GetPeriodicStateLogExpressions())
                {
                    properties.Add(new ExpressionPropertyDescriptor<PeriodicStateLogExpression, PeriodicStateStatisticRecord>(expression, _runner));
                }
            }
            return new PropertyDescriptorCollection(properties.ToArray());
        }
        
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }
        /// <summary>
        /// Shows each record's duration in the unit context's time unit.
        /// </summary>
        private class CurrentValueDescriptor : DurationDescriptorBase
        {
            public CurrentValueDescriptor(IUnitContext units) : base(units)
            {
            }
            public override Type ComponentType
            {
                get { return typeof (PeriodicStateStatisticRecord); }
            }
            public override object GetValue(object component)
            {
                PeriodicStateStatisticRecord record = component as PeriodicStateStatisticRecord;
                // A record whose end time is DateTime.MaxValue is still open, so it shows no
                // duration instead of a huge one.
                if (record != null && record.HasEndTime)
                {
                    return record.GetDuration(unitContext);
                }
                return null;
            }
        }
        /// <summary>
        /// A read-only numeric column. It reads a base-unit value from the record and converts it
        /// to the unit the context chooses for that record's unit type.
        /// </summary>
        private class UnitAwareDescriptor : TypedDescriptorBase<PeriodicStateStatisticRecord, double>
        {
            private readonly IUnitContext _units;
            private readonly Func<PeriodicStateStatisticRecord, Dorvetec.DorvetecEnums.UnitType> _unitGetter;
            private readonly Func<PeriodicStateStatisticRecord, double> _valueGetter;
            public UnitAwareDescriptor(IUnitContext units, string name, Func<PeriodicStateStatisticRecord, Dorvetec.DorvetecEnums.UnitType> unitGetter, Func<PeriodicStateStatisticRecord, double> valueGetter) : base(name, null)
            {
                _units = units;
                _unitGetter = unitGetter;
                _valueGetter = valueGetter;
            }
            public override object GetValue(object component)
            {
                PeriodicStateStatisticRecord record = component as PeriodicStateStatisticRecord;
                if (record != null)
                {
                    Dorvetec.DorvetecEnums.UnitType unitType = _unitGetter(record);
                    // The conversion uses the record's own unit type. Rows with different unit
                    // types in the same column are each converted by their own rule.
                    return UnitConverter.ConvertFromBase(unitType, _units.GetUnitsFor(unitType), (IUnitFilterSource) _units.UnitConversions, _valueGetter(record));
                }
                return null;
            }
            /// <summary>
            /// Edits from a bound view are ignored. This column only displays values.
            /// </summary>
            public override void SetValue(object component, object value)
            {
            }
            public override void ResetValue(object component)
            {
            }
            public override string DisplayName
            {
                // The column caption is the descriptor's name split into words.
                get { return CsvEscaping.A(Name); }
            }
        }
        /// <summary>
        /// Shows the name of the unit the value columns are displayed in for each record's unit
        /// type.
        /// </summary>
        private class UnitsDescriptor : TypedDescriptorBase<PeriodicStateStatisticRecord, string>
        {
            private readonly IUnitContext _units;
            public UnitsDescriptor(IUnitContext units) : base("Units", null)
            {
                _units = units;
            }
            public override object GetValue(object component)
            {
                PeriodicStateStatisticRecord record = component as PeriodicStateStatisticRecord;
                if (record != null)
                {
                    // The text depends on both the record's unit type and the unit the context
                    // chooses for it.
                    return UnitConverter.A(record.Units, _units.GetUnitsFor(record.Units));
                }
                return null;
            }
            public override void SetValue(object component, object value)
            {
            }
            public override void ResetValue(object component)
            {
            }
        }
    }
}
