/*
 * Keeps a bindable list of resource usage records along with two lookup maps, one by resource id
 * and one by owner id, and keeps the maps in step through InsertItem and ClearItems. Through
 * ITypedList it gives grids the record's reflected properties. The EndTime property is wrapped so
 * that open records show nothing, a computed duration column follows it, and one column is added
 * for each log expression in the runner's model. Expression events invalidate, capture or restore
 * each row's expression values and then raise descriptor notifications. Target results are built
 * lazily per distinct owner and cached until any list change clears them, and the log is saved to
 * and loaded from XML or a binary stream.
 */
namespace App.Bindings {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using AddInContexts;
    using AddInRegistry;
    using App.Definitions;
    using App.Expressions2;
    using App.Expressions3;
    using App.Memory;
    using App.Properties;
    using App.Tables;
    using Csv;
    using Engine;
    using Parsing;
    using Resources;
    using global::Resources;
    using BinaryLogIO = global::Resources.BinaryLogIO;
    using GalteZa;
    using GalteZa.Extensions;
    using ValueProviders;
    using ExpressionEventArgs = App.Expressions2.LogExpressionContainer<App.Tables.ResourceUsageLogExpression>.LogExpressionEventArgs;

    /// <summary>
    /// 资源占用详细日志。
    /// </summary>
    internal class ResourceUsageLog : BindingList<ResourceUsageRecord>, IResourceUsageLog, IExportableLog, ITargetResults, ITypedList {

        #region 内部类
        /// <summary>
        /// Wraps the reflected EndTime descriptor so that a record without an end time yields null
        /// instead of its stored end value. Unfinished usage therefore shows as blank in bound
        /// views.
        /// </summary>
        private class EndTimeDescriptor : ResourceStateDescriptorBase {
            public EndTimeDescriptor(PropertyDescriptor descriptor) : base(descriptor) {
            }

            public override object GetValue(object component) {
                var record = component as ResourceUsageRecord;
                return record != null && record.HasEndTime ? this.innerDescriptor.GetValue(component) : null;
            }
        }

        /// <summary>
        /// Computed column that GetItemProperties inserts right after EndTime. It reports the
        /// record's actual duration in hours through the unit context, and null for records that
        /// are still open or for components that are not ResourceUsageRecord.
        /// </summary>
        private class ResourceStateDescriptor : DurationDescriptorBase {
            public ResourceStateDescriptor(IUnitContext unitContext) : base(unitContext) {
            }

            public override Type ComponentType {
                get {
                    return typeof(ResourceUsageRecord);
                }
            }

            public override object GetValue(object component) {
                var record = component as ResourceUsageRecord;
                return record != null && record.HasEndTime ? record.GetActualDurationHours(this.unitContext) : null;
            }
        }

        /// <summary>
        /// Read-only adapter that pairs an owner id with one result from that owner's record and
        /// exposes it as ITargetResult. Every getter forwards to the wrapped result on each access
        /// instead of storing values when the adapter is built.
        /// </summary>
        private class TargetResult : ITargetResult {
            private readonly string owner;
            private readonly App.Definitions.TargetResult result;

            internal TargetResult(string owner, App.Definitions.TargetResult result) {
                this.owner = owner;
                this.result = result;
            }

            public ITarget Target {
                get {
                    return this.result.Target;
                }
            }

            public string Owner {
                get {
                    return this.owner;
                }
            }

            public double PlanValue {
                get {
                    return this.result.PlanValue;
                }
            }

            public string PlanStatus {
                get {
                    return this.result.PlanStatus;
                }
            }

            public double LowerBound {
                get {
                    return this.result.LowerBound;
                }
            }

            public double UpperBound {
                get {
                    return this.result.UpperBound;
                }
            }

            public double RiskAverage {
                get {
                    return this.result.Mean();
                }
            }

            public double RiskProportionWithinBounds {
                get {
                    return this.result.InBoundsRatio();
                }
            }

            public double RiskProportionAboveLowerBound {
                get {
                    return this.result.NotBelowRatio();
                }
            }

            public double RiskProportionBelowUpperBound {
                get {
                    return this.result.NotAboveRatio();
                }
            }

