/*
 * Keeps the ride records of one transporter usage log as a bindable list and also exposes them
 * through the GalteZa log, export and target-result interfaces. Each inserted record is also
 * indexed by its RiderId, and ClearItems empties the list and the index together. When a model
 * with a user data source is given, the log subscribes to the log-expression list and the
 * TransporterUsages container. Changes to expressions then update every row's ExpressionValues and
 * raise property-descriptor events, which GetItemProperties mirrors as dynamic grid columns.
 * Target results are flattened lazily and cached until ResetTargetResults, and records persist
 * through XML and a binary format.
 */
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Expressions2;
using App.Expressions3;
using App.Memory;
using App.Tables;
using Csv;
using Engine;
using Parsing;
using Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using ValueProviders;

namespace App.Definitions
{
    internal class TransporterUsageLog : BindingList<TransporterRideRecord>, GalteZa.ITransporterUsageLog, GalteZa.IDorvetecCollection<GalteZa.ITransporterUsageRecord>, IEnumerable<GalteZa.ITransporterUsageRecord>, System.Collections.IEnumerable, GalteZa.IExportableLog, GalteZa.IRuntimeLog<GalteZa.ITransporterUsageRecord>, GalteZa.ITargetResults, GalteZa.IDorvetecCollection<GalteZa.ITargetResult>, IEnumerable<GalteZa.ITargetResult>, ITypedList
    {
        /// <summary>
        /// May be null; the export members, RuntimeLogExpressions, ExportBindings and the
        /// ItemChanged handler dereference it without a check and need a model.
        /// </summary>
        private readonly ExperimentRunner m_saeModel;
        /// <summary>
        /// Set from the model's settings StartTime when a model replacement is requested, or from
        /// the binary header in ReadBinary; returned by GetCurrentTime and written by WriteBinary.
        /// </summary>
        private DateTime m_requestTime;
        /// <summary>
        /// Holds one record per RiderId, and a later record with the same ID replaces the earlier
        /// entry while both stay in the list. Only InsertItem and ClearItems maintain this map.
        /// </summary>
        private Dictionary<string, TransporterRideRecord> m_recordsByRiderID = new Dictionary<string, TransporterRideRecord>();

        private const string UsageLogXmlElement = "TransporterUsageLog";

        /// <summary>
        /// With no model there are no event subscriptions, and GetItemProperties yields only the
        /// static record properties plus the duration column.
        /// </summary>
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public TransporterUsageLog()
            :this(null, false)
        {

        }

        /// <summary>
        /// Passing true skips the expression-schema subscriptions, but the model-replacement
        /// subscription is still made whenever a model is given.
        /// </summary>
        public TransporterUsageLog(ExperimentRunner model, bool createAndSetNullUsageLogCollections = false)
        {
            m_saeModel = model;

            if(m_saeModel != null)
                m_saeModel.AddReplacementRequested(new EventHandler(SaeModel_ModelResetEvent));
            
            if (!createAndSetNullUsageLogCollections)
            {
                if(m_saeModel != null && m_saeModel.GetUserDataSource() != null)
                {
                    var expressions = m_saeModel.GetUserDataSource().GetTransporterUsageLogExpressions();
                    expressions.ListChanged += LogSchemaChanged;
                    m_saeModel.GetUserDataSource().TransporterUsages.AddInsertedHandler(LogSchemaChanged);
                    m_saeModel.GetUserDataSource().TransporterUsages.AddChangedHandler(LogSchemaAboutToChange);
                }
            }
        }

        /// <summary>
        /// Computed once and shared by all instances; GetItemProperties builds its column list from
        /// it.
        /// </summary>
        private static readonly PropertyDescriptorCollection Descriptors =
            TypeDescriptor.GetProperties(typeof(TransporterRideRecord));

        public ExperimentRunner GetSource()
        {
            return m_saeModel;
        }

        /// <summary>
        /// Returns null when no record with this rider ID has been inserted since the last clear.
        /// </summary>
        public TransporterRideRecord GetRiderRecord(string riderID)
        {
            TransporterRideRecord foundRecord = null;

            m_recordsByRiderID.TryGetValue(riderID, out foundRecord);

            return foundRecord;
        }

