/*
 * Keeps the tally observation records of an experiment run as a bindable list. It presents them to
 * grids through ITypedList, adding a converted Value column, a Units column and one column for
 * each tally log expression of the model. When built with a runner, it caches the run start time
 * whenever the runner raises its replacement event. Unless eventing is turned off, it also follows
 * the model's tally expressions, so that inserted, changed and removed expressions update the
 * records' stored values and raise property-descriptor list events. Save and Load move records and
 * their expression values to and from a binary stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using AddInRegistry;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using Csv;
using Engine;
using Resources;
using GalteZa;
using ValueProviders;

namespace Logs
{

#pragma warning disable 1591
    internal class TallyObservationLog : BindingList<TallyObservationRecord>, ITallyObservationLog, IDorvetecCollection<ITallyObservationRecord>, IEnumerable<ITallyObservationRecord>, IExportableLog, IRuntimeLog<ITallyObservationRecord>, ITypedList
    {
        #region Constructors

        /// <summary>
        /// Reflected once for the type and reused by every call to GetItemProperties.
        /// </summary>
        private static readonly PropertyDescriptorCollection TargetPropertyDescriptors = TypeDescriptor.GetProperties(typeof(TallyObservationRecord));
        /// <summary>
        /// Grid column named Value that shows TallyValue converted from the record's stored unit
        /// into the units the unit context gives for that unit type.
        /// </summary>
        private class ValueDescriptor : TypedDescriptorBase<TallyObservationRecord, double>
        {
            private readonly IUnitContext _unitContext;
            public ValueDescriptor( IUnitContext unitContext )
                : base( "Value", null )
            {
                _unitContext = unitContext;
            }

            public override object GetValue(object component)
            {
                var obsvrRec = component as TallyObservationRecord;
                if (obsvrRec != null)
                {
                    // The conversion uses the context's UnitConversions cast to IUnitFilterSource;
                    // that explicit cast throws InvalidCastException if the object is not of that
                    // type.
                    return UnitConverter.ConvertValue(obsvrRec.Unit, _unitContext.GetUnitsFor(obsvrRec.Unit), (IUnitFilterSource)_unitContext.UnitConversions, obsvrRec.TallyValue);
                }
                return null;
            }

            /// <summary>
            /// The empty setter and reset make the column read-only in practice; values written
            /// through binding are ignored.
            /// </summary>
            public override void SetValue(object component, object value)
            {
            }

            public override void ResetValue(object component)
            {
            }
        }
        /// <summary>
        /// Grid column named Units that shows the unit text for the record's unit type, using the
        /// unit choice of the context.
        /// </summary>
        private class UnitsDescriptor : TypedDescriptorBase<TallyObservationRecord, string>
        {
            private readonly IUnitContext _unitContext;
            public UnitsDescriptor( IUnitContext unitContext )
                : base( "Units", null )
            {
                _unitContext = unitContext;
            }

            public override object GetValue(object component)
            {
                var obsvrRec = component as TallyObservationRecord;
                if (obsvrRec != null)
                {
                    return UnitConverter.GetUnitString( obsvrRec.Unit, _unitContext.GetUnitsFor( obsvrRec.Unit ) );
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
        /// <summary>
        /// Passes a null runner, so no handlers are registered and GetItemProperties adds no
        /// expression columns.
        /// </summary>
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public TallyObservationLog()
            : this(null)
        {
        }
        /// <summary>
        /// With a runner, the start-time handler is always registered. The model subscriptions are
        /// skipped when noeventing is true or when the runner has no model.
        /// </summary>
        public TallyObservationLog(ExperimentRunner owner, bool noeventing = false)
        {
            _owner = owner;
            if (_owner != null)
            {
                _owner.AddReplacementRequested(new EventHandler(OwnerModelRunner_ModelRunStarting));
            }
            if ((noeventing == false)
              && (_owner != null)
              && (_owner.GetModel() != null))
            {
                _owner.GetModel().GetTallyObservationLogExpressions().ListChanged += Tallies_ListChanged;
                // The inserted handler puts captured values back into the records and adds the
                // expression's column.
                _owner.GetModel().TallyObservations.AddInsertedHandler(TallyObservationLogExpressions_LogExpressionChanged);
                // The changed handler captures and strips the expression's values from every
                // record and removes its column.
                _owner.GetModel().TallyObservations.AddChangedHandler(TallyObservationLogExpressions_LogExpressionDeleted);
            }
        }

        #endregion // Constructors
        public ExperimentRunner GetSource()
        {
            return _owner;
        }

        /// <summary>
        /// Reacts only to ItemChanged. It fetches the edited expression by the event's index, and
        /// each record drops the results RemoveMatching selects for that expression and the changed
        /// property name (null when the event has no descriptor). A PropertyDescriptorChanged event
        /// then makes bound views re-read the column.
        /// </summary>
        private void Tallies_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                var se = _owner.GetModel().GetTallyObservationLogExpressions()[e.NewIndex];
                foreach (var item in this)
                {
                    item.ExpressionValues.RemoveMatching(se, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<TallyObservationLogExpression, TallyObservationRecord>(se, _owner)));
            }
        }
        /// <summary>
        /// RestoreRowValues applies e.SecondaryValue to the rows through SetResultFromObject before
        /// PropertyDescriptorAdded is raised, so the column appears with those values already in
        /// place.
        /// </summary>
        private void TallyObservationLogExpressions_LogExpressionChanged(object sender, LogExpressionContainer<TallyObservationLogExpression>.LogExpressionEventArgs e)
        {
            LogExpressionBase.RestoreRowValues<TallyObservationRecord>(e.SecondaryValue, this,
                (item, value) => item.ExpressionValues.SetResultFromObject(e.Item, value));
            // notify the dataview
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<TallyObservationLogExpression, TallyObservationRecord>(e.Item, _owner)));
        }
        /// <summary>
        /// Values are captured before they are removed from each record, because doing it the other
        /// way round would leave nothing to restore. Rows with no result for the expression are
        /// captured as (false, null), and the existing e.SecondaryValue is also passed to
        /// CaptureRowValues.
        /// </summary>
        private void TallyObservationLogExpressions_LogExpressionDeleted(object sender, LogExpressionContainer<TallyObservationLogExpression>.LogExpressionEventArgs e)
        {
            // keep the values so that they can be restored
            e.SecondaryValue = LogExpressionBase.CaptureRowValues<TallyObservationRecord>(this, item =>
                {
                    LogExpressionBase.IExpressionValue expressionValue = null;
                    if (item.ExpressionValues.TryGetResult(e.Item, out expressionValue))
                    {
                        return Tuple.Create(true, expressionValue);
                    }
                    return Tuple.Create(false, expressionValue);
                }, e.SecondaryValue);
            // remove expression from all records
            foreach (var item in this)
            {
                item.ExpressionValues.Remove(e.Item);
            }
            // notify the dataview
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<TallyObservationLogExpression, TallyObservationRecord>(e.Item, _owner)));
        }

        #region BindingList overrides
        /// <summary>
        /// Every insertion path goes through here, including Collection.Add as called by Load, so
        /// each record is linked to this log; TimeOffset and GetLogExpressionValue depend on that
        /// link.
        /// </summary>
        protected override void InsertItem(int index, TallyObservationRecord item)
        {
            item.SetOwner(this);
            base.InsertItem(index, item);
        }
        /// <summary>
        /// Until this runs, the start time stays DateTime.MinValue, which makes every record's
        /// TimeOffset 0.
        /// </summary>
        private void OwnerModelRunner_ModelRunStarting(object sender, EventArgs e)
        {
            if (_owner != null)
            {
                _runStartTime = _owner.GetSettings().StartTime;
            }
        }
        #endregion // BindingList overrides
        /// <summary>
        /// Raises a full reset so that bound views re-read every row.
        /// </summary>
        internal void RefreshBindings()
        {
            ResetBindings();
        }
        internal DateTime GetStartTime()
        {
            return _runStartTime;
        }
        private readonly ExperimentRunner _owner;
        private DateTime _runStartTime = DateTime.MinValue; // cached;

        /// <summary>
        /// Writes the int 257, the start time via DateTime.ToBinary, the expression count as Int16,
        /// each expression name, the record count as Int32, and then each record via WriteTo with
        /// the same list. Convert.ToInt16 throws OverflowException for more than 32767 expressions.
        /// </summary>
        public void Save( BinaryWriter logStreamWriter
                        , TallyObservationLogExpressionList observationLogs )
        {
            logStreamWriter.Write( 257 );
            logStreamWriter.Write( _runStartTime.ToBinary() );
            // write out all the log expression names
            logStreamWriter.Write( Convert.ToInt16( observationLogs.Count ) );
            foreach ( var logExpression in observationLogs )
            {
                logStreamWriter.Write( logExpression.GetName() );
            }
            // write out the log record count
            logStreamWriter.Write( Count ); // The number of log records.
            // write out each log record.
            foreach ( var logRecord in Items )
            {
                logRecord.WriteTo( logStreamWriter, observationLogs );
            }
        }

        /// <param name="createIfNotExists">When true, log expressions found in the reader but not in the given observationLogs will be created and appended to observationLogs.</param>
        internal void Load(BinaryReader logStreamReader, IUnitContext unitContext, TallyObservationLogExpressionList observationLogs, bool createIfNotExists = false)
        {
            // This one ConversionContext serves every record read in this call and reaches
            // CsvEscaping.Intern for each string field.
            ConversionContext sequence = new ConversionContext();
            // DeserializeBinaryReader drives three callbacks. One stores the start time, one
            // builds each record with the plain constructor so that no expressions are evaluated,
            // and one attaches each stored expression value to its record.
            foreach (var logRecord in BinaryLogIO.DeserializeBinaryReader<TallyObservationRecord>(logStreamReader, (srValue) => _runStartTime = srValue
                                                                                   , (time, objectType, objectName, dataSource, category, dataItem, value, unitType) => { return new TallyObservationRecord(time, objectType, objectName, dataSource, category, dataItem, value, unitType, sequence); }
                                                                                   , (tor, logExpressionName, dataFormat, resultValue, tag, text) =>
                                                                                     {
                                                                                         if (observationLogs != null)
                                                                                         {
                                                                                             // Names are matched with NameComparer.NamesEqual. If
                                                                                             // nothing matches and createIfNotExists is set, an
                                                                                             // ownerless expression with the stored name and data
                                                                                             // format is appended, so later values with that name
                                                                                             // find it. Otherwise the value is dropped, and every
                                                                                             // value is dropped when observationLogs is null.
                                                                                             var logExprCache = observationLogs.Find(expr => NameComparer.NamesEqual(expr.GetName(), logExpressionName));
                                                                                             if (logExprCache == null && (createIfNotExists))
                                                                                             {
                                                                                                 logExprCache = new TallyObservationLogExpression(null);
                                                                                                 logExprCache.SetName(logExpressionName);
                                                                                                 logExprCache.DataFormat = dataFormat;
                                                                                                 observationLogs.Add(logExprCache);
                                                                                             }
                                                                                             if (logExprCache != null)
                                                                                             {
                                                                                                 var expressionValue = LogExpressionBase.CreateValue(dataFormat, resultValue, tag, text);
                                                                                                 tor.ExpressionValues.SetResult(logExprCache, expressionValue);
                                                                                             }
                                                                                         }
                                                                                     }
                                                                                   , null, null))
            {
                // Records are appended in stream order after any records already present.
                base.Add(logRecord);
            }
        }

        #region ITypedList implementation
        /// <summary>
        /// Columns come in this order: the record's reflected properties, then Value, then Units,
        /// then one column for each model tally expression in list order. A binding that navigates
        /// into a Color-typed property gets an empty collection instead.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            if ((listAccessors != null) && (listAccessors.Length > 0) && (listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(Color))))
            {
                return PropertyDescriptorCollection.Empty;
            }
            List<PropertyDescriptor> newDescs = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor desc in TargetPropertyDescriptors)
            {
                newDescs.Add(desc);
            }
            // _owner is passed as the unit context for both computed columns.
            newDescs.Add(new ValueDescriptor( _owner ) );
            newDescs.Add( new UnitsDescriptor( _owner ) );
            if (_owner != null)
            {
                foreach (TallyObservationLogExpression logExpression in _owner.GetModel().GetTallyObservationLogExpressions())
                {
                    newDescs.Add(new ExpressionPropertyDescriptor<TallyObservationLogExpression, TallyObservationRecord>(logExpression, _owner));
                }
            }
        
            return new PropertyDescriptorCollection(newDescs.ToArray());
        }
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }
        #endregion // ITypedList  implementation

        #region IDorvetecCollection<ITallyObservationRecord> implementation
        /// <summary>
        /// Typed enumeration and the indexer read the underlying Items directly; the indexer is
        /// read-only through this interface.
        /// </summary>
        IEnumerator<ITallyObservationRecord> IEnumerable<ITallyObservationRecord>.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        ITallyObservationRecord IDorvetecCollection<ITallyObservationRecord>.this[int index]
        {
            get { return Items[index]; }
        }
        #endregion // IDorvetecCollection<ITallyObservationRecord> implementation
        #region IRuntimeLog implementation

        public ILogExpressions RuntimeLogExpressions
        {
            get { return _owner.GetModel().GetTallyObservationLogExpressions(); }
        }

        /// <summary>
        /// Returns the model's data export only when the export configuration for the runner's
        /// framework symbol table says the result has tally data; otherwise it returns null.
        /// </summary>
        public IDataExportBindings ExportBindings
        {
            get
            {
                if (ExportSettings.GetConfiguration(_owner.GetFrameworkSymbolTable()).ResultHasTally())
                {
                    return _owner.GetModel().GetDataExport();
                }
                return null;
            }
        }

        /// <summary>
        /// The two export methods differ only in the TableExportReason they pass; the other two
        /// arguments are null.
        /// </summary>
        public IDataExportResult ExportForInteractive()
        {
            return _owner.GetModel().GetDataExport().GenerateExportResult(GalteZa.Extensions.TableExportReason.InteractiveExecution, null, null);
        }

        public IDataExportResult ExportForPlan()
        {
            return _owner.GetModel().GetDataExport().GenerateExportResult(GalteZa.Extensions.TableExportReason.HighLevelPlanExecution, null, null);
        }

        #endregion // IRuntimeLog implementation
    } // class TallyObservationLog
#pragma warning restore 1591

} // namespace Logs