            public double RiskAboveLowerBoundProbability {
                get {
                    return this.result.DefaultNotBelowBound();
                }
            }

            public Color RiskAboveLowerBoundProbabilityColor {
                get {
                    return this.result.BelowBoundColor();
                }
            }

            public double RiskBelowUpperBoundProbability {
                get {
                    return this.result.DefaultNotAboveBound();
                }
            }

            public Color RiskBelowUpperBoundProbabilityColor {
                get {
                    return this.result.AboveBoundColor();
                }
            }

            public double RiskWithinBoundsProbability {
                get {
                    return this.result.DefaultInBoundsBound();
                }
            }

            public Color RiskWithinBoundsProbabilityColor {
                get {
                    return this.result.WithinBoundColor();
                }
            }

            public double UpperPercentile {
                get {
                    return this.result.LowerQuartile();
                }
            }

            public double LowerPercentile {
                get {
                    return this.result.UpperQuartile();
                }
            }
        }
        #endregion

        /// <summary>
        /// Reflected once and shared by every instance. GetItemProperties builds a new list from
        /// this set on each call, so the per-log wrapper and expression columns are never added to
        /// it.
        /// </summary>
        private static readonly PropertyDescriptorCollection ItemProperties = TypeDescriptor.GetProperties(typeof(ResourceUsageRecord));

        /// <summary>
        /// Null when the parameterless data-binding constructor is used. Members that dereference
        /// it without a check, such as LogExpressions, the export properties and WriteBinary's
        /// sibling readers, need a real runner.
        /// </summary>
        private readonly ExperimentRunner runner;
        /// <summary>
        /// Assigned only by UpdateStartTime or by ReadBinary's start-time callback, and otherwise
        /// stays default(DateTime). WriteBinary writes whatever value it holds.
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// Holds the last record inserted for each owner id, so a later record with the same owner
        /// replaces the earlier entry. Entries are added in InsertItem and are dropped only by
        /// ClearItems.
        /// </summary>
        private Dictionary<string, ResourceUsageRecord> recordsByOwner = new Dictionary<string, ResourceUsageRecord>();

        /// <summary>
        /// Holds the last record inserted for each resource id, with the same overwrite rule as the
        /// owner map. Entries are added in InsertItem and are dropped only by ClearItems.
        /// </summary>
        private Dictionary<string, ResourceUsageRecord> recordsByResource = new Dictionary<string, ResourceUsageRecord>();

        // 缓存目标结果
        private List<TargetResult> targetResults;

        private const string XmlElementName = "ResourceUsageLog";

        /// <summary>
        /// 公开的构造方法仅用于数据绑定。
        /// </summary>
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public ResourceUsageLog() : this(null, false, true) {
        }

        /// <summary>
        /// Subscribes to runner events only when a runner is given. The start-time hook needs
        /// trackStartTime, and the three expression hooks need skipExpressionEvents to be false and
        /// the runner to have a model.
        /// </summary>
        public ResourceUsageLog(ExperimentRunner runner, bool skipExpressionEvents = false, bool trackStartTime = true) {
            this.runner = runner;
            // The start time is copied from the runner's settings each time a replacement is
            // requested. When trackStartTime is false the value stays unchanged until ReadBinary
            // sets it.
            if (this.runner != null & trackStartTime) {
                this.runner.AddReplacementRequested(new EventHandler(this.UpdateStartTime));
            }
            if (!skipExpressionEvents && this.runner != null && this.runner.GetModel() != null) {
                this.runner.GetModel().GetResourceUsageLogExpressions().ListChanged += this.OnLogExpressionListChanged;
                // The container's inserted events restore row values that were captured earlier.
                // Its changed events go to OnLogExpressionRemoved, which captures each row's value
                // and then drops it.
                this.runner.GetModel().ResourceUsageExpressionContainer.AddInsertedHandler(this.OnLogExpressionInserted);
                this.runner.GetModel().ResourceUsageExpressionContainer.AddChangedHandler(this.OnLogExpressionRemoved);
            }
        }

        public ExperimentRunner Simulation() {
            return this.runner;
        }

