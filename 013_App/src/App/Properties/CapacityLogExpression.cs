/*
 * Defines two kinds of log expressions, one for resource capacity and one for resource info,
 * together with collections that bind each kind to a FacilityModel. ResourceRecord2 and
 * ResourceRecordList2 hold a snapshot of resources whose extra columns come from the model's info
 * log expressions. The list subscribes to that expression collection and to Model.ResourceInfos,
 * so that changes to expressions, insertions and removals clear, restore or capture per-row values
 * and update the grid columns through ListChanged. Records and lists are written to XML and to a
 * versioned binary layout, and ReadBinary rebuilds rows from that layout. ResourceListRequirement
 * resolves a typed list name and resource name against the model, reports failures through
 * IDataErrorInfo and raises PropertyChanged when their status flips.
 */
namespace App.Properties
{
    using System.Xml;
    using AddInContexts;
    using App.Facility;
    using ValueProviders;

    // ResourceCapacityLogExpression
    /// <summary><para>An expression that is part of the <see cref="App.Bindings.CapacityLogExpressionCollection" /> collection.
    /// Allows the modeler to take specific logging measurements against a resource's capacity.</para></summary>
    internal class CapacityLogExpression : LogExpressionBase
    {
        /// <summary>
        /// ReadFromXml compares the reader's current element to this name, and
        /// LogExpressionXmlElement hands the same name to the base class.
        /// </summary>
        private const string XmlElementName = "ResourceCapacityLogExpression";

        public CapacityLogExpression(FacilityModel processOrContainer)
          : base(processOrContainer)
        {
        }

        /// <summary>
        /// Counts the capacity log expressions on the given model, not on the model this expression
        /// belongs to.
        /// </summary>
        protected override int GetLogExpressionCount(FacilityModel processOrContainer) => processOrContainer.GetCapacityLogExpressions().Count;

        /// <summary>
        /// Uses an exact, case-sensitive string match, unlike the case-insensitive column lookup in
        /// ResourceRecord2.
        /// </summary>
        protected override bool HasNamedExpression(FacilityModel processOrContainer, string name) => processOrContainer.GetCapacityLogExpressions().Find(lf => lf.GetName() == name) != null;

        protected override string WarningNomenPrefix => "ResourceCapacityLogExpression_";

        protected override string WarningHeading => ResourceStrings.afi();

        /// <summary>
        /// Formats the resource string with the expression's current name, so the text follows a
        /// rename.
        /// </summary>
        protected override string WarningContent => string.Format(ResourceStrings.afI(), GetName());

        protected override string ExpressionPropertyDescription => ResourceStrings.afh();

        protected override string LogExpressionXmlElement => XmlElementName;

        /// <summary>
        /// The reader must already be on the element start. Any other element gives null, so the
        /// caller can skip it. A match is created through the model's CreateLink2 and then reads
        /// its own content.
        /// </summary>
        internal static CapacityLogExpression ReadFromXml(XmlReader source, LoadContext context, FacilityModel officialProcessOrContainer)
        {
            if (source.Name == XmlElementName)
            {
                var exp = officialProcessOrContainer.CreateLink2();
                exp.ReadXml(source, context);
                return exp;
            }

            return null;
        }
    }
}

