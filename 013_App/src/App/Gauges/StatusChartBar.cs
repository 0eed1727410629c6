/*
 * Provides a bar-chart shape whose settings (type, title, axis labels, look, legend, text scale, Y
 * height, summarization, aggregation) sit in fields next to a GridElementCollection that supplies
 * the chart's expressions and data points. Each public setter stores its value and then notifies
 * the context, so XML loading and attached copies, which both go through the setters, raise the
 * same notifications as edits do. Parent-object change callbacks are passed on to one listener per
 * non-null expression evaluator, and some change kinds force a recompile through Recalculate. The
 * nested display class pushes the settings into a scene chart and then syncs its points by index,
 * adding, updating or removing them.
 */
using WorkSchedule = App.Experimentation.WorkSchedule;
namespace App.Gauges
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using AddInContexts;
    using AgentPopulations;
    using App.Drawing;
    using App.Elements;
    using App.Facility;
    using App.FunctionBases;
    using App.Model;
    using App.Model2;
    using App.ModelHelper;
    using App.Properties;
    using App.ResourceLocations;
    using App.Tables;
    using App.Tokens;
    using AutoCompleteProviders;
    using Displays;
    using Engine;
    using Parsing;
    using Presentation;
    using PropertyGrid;
    using Dorvetec;
    using EvlaRex;
    using EvlaRex.StatusObjects.DataSource;
    using AldaLix;
    using ValueProviders;
    using ChangeKind = PropertyGrid.ChangeKind;

    /// <summary>
    /// Bar chart shape that displays data points taken from expressions.
    /// </summary>
    internal class StatusChartBar : RotationAwareShape, IAnimatable, IGridObject, IAttachmentFactory, IAttachable, IParentObjectListener, IHeightful, IExpressionHost
    {
        #region Property default values
        /// <summary>
        /// The value-type defaults below also decide which attributes WriteAttributesToXml leaves
        /// out: a setting equal to its default is not written.
        /// </summary>
        public const StatusChartBarType DefaultChartType = StatusChartBarType.Bar;
        public const string DefaultTitle = "Values";
        public const string DefaultXAxisLabel = "Argument";
        public const string DefaultYAxisLabel = "Value";
        public const string DefaultLook = "Mixed";
        public const bool DefaultShowLegend = true;
        /// <summary>
        /// GetTextScale also returns this value whenever the stored scale is zero.
        /// </summary>
        public const float DefaultTextScale = .20f;
        public const double DefaultYHeight = 0.0;
        public const Summarization DefaultSummarization = Summarization.None;
        public const Aggregation DefaultAggregation = Aggregation.None;
        #endregion

        #region Private member data
        /// <summary>
        /// Recalculate holds the disposable returned by b() on this lock only while a forced
        /// recompile refreshes expressions, and InForceRecompileExpressions reports the lock's A()
        /// result.
        /// </summary>
        readonly UpdateLock _regenLock = new UpdateLock(null);
        internal const string DefaultXmlElementName = "Bar";
        /// <summary>
        /// Null means the chart is not attached; IsAttached and the grid's associated-object row
        /// both test this field.
        /// </summary>
        AttachedObjectType _associatedObjectInstance;
        /// <summary>
        /// When true, GetGridPropertyItemList marks every grid item read-only, including the items
        /// added by the point collection.
        /// </summary>
        bool _updateInProgress;
        /// <summary>
        /// Created once in the constructor with this shape as owner and returned by GetElements;
        /// every data point, expression and body element comes from it.
        /// </summary>
        readonly GridElementCollection _pointCollection;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="origin">Origin of the object.</param>
        /// <param name="size">Height, Length, and Width of object.</param>
        /// <param name="context">Context providing element owner.</param>
        public StatusChartBar(Vector3 origin, Vector3 size, GraphicsContainer context)
            : this(origin, size, context, null)
        {
        }

        /// <summary>
        /// Field initializers run before either constructor body, so every instance starts from the
        /// defaults whichever constructor is used.
        /// </summary>
        StatusChartBarType _type = DefaultChartType;
        string _title = DefaultTitle;
        string _xAxisLabel = DefaultXAxisLabel;
        string _yAxisLabel = DefaultYAxisLabel;
        string _look = DefaultLook;
        float _textScale = DefaultTextScale;

        /// <summary>
        /// The collection is created before the name is handled because the name goes to the
        /// collection through GetElements(); a null or empty name skips that call.
        /// </summary>
        public StatusChartBar(Vector3 origin, Vector3 size, GraphicsContainer context, string name) : base(origin, size, context)
        {
            _pointCollection = new GridElementCollection(this, BitmapFactory.Cf());
            if (!string.IsNullOrEmpty(name))
            {
                GetElements().A(name);
            }
        }

        public StatusChartBarType GetChartType()
        {
            return _type;
        }

        /// <summary>
        /// Like every setter here, this stores the value without comparing it to the old one and
        /// always notifies with EfD and true, so setting an unchanged value still raises a change.
        /// </summary>
        public void SetChartType(StatusChartBarType value)
        {
            _type = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        public string GetTitle()
        {
            return _title;
        }

        public void SetTitle(string value)
        {
            _title = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        public string GetXAxisLabel()
        {
            return _xAxisLabel;
        }

        public void SetXAxisLabel(string value)
        {
            _xAxisLabel = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        public string GetYAxisLabel()
        {
            return _yAxisLabel;
        }

        public void SetYAxisLabel(string value)
        {
            _yAxisLabel = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        public string GetLook()
        {
            return _look;
        }

        public void SetLook(string value)
        {
            _look = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        bool _showLegend = DefaultShowLegend;
        public bool GetShowLegend()
        {
            return _showLegend;
        }

        public void SetShowLegend(bool value)
        {
            _showLegend = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        /// <summary>
        /// A stored zero falls back to the default. For example, a field holding 0 reads as 0.20.
        /// </summary>
        public float GetTextScale()
        {
            return _textScale != 0 ? _textScale : DefaultTextScale;
        }

        public void SetTextScale(float value)
        {
            // Zero, negative and NaN values fail this test and are dropped silently with no
            // notification, so the stored scale stays as it was.
            if (value > 0)
            {
                _textScale = value;
                context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
            }
        }

        double _height = DefaultYHeight;
        public double GetYHeight()
        {
            return _height;
        }

        /// <summary>
        /// No range check is made here, so zero or negative heights are stored and persisted as
        /// given.
        /// </summary>
        public void SetYHeight(double value)
        {
            _height = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        /// <summary>
        /// The interface property goes through GetYHeight and SetYHeight, so writes through
        /// IHeightful notify the context the same way.
        /// </summary>
        double IHeightful.Height
        {
            get
            {
                return GetYHeight();
            }
            set
            {
                SetYHeight(value);
            }
        }

        Summarization _summarization = DefaultSummarization;

        public Summarization GetSummarization()
        {
            return _summarization;
        }

        public void SetSummarization(Summarization value)
        {
            _summarization = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        Aggregation _aggregationType = DefaultAggregation;

        public Aggregation GetAggregation()
        {
            return _aggregationType;
        }

        public void SetAggregation(Aggregation value)
        {
            _aggregationType = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
        }

        /// <summary>
        /// Yields one fixed point (argument "Data", series "Series 1", value 1). The display adds
        /// it only when there is no run-time data source and the collection returned no points.
        /// </summary>
        internal static IEnumerable<DataPoint> GetDataPoints()
        {
            yield return new DataPoint { Argument = "Data", Series = "Series 1", Value = 1 };
        }

        /// <summary>
        /// The role argument is not used; each call creates a new display bound to this shape, the
        /// scene, the binding context and the offset.
        /// </summary>
        public override IDisplayInstance CreateDisplayInstance(IModelScene scene, AgentPopulations.ChangeKind bindingContext, DisplayRole role, Vector3 offset)
        {
            return new StatusChartBarDisplay(this, scene, bindingContext, offset);
        }

        #region XML persistence

        protected override string XmlElementName => DefaultXmlElementName;

        /// <summary>
        /// String attributes are written whenever they are non-empty, even when they equal their
        /// defaults, while the value-type attributes are written only when they differ from their
        /// defaults.
        /// </summary>
        protected override void WriteAttributesToXml(XmlWriter writer, ModelWriter modelWriter)
        {
            base.WriteAttributesToXml(writer, modelWriter);

            if (GetChartType() != DefaultChartType)
            {
                XmlHelper.A(writer, "Type", GetChartType());
            }

            if (!string.IsNullOrEmpty(GetTitle()))
            {
                XmlHelper.a(writer, "Title", GetTitle());
            }

            if (!string.IsNullOrEmpty(GetXAxisLabel()))
            {
                XmlHelper.a(writer, "XAxisLabel", GetXAxisLabel());
            }

            if (!string.IsNullOrEmpty(GetYAxisLabel()))
            {
                XmlHelper.a(writer, "YAxisLabel", GetYAxisLabel());
            }

            if (!string.IsNullOrEmpty(GetLook()))
            {
                XmlHelper.a(writer, "Look", GetLook());
            }

            // Exact float comparison: any scale other than exactly the default constant is
            // written.
            if (GetTextScale() != DefaultTextScale)
            {
                XmlHelper.A(writer, "TextScale", GetTextScale());
            }

            if (GetShowLegend() != DefaultShowLegend)
            {
                XmlHelper.a(writer, "ShowLegend", GetShowLegend());
            }

            if (GetYHeight() != DefaultYHeight)
            {
                XmlHelper.A(writer, "YHeight", GetYHeight(), DefaultYHeight);
            }

            if (GetSummarization() != DefaultSummarization)
            {
                XmlHelper.A(writer, "SummarizationFunction", GetSummarization());
            }

            if (GetAggregation() != DefaultAggregation)
            {
                XmlHelper.A(writer, "AggregationType", GetAggregation());
            }
        }

        /// <summary>
        /// The base body goes first, and the point collection writes its elements after it inside
        /// the same element.
        /// </summary>
        protected override void WriteBodyToXml(XmlWriter writer, ModelWriter modelWriter)
        {
            base.WriteBodyToXml(writer, modelWriter);
            GetElements().A(writer);
        }

        /// <summary>
        /// The string settings are set from GetAttribute, which gives null for an absent attribute,
        /// so a missing or never-written Title reads back as null rather than the default. Each
        /// setter fires its own notification during the load.
        /// </summary>
        protected override void ReadAttributesFromXml(XmlReader reader, ModelReader modelReader)
        {
            base.ReadAttributesFromXml(reader, modelReader);
            XmlHelper.A<StatusChartBarType>(reader, "Type", value => SetChartType(value));
            SetTitle(reader.GetAttribute("Title"));
            SetXAxisLabel(reader.GetAttribute("XAxisLabel"));
            SetYAxisLabel(reader.GetAttribute("YAxisLabel"));
            SetLook(reader.GetAttribute("Look"));
            // A persisted scale still passes through SetTextScale, so a stored non-positive value
            // is ignored and the default remains.
            XmlHelper.A(reader, "TextScale", (float value) => SetTextScale(value));
            XmlHelper.A(reader, "ShowLegend", (bool value) => SetShowLegend(value));
            XmlHelper.A(reader, "YHeight", (double value) => SetYHeight(value));
            XmlHelper.A<Summarization>(reader, "SummarizationFunction", value => SetSummarization(value));
            XmlHelper.A<Aggregation>(reader, "AggregationType", value => SetAggregation(value));
        }

        /// <summary>
        /// The base reader gets the first chance at each child element; the point collection is
        /// asked only when the base did not consume it, and false tells the caller that neither
        /// recognised the element.
        /// </summary>
        protected override bool ReadBodyFromXml(XmlReader reader, ModelReader modelReader)
        {
            if (base.ReadBodyFromXml(reader, modelReader))
            {
                return true;
            }

            if (GetElements().A(reader, modelReader))
            {
                return true;
            }

            return false;
        }

        #endregion

        public AttachedObjectType AssociatedObjectInstance
        {
            get
            {
                return _associatedObjectInstance;
            }
        }

        /// <summary>
        /// Unlike the other setters, this raises no NotifyChanged itself; the AttachedObject
        /// property setter follows it with a forced Recalculate.
        /// </summary>
        public void SetAssociatedObject(AttachedObjectType value)
        {
            _associatedObjectInstance = value;
            GetElements().A();
        }

        /// <summary>
        /// Always true, whatever the chart's data.
        /// </summary>
        public bool IsAnimated => true;

        /// <summary>
        /// With forceRecompile false the using statement receives null, which C# allows and which
        /// disposes nothing, so expressions refresh without the lock. For example,
        /// Refresh(ReferenceKind.Indirect) passes true and refreshes while holding the lock.
        /// </summary>
        public void Recalculate(bool forceRecompile = false)
        {
            using (!forceRecompile ? null : (IDisposable)_regenLock.b())
            {
                GetElements().RefreshExpressions();
            }
        }

        /// <summary>
        /// The class name and the instance name come from the same BitmapFactory.Cf() call, which
        /// the constructor also passes to the point collection.
        /// </summary>
        public string GetGridObjectClassName()
        {
            return BitmapFactory.Cf();
        }

        public string GetGridObjectDescription()
        {
            return BitmapFactory.CF();
        }

        public string GetGridObjectInstanceName()
        {
            return BitmapFactory.Cf();
        }

        /// <summary>
        /// The point collection adds its items first, then a category is added, followed by an
        /// optional read-only row for the associated object and the editable summarization and
        /// aggregation lists. Both lists receive GetElements().HasTable() as a delegate, so it is
        /// evaluated when called, not while the list is built.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList propertyGridItemList, PropertyGridContext dataSourceContext)
        {
            GetElements().A(propertyGridItemList, dataSourceContext);

            PropertyGridItem category = propertyGridItemList.AddCategory(ResourceStrings.cY());

            if (AssociatedObjectInstance != null)
            {
                // The value is read through a getter lambda with no setter, and the row is then
                // forced read-only.
                PropertyGridItem associatedObjectItem = new PropertyGridItem(BitmapFactory.C(), category,
                    AssociatedObjectInstance.InstanceName, null, PropertyGridFeel.edit,
                    BitmapFactory.c(), new GridPropertyBase<string>(() => AssociatedObjectInstance.InstanceName,
                        null, null, null, null, null, null, null, null));
                associatedObjectItem.SetReadOnly(true);
                propertyGridItemList.Add(associatedObjectItem);
            }

            PropertyGridItem summarizationFunctionPropertyItem = new PropertyGridItem(BitmapFactory.CS(), category,
                GetSummarization(), Summarization.None.ToString(), PropertyGridFeel.list,
                BitmapFactory.aF(),
                new GridPropertyBase<Summarization>(() => GetSummarization(), value => SetSummarization(value),
                    null, null, null, () => GetElements().HasTable(), null, null, null));
            summarizationFunctionPropertyItem.SetReadOnly(false);
            propertyGridItemList.Add(summarizationFunctionPropertyItem);

            PropertyGridItem aggregationTypePropertyItem = new PropertyGridItem(BitmapFactory.CG(), category,
                GetAggregation(), Aggregation.None.ToString(), PropertyGridFeel.list,
                BitmapFactory.ae(),
                new GridPropertyBase<Aggregation>(() => GetAggregation(), value => SetAggregation(value),
                    null, null, null, () => GetElements().HasTable(), null, null, null));
            aggregationTypePropertyItem.SetReadOnly(false);
            propertyGridItemList.Add(aggregationTypePropertyItem);

            // This runs last, so it also locks the items the point collection added at the top of
            // the method.
            if (_updateInProgress)
            {
                propertyGridItemList.ForEach(pgItem => pgItem.SetReadOnly(true));
            }

            return propertyGridItemList;
        }

        /// <summary>
        /// SetAssociatedObject runs before the display settings, the point elements are copied into
        /// the copy's own collection, and Offset runs last so the shift starts from the copied
        /// center. Each setter on the copy raises its own notification.
        /// </summary>
        public IDisplayContainer CreateAttachedVersion(ObjectHost host, AttachedObjectType attachedObject, Vector3 offset)
        {
            // The copy takes the same bounds, center, text, look, rotation, type, height,
            // summarization, aggregation and points.
            StatusChartBar attachedVersion = host.c(GetMinCorner(), GetMaxCorner(), false);
            attachedVersion.SetCenter(GetCenter());
            attachedVersion.SetAssociatedObject(attachedObject);
            attachedVersion.SetTitle(GetTitle());
            attachedVersion.SetXAxisLabel(GetXAxisLabel());
            attachedVersion.SetYAxisLabel(GetYAxisLabel());
            attachedVersion.SetLook(GetLook());
            attachedVersion.SetShowLegend(GetShowLegend());
            attachedVersion.SetTextScale(GetTextScale());
            attachedVersion.Rotation = Rotation;
            attachedVersion.SetChartType(GetChartType());
            attachedVersion.SetYHeight(GetYHeight());
            attachedVersion.SetSummarization(GetSummarization());
            attachedVersion.SetAggregation(GetAggregation());
            GetElements().A(attachedVersion.GetElements());
            CopyRotationSettingsTo(attachedVersion);
            attachedVersion.Offset(offset, SymbolAlignment.CWv);
            return attachedVersion;
        }

        #region Attached object members

        public bool IsAttached => AssociatedObjectInstance != null;

        /// <summary>
        /// Setting attaches the object and then forces a recompile, so expressions that refer to
        /// the attached object are rebuilt at once.
        /// </summary>
        public AttachedObjectType AttachedObject
        {
            get
            {
                return AssociatedObjectInstance;
            }
            set
            {
                SetAssociatedObject(value);
                Recalculate(true);
            }
        }

        public GridElementCollection GetElements()
        {
            return _pointCollection;
        }

        public bool InForceRecompileExpressions => _regenLock.A();

        /// <summary>
        /// Uses the same change kind as the setters. Callers can pass false to skip updating
        /// dependent services.
        /// </summary>
        public void NotifyDataSourceUpdated(bool updateDependentServices = true)
        {
            Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, updateDependentServices);
        }

        /// <summary>
        /// Always null, so IExpressionHost.FixedArgumentValue is null as well.
        /// </summary>
        public string Caption => null;
        string IExpressionHost.FixedArgumentValue => Caption;
        public bool SupportsSeries => true;
        public bool SupportsColor => true;

        /// <summary>
        /// Only indirect references force a recompile; any other reason refreshes expressions
        /// without taking the lock.
        /// </summary>
        public void Refresh(ReferenceKind refreshReason)
        {
            Recalculate(refreshReason == ReferenceKind.Indirect);
        }

        /// <summary>
        /// A new listener is made on each call for every non-null evaluator, with
        /// FormulaPropertyChange as its callback, so a formula change can trigger a recompile of
        /// this chart. Null entries in the expression list are skipped.
        /// </summary>
        void UpdateFromFormulaElements(Action<IParentObjectListener> f)
        {
            foreach (IExpressionEvaluator evaluator in GetElements().GetExpressions())
            {
                if (evaluator != null)
                {
                    f(ReferenceListenerFactory.Create(evaluator, FormulaPropertyChange, null));
                }
            }
        }

        public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectPropertyChange(property, propertyChange));
        }

        /// <summary>
        /// The point collection is told about the state change before the per-evaluator listeners
        /// are.
        /// </summary>
        public void UpdateForParentObjectStateChange(StateVariable2 state, ChangeKind propertyChange)
        {
            GetElements().A(state, propertyChange);
            UpdateFromFormulaElements(x => x.UpdateForParentObjectStateChange(state, propertyChange));
        }

        public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectEventChange(eventDefinition, propertyChange));
        }

        /// <summary>
        /// Reference equality is used, so only the attached instance itself with change kind CmE
        /// forces a recompile, and that happens before the change is passed on to the evaluators.
        /// </summary>
        public void UpdateForParentObjectMemberElementChange(Element memberElement, ChangeKind memberChange)
        {
            if (ReferenceEquals(memberElement, AssociatedObjectInstance) && memberChange == ChangeKind.CmE)
            {
                Recalculate(true);
            }
            UpdateFromFormulaElements(x => x.UpdateForParentObjectMemberElementChange(memberElement, memberChange));
        }

        public void UpdateForParentObjectListChange(ListDefinition listDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectListChange(listDefinition, propertyChange));
        }

        public void UpdateForParentObjectListTupleChange(ListDefinition listDefinition, TableRow listTuple, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectListTupleChange(listDefinition, listTuple, propertyChange));
        }

        /// <summary>
        /// As with state changes, the point collection sees the table change first, then the
        /// per-evaluator listeners.
        /// </summary>
        public void UpdateForParentObjectTableChange(Table2 tableDefinition, ChangeKind propertyChange)
        {
            GetElements().A(tableDefinition, propertyChange);
            UpdateFromFormulaElements(x => x.UpdateForParentObjectTableChange(tableDefinition, propertyChange));
        }

        public void UpdateForParentObjectTableColumnChange(Table2 tableDefinition, PropertyDefinition column, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectTableColumnChange(tableDefinition, column, propertyChange));
        }

        public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow tableKeyTuple, PropertyInstance keyDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectTableKeyChange(table, tableKeyTuple, keyDefinition, propertyChange));
        }

        public void UpdateForParentObjectWorkScheduleChange(WorkSchedule workScheduleDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectWorkScheduleChange(workScheduleDefinition, propertyChange));
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPatternDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectDayPatternChange(dayPatternDefinition, propertyChange));
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 changeoverMatrixDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectChangeoverMatrixChange(changeoverMatrixDefinition, propertyChange));
        }

        public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTableDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectLookupTableChange(lookupTableDefinition, propertyChange));
        }

        public void UpdateForParentObjectRateTableChange(RateTable rateTableDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectRateTableChange(rateTableDefinition, propertyChange));
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel neuralNetworkModelDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectNeuralNetworkModelChange(neuralNetworkModelDefinition, propertyChange));
        }

        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectTokenDefinitionChange(tokenDefinition, propertyChange));
        }

        public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel libraryDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectLibraryDefinitionChange(libraryDefinition, propertyChange));
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNode transferPoint, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectTransferPointChange(transferPoint, propertyChange));
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem functionDefinition, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectExpressionFunctionChange(functionDefinition, propertyChange));
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter2 inputParameter, ChangeKind propertyChange)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentObjectInputParameterChange(inputParameter, propertyChange));
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
        {
            UpdateFromFormulaElements(x => x.UpdateForParentElementFunctionHasDuplicateName(functionName));
        }

        public void CollectReferencedObjects(IReferenceCollector referencedObjectCollection)
        {
            UpdateFromFormulaElements(x => x.CollectReferencedObjects(referencedObjectCollection));
        }

        #endregion

        /// <summary>
        /// Only CmB and CmE trigger a forced Recalculate; every other change kind from a formula
        /// listener is ignored here.
        /// </summary>
        void FormulaPropertyChange(ChangeKind memberOrigin)
        {
            if (memberOrigin == ChangeKind.CmB || memberOrigin == ChangeKind.CmE)
            {
                Recalculate(true);
            }
        }

        /// <summary>
        /// Owns one scene chart per display instance. _pointsPresent counts the points already
        /// pushed into that chart, which lets UpdateGraphics add, update or remove points by index
        /// instead of rebuilding the chart.
        /// </summary>
        class StatusChartBarDisplay : IDisplayInstance
        {
            readonly StatusChartBar mStatusChartObject;
            IDisplayStatusChart _chart;
            int _pointsPresent;
            Vector3 _offset;
            /// <summary>
            /// The first UpdateGraphics runs with unit scale and no data source, so a new chart
            /// shows the edit-time data, or the placeholder point when the collection yields none.
            /// </summary>
            public StatusChartBarDisplay(StatusChartBar statusChart, IModelScene viewRoot, AgentPopulations.ChangeKind bindingContext, Vector3 offset)
            {
                mStatusChartObject = statusChart;
                Offset = offset;
                _chart = viewRoot.CreateStatusChart();
                _chart.Object = mStatusChartObject;
                UpdateGraphics(DisplayGroupKind.Static, viewRoot, bindingContext, Vector3.UNIT_SCALE, null, null, null);
            }

            /// <summary>
            /// ObjectHost is matched before IRunSpaceHost. A run-space host with no ObjectRunSpace,
            /// or any other context, gives null. UpdateGraphics reads Runtime from the result
            /// whenever aggregation is set, so that path needs a context that yields a model.
            /// </summary>
            FacilityModel GetFacilityModel(AgentPopulations.ChangeKind bindingContext)
            {
                switch (bindingContext)
                {
                    case ObjectHost objectHost:
                        return objectHost.X();
                    case IRunSpaceHost runSpaceHost:
                        return (FacilityModel)runSpaceHost.ObjectRunSpace?.Definition.definition;
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Returns at once once DestroyGraphics has cleared the chart. Sizes are divided by the
            /// matching display-unit axis: for example, a width of 10 with displayUnits.x of 2 is
            /// sent as 5.
            /// </summary>
            public void UpdateGraphics(DisplayGroupKind reason, IModelScene viewRoot, AgentPopulations.ChangeKind bindingContext, Vector3 displayUnits, IDisplayTransform parent, ObjectRunSpace dataSourceInstance, PlacementContext propertyChange)
            {
                if (_chart == null)
                {
                    return;
                }
                Vector3 myOffset = Offset + LocationExtensions.A(mStatusChartObject, dataSourceInstance);
                _chart.MoveTo((mStatusChartObject.GetCenter() + myOffset) / displayUnits);

                // Aggregated charts use DateTime arguments anchored at the model's start time;
                // otherwise the argument type is Automatic and no start time is given.
                if (mStatusChartObject.GetAggregation() != Aggregation.None)
                {
                    _chart.SetParameters(mStatusChartObject.GetWidth() / displayUnits.x,
                        mStatusChartObject.GetLength() / displayUnits.z, mStatusChartObject.Rotation,
                        mStatusChartObject.GetTitle(), mStatusChartObject.GetLook(), mStatusChartObject.GetShowLegend(),
                        false, mStatusChartObject.GetTextScale(), mStatusChartObject.GetYHeight() / displayUnits.y,
                        (StatusChartType)mStatusChartObject.GetChartType(), StatusChartArgumentType.DateTime,
                        GetFacilityModel(bindingContext).Runtime.GetSettings().StartTime,
                        null, null, mStatusChartObject.GetXAxisLabel(), mStatusChartObject.GetYAxisLabel(),
                        mStatusChartObject.GetSummarization(), mStatusChartObject.GetAggregation());
                }
                else
                {
                    _chart.SetParameters(mStatusChartObject.GetWidth() / displayUnits.x,
                        mStatusChartObject.GetLength() / displayUnits.z, mStatusChartObject.Rotation,
                        mStatusChartObject.GetTitle(), mStatusChartObject.GetLook(), mStatusChartObject.GetShowLegend(),
                        false, mStatusChartObject.GetTextScale(), mStatusChartObject.GetYHeight() / displayUnits.y,
                        (StatusChartType)mStatusChartObject.GetChartType(),
                        StatusChartArgumentType.Automatic, null, null, null, mStatusChartObject.GetXAxisLabel(),
                        mStatusChartObject.GetYAxisLabel(),
                        mStatusChartObject.GetSummarization(), mStatusChartObject.GetAggregation());
                }

                // grab the actual data source in case there is some indirection
                if (dataSourceInstance != null && mStatusChartObject.AttachedObject != null)
                {
                    // The `as` cast gives null when the attached element's run space is not an
                    // ObjectRunSpace, and the placeholder check below then treats the chart as
                    // having no data source.
                    dataSourceInstance = ((Element) mStatusChartObject.AttachedObject).GetRunSpace(dataSourceInstance) as ObjectRunSpace;
                }

                //
                //  Add the data to the chart object.
                //
                List<DataPoint> dataPoints = mStatusChartObject.GetElements().A(dataSourceInstance).ToList();
                // The placeholder point is added only in the edit-time case, when there is no data
                // source and no points were produced.
                if (dataSourceInstance == null && dataPoints.Count == 0)
                {
                    dataPoints.AddRange(GetDataPoints());
                }

                // convert relative double time to date time
                if (mStatusChartObject.GetAggregation() != Aggregation.None)
                {
                    // Double arguments are taken as hours from the start time: 1.5 becomes
                    // StartTime plus 90 minutes. String arguments stay unchanged, with a runtime
                    // warning only when a data source exists; arguments of other types pass
                    // through untouched.
                    foreach (DataPoint dataPoint in dataPoints)
                    {
                        if (dataPoint.Argument is string)
                        {
                            if (dataSourceInstance != null)
                            {
                                WarningReporter.ReportRuntimeWarning(new ExpressionException(BitmapFactory.Cz()), BitmapFactory.Cf(), dataPoint.ArgumentString, dataSourceInstance);
                            }
                        }
                        else if (dataPoint.Argument is double arg)
                        {
                            dataPoint.Argument = GetFacilityModel(bindingContext).Runtime.GetSettings().StartTime +
                                                 TimeSpan.FromHours(arg);
                        }
                    }
                }

                // Syncs by position. For example, with 5 points present and 3 new ones, indices 0
                // to 2 are updated and the loop below removes index 4 and then 3. With 3 present
                // and 5 new, indices 0 to 2 are updated and 3 and 4 are added.
                for (int i = 0; i < dataPoints.Count; ++i)
                {
                    if (i >= _pointsPresent)
                    {
                        _chart.AddData(dataPoints[i]);
                        ++_pointsPresent;
                    }
                    else
                    {
                        _chart.UpdateData(i, dataPoints[i]);
                    }
                }
                // Removes from the end so that each removed index is still valid in the chart.
                while (_pointsPresent > dataPoints.Count)
                {
                    _chart.RemoveData(_pointsPresent - 1);
                    --_pointsPresent;
                }
            }

            /// <summary>
            /// A parent, when given, removes the chart as its child; otherwise the chart destroys
            /// itself. Clearing both fields makes later UpdateGraphics calls no-ops and means a new
            /// chart would start with zero points.
            /// </summary>
            public void DestroyGraphics(IDisplayTransform parent)
            {
                if (_chart != null)
                {
                    if (parent != null)
                    {
                        parent.DestroyChild(_chart);
                    }
                    else
                    {
                        _chart.Destroy();
                    }
                    _chart = null;
                    _pointsPresent = 0;
                }
            }

            /// <summary>
            /// Yields the chart field as it stands, which is null after DestroyGraphics.
            /// </summary>
            public IEnumerable<IDrawingElement> TopLevelDisplays
            {
                get { yield return _chart; }
            }

            public Vector3 Offset
            {
                get { return _offset; }
                set { _offset = value; }
            }

            /// <summary>
            /// Returns null rather than an empty sequence, so callers must test for null before
            /// enumerating.
            /// </summary>
            public IEnumerable<IDisplayInstance> ChildDisplays
            {
                get { return null; }
            }

            public IDisplayContainer Source => mStatusChartObject;

            public IEnumerable<IMaterial> AppliedMaterials => null;
        }
    }
}