        /// <summary>
        /// 根据所有者标识获取占用记录。
        /// </summary>
        /// <param name="ownerId">所有者标识</param>
        /// <returns>占用记录实例</returns>
        public ResourceUsageRecord FindByOwner(string ownerId) {
            // TryGetValue leaves record null when the id is absent, so callers get null instead of
            // an exception. A null id still throws from the dictionary.
            ResourceUsageRecord record = null;
            this.recordsByOwner.TryGetValue(ownerId, out record);
            return record;
        }

        /// <summary>
        /// 根据资源标识获取占用记录。
        /// </summary>
        /// <param name="resourceId">资源标识</param>
        /// <returns>占用记录实例</returns>
        public ResourceUsageRecord FindByResource(string resourceId) {
            ResourceUsageRecord record = null;
            this.recordsByResource.TryGetValue(resourceId, out record);
            return record;
        }

        /// <summary>
        /// Only ItemChanged is handled here. Expression additions and removals come in through the
        /// container handlers registered in the constructor.
        /// </summary>
        private void OnLogExpressionListChanged(object sender, ListChangedEventArgs e) {
            if (e.ListChangedType == ListChangedType.ItemChanged) {
                // NewIndex is used to find the expression that changed in the model's list.
                ResourceUsageLogExpression expression = this.runner.GetModel().GetResourceUsageLogExpressions()[e.NewIndex];
                foreach (ResourceUsageRecord record in this) {
                    // Each row discards its value for the changed expression. The changed property
                    // name is passed along, or null when the event carries no property descriptor.
                    record.Expressions.Invalidate(expression, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }
                // A new descriptor for the same expression tells bound grids to rebuild that
                // column. Raising the event through OnListChanged also clears the cached target
                // results.
                this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged,
                    new ExpressionPropertyDescriptor<ResourceUsageLogExpression, ResourceUsageRecord>(expression, this.runner)));
            }
        }