namespace App.Bindings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using AddInContexts;
    using AddInRegistry;
    using App.Expressions2;
    using App.Expressions3;
    using App.Facility;
    using App.Memory;
    using App.Properties;
    using Csv;
    using Engine;
    using Parsing;
    using PropertyGrid;
    using Resources;
    using BinaryLogIO = global::Resources.BinaryLogIO;
    using global::Resources;
    using Dorvetec.Containers;
    using GalteZa;
    using GalteZa.Extensions;
    using ValueProviders;

    /// <summary>A collection of <see cref="CapacityLogExpression" /> that are compiled against a specific model.
    /// Allows the modeler to take specific logging measurements across all of the Resource instances of those compiled entities.</summary>
    internal class CapacityLogExpressionCollection : LogExpressionCollection<CapacityLogExpression>
    {
        public CapacityLogExpressionCollection(FacilityModel processOrContainer) : base(processOrContainer) { }

        protected override string LogExpressionsXmlElement => "ResourceCapacityLogExpressions";

        /// <summary>
        /// Passes this collection's Model as the owner, so expressions read from XML attach to the
        /// same model.
        /// </summary>
        protected override CapacityLogExpression CreateFromXml(XmlReader source, LoadContext context) => CapacityLogExpression.ReadFromXml(source, context, Model);

        protected override CapacityLogExpression CreateLogExpression(FacilityModel processOrContainer) => new CapacityLogExpression(processOrContainer);

        /// <summary>
        /// Each of the three notify hooks forwards to Model.ResourceCapacities. The
        /// null-conditional makes them do nothing when the collection has no model, and the removal
        /// hook then returns null.
        /// </summary>
        protected override void NotifyLogExpressionChanged(CapacityLogExpression expression, int index) => Model?.ResourceCapacities.ProcessRemoval(expression, index);

        protected override void NotifyLogExpressionInserted(CapacityLogExpression expression, int index, object oldValue) => Model?.ResourceCapacities.ProcessInsertion(expression, index, oldValue);

        protected override object NotifyLogExpressionRemoved(CapacityLogExpression expression) => Model?.ResourceCapacities.ProcessChange(expression);
    }

    // ResourceInfoRecord
    /// <summary><para>A snapshot of information about a Resource in the model.</para></summary>
    /// <remarks><para>The snapshot includes the resource id, name and display category,
    /// as well as the values for any of the custom expression columns defined in the
    /// <see cref="InfoLogExpressionCollection" /> collection.</para></remarks>
    internal class ResourceRecord2 : IResourceInfoRecord, IRuntimeLogRecord, IExpressionEvaluator<InfoLogExpression>
    {
        private readonly string resourceId;
        private readonly string resourceName;
        private readonly string resourceDisplayCategory;
        /// <summary>
        /// Set only by AttachToList, which ResourceRecordList2.InsertItem calls. Both column
        /// lookups by name go through it, so a record must be in a list before they are used.
        /// </summary>
        private ResourceRecordList2 owningLog;
        /// <summary>
        /// Per-expression results for this row, keyed by InfoLogExpression. The list's handlers add
        /// to it, clear it and remove from it when expressions change.
        /// </summary>
        private readonly LogExpressionResultStore<InfoLogExpression, InfoLogExpressionCollection> customColumnValues = new LogExpressionResultStore<InfoLogExpression, InfoLogExpressionCollection>();

        /// <summary>
        /// Values are stored as given. Nulls are allowed, and WriteBinary writes them as empty
        /// strings.
        /// </summary>
        public ResourceRecord2(string id, string name, string displayCategory)
        {
            resourceId = id;
            resourceName = name;
            resourceDisplayCategory = displayCategory;
        }

        internal void AttachToList(ResourceRecordList2 snapshotLog) => owningLog = snapshotLog;

        /// <summary><para>The unique identifier of the Resource.</para></summary>
        [DisplayName("Resource Id"), Obfuscation(Exclude = true)]
        public string ResourceId => resourceId;

        /// <summary><para>The name of the Resource.</para></summary>
        [DisplayName("Resource Name"), Obfuscation(Exclude = true)]
        public string ResourceName => resourceName;

        /// <summary><para>The DisplayCategory of the Resource, which places the resource in
        /// a hierarchy.</para></summary>
        [DisplayName("Display Category"), Obfuscation(Exclude = true)]
        public string DisplayCategory => resourceDisplayCategory;

        /// <summary><para>Provides access to the collection of values for each <see cref="InfoLogExpression" />.</para></summary>
        [Browsable(false)]
        public LogExpressionResultStore<InfoLogExpression, InfoLogExpressionCollection> ExpressionValues => customColumnValues;

        /// <summary>
        /// Looks up by expression object and passes the caller's run state, while the name-based
        /// lookups below pass null.
        /// </summary>
        public object GetExpressionValue(InfoLogExpression expression, IUnitContext runState) => customColumnValues.GetValue(expression, runState, true);

        /// <summary>
        /// Returns the value of a custom column based on the column name.  The column name
        /// is case insensitive.
        /// </summary>
        /// <param name="columnName">The name of a <see cref="InfoLogExpression"/> from the parent <see cref="ResourceRecordList2"/>
        /// that also exist in <see cref="ExpressionValues"/>.</param>
        /// <returns>Value of the custom column for the <see cref="ResourceRecord2"/></returns>
        public object GetCustomColumnValue(string columnName)
        {
            // The lookup walks owningLog, its runner and the model's info log expressions, then
            // compares names ignoring case, so "cost" finds an expression named "Cost".
            if (columnName == null) throw new ArgumentNullException(nameof(columnName));

            var logExpression = owningLog.GetContainer().GetFacilityModel().GetInfoLogExpressions()
                .Find(zz => string.Compare(zz.GetName(), columnName, true) == 0);

            // Throws when no expression matches; the interface version below returns null instead.
            if (logExpression == null) throw new ArgumentException("Custom column not found", nameof(columnName));

            return customColumnValues.GetValue(logExpression, null, true);
        }

        /// <summary>
        /// Same case-insensitive lookup as GetCustomColumnValue, but an unknown column yields null
        /// rather than an exception.
        /// </summary>
        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof(columnName));

            var logExpression = owningLog.GetContainer().GetFacilityModel().GetInfoLogExpressions()
                .Find(zz => string.Compare(zz.GetName(), columnName, true) == 0);

            if (logExpression == null)
                return null;

            return customColumnValues.GetValue(logExpression, null, true);
        }

        /// <summary>
        /// Record layout: the int 257, then id, name and display category as strings, then the
        /// store's values for expressionsToPersist. The reader's record factory receives the three
        /// strings in this order, so the writes must stay in step.
        /// </summary>
        internal void WriteBinary(BinaryWriter target, InfoLogExpressionCollection expressionsToPersist)
        {
            // Version
            target.Write(257);

            // The built-in values.
            target.Write(resourceId ?? string.Empty);
            // BinaryWriter.Write(string) throws on null, so each missing value becomes an empty
            // string.
            target.Write(resourceName ?? string.Empty);
            target.Write(resourceDisplayCategory ?? string.Empty);

            // And finally, the custom expressions.
            customColumnValues.WriteBinary(target, expressionsToPersist);
        }
    }

    /// <summary><para>A snapshot of the state of all Resource instances in the model.</para>
    /// <para>The snapshot also contains a copy of the values for any <see cref="InfoLogExpression" /> which
    /// were enabled when the log was taken.</para>
    /// </summary>
    internal class ResourceRecordList2 : BindingList<ResourceRecord2>, IResourceInfoLog, IDorvetecCollection<IResourceInfoRecord>, IEnumerable<IResourceInfoRecord>, IExportableLog, IRuntimeLog<IResourceInfoRecord>, ITypedList
    {
        /// <summary>
        /// Null when the parameterless constructor is used. GetItemProperties then exposes only the
        /// standard columns, while the export members dereference it directly.
        /// </summary>
        private readonly ExperimentRunner site;
        /// <summary>
        /// Built once for the type and shared by every list; each GetItemProperties result starts
        /// with these descriptors.
        /// </summary>
        private static readonly PropertyDescriptorCollection standardProperties = TypeDescriptor.GetProperties(typeof(ResourceRecord2));

        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public ResourceRecordList2() : this(null, false) { }

        /// <summary>
        /// Wires the three handlers only when noAutoWire is false and both the runner and its model
        /// exist. The inserted and changed handlers go on Model.ResourceInfos, and ListChanged goes
        /// on the expression collection.
        /// </summary>
        public ResourceRecordList2(ExperimentRunner site, bool noAutoWire = false)
        {
            this.site = site;
            if (!noAutoWire && this.site != null && this.site.GetFacilityModel() != null)
            {
                this.site.GetFacilityModel().GetInfoLogExpressions().ListChanged += CustomColumns_ListChanged;
                this.site.GetFacilityModel().ResourceInfos.AddInsertedHandler(CustomColumns_Inserted);
                this.site.GetFacilityModel().ResourceInfos.AddChangedHandler(CustomColumns_Removed);
            }
        }

        public ExperimentRunner GetContainer() => site;

        private void CustomColumns_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                // For an ItemChanged event, NewIndex is used to find the changed expression in the
                // registry. Cached values for it are cleared in every row, limited to the changed
                // property when one is named, before grids are told the column changed.
                var expressionChanged = site.GetFacilityModel().GetInfoLogExpressions()[e.NewIndex];
                foreach (var r in this)
                    r.ExpressionValues.RemoveMatching(expressionChanged, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);

                // Only ItemChanged is handled here; inserts and removals of columns come through
                // the two handlers below. A fresh descriptor wrapping the expression tells bound
                // grids which column to redraw.
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged,
                    new ExpressionPropertyDescriptor<InfoLogExpression, ResourceRecord2>(expressionChanged, site)));
            }
        }

        /// <summary>
        /// e.SecondaryValue carries row values, such as those CustomColumns_Removed stored in it.
        /// RestoreRowValues writes them back row by row through SetResultFromObject before grids
        /// learn of the added column.
        /// </summary>
        private void CustomColumns_Inserted(object sender, LogExpressionContainer<InfoLogExpression>.LogExpressionEventArgs e)
        {
            LogExpressionBase.RestoreRowValues<ResourceRecord2>(e.SecondaryValue, this, (record, newValue) => record.ExpressionValues.SetResultFromObject(e.Item, newValue));

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, new ExpressionPropertyDescriptor<InfoLogExpression, ResourceRecord2>(e.Item, site)));
        }

        /// <summary>
        /// The order matters: values are captured before the expression is removed from each row,
        /// otherwise they would be lost. The captured set is combined with any existing
        /// e.SecondaryValue and stored back on the event arguments.
        /// </summary>
        private void CustomColumns_Removed(object sender, LogExpressionContainer<InfoLogExpression>.LogExpressionEventArgs e)
        {
            var customColumnValues = LogExpressionBase.CaptureRowValues<ResourceRecord2>(this, r =>
              {
                  // Each row yields a (found, value) pair, so a row with no stored result is told
                  // apart from one whose result is null.
                  LogExpressionBase.IExpressionValue value = null;

                  if (r.ExpressionValues.TryGetResult(e.Item, out value))
                      return Tuple.Create(true, value);

                  return Tuple.Create(false, value);
              }, e.SecondaryValue);
            e.SecondaryValue = customColumnValues;

            foreach (var r in this)
                r.ExpressionValues.Remove(e.Item);

            OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, new ExpressionPropertyDescriptor<InfoLogExpression, ResourceRecord2>(e.Item, site)));
        }

        /// <summary>
        /// Attaching before the base insert means handlers of the resulting ListChanged already see
        /// owningLog set. Add, including the one in ReadBinary, goes through here.
        /// </summary>
        protected override void InsertItem(int index, ResourceRecord2 item)
        {
            item.AttachToList(this);
            base.InsertItem(index, item);
        }

        internal void RefreshBindings()
        {
            // ResetBindings raises a Reset ListChanged, so bound views re-read every row.
            ResetBindings();
        }

        /// <summary>
        /// Columns are the standard record properties followed by one ExpressionPropertyDescriptor
        /// per info log expression, in the model's order.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // If the last accessor is a Color property, then we need to
            // lie to devexpress, and NOT return any properties for it.
            if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color)))
            {
                return PropertyDescriptorCollection.Empty;
            }

            var dynamicCollection = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor propDesc in standardProperties)
                dynamicCollection.Add(propDesc);

            if (site != null)
            {
                foreach (var customLogExpressionColumn in site.GetFacilityModel().GetInfoLogExpressions())
                    dynamicCollection.Add(new ExpressionPropertyDescriptor<InfoLogExpression, ResourceRecord2>(customLogExpressionColumn, site));
            }

            return new PropertyDescriptorCollection(dynamicCollection.ToArray());
        }

        /// <summary>
        /// Returning null gives the list no name for data binding.
        /// </summary>
        public string GetListName(PropertyDescriptor[] listAccessors) => null;

        IResourceInfoRecord IDorvetecCollection<IResourceInfoRecord>.this[int index] => Items[index];

        /// <summary>
        /// Enumerates the underlying items as IResourceInfoRecord without copying them.
        /// </summary>
        IEnumerator<IResourceInfoRecord> IEnumerable<IResourceInfoRecord>.GetEnumerator() =>
            new CastEnumerator<ResourceRecord2, IResourceInfoRecord>(Items);

        #region Implementation of IRuntimeLog<IResourceInfoRecord>.
        /// <summary>
        /// Yields the model's info log expressions only when ExportSettings.A(site.aZ()).Bj() is
        /// true, and null otherwise; it needs a non-null site.
        /// </summary>
        public ILogExpressions RuntimeLogExpressions =>
          ExportSettings.A(site.aZ()).Bj() ? site.GetFacilityModel().GetInfoLogExpressions() : (ILogExpressions)null;

        /// <summary>
        /// Same pattern as above, gated by Bk(), and returns the model's resource info log as the
        /// export bindings.
        /// </summary>
        public IDataExportBindings ExportBindings =>
          ExportSettings.A(site.aZ()).Bk() ? site.GetFacilityModel().GetResourceInfoLog() : (IDataExportBindings)null;

        /// <summary>
        /// Both export methods call A on the model's resource info log; they differ only in the
        /// TableExportReason they pass, with null cache and object arguments.
        /// </summary>
        public IDataExportResult ExportForInteractive() =>
          site.GetFacilityModel().GetResourceInfoLog().A(TableExportReason.ResourceInfoLogForInteractive, (IAddInDataCache)null, (AttachedObjectType)null);

        public IDataExportResult ExportForPlan() =>
          site.GetFacilityModel().GetResourceInfoLog().A(TableExportReason.ResourceInfoLogForPlan, (IAddInDataCache)null, (AttachedObjectType)null);
        #endregion

        private const string XmlRootName = "ResourceInfoLog";

        /// <summary>
        /// Writes the log as a ResourceInfoLog block, a Resource element per record with its id,
        /// name and display category (as the other result logs write theirs); an empty log writes
        /// no element at all. The custom column values are kept by WriteBinary.
        /// </summary>
        public void WriteXml(XmlWriter writer, XmlWriteContext context)
        {
            if (Count == 0)
            {
                return;
            }
            writer.WriteStartElement(XmlRootName);
            foreach (ResourceRecord2 record in Items)
            {
                writer.WriteStartElement("Resource");
                XmlHelper.WriteStringAttribute(writer, "Id", record.ResourceId);
                XmlHelper.WriteStringAttribute(writer, "Name", record.ResourceName);
                XmlHelper.WriteStringAttribute(writer, "DisplayCategory", record.DisplayCategory);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Layout: the int 257, an Int16 expression count, each expression name, an int record
        /// count, then each record's block. For example, expressions "A" and "B" with three rows
        /// give 257, 2, "A", "B", 3, then three blocks each starting with 257.
        /// </summary>
        public void WriteBinary(BinaryWriter target, InfoLogExpressionCollection expressionsToPersist)
        {
            // Version
            target.Write(257);

            // Convert.ToInt16 throws OverflowException when there are more than 32767 expressions.
            target.Write(Convert.ToInt16(expressionsToPersist.Count));
            foreach (var expression in expressionsToPersist)
            {
                target.Write(expression.GetName());
            }

            target.Write(Count);
            foreach (var value in Items)
                value.WriteBinary(target, expressionsToPersist);
        }

        /// <summary>
        /// BinaryLogIO.A does the parsing. The first lambda builds each record from its three
        /// strings, and the second receives every stored custom value with its expression name and
        /// data format.
        /// </summary>
        internal void ReadBinary(BinaryReader source, IUnitContext runState, InfoLogExpressionCollection expressionsToRead,
          bool autoCreateCustomColumns = false)
        {
            //restore the records
            var records = BinaryLogIO.A<ResourceRecord2>(source,
                (id, name, displayCategory) => new ResourceRecord2(id, name, displayCategory),
                (record, expressionName, dataFormat, numericValue, integerValue, textValue) =>
                {
                    // With no expression collection, custom values are dropped and rows keep only
                    // their built-in fields.
                    if (expressionsToRead != null)
                    {
                        var expression = expressionsToRead.Find(descriptor => NameComparer.a(descriptor.GetName(), expressionName));

                        // Auto-created expressions have no model and take their name and format
                        // from the stream. Appending them lets later values with the same name
                        // find them.
                        if (expression == null && autoCreateCustomColumns)
                        {
                            expression = new InfoLogExpression(null);
                            expression.SetName(expressionName);
                            expression.DataFormat = dataFormat;
                            expressionsToRead.Add(expression);
                        }

                        // Without auto-creation, values whose names match no expression are
                        // skipped.
                        if (expression != null)
                        {
                            // Rebuilds the typed value from whichever of the numeric, integer or
                            // text parts the data format selects.
                            var convertedValue = LogExpressionBase.CreateValue(dataFormat, numericValue, integerValue, textValue);
                            record.ExpressionValues.SetResult(expression, convertedValue);
                        }
                    }
                }, null, null);
            // Rows are added only after the whole stream is read, each through InsertItem so it is
            // attached to this list. Existing rows are kept.
            foreach (var item in records)
                Add(item);
        }
    }

    /// <summary>A collection of <see cref="InfoLogExpression" /> that are compiled against a specific model.
    /// Allows the modeler to take specific logging measurements across all of the Resource instances of those compiled entities.</summary>
    internal class InfoLogExpressionCollection : LogExpressionCollection<InfoLogExpression>
    {
        public InfoLogExpressionCollection(FacilityModel processOrContainer) : base(processOrContainer) { }

        protected override string LogExpressionsXmlElement => "ResourceInfoLogExpressions";

        /// <summary>
        /// Hands this collection's Model to InfoLogExpression.ReadFromXml, which returns null for
        /// any other element.
        /// </summary>
        protected override InfoLogExpression CreateFromXml(XmlReader source, LoadContext context) => InfoLogExpression.ReadFromXml(source, context, Model);

        protected override InfoLogExpression CreateLogExpression(FacilityModel processOrContainer) => new InfoLogExpression(processOrContainer);

        /// <summary>
        /// Forwards to Model.ResourceInfos, the object on which ResourceRecordList2 registers its
        /// inserted and changed handlers. Nothing happens when there is no model.
        /// </summary>
        protected override void NotifyLogExpressionChanged(InfoLogExpression expression, int index) => Model?.ResourceInfos.ProcessRemoval(expression, index);

        protected override void NotifyLogExpressionInserted(InfoLogExpression expression, int index, object oldValue) => Model?.ResourceInfos.ProcessInsertion(expression, index, oldValue);

        protected override object NotifyLogExpressionRemoved(InfoLogExpression expression) => Model?.ResourceInfos.ProcessChange(expression);
    }

    // SnapshotLogRequirement
    /// <summary> Just a wrapper for the resource list name and entity requirements of a resource snapshot log </summary>
    internal class ResourceListRequirement : IDataErrorInfo, INotifyPropertyChanged
    {
        private readonly FacilityModel site;
        /// <summary>
        /// Both handler delegates are stored in fields and given to the ReferenceBinding created in
        /// the constructor.
        /// </summary>
        private readonly Action<ChangeKind> listChangedHandler;
        private readonly Action<ReferenceKind> referenceKindHandler;
        private readonly ReferenceBinding listBinding;
        private string requestedEntity;
        /// <summary>
        /// The list name as typed. ResourceListName falls back to it when the binding has no
        /// reference name, and ResolveResourceList resolves from it.
        /// </summary>
        private string resourceName;
        /// <summary>
        /// The resolved resource, or null. When null, RequiredResource returns the typed text in
        /// requiredResource instead.
        /// </summary>
        private AttachedObjectType requestedResource;
        private string requiredResource;
        private string seizeLocation;

        private const string ModelItemName = "ResourceListRequirement";

        /// <summary>
        /// Nothing is resolved here; the property setters, RefreshBindings or ReadXml do that
        /// later.
        /// </summary>
        public ResourceListRequirement(FacilityModel site)
        {
            this.site = site;

            listChangedHandler = OnResourceListContentChanged;
            referenceKindHandler = OnResourceListNotificationChanged;
            listBinding = new ReferenceBinding(listChangedHandler, referenceKindHandler);
        }
        internal ListDefinition GetResourceList() => listBinding.List();

        [Browsable(false)]
        public ReferenceBinding ListTracker => listBinding;

        #region Persisted Properties
        /// <summary>Records the requested Entity of this resource requirement. </summary>
        [Obfuscation(Exclude = true)]
        public string CandidateEntity
        {
            get { return requestedEntity; }
            set
            {
                requestedEntity = value;
                OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.CandidateEntity));
            }
        }

        /// <summary>
        /// Records the requested resource list for this resource requirement if any.
        /// </summary>
        [Obfuscation(Exclude = true), SpecialEditor(VisitStage.Member0)]
        public string ResourceListName
        {
            // Prefers the bound list's own name, so a rename of the list shows up. An unresolved
            // name still comes back as typed, so WriteXml keeps it.
            get => listBinding.ReferenceName() ?? resourceName;
            set
            {
                // The text is stored before resolving, because ResolveResourceList reads
                // resourceName; listeners are told only after resolution.
                resourceName = value;
                ResolveResourceList();
                OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.ResourceListName));
            }
        }

        /// <summary>Records the requested resource of this resource requirement. </summary>
        [Obfuscation(Exclude = true), SpecialEditor(VisitStage.Member0)]
        public string RequiredResource
        {
            get
            {
                if (requestedResource == null)
                    return requiredResource;
                else
                    return requestedResource.Name;
            }
            set
            {
                requiredResource = value;
                // Resolution checks the current list, so the list must be set first; ReadXml reads
                // the list name before the resource name for this reason.
                ResolveRequiredResource();
                OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.RequiredResource));
            }
        }

        /// <summary>Records the Seize Location of this resource requirement </summary>
        [Obfuscation(Exclude = true)]
        public string SeizeLocation
        {
            get { return seizeLocation; }
            set
            {
                seizeLocation = value;
                OnPropertyChanged("SeizeLocation");
            }
        }
        #endregion

        /// <summary>
        /// The binding is cleared first, so a failed resolve leaves no stale list. The method
        /// returns true only when Resolve returns null and wasFetchedDuringLastPinCall is false.
        /// </summary>
        private bool ResolveResourceList()
        {
            listBinding.Clear();
            bool wasFetchedDuringLastPinCall;
            return listBinding.Resolve(resourceName, site, Dorvetec.ListType.Object, out wasFetchedDuringLastPinCall) == null && !wasFetchedDuringLastPinCall;
        }

        // Called by IDataErrorInfo, for the resource list property.
        private string ResourceListError
        {
            get
            {
                // A blank or whitespace-only name counts as no error, even though no list is
                // bound.
                if (!listBinding.HasReference() && !string.IsNullOrWhiteSpace(resourceName))
                {
                    return string.Format("Cannot find the list with the name '{0}'.", resourceName);
                }
                return null;
            }
        }

        /// <summary>
        /// The element is looked up only when the bound list contains the name. For example,
        /// "Worker1" missing from the list leaves requestedResource null, returns false, and
        /// RequiredResourceError then reports it.
        /// </summary>
        private bool ResolveRequiredResource()
        {
            requestedResource = null;
            if (listBinding.ContainsValue(requiredResource))
            {
                requestedResource = site.FindElement2(requiredResource);
                if (requestedResource != null)
                    return true;
            }
            return false;
        }
        // Called by IDataErrorInfo, for the required resource property.
        private string RequiredResourceError
        {
            get
            {
                if (requestedResource == null && !string.IsNullOrWhiteSpace(requiredResource))
                {
                    return string.Format("Cannot find the resource with the name '{0}'.", requiredResource);
                }
                return null;
            }
        }

        /// <summary>
        /// The list is resolved before the resource because resource resolution checks the list's
        /// contents.
        /// </summary>
        public void RefreshBindings()
        {
            ResolveResourceList();
            ResolveRequiredResource();
        }

        public void RebindResourceIfMissing()
        {
            // Tries again only while an error exists, and notifies only when the retry succeeds.
            if (RequiredResourceError != null && ResolveRequiredResource())
                OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.RequiredResource));
        }

        public void OnResourceChanged(AttachedObjectType aa)
        {
            // The object casts force a reference comparison, so only the exact resolved instance
            // counts. Listeners are notified when it no longer resolves.
            if (requestedResource != null && (object)requestedResource == (object)aa)
            {
                if (!ResolveRequiredResource())
                    OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.RequiredResource));
            }
        }

        public void OnResourceRenamed(AttachedObjectType aa)
        {
            if ((object)requestedResource == (object)aa)
            {
                // Copies the new instance name into the typed text, so the fallback and WriteXml
                // follow the rename.
                requiredResource = requestedResource.InstanceName;
                OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.RequiredResource));
            }
        }

        public void RebindListIfMissing()
        {
            if (ResourceListError != null)
            {
                if (ResolveResourceList())
                    OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.ResourceListName));
            }
        }

        /// <summary>
        /// Reacts only to the bound list, and notifies only when the resource's status flips: a
        /// resolved resource that fails, or an unresolved one that now succeeds.
        /// </summary>
        public void OnResourceListChanged(ListDefinition list)
        {
            if ((object)listBinding.List() == (object)list)
            {
                if (RequiredResourceError == null)
                {
                    if (!ResolveRequiredResource())
                        OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.RequiredResource));
                }
                else if (ResolveRequiredResource())
                    OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.RequiredResource));
            }
        }

        #region Implementation of IDataErrorInfo. Used when UI is bound to this object instead of the GUI objects, like the tool picker.
        /// <summary><para>This is to trick the property editor to present a error highlighted icon. </para></summary>
        [Browsable(false)]
        public string Error => null;

        public string this[string columnName]
        {
            get
            {
                // Only ResourceListName and RequiredResource can carry errors; every other column
                // name gives null.
                if (columnName == PropertyNameResolver<ResourceListRequirement>.A(r => r.ResourceListName))
                {
                    return ResourceListError;
                }
                else if (columnName == PropertyNameResolver<ResourceListRequirement>.A(r => r.RequiredResource))
                {
                    return RequiredResourceError;
                }
                return null;
            }
        }
        #endregion
        #region Implementation of INotifyPropertyChanged.
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Public ModelEntity overrides.
        /// <summary>Serializes the object and it's properties to XML.</summary>
        /// <param name="xmlWriter">The XmlWriter.</param>
        /// <param name="context">The write context.</param>
        public void WriteXml(XmlWriter xmlWriter, XmlWriteContext context)
        {
            xmlWriter.WriteStartElement(ModelItemName);
            XmlHelper.B(xmlWriter, "ResourceListName", ResourceListName);
            XmlHelper.B(xmlWriter, "CandidateEntityName", CandidateEntity);
            XmlHelper.B(xmlWriter, "RequiredResourceName", RequiredResource);
            XmlHelper.B(xmlWriter, "SeizeLocation", SeizeLocation);
            xmlWriter.WriteEndElement();
        }

        /// <summary>Reads the object's properties from XML.</summary>
        /// <param name="xmlCursor">The <see cref="T:System.Xml.XmlReader" />.</param>
        /// <param name="context">The load context.</param>
        public bool ReadXml(XmlReader xmlCursor, LoadContext context)
        {
            // Assigns through the public setters, so each value resolves and raises
            // PropertyChanged as it loads. The list name must come before the resource name.
            return XmlHelper.A(xmlCursor, ModelItemName,
                _ =>
                {
                    XmlHelper.A(xmlCursor, "ResourceListName", (Action<string>)(ph => ResourceListName = ph));
                    XmlHelper.A(xmlCursor, "CandidateEntityName", (Action<string>)(ph => CandidateEntity = ph));
                    XmlHelper.A(xmlCursor, "RequiredResourceName", (Action<string>)(ph => RequiredResource = ph));
                    XmlHelper.A(xmlCursor, "SeizeLocation", (Action<string>)(ph => SeizeLocation = ph));
                }, (XmlHelper.ElementHandler)null);
        }
        /// <summary>Creates a requirement from XML.</summary>
        /// <param name="xmlCursor">The <see cref="T:System.Xml.XmlReader" />.</param>
        /// <param name="context">The load context.</param>
        /// <param name="officialProcessOrContainer">The owning model.</param>
        /// <returns>The <see cref="ResourceListRequirement" />.</returns>
        internal static ResourceListRequirement FromXml(XmlReader xmlCursor, LoadContext context, FacilityModel officialProcessOrContainer)
        {
            // Any other element gives null without moving the reader.
            if (xmlCursor.Name == ModelItemName)
            {
                var requirement = new ResourceListRequirement(officialProcessOrContainer);
                requirement.ReadXml(xmlCursor, context);
                return requirement;
            }
            return null;
        }
        #endregion // Public ModelEntity overrides.
        #region get_Property and set_Property event handlers.
        // To support rewriting the name of the resource list in the selected handler.

        private void OnResourceListContentChanged(ChangeKind action)
        {
            // default(ChangeKind) and CmE re-resolve and notify only when ResolveResourceList
            // returns false. Cmd copies the binding's reference name into resourceName so the
            // fallback matches it, and other kinds are ignored.
            switch (action)
            {
                case default(ChangeKind):
                case ChangeKind.CmE:
                    if (!ResolveResourceList())
                        OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.ResourceListName));
                    break;
                case ChangeKind.Cmd:
                    resourceName = listBinding.ReferenceName();
                    OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.ResourceListName));
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Unlike the content handler, this always re-resolves and notifies, whatever the result.
        /// </summary>
        private void OnResourceListNotificationChanged(ReferenceKind newUsageStyle)
        {
            ResolveResourceList();
            OnPropertyChanged(PropertyNameResolver<ResourceListRequirement>.A(r => r.ResourceListName));
        }
        #endregion
    }
}

