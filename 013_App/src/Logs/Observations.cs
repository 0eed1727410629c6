/*
 * Keeps time-stamped state observations and presents them as a bindable, exportable table.
 * StateRecord holds one observation: start and end times, text fields normalized for CSV, a level,
 * rate and acceleration with their unit type, and a cache of evaluated expression results.
 * StateLog is a BindingList of these records. It gives each inserted record a back-reference so
 * the record can compute offsets from the log's start time. It follows the model's
 * state-observation expression list and, when an expression changes, is added or is removed, it
 * updates each record's cached results and raises list-changed events. It builds the table columns
 * in GetItemProperties and writes and reads the log in a binary form through Save and Load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using AddInRegistry;
using App.Bindings;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.ResourceLocations;
using AutoCompleteProviders;
using Csv;
using Engine;
using Resources;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using GalteZa;
using ValueProviders;

namespace Logs
{
    class StateRecord : IStateObservationRecord, IRuntimeLogRecord, IExpressionEvaluator<StateObservationLogExpression>, ITimeWindow<StateRecord>
    {
        /// <summary>
        /// Every text field except displayCategory is passed through CsvEscaping.Normalize with
        /// pSeed. This constructor evaluates no expressions; Load uses it and then restores the
        /// results from the stream.
        /// </summary>
        public StateRecord(DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category,
            string dataItem, double level, double rate, double acceleration, UnitType units, string stringValue, ConversionContext pSeed, string displayCategory)
        {
            _startTime = startTime;
            _endTime = endTime;
            _objectType = CsvEscaping.Normalize(objectType, pSeed);
            _objectName = CsvEscaping.Normalize(objectName, pSeed);
            _dataSource = CsvEscaping.Normalize(dataSource, pSeed);
            _category = CsvEscaping.Normalize(category, pSeed);
            _dataItem = CsvEscaping.Normalize(dataItem, pSeed);
            // Stored as given, without normalizing, so it may be null; Save writes a presence flag
            // before it.
            _displayCategory = displayCategory;
            _value = level;
            _rate = rate;
            _acceleration = acceleration;
            _units = units;
            _stringValue = CsvEscaping.Normalize(stringValue, pSeed);
        }

        /// <summary>
        /// Used while a run is recording. It builds the record through the public constructor and
        /// then evaluates the runtime expressions against pEvent with evaluation type 0. SetEnd
        /// evaluates them again with type 1 when the record closes.
        /// </summary>
        internal StateRecord(DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category,
            string dataItem, double level, double rate, double acceleration, UnitType units, string stringValue, StateObservationLogExpressionList pRuntimeLogExpressions,
            ObjectRunSpace pEvent, ConversionContext pSeed, string displayCategory) : this(startTime, endTime, objectType, objectName, dataSource, category, dataItem,
                level, rate, acceleration, units, stringValue, pSeed, displayCategory)
        {
            _expressionResults.Evaluate((GalteZa.LogExpressionEvaluationType)0, pRuntimeLogExpressions, pEvent, null, null, null, null);
        }

        /// <summary>
        /// Called from StateLog.InsertItem. Until it runs, _log is null and both offset properties
        /// return 0.
        /// </summary>
        internal void SetLog(StateLog log) 
        {
            _log = log;
        }

        [DisplayName("Start Time")]
        [Obfuscation(Exclude = true)]
        public DateTime StartTime 
        {
            get { return _startTime; }
        }

        [DisplayName("End Time")]
        [Obfuscation(Exclude = true)]
        public DateTime? DisplayableEndTime 
        {
            // DateTime.MaxValue marks a record that is still open (StateRecorder opens records
            // with it), so open records show an empty end time.
            get { return _endTime == DateTime.MaxValue ? (DateTime?)null : _endTime; }
        }

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public DateTime EndTime 
        {
            get 
            {
                return _endTime;
            }
            
            // Sets the end time only; unlike SetEnd, it does not evaluate expressions again.
            internal set 
            {
                _endTime = value;
            }
        }

        [DisplayName("ObjectType")]
        [Obfuscation(Exclude = true)]
        public string ObjectType 
        {
            get { return _objectType; }
        }

        [DisplayName("ObjectName")]
        [Obfuscation(Exclude = true)]
        public string ObjectName 
        {
            get { return _objectName; }
        }

        [DisplayName("DataSource")]
        [Obfuscation(Exclude = true)]
        public string DataSource 
        {
            get { return _dataSource; }
        }

        [DisplayName("Category")]
        [Obfuscation(Exclude = true)]
        public string Category 
        {
            get { return _category; }
        }

        [DisplayName("DataItem")]
        [Obfuscation(Exclude = true)]
        public string DataItem 
        {
            get { return _dataItem; }
        }

        [DisplayName("DisplayCategory")]
        [Obfuscation(Exclude = true)]
        public string DisplayCategory 
        {
            get { return _displayCategory; }
        }

        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double StartTimeOffset 
        {
            // Hours from the log's start time. For example, a start at 06:00 with the log starting
            // at 00:00 gives 6.0. The result is 0 when there is no log, or when the log's start
            // time is still MinValue because it has not been set yet.
            get { return _log == null || _log.GetCurrentTime() == DateTime.MinValue ? 0 : (_startTime - _log.GetCurrentTime()).TotalHours; }
        }

        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double EndTimeOffset 
        {
            // Computed the same way from the end time. For an open record the end is MaxValue, so
            // the offset is very large.
            get { return _log == null || _log.GetCurrentTime() == DateTime.MinValue ? 0 : (_endTime - _log.GetCurrentTime()).TotalHours; }
        }

        [Browsable(false)]
        public bool HasEndTime 
        {
            get { return _endTime != DateTime.MaxValue; }
        }

        public double GetDurationIn(IUnitContext unitContext) 
        {
            // Example: 09:00 to 10:30 gives 1.5 hours. This value is then converted into the
            // context's time units when a context is given.
            double hours = (_endTime - _startTime).TotalHours;
            if (unitContext != null)
            {
                return UnitConverter.ConvertValue(UnitType.Time, unitContext.GetUnitsFor(UnitType.Time), unitContext.UnitConversions, hours);
            }
            else
            {
                return hours;
            }
        }

        /// <summary>
        /// Closes the record and evaluates the expressions with type 1 against pEvent.
        /// StateRecorder calls this when a new value arrives for the same observable and also at
        /// the end of the run.
        /// </summary>
        internal void SetEnd(DateTime endTime, StateObservationLogExpressionList expressions, ObjectRunSpace pEvent) 
        {
            _endTime = endTime;
            _expressionResults.Evaluate((GalteZa.LogExpressionEvaluationType)1, expressions, pEvent, null, null, null, null);
        }

        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public DateTime Time 
        {
            // Time and TimeOffset repeat the start time and its offset, for members of the
            // implemented interfaces that ask for a single time.
            get { return StartTime; }
        }

        [Obfuscation(Exclude = true)]
        [ColumnOptions(Visible = false)]
        public double TimeOffset 
        {
            get { return StartTimeOffset; }
        }

        [Browsable(false)]
        public double Value 
        {
            get { return _value; }
        }

        [Browsable(false)]
        public double Rate 
        {
            get { return _rate; }
        }

        [Browsable(false)]
        public double Acceleration 
        {
            get { return _acceleration; }
        }

        [Browsable(false)]
        public UnitType ValueUnits
        {
            get { return _units; }
        }

        [DisplayName("String Value")]
        [Obfuscation(Exclude = true)]
        public string StringValue 
        {
            get { return _stringValue; }
        }

        [Browsable(false)]
        public LogExpressionResultStore<StateObservationLogExpression, StateObservationLogExpressionList> Expressions
        {
            get { return _expressionResults; }
        }

        public object GetExpressionValue(StateObservationLogExpression expression, IUnitContext unitContext) 
        {
            // Passes whether the record has closed along with the lookup into the result store.
            return _expressionResults.GetValue(expression, unitContext, HasEndTime);
        }

        #region Implementation of IRuntimeLogRecord

        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException("columnName");
            // Finds the model expression whose name matches columnName, ignoring case. An unknown
            // name gives null. This needs _log to be set and its source to have a model.
            StateObservationLogExpression expression = _log.GetSource().GetModel().GetStateObservationExpressions().Find(x => string.Compare(x.GetName(), columnName, true) == 0);
            if (expression == null)
                return null;
            return _expressionResults.GetValue(expression, null, HasEndTime);
        }

        #endregion

        #region Binary importer / exporter

        internal void Save(System.IO.BinaryWriter writer, StateObservationLogExpressionList expressions)
        {
            // The field order must match what BinaryLogIO.ReadRecords reads in StateLog.Load. The
            // same leading value is also written by StateLog.Save.
            writer.Write(257);
            writer.Write(_startTime.ToBinary());
            writer.Write(_endTime.ToBinary());
            writer.Write(_objectType);
            writer.Write(_objectName);
            writer.Write(_dataSource);
            writer.Write(_category);
            writer.Write(_dataItem);
            writer.Write(_value);
            writer.Write(_rate);
            writer.Write(_acceleration);
            writer.Write((int)_units);
            // BinaryWriter.Write(string) throws on null. So the two fields that may be null are
            // written after a bool presence flag, while the other strings are written directly.
            bool writeStringValue = _stringValue != null;
            writer.Write(writeStringValue);
            if (writeStringValue)
            {
                writer.Write(_stringValue);
            }
            bool writeCategory = _displayCategory != null;
            writer.Write(writeCategory);
            if (writeCategory)
            {
                writer.Write(_displayCategory);
            }
            // The cached expression results are written last, using the same expressions list
            // whose names StateLog.Save writes in its header.
            _expressionResults.WriteBinary(writer, expressions);
        }

        #endregion

        #region Implementation of IStateObservationRecord

        /// <summary>
        /// These explicit interface members forward to the public properties of the same name.
        /// </summary>
        double IStateObservationRecord.Value
        {
            get { return Value; }
        }

        double IStateObservationRecord.Rate
        {
            get { return Rate; }
        }

        double IStateObservationRecord.Acceleration
        {
            get { return Acceleration; }
        }

        #endregion

        public StateRecord WithStartEndTime(DateTime start, DateTime end) 
        {
            // MemberwiseClone is shallow. The copy shares _expressionResults and _log with the
            // original, so a change to cached results in one is seen in the other. Only the two
            // times differ.
            var record = ((StateRecord)MemberwiseClone());
            record._startTime = start;
            record._endTime = end;
            return record;
        }

        private DateTime _startTime;

        private DateTime _endTime;

        private readonly string _objectType;

        private readonly string _objectName;

        private readonly string _dataSource;

        private readonly string _category;

        private readonly string _dataItem;

        private readonly string _displayCategory;

        private readonly double _value;

        private readonly double _rate;

        private readonly double _acceleration;

        private readonly UnitType _units;

        private readonly string _stringValue;

        /// <summary>
        /// The back-reference set by SetLog. It is used for time offsets and for expression lookup
        /// by column name.
        /// </summary>
        private StateLog _log;

        /// <summary>
        /// Results are keyed by expression. They are filled at creation and at SetEnd, or by Load,
        /// and are edited by StateLog when expressions change.
        /// </summary>
        private readonly LogExpressionResultStore<StateObservationLogExpression, StateObservationLogExpressionList> _expressionResults = new LogExpressionResultStore<StateObservationLogExpression, StateObservationLogExpressionList>();
    }

    /// <summary>
    /// Implements ITypedList so that bound views get the columns built in GetItemProperties rather
    /// than only the reflected properties of StateRecord.
    /// </summary>
    class StateLog : System.ComponentModel.BindingList<StateRecord>, IStateObservationLog, IDorvetecCollection<IStateObservationRecord>, IEnumerable<IStateObservationRecord>, IExportableLog, IRuntimeLog<IStateObservationRecord>, System.ComponentModel.ITypedList
    {
        /// <summary>
        /// Passes a null experiment, so no handlers are registered. Members that dereference
        /// _experiment, such as RuntimeLogExpressions and the exports, need a non-null experiment.
        /// </summary>
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public StateLog() : this(null)
        {
        }

        /// <summary>
        /// _startTime is not set here. It stays MinValue until UpdateStartTime or Load sets it, and
        /// StateRecord treats MinValue as "no offset".
        /// </summary>
        public StateLog(ExperimentRunner pExperiment, bool pForDatabaseLoad = false)
        {
            _experiment = pExperiment;
            if (_experiment != null)
            {
                // When a replacement is requested, UpdateStartTime copies the start time from the
                // experiment settings.
                _experiment.AddReplacementRequested(new EventHandler(UpdateStartTime));
            }
            // When pForDatabaseLoad is true, the log does not subscribe to expression events, so
            // later changes to the model's expressions do not reach these records.
            if (!pForDatabaseLoad && _experiment != null && _experiment.GetModel() != null)
            {
                _experiment.GetModel().GetStateObservationExpressions().ListChanged += OnExpressionsListChanged;
                _experiment.GetModel().StateObservationExpressionEvents.AddInsertedHandler(OnExpressionAdded);
                // The model's changed event is routed to OnExpressionRemoved, which captures and
                // drops that expression's results.
                _experiment.GetModel().StateObservationExpressionEvents.AddChangedHandler(OnExpressionRemoved);
            }
        }

        public ExperimentRunner GetSource()
        {
            return _experiment;
        }

        private void OnExpressionsListChanged(object sender, ListChangedEventArgs e)
        {
            // Only ListChangedType.ItemChanged is handled; every other kind of list change is
            // ignored here.
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                // For ItemChanged, NewIndex is used to look up the expression that changed. Each
                // record's cached result is then dropped only where RemoveMatching matches it
                // against the changed property name.
                StateObservationLogExpression expression = _experiment.GetModel().GetStateObservationExpressions()[e.NewIndex];
                foreach (var observable in this)
                {
                    observable.Expressions.RemoveMatching(expression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }

                // Raises PropertyDescriptorChanged for the expression's column so that bound views
                // rebuild that column.
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<StateObservationLogExpression, StateRecord>(expression, _experiment)));
            }
        }

        private void OnExpressionAdded(object sender, LogExpressionContainer<StateObservationLogExpression>.LogExpressionEventArgs e)
        {
            // e.SecondaryValue carries the row values captured by OnExpressionRemoved. Each value
            // is written back into its record's store before the column is announced.
            LogExpressionBase.RestoreRowValues<StateRecord>(e.SecondaryValue, this, (o, value) =>
            {
                o.Expressions.SetResultFromObject(e.Item, value);
            });
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<StateObservationLogExpression, StateRecord>(e.Item, _experiment)));
        }

        private void OnExpressionRemoved(object sender, LogExpressionContainer<StateObservationLogExpression>.LogExpressionEventArgs e)
        {
            // Capturing must come before the removal loop below, because Remove drops the cached
            // results. Each row yields a (found, value) pair, and the earlier SecondaryValue is
            // passed in as well.
            e.SecondaryValue = LogExpressionBase.CaptureRowValues<StateRecord>(this, o =>
            {
                LogExpressionBase.IExpressionValue item;
                return o.Expressions.TryGetResult(e.Item, out item) ? Tuple.Create(true, item) : Tuple.Create(false, item);
            }, e.SecondaryValue);
            foreach (var obs in this)
            {
                obs.Expressions.Remove(e.Item);
            }

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<StateObservationLogExpression, StateRecord>(e.Item, _experiment)));
        }

        /// <summary>
        /// Reflected once, for every log. These are the base columns that GetItemProperties
        /// extends.
        /// </summary>
        private static readonly PropertyDescriptorCollection RecordProperties = TypeDescriptor.GetProperties(typeof (StateRecord));

        private readonly ExperimentRunner _experiment;

        private void UpdateStartTime(object sender, EventArgs e)
        {
            if (_experiment != null)
            {
                _startTime = _experiment.GetSettings().StartTime;
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue until a start time has been set by UpdateStartTime or by Load.
        /// </summary>
        internal DateTime GetCurrentTime()
        {
            return _startTime;
        }

        private DateTime _startTime;

        protected override void InsertItem(int index, StateRecord item)
        {
            // Add and Insert both reach InsertItem, so every listed record gets its back-reference
            // before it appears in the list.
            item.SetLog(this);
            base.InsertItem(index, item);
        }

        internal void RefreshBindings()
        {
            // ResetBindings raises a Reset list change, so bound views reload every row.
            ResetBindings();
        }

        #region Binary importer / exporter

        public void Save(System.IO.BinaryWriter writer, StateObservationLogExpressionList expressions)
        {
            // Layout: a leading value, the start time, the expression count as Int16, the
            // expression names, the record count, then each record. Convert.ToInt16 throws
            // OverflowException when there are more than 32767 expressions.
            writer.Write(257);
            writer.Write(_startTime.ToBinary());
            writer.Write(Convert.ToInt16(expressions.Count));
            foreach (StateObservationLogExpression i in expressions)
            {
                writer.Write(i.GetName());
            }
            writer.Write(Count);
            // Iterates Items directly, so no binding events are raised while saving.
            foreach (StateRecord i in Items)
            {
                i.Save(writer, expressions);
            }
        }

        internal void Load(System.IO.BinaryReader reader, IUnitContext unitContext, StateObservationLogExpressionList expressions, bool createMissing = false)
        {
            // A single ConversionContext is shared by every record built during this load.
            ConversionContext context = new ConversionContext();
            foreach (StateRecord i in BinaryLogIO.ReadRecords<StateRecord>(reader, (DateTime d) =>
                {
                    // The start time read from the stream replaces _startTime, so offsets are
                    // measured from the saved run's start.
                    _startTime = d;
                }, (start, end, objectType, objectName, dataSource, category, dataItem, level, rate, acceleration, units, stringValue, displayCategory) =>
                {
                    return new StateRecord(start, end, objectType, objectName, dataSource, category, dataItem, level, rate, acceleration, units, stringValue, context, displayCategory);
                }, (record, name, format, number, integer, text) =>
                {
                    if (expressions != null)
                    {
                        // Names are matched with NameComparer. When expressions is null, every
                        // stored value is dropped.
                        StateObservationLogExpression expression = expressions.Find(item => NameComparer.AreEqual(item.GetName(), name));
                        // When no expression matches and createMissing is set, a new expression
                        // with this name and format is appended, so later values with the same
                        // name find it. Without createMissing, the value is dropped.
                        if (expression == null & createMissing)
                        {
                            expression = new StateObservationLogExpression(null);
                            expression.SetName(name);
                            expression.DataFormat = format;
                            expressions.Add(expression);
                        }
                        if (expression != null)
                        {
                            LogExpressionBase.IExpressionValue result = LogExpressionBase.CreateValue(format, number, integer, text);
                            record.Expressions.SetResult(expression, result);
                        }
                    }
                }, null, null))
            {
                // Add goes through InsertItem, so each loaded record is linked to this log.
                Add(i);
            }
        }

        #endregion

        #region Columns

        /// <summary>
        /// A read-only column that converts a numeric field from its unit type into the element's
        /// display units. SetValue and ResetValue do nothing.
        /// </summary>
        private class ConvertedValueDescriptor : TypedDescriptorBase<StateRecord, double> 
        {
            public ConvertedValueDescriptor(IUnitContext pElement, string pName, System.Func<StateRecord, UnitType> pUnits, System.Func<StateRecord, double> pValue)
                : base(pName, null)
            {
                _element = pElement;
                _units = pUnits;
                _value = pValue;
            }

            private readonly IUnitContext _element;

            private readonly System.Func<StateRecord, UnitType> _units;

            private readonly System.Func<StateRecord, double> _value;

            public override object GetValue(object component)
            {
                var record = component as StateRecord;
                if (record != null)
                {
                    var type = _units(record);
                    // The unit type is taken per record, so rows with different units are each
                    // converted correctly.
                    return UnitConverter.ConvertValue(type, _element.GetUnitsFor(type), _element.UnitConversions, _value(record));
                }
                // Any object that is not a StateRecord yields null.
                return null;
            }

            public override void SetValue(object component, object value)
            {
            }

            public override void ResetValue(object component)
            {
            }
        }

        /// <summary>
        /// A read-only column showing the name of the display unit that the element uses for the
        /// record's unit type.
        /// </summary>
        private class UnitsDescriptor : TypedDescriptorBase<StateRecord, string> 
        {
            public UnitsDescriptor(IUnitContext pElement, string pName, System.Func<StateRecord, UnitType> pUnits)
                : base(pName, new Attribute[] { new DisplayNameAttribute("Units") })
            {
                _element = pElement;
                _units = pUnits;
            }

            private readonly IUnitContext _element;

            private readonly System.Func<StateRecord, UnitType> _units;

            public override object GetValue(object component)
            {
                var record = component as StateRecord;
                if (record != null)
                {
                    var type = _units(record);
                    return UnitConverter.GetUnitsName(type, _element.GetUnitsFor(type));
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

        #region BuildIn Column Adders

        /// <summary>
        /// Supplies the duration column. Closed records give GetDurationIn in the base class's
        /// unitContext; open records give null, which avoids the huge span up to MaxValue.
        /// </summary>
        private class ExpressionValueDescriptor : DurationDescriptorBase
        {
            public ExpressionValueDescriptor(IUnitContext pElement) : base(pElement)
            {
            }

            public override Type ComponentType
            {
                get { return typeof (StateRecord); }
            }

            public override object GetValue(object obs)
            {
                var o = obs as StateRecord;
                if (o != null && o.HasEndTime)
                {
                    return o.GetDurationIn(unitContext);
                }
                return null;
            }
        }

        #endregion

        #endregion

        public PropertyDescriptorCollection GetItemProperties(System.ComponentModel.PropertyDescriptor[] pPropertyDescriptors)
        {
            // When the last descriptor in the path is of type Color, no columns are returned for
            // that nested list.
            if (pPropertyDescriptors != null && pPropertyDescriptors.Length > 0 && pPropertyDescriptors[pPropertyDescriptors.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color)))
            {
                return PropertyDescriptorCollection.Empty;
            }

            var d = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor property in RecordProperties)
            {
                d.Add(property);
            }
            // When the end-time column is not found, FindIndex returns -1, and the duration column
            // is inserted at index 0.
            var idEndTime = d.FindIndex(i => i.Name == PropertyNameResolver<StateRecord>.GetPropertyName<DateTime?>(r => r.DisplayableEndTime));
            d.Insert(idEndTime + 1, new ExpressionValueDescriptor(_experiment));
            // Value, rate and acceleration each get a converted column followed by its units
            // column. The rate and acceleration unit types are derived from the record's value
            // units.
            d.Add(new ConvertedValueDescriptor(_experiment, "Value", o => o.ValueUnits, o =>  o.Value));
            d.Add(new UnitsDescriptor(_experiment, "Units", o => o.ValueUnits));
            d.Add(new ConvertedValueDescriptor(_experiment, "Rate", o => UnitConverter.GetRateUnitType(o.ValueUnits), o =>  o.Rate));
            d.Add(new UnitsDescriptor(_experiment, "RateUnits", o => UnitConverter.GetRateUnitType(o.ValueUnits)));
            d.Add(new ConvertedValueDescriptor(_experiment, "Acceleration", o => UnitConverter.GetAccelerationUnitType(o.ValueUnits), o =>  o.Acceleration));
            d.Add(new UnitsDescriptor(_experiment, "AccelerationUnits", o => UnitConverter.GetAccelerationUnitType(o.ValueUnits)));
            // StringValue is moved to the end of the built-in columns, so it comes just before the
            // expression columns.
            var idxStringValue = d.Find(i => i.Name == PropertyNameResolver<StateRecord>.GetPropertyName<string>(r => r.StringValue));
            if (idxStringValue != null)
            {
                d.Remove(idxStringValue);
                d.Add(idxStringValue);
            }
            if (_experiment != null)
            {
                // One column is added for each model expression, in the model's order.
                foreach (var expression in _experiment.GetModel().GetStateObservationExpressions())
                {
                    d.Add(new ExpressionPropertyDescriptor<StateObservationLogExpression, StateRecord>(expression, _experiment));
                }
            }

            return new PropertyDescriptorCollection(d.ToArray());
        }

        public string GetListName(System.ComponentModel.PropertyDescriptor[] pPropertyDescriptors)
        {
            return null;
        }

        IEnumerator<IStateObservationRecord> IEnumerable<IStateObservationRecord>.GetEnumerator()
        {
            // Enumerates the underlying Items directly as IStateObservationRecord.
            return Items.GetEnumerator();
        }

        IStateObservationRecord IDorvetecCollection<IStateObservationRecord>.this[int index]
        {
            get { return Items[index]; }
        }

        public ILogExpressions RuntimeLogExpressions
        {
            get
            {
                // Needs a non-null experiment that has a model.
                return _experiment.GetModel().GetStateObservationExpressions();
            }
        }

        public IDataExportBindings ExportBindings
        {
            get
            {
                var sv = ExportSettings.For(_experiment.GetProject());
                // Returns null when exporting is disabled for the project.
                return sv.IsExportEnabled()? _experiment.GetModel().GetStateObservationExportBindings() : null;
            }
        }

        public IDataExportResult ExportForInteractive()
        {
            // Both export methods pass a fixed reason value and null for the other two arguments.
            // They differ only in that value.
            return _experiment.GetModel().GetStateObservationExportBindings().Export((GalteZa.Extensions.TableExportReason)9, null, null);
        }

        public IDataExportResult ExportForPlan()
        {
            return _experiment.GetModel().GetStateObservationExportBindings().Export((GalteZa.Extensions.TableExportReason)10, null, null);
        }
    }
}