        private void OnLogExpressionInserted(object sender, ExpressionEventArgs e) {
            // SecondaryValue carries what OnLogExpressionRemoved captured. Those values are
            // written back into the rows before PropertyDescriptorAdded is raised, so the new
            // column is already filled when grids build it.
            LogExpressionBase.RestoreRowValues(e.SecondaryValue, this, (record, value) => record.Expressions.SetValue(e.Item, value));
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded,
                new ExpressionPropertyDescriptor<ResourceUsageLogExpression, ResourceUsageRecord>(e.Item, this.runner)));
        }

        private void OnLogExpressionRemoved(object sender, ExpressionEventArgs e) {
            // Before anything is removed, each row's value for the expression is captured as a
            // (found, value) pair and stored back into SecondaryValue. Rows that had no value are
            // recorded with false, and the insertion handler later uses these pairs to restore the
            // values.
            e.SecondaryValue = LogExpressionBase.CaptureRowValues(this, record => {
                if (record.Expressions.TryGetValue(e.Item, out LogExpressionBase.IExpressionValue value)) {
                    return Tuple.Create(true, value);
                }
                return Tuple.Create(false, value);
            }, e.SecondaryValue);
            // 清除每行的动态属性值
            foreach (var record in this) {
                // After the capture, the expression's value is removed from every row so no record
                // keeps an entry for an expression the model no longer shows.
                record.Expressions.Remove(e.Item);
            }
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted,
                new ExpressionPropertyDescriptor<ResourceUsageLogExpression, ResourceUsageRecord>(e.Item, this.runner)));
        }

        /// <summary>
        /// Copies the start time from the runner's current settings when the runner raises its
        /// replacement request.
        /// </summary>
        private void UpdateStartTime(object sender, EventArgs e) {
            this.startTime = this.runner.GetSettings().StartTime;
        }

        internal DateTime StartTime() {
            return this.startTime;
        }

        /// <summary>
        /// ResetBindings raises a Reset notification through OnListChanged, so it also drops the
        /// cached target results.
        /// </summary>
        internal void RefreshBindings() {
            base.ResetBindings();
        }

        /// <summary>
        /// Both lookup maps are updated and the record gets this list as its data context before
        /// the base insert raises ListChanged. Handlers of that event can therefore already find
        /// the record by either id.
        /// </summary>
        protected override void InsertItem(int index, ResourceUsageRecord item) {
            this.recordsByResource[item.ResourceId] = item;
            this.recordsByOwner[item.OwnerId] = item;
            item.SetDataContext(this);
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Every notification type, whether an item change, addition, reset or descriptor change,
        /// clears the target result cache after the listeners have run.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e) {
            base.OnListChanged(e);
            this.InvalidateTargetResults();
        }

        /// <summary>
        /// The base clear raises its reset first, and the lookup maps are emptied after that.
        /// </summary>
        protected override void ClearItems() {
            base.ClearItems();
            this.recordsByOwner.Clear();
            this.recordsByResource.Clear();
        }

        /// <inheritdoc/>
        public ILogExpressions LogExpressions {
            get {
                return this.runner.GetModel().GetResourceUsageLogExpressions();
            }
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
            if (listAccessors != null && listAccessors.Length != 0) {
                var lastAccessor = listAccessors[listAccessors.Length - 1];
                // When the last accessor is a record's state-interval list, that list's own item
                // properties are returned. A Color accessor gets no child columns at all.
                if (lastAccessor.PropertyType.Equals(typeof(ResourceUsageRecord.StateIntervalList))) {
                    return ResourceUsageRecord.StateIntervalList.GetStateItemProperties(this.runner);
                } else if (lastAccessor.PropertyType.Equals(typeof(Color))) {
                    return PropertyDescriptorCollection.Empty;
                }
            }

            // Example: if reflection yields A, EndTime and B, the result is A, the wrapped
            // EndTime, the duration column and B, followed by one column for each model
            // expression.
            var properties = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor property in ItemProperties) {
                if (property.Name == PropertyNameResolver<ResourceUsageRecord>.GetName(r => r.EndTime)) {
                    properties.Add(new EndTimeDescriptor(property));
                } else {
                    properties.Add(property);
                }
            }

            // If EndTime were missing, FindIndex would return -1 and the duration column would be
            // inserted at position 0.
            int endTimeIndex = properties.FindIndex(p => p.Name == PropertyNameResolver<ResourceUsageRecord>.GetName(r => r.EndTime));
            properties.Insert(endTimeIndex + 1, new ResourceStateDescriptor(this.runner));

            // 动态属性
            if (this.runner != null) {
                foreach (ResourceUsageLogExpression expression in this.runner.GetModel().GetResourceUsageLogExpressions()) {
                    properties.Add(new ExpressionPropertyDescriptor<ResourceUsageLogExpression, ResourceUsageRecord>(expression, this.runner));
                }
            }
            return new PropertyDescriptorCollection(properties.ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors) {
            return null;
        }

        /// <inheritdoc/>
        IResourceUsageRecord IDorvetecCollection<IResourceUsageRecord>.this[int index] {
            get {
                // Reads the underlying Items directly, so an index out of range throws from the
                // inner list.
                return this.Items[index];
            }
        }

        /// <inheritdoc/>
        IEnumerator<IResourceUsageRecord> IEnumerable<IResourceUsageRecord>.GetEnumerator() {
            // Enumerates Items as IResourceUsageRecord through a casting wrapper, without building
            // a copied list.
            return new CastEnumerator<ResourceUsageRecord, IResourceUsageRecord>(this.Items);
        }

        /// <inheritdoc/>
        public ILogExpressions RuntimeLogExpressions {
            get {
                // Returns null when the project's export settings turn runtime logging off, so
                // callers treat null as disabled.
                return ExportSettings.From(this.runner.GetProject()).IsRuntimeLogEnabled() ? this.runner.GetModel().GetResourceUsageLogExpressions() : null;
            }
        }

        /// <inheritdoc/>
        public IDataExportBindings ExportBindings {
            get {
                // Returns null when export is disabled in the project's export settings.
                return ExportSettings.From(this.runner.GetProject()).IsExportEnabled() ? this.runner.GetModel().GetResourceUsageExportBindings() : null;
            }
        }

        /// <inheritdoc/>
        public IDataExportResult ExportForInteractive() {
            // Both export methods call the model's export bindings directly, without the enabled
            // check that ExportBindings makes, and differ only in the export reason they pass.
            return this.runner.GetModel().GetResourceUsageExportBindings().Export(TableExportReason.Interactive, null, null);
        }

        /// <inheritdoc/>
        public IDataExportResult ExportForPlan() {
            return this.runner.GetModel().GetResourceUsageExportBindings().Export(TableExportReason.Plan, null, null);
        }

        /// <summary>
        /// Builds the cache by taking each distinct owner id in item order, looking up its record
        /// through FindByOwner, and turning each of that record's node usages into one
        /// TargetResult. Example: items owned by A, B, A give the owners A and B, and only the A
        /// record that the owner map returns, which is the last one inserted, contributes A's
        /// results.
        /// </summary>
        private List<TargetResult> GetTargetResults() {
            if (this.targetResults == null) {
                this.targetResults = new List<TargetResult>();
                foreach (var owner in this.Items.Select(r => r.OwnerId).Distinct()) {
                    foreach (var result in this.FindByOwner(owner).EnumerateNodeUsage()) {
                        this.targetResults.Add(new TargetResult(owner, result));
                    }
                }
            }
            return this.targetResults;
        }

        /// <summary>
        /// 清除目标函数值
        /// </summary>
        public void InvalidateTargetResults() {
            this.targetResults = null;
        }

        /// <inheritdoc/>
        int IDorvetecCollection<ITargetResult>.Count {
            get {
                // Count, the indexer and the enumerator all go through GetTargetResults, so
                // whichever is called first after a list change rebuilds the cache.
                return this.GetTargetResults().Count;
            }
        }

        /// <inheritdoc/>
        ITargetResult IDorvetecCollection<ITargetResult>.this[int index] {
            get {
                return this.GetTargetResults()[index];
            }
        }

        /// <inheritdoc/>
        IEnumerator<ITargetResult> IEnumerable<ITargetResult>.GetEnumerator() {
            return this.GetTargetResults().GetEnumerator();
        }
        #region 数据处理
        /// <summary>
        /// 将占用日志序列化为 xml 文件。
        /// </summary>
        /// <param name="writer">xml 文件的临时写入器</param>
        /// <param name="context">写入上下文</param>
        public void WriteXml(XmlWriter writer, XmlWriteContext context) {
            // An empty log writes nothing, not even an empty element.
            if (this.Count == 0) {
                return;
            }
            writer.WriteStartElement(XmlElementName);
            foreach (var record in this.Items) {
                record.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// 从 xml 文件反序列化为占用日志。
        /// </summary>
        /// <param name="reader">xml 文件的临时读入器</param>
        /// <param name="loadContext">加载上下文</param>
        /// <param name="unitContext">单位上下文</param>
        /// <param name="tables">表集合</param>
        /// <param name="context">转换上下文</param>
        public bool ReadXml(XmlReader reader, LoadContext loadContext, IUnitContext unitContext, TableCollection tables, ConversionContext context) {
            // Each element is parsed by ResourceUsageRecord.ReadXml from the shared reader.
            // Non-null records are added through InsertItem, which fills the lookup maps, and the
            // callback returns whether a record was read.
            return XmlHelper.ReadElements(reader, XmlElementName, null, elementReader => {
                var record = ResourceUsageRecord.ReadXml(reader, unitContext, tables, context);
                if (record != null) {
                    this.Add(record);
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// 将占用日志序列化为 bin 文件。
        /// </summary>
        /// <param name="writer">bin 文件的临时写入器</param>
        /// <param name="expressions">日志表达式列表</param>
        public void WriteBinary(BinaryWriter writer, ResourceLogExpressionList expressions) {
            // Layout in order: a fixed int, the start time in DateTime.ToBinary form, the
            // expression count as Int16, each expression name, the record count as Int32, and then
            // each record written against the same expression list. Convert.ToInt16 throws
            // OverflowException when there are more than 32767 expressions.
            writer.Write(257);
            writer.Write(this.startTime.ToBinary());
            writer.Write(Convert.ToInt16(expressions.Count));
            foreach (ResourceUsageLogExpression expression in expressions) {
                writer.Write(expression.GetName());
            }
            writer.Write(this.Count);
            foreach (var record in this.Items) {
                record.WriteBinary(writer, expressions);
            }
        }
        /// <summary>
        /// 从 bin 文件反序列化为占用日志
        /// </summary>
        /// <param name="reader">bin 文件的临时读入器</param>
        /// <param name="unitContext">单位上下文</param>
        /// <param name="tables">表集合</param>
        /// <param name="expressions">日志表达式列表</param>
        /// <param name="createMissingExpressions">缺少表达式时新建</param>
        internal void ReadBinary(BinaryReader reader, IUnitContext unitContext, TableCollection tables, ResourceLogExpressionList expressions, bool createMissingExpressions = false) {
            // One conversion context is shared by every record built from this stream.
            var context = new ConversionContext();
            // Local factory passed to BinaryLogIO.Read. It builds the record with the captured
            // unit and conversion contexts, then sets the resource color and unit-tracking fields
            // that the constructor does not accept.
            ResourceUsageRecord CreateRecord(string id1, string id2, string name1, string name2, string name3, int number, bool flag1, bool flag2, DateTime start, DateTime end, Color color1, Color color2, string text, double value1, double value2, double value3, Color resourceColor, int currentUnitsOwned, double timeWeightedCumulativeUnits, DateTime lastUpdateTime, string text1, string text2, string text3, string text4, bool flag3) {
                return new ResourceUsageRecord(id1, id2, name1, name2, name3, number, flag1, flag2, start, end, color1, color2, text, value1, value2, value3, unitContext, text1, text2, text3, text4, flag3, context) {
                    resourceColor = resourceColor,
                    currentUnitsOwned = currentUnitsOwned,
                    timeWeightedCumulativeUnits = timeWeightedCumulativeUnits,
                    lastUpdateTime = lastUpdateTime
                };
            }
            // Without a table collection, the row reference keeps only the table name. With one,
            // rows whose table cannot be found are dropped instead of being kept by name.
            void AddNode(ResourceUsageRecord record, List<RowRef> nodes, string tableName, int row) {
                if (tables == null) {
                    nodes.Add(new RowRef(tableName, row));
                } else {
                    var table = tables.FindTable(tableName);
                    if (table != null) {
                        nodes.Add(new RowRef(table, row));
                    }
                }
            }
            // Matches values to expressions by name through NameComparer, and a null expression
            // list stores nothing. An unmatched name is ignored unless createMissingExpressions is
            // set, in which case an expression with that name and data format is added to the list
            // and receives the value.
            void SetExpressionValue(ResourceUsageRecord record, string name, ExpressionDataFormat format, double number, long integer, string text) {
                if (expressions != null) {
                    var expression = expressions.Find(e => NameComparer.AreEqual(e.GetName(), name));
                    if (expression == null && createMissingExpressions) {
                        expression = new ResourceUsageLogExpression(null);
                        expression.SetName(name);
                        expression.DataFormat = format;
                        expressions.Add(expression);
                    }
                    if (expression != null) {
                        var value = LogExpressionBase.CreateValue(format, number, integer, text);
                        record.Expressions.SetValue(expression, value);
                    }
                }
            }
            // Callbacks in the order they are passed: start-time setter, record factory,
            // state-interval appender, node list factory, node adder, a finisher that stores the
            // nodes as an array, and the expression value setter. Each record yielded is added
            // through InsertItem, which updates the lookup maps.
            foreach (var record in BinaryLogIO.Read<ResourceUsageRecord, List<RowRef>>(reader,
                value => this.startTime = value,
                CreateRecord,
                (item, start, end, name, state, units) => item.stateChanges.Add(new ResourceUsageRecord.StateInterval(name, state, units, start, end)),
                item => new List<RowRef>(),
                AddNode,
                (item, nodes) => item.nodes = nodes.ToArray(),
                SetExpressionValue,
                null,
                null)) {
                this.Add(record);
            }
        }
        #endregion
    }
}