namespace App.Properties
{
    using System.Xml;
    using AddInContexts;
    using App.Facility;
    using ValueProviders;

    // ResourceInfoLogExpression
    /// <summary><para>An expression that is part of the <see cref="App.Bindings.InfoLogExpressionCollection" /> collection.
    /// Allows the modeler to take specific logging measurements against a Resource instance.</para></summary>
    internal class InfoLogExpression : LogExpressionBase
    {
        private const string XmlElementName = "ResourceInfoLogExpression";

        public InfoLogExpression(FacilityModel processOrContainer)
          : base(processOrContainer)
        {
        }

        protected override int GetLogExpressionCount(FacilityModel processOrContainer) => processOrContainer.GetInfoLogExpressions().Count;

        /// <summary>
        /// Exact, case-sensitive match, while ResourceRecord2 looks columns up by name ignoring
        /// case.
        /// </summary>
        protected override bool HasNamedExpression(FacilityModel processOrContainer, string name) => processOrContainer.GetInfoLogExpressions().Find(lf => lf.GetName() == name) != null;

        /// <summary>
        /// Overridden to false here, while CapacityLogExpression keeps the base class value.
        /// </summary>
        protected override bool SupportsEvaluationType => false;

        /// <summary><para>Specifies the log expression
        /// prefix to be used when generating unique warnings.</para>
        /// <para>For example, "ResourceInfoLogExpression_" would produce unique warnings,
        /// named "ResourceInfoLogExpression_1234" where 1234 identifies the
        /// expression being evaluated.</para>
        /// </summary>
        protected override string WarningNomenPrefix => "ResourceInfoLogExpression_";

        protected override string WarningHeading => ResourceStrings.afK();

        protected override string WarningContent => string.Format(ResourceStrings.afj(), GetName());

        protected override string ExpressionPropertyDescription => ResourceStrings.afJ();

        protected override string LogExpressionXmlElement => XmlElementName;

        /// <summary>
        /// Same contract as CapacityLogExpression.ReadFromXml, except the instance comes from the
        /// model's CreateResource.
        /// </summary>
        internal static InfoLogExpression ReadFromXml(XmlReader source, LoadContext context, FacilityModel officialProcessOrContainer)
        {
            if (source.Name == XmlElementName)
            {
                var exp = officialProcessOrContainer.CreateResource();
                exp.ReadXml(source, context);
                return exp;
            }

            return null;
        }
    }
}