        /// <summary>
        /// Monitors the log expressions binding list for changes.
        /// </summary>
        private void LogSchemaChanged(object sender, ListChangedEventArgs e)
        {
            // Only ItemChanged is handled here; insertion and removal of expressions arrive
            // through the TransporterUsages handlers registered in the constructor.
            if(e.ListChangedType == ListChangedType.ItemChanged)
            {
                // For ItemChanged, NewIndex is used as the position of the changed expression in
                // the run setup.
                var modifiedExpression = m_saeModel.GetUserDataSource().GetTransporterUsageLogExpressions()[e.NewIndex];

                foreach (TransporterRideRecord row in this)
                {
                    // Passes the changed property's name, or null when the event carries no
                    // descriptor, so each row can update its cached value for that expression.
                    row.ExpressionValues.PropertyChanged(modifiedExpression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }

                // Raising PropertyDescriptorChanged lets bound grids refresh the column of this
                // expression.
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, new ExpressionPropertyDescriptor<TransporterUsageLogExpression, TransporterRideRecord>(modifiedExpression, m_saeModel)));
            }
        }

        /// <summary>
        /// Restores cached expression values when a log expression is inserted.
        /// </summary>
        private void LogSchemaChanged(object sender, LogExpressionContainer<TransporterUsageLogExpression>.LogExpressionEventArgs e)
        {
            // e.SecondaryValue carries the row values captured by LogSchemaAboutToChange, so an
            // expression that is inserted again gets its earlier values back.
            LogExpressionBase.RestoreRowValues(e.SecondaryValue, this, (r, v) => r.ExpressionValues.SetValue(e.Item, v));

            // Announces the new column; GetItemProperties will also list it, since it reads the
            // current expression list.
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<TransporterUsageLogExpression, TransporterRideRecord>(e.Item, m_saeModel)));
        }

        /// <summary>
        /// Monitors the log expressions binding lists for expressions that are about to be removed.
        /// </summary>
        private void LogSchemaAboutToChange(object sender, LogExpressionContainer<TransporterUsageLogExpression>.LogExpressionEventArgs e)
        {
            // The values must be captured before the loop below removes them from the rows. Each
            // row contributes a flag telling whether it had a value, plus the value itself, merged
            // into any earlier SecondaryValue.
            e.SecondaryValue = LogExpressionBase.CaptureRowValues(this, r => { LogExpressionBase.IExpressionValue cachedValue = null; return r.ExpressionValues.TryGetValue(e.Item, out cachedValue) ? Tuple.Create(true, cachedValue) : Tuple.Create(false, cachedValue); }, e.SecondaryValue);

            foreach (var row in this)
            {
                row.ExpressionValues.RemoveExpression(e.Item);
            }
            
            // Announces removal of the column so bound views drop it.
            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<TransporterUsageLogExpression, TransporterRideRecord>(e.Item, m_saeModel)));
        }

        private void SaeModel_ModelResetEvent(object sender, EventArgs e)
        {
            if (m_saeModel != null)
            {
                m_requestTime = m_saeModel.GetSettings().StartTime;
            }
        }

        internal DateTime GetCurrentTime()
        {
            return m_requestTime;
        }

        /// <summary>
        /// The record is indexed and linked to this log before the base insert, so ListChanged
        /// handlers can already find it by rider ID.
        /// </summary>
        protected override void InsertItem(int index, TransporterRideRecord item)
        {
            m_recordsByRiderID[item.RiderId] = item;
            item.AssociateWithUsageLog(this);
            base.InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            // Clears the list first, then the rider index.
            base.ClearItems();

            m_recordsByRiderID.Clear();
        }
        
        internal void RefreshBindings()
        { 
            ResetBindings();
        }

        #region ITypedList Members

        /// <summary>
        /// This interface allows dynamic columns to be suggested in DevExpress
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] accessors)
        {
            
            // When a grid asks for the nested properties of a Color-typed property, an empty set
            // stops it from expanding colors into sub-columns.
            if (accessors != null && accessors.Length > 0 && accessors[accessors.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color)))
            {
                return PropertyDescriptorCollection.Empty;
            }

            var retval = new List<PropertyDescriptor>();

            foreach(PropertyDescriptor descriptor in Descriptors)
            {
                retval.Add(descriptor);
            }
            
            // The duration column goes right after EndTimeDisplay; if that property were absent,
            // FindIndex gives -1 and the column would land at position 0.
            int index = retval.FindIndex(i => i.Name == nameof(TransporterRideRecord.EndTimeDisplay));
            retval.Insert(index + 1, new RiderPropertyDescriptor(m_saeModel));
            
            if (m_saeModel != null)
            {
                // Expression columns follow the static ones, in the order of the model's
                // log-expression list.
                foreach (TransporterUsageLogExpression expression in m_saeModel.GetUserDataSource().GetTransporterUsageLogExpressions())
                {
                    retval.Add(new ExpressionPropertyDescriptor<TransporterUsageLogExpression, TransporterRideRecord>(expression, m_saeModel));
                }
            }

            return new PropertyDescriptorCollection(retval.ToArray());
        }

        /// <summary>
        /// Computed duration column, filled only for complete records; other rows show an empty
        /// cell.
        /// </summary>
        private sealed class RiderPropertyDescriptor : DurationDescriptorBase
        {
            public RiderPropertyDescriptor(IUnitContext model) : base(model)
            {
            }

            public override Type ComponentType => typeof(TransporterRideRecord);

            public override object GetValue(object component)
            {
                // Any component that is not a TransporterRideRecord also yields null.
                TransporterRideRecord record = component as TransporterRideRecord;

                if (record != null && record.IsComplete)
                    return record.GetDuration(Context);

                return null;
            }
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        #endregion

        #region IDorvetecCollection<ITransporterUsageRecord> Members

        GalteZa.ITransporterUsageRecord GalteZa.IDorvetecCollection<GalteZa.ITransporterUsageRecord>.this[int index]
        {
            // Reads Items directly, so the index follows list order.
            get { return this.Items[index]; }
        }

        #endregion

        #region IEnumerable<ITransporterUsageRecord> Members

        IEnumerator<GalteZa.ITransporterUsageRecord> IEnumerable<GalteZa.ITransporterUsageRecord>.GetEnumerator()
        {
            // Presents each stored record as ITransporterUsageRecord through a casting enumerator
            // over Items.
            return new CastEnumerator<TransporterRideRecord, GalteZa.ITransporterUsageRecord>(Items);
        }
        #endregion

        public GalteZa.ILogExpressions RuntimeLogExpressions
        {
            get
            {
                // Returns the expression list only when the export settings for the model's system
                // requirements allow expression handlers; otherwise null.
                if (ExportSettings.For(m_saeModel.GetSystemRequirements()).IsExpressionHandlersAvailable())
                    return m_saeModel.GetUserDataSource().GetTransporterUsageLogExpressions();

                return null;
            }
        }

        public GalteZa.IDataExportBindings ExportBindings
        {
            get
            {
                // Same gating as RuntimeLogExpressions, but checked against the export-bindings
                // capability.
                if (ExportSettings.For(m_saeModel.GetSystemRequirements()).IsExportBindingsAvailable())
                    return m_saeModel.GetUserDataSource().GetTransporterUsageLog();

                return null;
            }
        }

        public GalteZa.IDataExportResult ExportForInteractive()
        {
            // Both export methods build from the same usage-log table and differ only in the
            // TableExportReason passed.
            return m_saeModel.GetUserDataSource().GetTransporterUsageLog().BuildExportWithExpressions(GalteZa.Extensions.TableExportReason.CacheForBatchOfReplications, null, null);
        }

        public GalteZa.IDataExportResult ExportForPlan()
        {
            return m_saeModel.GetUserDataSource().GetTransporterUsageLog().BuildExportWithExpressions(GalteZa.Extensions.TableExportReason.PlanCompletedSuccessfully, null, null);
        }


        #region Target Records
        /// <summary>
        /// Pairs one TargetResult with the rider ID that owns it. Every value is read through from
        /// the wrapped result each time it is accessed.
        /// </summary>
        private class TransporterTargetResult : GalteZa.ITargetResult
        {
            private string owner;
            private TargetResult record;

            internal TransporterTargetResult(string p, TargetResult newRecord)
            {
                owner = p;
                record = newRecord;
            }

            #region ITargetResult Members

            public GalteZa.ITarget Target => record.Target;

            public string Owner => owner;

            public double PlanValue => record.PlanValue;

            public string PlanStatus => record.PlanStatus;

            public double LowerBound => record.LowerBound;

            public double UpperBound => record.UpperBound;

            public double RiskAverage => record.Mean();

            public double RiskProportionWithinBounds => record.InBoundsRatio();

            public double RiskProportionAboveLowerBound => record.NotBelowRatio();

            public double RiskProportionBelowUpperBound => record.NotAboveRatio();

            public double RiskAboveLowerBoundProbability => record.DefaultNotBelowBound();

            public Color RiskAboveLowerBoundProbabilityColor => record.BelowBoundColor();

            public double RiskBelowUpperBoundProbability => record.DefaultNotAboveBound();

            public Color RiskBelowUpperBoundProbabilityColor => record.AboveBoundColor();

            public double RiskWithinBoundsProbability => record.DefaultInBoundsBound();

            public Color RiskWithinBoundsProbabilityColor => record.WithinBoundColor();
            public double UpperPercentile => record.LowerQuartile();
            public double LowerPercentile => record.UpperQuartile();
            #endregion
        }

        /// <summary>
        /// Null means the cache must be rebuilt; FlattenRecords fills it and ResetTargetResults
        /// clears it.
        /// </summary>
        private List<TransporterTargetResult> m_flattenedRecordsInList;
        /// <summary>
        /// Builds the cache once per reset. For each distinct rider ID in list order, the record
        /// comes from the rider index, so for a repeated ID only the last inserted record's results
        /// appear. Example: records A1, B, A2 give owners A and B, with A's results taken from A2
        /// only.
        /// </summary>
        void FlattenRecords()
        {
            if (m_flattenedRecordsInList != null)
                return;

            m_flattenedRecordsInList = new List<TransporterTargetResult>();

            foreach (string owner in Items.Select(p => p.RiderId).Distinct())
            {


                foreach (TargetResult record in GetRiderRecord(owner).GetTargetResults())
                {
                    m_flattenedRecordsInList.Add(new TransporterTargetResult(owner, record));
                }
            }
        }

        /// <summary>
        /// Call after records change, so the next count, index or enumeration rebuilds the
        /// flattened results.
        /// </summary>
        public void ResetTargetResults()
        {
            m_flattenedRecordsInList = null;
        }

        #region TargetResults Members

        int GalteZa.IDorvetecCollection<GalteZa.ITargetResult>.Count
        {
            get 
            { 
                // Every ITargetResult access builds the cache first if it is missing.
                FlattenRecords();
                return m_flattenedRecordsInList.Count; 
            }
        }

        #endregion

        #region IDorvetecCollection<ITargetResult> Members

        GalteZa.ITargetResult GalteZa.IDorvetecCollection<GalteZa.ITargetResult>.this[int index]
        {
            get 
            {
                FlattenRecords();
                return m_flattenedRecordsInList[index];
            }
        }
        #endregion

        #region IEnumerable<ITargetResult> Members

        IEnumerator<GalteZa.ITargetResult> IEnumerable<GalteZa.ITargetResult>.GetEnumerator()
        {
            FlattenRecords();
            return m_flattenedRecordsInList.GetEnumerator();
        }

        #endregion
        #endregion
        
        public void WriteXml(XmlWriter writer, XmlWriteContext context)
        {
            // An empty log writes nothing at all, not even an empty element.
            if (Count == 0)
                return;

            writer.WriteStartElement(UsageLogXmlElement);

            foreach (var item in Items)
            {
                item.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Each child element is parsed by CreateFromXml. A null result is reported to the helper
        /// as false and is not added, while accepted records go through InsertItem and are indexed.
        /// </summary>
        public bool ReadXml(XmlReader reader, LoadContext context, TableCollection tables, ConversionContext conversion)
        {
            return XmlHelper.ReadCollection(reader, UsageLogXmlElement, null,
                p =>
                {
                    var newRecord = TransporterRideRecord.CreateFromXml(reader, tables, conversion);
                    if (newRecord != null)
                    {
                        Add(newRecord);
                        return true;
                    }
                    return false;
                });
        }

        /// <summary>
        /// Writes the int 257 first, then the request time as a DateTime.ToBinary long, then the
        /// expression count as Int16. Convert.ToInt16 throws OverflowException above 32767. Next
        /// come the expression names, the record count and each record in list order, all written
        /// against the same expression list.
        /// </summary>
        public void WriteBinary(BinaryWriter writer, TransporterUsageLogExpressionList expressions)
        {
            writer.Write(257);
            writer.Write(m_requestTime.ToBinary());
            writer.Write(Convert.ToInt16(expressions.Count));
            foreach (var expression in expressions)
            {
                writer.Write(expression.GetName());
            }
            writer.Write(Count);
            foreach (var record in Items)
            {
                record.WriteBinary(writer, expressions);
            }
        }

        /// <summary>
        /// Reading is driven by BinaryLogIO.ReadRecords through callbacks. The header time is
        /// stored in m_requestTime, and records are built with one shared ConversionContext. Row
        /// references are collected per record and then assigned as an array, and expression values
        /// are matched to expressions by name.
        /// </summary>
        internal void ReadBinary(BinaryReader br, IUnitContext units, TableCollection tables, TransporterUsageLogExpressionList expressions, bool allowExpressionExpansion = false)
        {
            var executionHandler = new ConversionContext();
            foreach (var newRecord in BinaryLogIO.ReadRecords<TransporterRideRecord, List<RowRef>>(br,
                d => m_requestTime = d,
                (name1, name2, name3, name4, number, name5, name6, time1, time2, time3, time4, flag1, flag2, color1, color2) =>
                    new TransporterRideRecord(name1, name2, name3, name4, number, name5, name6, time1, time2, time3, time4, flag1, flag2, executionHandler, new Color?(color1), new Color?(color2)),
                record => new List<RowRef>(),
                (record, list, name, index) =>
                {
                    // Without tables, references keep only the table name. With tables, each name
                    // is resolved, and references to tables that cannot be found are dropped.
                    if (tables == null)
                    {
                        list.Add(new RowRef(name, index));
                    }
                    else
                    {
                        Table2 table = tables?.FindTable(name);
                        if (table != null)
                            list.Add(new RowRef(table, index));
                    }
                },
                (record, list) => record.RowReferences = list.ToArray(),
                (record, name, format, doubleValue, longValue, text) =>
                {
                    if (expressions != null)
                    {
                        TransporterUsageLogExpression expression = expressions.Find(p => NameComparer.AreEqual(p.GetName(), name));
                        // When expansion is allowed, an unknown name creates a new expression with
                        // the stored name and format and appends it to the list. Later records
                        // with that name then reuse it; without expansion their values are
                        // skipped.
                        if (expression == null & allowExpressionExpansion)
                        {
                            expression = new TransporterUsageLogExpression(null);
                            expression.SetName(name);
                            expression.DataFormat = format;
                            expressions.Add(expression);
                        }
                        if (expression != null)
                        {
                            LogExpressionBase.IExpressionValue value = LogExpressionBase.CreateValue(format, doubleValue, longValue, text);
                            record.ExpressionValues.SetValue(expression, value);
                        }
                    }
                },
                null,
                null))
            {
                // base.Add still passes through the overridden InsertItem, so loaded records are
                // indexed and linked like any other.
                base.Add(newRecord);
            }
        }
    }
}
