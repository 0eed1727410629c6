/*
 * Keeps a chart's settings (plot type, title, axis labels, time range, look, text scale, height,
 * summarization, aggregation), saves them as XML attributes plus a Range element, and shows them
 * in a property grid. Its data series are expressions held in a GridElementCollection. That
 * collection writes and reads its own XML, and reference changes are forwarded to its expressions,
 * so a removed or renamed reference forces a recompile. CreateDisplayInstance builds a nested
 * ChartDisplay. On each update it pulls points from the binder, turns their arguments into times,
 * merges them into a stored list, and draws either a line plot or a status chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Dorvetec;
using Dorvetec.DorvetecEnums;

using EvlaRex;
using EvlaRex.StatusObjects.DataSource;
using AldaLix;

using Parsing;
using App.Model2;
using ValueProviders;
using Presentation;
using AgentPopulations;
using PropertyGrid;
using App.Model;
using App.Adapters;
using App.Properties;
using App.Drawing;
using App.Facility;
using App.Elements;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using Csv;
using App.ModelHelper;
using App.FunctionBases;
using Displays;
using App.ResourceLocations;
using AddInContexts;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace App.Gauges
{
    using Math = System.Math;
    /// <summary>
    /// Settings live in private fields behind Get/Set methods. Most setters call
    /// context.NotifyChanged with Modified after storing the value. The data series themselves
    /// belong to gridBinder, not to this class.
    /// </summary>
    class StatusChart : RotationAwareShape, IAnimatable, IGridObject, IAttachmentFactory, IAttachable, IParentObjectListener, System.ComponentModel.INotifyPropertyChanged, IHeightful, IExpressionHost
    {
        #region Fields
        /// <summary>
        /// When true, GetGridPropertyItemList marks every item read-only, including the items the
        /// binder added.
        /// </summary>
        private bool lockGridProperties;
        internal const string DefaultPlotName = "Plot";
        public const StatusChartPlotType DefaultPlotType = StatusChartPlotType.Line;
        /// <summary>
        /// RefreshProperties holds this lock only during a forced refresh.
        /// InForceRecompileExpressions reports its state through A().
        /// </summary>
        private readonly UpdateLock recompileLock = new UpdateLock(null);
        private StatusChartPlotType plotType = DefaultPlotType;
        public const string PlotLabel = "Plot";
        private string title = PlotLabel;
        public const string DefaultXAxisLabel = "Time";
        private string xAxisLabel = DefaultXAxisLabel;
        public const string DefaultYAxisLabel = "Value";
        private string yAxisLabel = DefaultYAxisLabel;
        public const int DefaultRangeInterval = 1;
        /// <summary>
        /// SetRangeInterval keeps this at 1 or more. Together with rangeUnit it sets the length of
        /// the time window that GetRangeDuration returns.
        /// </summary>
        private int rangeInterval = DefaultRangeInterval;
        public const Summarization DefaultSummarization = Summarization.None;
        private Summarization summarization = DefaultSummarization;
        public const Aggregation DefaultAggregation = Aggregation.None;
        private Aggregation aggregation = DefaultAggregation;
        public const int DefaultRangeUnit = 0;
        /// <summary>
        /// Unit code as read by GetRangeDuration: 0 hours (the default), 1 minutes, 2 seconds, 3
        /// days, 4 weeks. Any other code falls back to hours.
        /// </summary>
        private int rangeUnit = DefaultRangeUnit;
        public const string DefaultLook = "Chameleon;Office";
        private string look = DefaultLook;
        public const float DefaultTextScale = 0.3f;
        /// <summary>
        /// GetTextScale maps a stored 0 to this default, and SetTextScale ignores values that are
        /// not positive.
        /// </summary>
        private float textScale = DefaultTextScale;
        public const double DefaultYHeight = 0;
        /// <summary>
        /// UpdateChart passes this to the status chart divided by scale.y. It is also exposed
        /// through IHeightful.Height.
        /// </summary>
        private double yHeight = DefaultYHeight;
        /// <summary>
        /// Null means the chart is not attached. IsAttached and AttachedObject read this field.
        /// </summary>
        private AttachedObjectType associatedObjectInstance;
        /// <summary>
        /// Created once in the constructor and never replaced. Settings copies, XML bodies and
        /// reference notifications all go through this instance.
        /// </summary>
        private readonly GridElementCollection gridBinder;
        #endregion //Fields

        #region Construction
        public StatusChart(Vector3 minCorner, Vector3 maxCorner, GraphicsContainer container) : base(minCorner, maxCorner, container)
        {
            // The binder gets this chart and the string from BitmapFactory.CL(), which is also
            // returned as the grid class name and instance name.
            gridBinder = new GridElementCollection(this, BitmapFactory.CL());
        }

        public string GetGridObjectClassName()
        {
            return BitmapFactory.CL();
        }

        public string GetGridObjectDescription()
        {
            return BitmapFactory.Ck();
        }

        public string GetGridObjectInstanceName()
        {
            return BitmapFactory.CL();
        }

        /// <summary>
        /// The binder adds its items first, and then this method appends its own category. The
        /// summarization and aggregation rows use CanEditSummarization and CanEditAggregation, so
        /// they can only be edited when the binder has a table and the plot type is not Line.
        /// </summary>
        public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext gridContext)
        {
            GetGridBinder().A(items, gridContext);

            var category = items.AddCategory(ResourceStrings.cY());

            // The attached-object row is added only when an object is associated at the time the
            // list is built, and it is always read-only.
            if (this.AssociatedObjectInstance != null)
            {
                var objectItem = new PropertyGridItem(BitmapFactory.C(), category, this.AssociatedObjectInstance.InstanceName, null, PropertyGridFeel.none, BitmapFactory.c(),
                                new GridPropertyBase<string>(GetAssociatedObjectName, null, null, null, null, null, null, null, null));
                objectItem.SetReadOnly(true);
                items.Add(objectItem);
            }

            // Summarization and aggregation rows appear only when the current context is an
            // ObjectView. In other contexts these settings can only come from XML or from copying.
            if (context is ObjectView)
            {
                var item = new PropertyGridItem(BitmapFactory.CS(), category, GetSummarization(), Summarization.None.ToString(), PropertyGridFeel.list, BitmapFactory.aF(),
                                new GridPropertyBase<Summarization>(GetSummarizationValue, SetSummarizationValue, null, null, null, CanEditSummarization, null, null, null));
                item.SetReadOnly(false);
                items.Add(item);

                item = new PropertyGridItem(BitmapFactory.CG(), category, GetAggregation(), Aggregation.None.ToString(), PropertyGridFeel.list, BitmapFactory.ae(),
                            new GridPropertyBase<Aggregation>(GetAggregationValue, SetAggregationValue, null, null, null, CanEditAggregation, null, null, null));
                item.SetReadOnly(false);
                items.Add(item);
            }

            // This runs after all items are added, so it overrides the SetReadOnly(false) calls
            // above.
            if (lockGridProperties)
            {
                items.ForEach((gridItem) =>
                {
                    gridItem.SetReadOnly(true);
                });
            }
            return items;
        }

        public override IDisplayInstance CreateDisplayInstance(IModelScene scene, AgentPopulations.ChangeKind displayContext, DisplayRole role, Vector3 offset)
        {
            // Each call builds a fresh ChartDisplay. The role argument is not used. The display
            // creates a status chart and draws once as a static update before returning.
            return new ChartDisplay(this, scene, displayContext, offset);
        }
        #endregion //Construction

        //Metadata
        #region Members

        protected override string XmlElementName => DefaultPlotName;

        /// <summary>
        /// Plot type, text scale, height, summarization and aggregation are written only when they
        /// differ from their defaults. A missing attribute then reads back as that default.
        /// </summary>
        protected override void WriteAttributesToXml(System.Xml.XmlWriter writer, ModelWriter modelWriter)
        {
            base.WriteAttributesToXml(writer, modelWriter);

            if (GetPlotType() != DefaultPlotType)
                XmlHelper.A(writer, "Type", GetPlotType());
            // Only null or empty strings are skipped, so the default title "Plot" is still
            // written.
            if (!String.IsNullOrEmpty(this.GetTitle()))
                XmlHelper.a(writer, "Title", GetTitle());
            if (!String.IsNullOrEmpty(GetXAxisLabel()))
                XmlHelper.a(writer, "XAxisLabel", GetXAxisLabel());
            if (!String.IsNullOrEmpty(GetYAxisLabel()))
                XmlHelper.a(writer, "YAxisLabel", GetYAxisLabel());
            if (!String.IsNullOrEmpty(GetLook()))
                XmlHelper.a(writer, "Look", GetLook());
            if (this.GetTextScale() != DefaultTextScale)
                XmlHelper.A(writer, "TextScale", GetTextScale());
            // YHeight is written as a double. On reading it goes through a float handler.
            if (this.GetYHeight() != DefaultYHeight)
                XmlHelper.A(writer, "YHeight", GetYHeight(), DefaultYHeight);

            if (GetSummarization() != DefaultSummarization)
                XmlHelper.A(writer, "SummarizationFunction", GetSummarization());

            if (GetAggregation() != DefaultAggregation)
                XmlHelper.A(writer, "AggregationType", GetAggregation());
        }

        /// <summary>
        /// The body holds a Range element, whose Type attribute is the unit text from
        /// UnitConverter.A and whose content is the interval. After it come whatever elements the
        /// binder writes.
        /// </summary>
        protected override void WriteBodyToXml(System.Xml.XmlWriter writer, ModelWriter modelWriter)
        {
            base.WriteBodyToXml(writer, modelWriter);

            writer.WriteStartElement("Range");

            XmlHelper.a(writer, "Type", UnitConverter.A(UnitType.Time, GetRangeUnit()));
            writer.WriteValue(GetRangeInterval());

            writer.WriteEndElement();

            GetGridBinder().A(writer);
        }

        /// <summary>
        /// A missing string attribute makes GetAttribute return null, so Title, the axis labels and
        /// Look become null and are then left out on the next write.
        /// </summary>
        protected override void ReadAttributesFromXml(System.Xml.XmlReader reader, ModelReader modelReader)
        {
            base.ReadAttributesFromXml(reader, modelReader);

            // When modelReader.L() is below 241, the plot type is first set to Legacy. A Type
            // attribute read on the next line still overrides it.
            if (modelReader.L() < 241)
                SetPlotType(StatusChartPlotType.Legacy);
            XmlHelper.A<StatusChartPlotType>(reader, "Type", SetPlotTypeFromXml);
            SetTitle(reader.GetAttribute("Title"));
            SetXAxisLabel(reader.GetAttribute("XAxisLabel"));
            SetYAxisLabel(reader.GetAttribute("YAxisLabel"));
            SetLook(reader.GetAttribute("Look"));

            // Both checks can apply: with L() at 3, the scale is set to 1 and then to 0.5. With
            // L() at 208 or more, the current value stays. A TextScale attribute overrides either.
            if (modelReader.L() < 5)
                SetTextScale(1f);
            if (modelReader.L() < 208)
                SetTextScale(0.5f);
            XmlHelper.A(reader, "TextScale", new Action<float>(SetTextScaleFromXml));

            // SetYHeightFromXml assigns the field directly, so reading the height raises no change
            // notification.
            XmlHelper.A(reader, "YHeight", new Action<float>(SetYHeightFromXml));

            XmlHelper.A<Summarization>(reader, "SummarizationFunction", SetSummarizationFromXml);
            XmlHelper.A<Aggregation>(reader, "AggregationType", SetAggregationFromXml);
        }

        /// <summary>
        /// Each handler returns true when it has consumed the current element. The order is base
        /// class, Range, binder, then PlotLines. If none match, the result is false.
        /// </summary>
        protected override bool ReadBodyFromXml(System.Xml.XmlReader reader, ModelReader modelReader)
        {
            if (base.ReadBodyFromXml(reader, modelReader)) 
                return true;
            
            // Only a non-empty Type attribute changes the unit. The interval comes from the
            // element text in the second callback.
            if (XmlHelper.A(reader, "Range", (XmlReader rangeReader) => 
            {
                var unitText = rangeReader.GetAttribute("Type");

                if (!String.IsNullOrEmpty(unitText))
                    SetRangeUnit(UnitConverter.A(UnitType.Time, unitText, false));
            }, (XmlReader rangeReader) => XmlHelper.A(reader, (string intervalText) => 
            {
                // Text that does not parse leaves the interval unchanged. "0" or a negative number
                // is raised to 1 by SetRangeInterval.
                var interval = 0;

                if (Int32.TryParse(intervalText, out interval))
                    SetRangeInterval(interval);
            })))
                return true;

            if (this.GetGridBinder().A(reader, modelReader))
                return true;

            // Each PlotLine child becomes a new binder row, holding the Expression attribute as
            // the value expression and the Label attribute as the series expression.
            if (XmlHelper.A(reader, "PlotLines", null, 
                (XmlReader linesReader) => XmlHelper.A(reader, "PlotLine", 
                    (XmlReader lineReader) => 
                    {
                        var expression = lineReader.GetAttribute("Expression");
                        var label = lineReader.GetAttribute("Label");

                        var expressions = GetGridBinder().AddRow();

                        expressions.GetValueExpression().SetExpressionString(expression);
                        // The label is wrapped in double quotes, so Line A becomes "Line A" as the
                        // series expression text. A blank label leaves the series expression
                        // unset.
                        if (!String.IsNullOrWhiteSpace(label))
                            expressions.GetSeriesExpression().SetExpressionString(@"""" + label + @"""");
                    }, null)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With forceRecompile, the disposable from recompileLock.b() is held across
        /// RefreshExpressions and disposed afterwards. Otherwise the using statement gets null,
        /// which C# allows, and nothing is disposed.
        /// </summary>
        public void RefreshProperties(bool forceRecompile = false)
        {
            using (forceRecompile ? (IDisposable)this.recompileLock.b() : null)
            {
                GetGridBinder().RefreshExpressions();
            }
        }

        #region Properties

        //Status Line Chart Specific
        [System.Runtime.CompilerServices.SpecialName]
        public StatusChartPlotType GetPlotType()
        {
            return plotType;
        }

        /// <summary>
        /// Besides the model notification, this raises PropertyChanged for the BitmapFactory.CS()
        /// and BitmapFactory.CG() names. These are the names of the summarization and aggregation
        /// grid rows, whose editability depends on the plot type.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetPlotType(StatusChartPlotType value)
        {
            plotType = value;

            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);

            OnPropertyChanged(BitmapFactory.CS());
            OnPropertyChanged(BitmapFactory.CG());
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetTitle()
        {
            return title;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTitle(string value)
        {
            title = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetXAxisLabel()
        {
            return xAxisLabel;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetXAxisLabel(string value)
        {
            xAxisLabel = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public string GetYAxisLabel()
        {
            return yAxisLabel;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetYAxisLabel(string value)
        {
            yAxisLabel = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public int GetRangeInterval()
        {
            return rangeInterval;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetRangeInterval(int value)
        {
            // Values below 1 are clamped, so 0 and -3 both store 1.
            rangeInterval = Math.Max(1, value);
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Summarization GetSummarization()
        {
            return summarization;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSummarization(Summarization value)
        {
            summarization = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public Aggregation GetAggregation()
        {
            return aggregation;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetAggregation(Aggregation value)
        {
            aggregation = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetRangeUnit()
        {
            return rangeUnit;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetRangeUnit(int value)
        {
            rangeUnit = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);
        }

        ///<summary>
        ///Obtain the time range as a TimeSpan.
        ///</summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal TimeSpan GetRangeDuration()
        {
            // Examples: unit 1 with interval 30 gives 30 minutes; unit 4 with interval 2 gives 2 *
            // 7 = 14 days; unit 9 with interval 5 falls to the default and gives 5 hours.
            switch (GetRangeUnit())
            {
                case 2: return TimeSpan.FromSeconds(GetRangeInterval());
                case 1: return TimeSpan.FromMinutes(GetRangeInterval());
                case 0: return TimeSpan.FromHours(GetRangeInterval());
                case 3: return TimeSpan.FromDays(GetRangeInterval());
                case 4: return TimeSpan.FromDays(GetRangeInterval() * 7);
                default: return TimeSpan.FromHours(GetRangeInterval());
            }
        }

        
        [System.Runtime.CompilerServices.SpecialName]
        public string GetLook()
        {
            return look;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetLook(string value)
        {
            look = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public float GetTextScale()
        {
            // Zero stands for "unset" and reads back as 0.3.
            if (textScale != 0)
                return textScale;
            else
                return DefaultTextScale;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTextScale(float value)
        {
            // Zero and negative values are dropped without notification, so the stored scale stays
            // positive.
            if (value > 0)
            {
                textScale = value;
                context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double GetYHeight()
        {
            return yHeight;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetYHeight(double value)
        {
            yHeight = value;
            context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, true);
        }

        /// <summary>
        /// Routes the interface height to the same field and setter, so a change through IHeightful
        /// also notifies the model.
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

        #endregion

        [System.Runtime.CompilerServices.SpecialName]
        protected DateTime GetStartTime()
        {
            // With an ObjectHost, the start time comes from the facility runtime settings. With an
            // IRunSpaceHost, it comes from the run space time source, or DateTime.MinValue if
            // there is no run space. Any other context also gives MinValue.
            if (Context is ObjectHost host)
            {
                return host.X().Runtime.GetSettings().StartTime;
            }
            if (Context is IRunSpaceHost runSpaceHost)
            {
                return runSpaceHost.ObjectRunSpace?.GetTimeSource().f() ?? DateTime.MinValue;
            }
            return DateTime.MinValue;
        }
        #endregion //Members
        #region Interfaces to enable attachment

        public AttachedObjectType AssociatedObjectInstance
        {
            get
            {
                return associatedObjectInstance;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetAssociatedObjectInstance(AttachedObjectType value)
        {
            associatedObjectInstance = value;
            // Only the binder is told here. No refresh or recompile runs, unlike the
            // AttachedObject setter.
            GetGridBinder().A();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public GridElementCollection GetGridBinder()
        {
            return gridBinder;
        }
        
        public bool InForceRecompileExpressions
        {
            get
            {
                // True while RefreshProperties(true) holds the lock taken from recompileLock.b().
                return recompileLock.A();
            }
        }

        public void NotifyDataSourceUpdated(bool notify = true)
        {
            // Uses the Context property and passes the notify flag through, so a caller can record
            // the change without sending notification.
            Context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.Modified, notify);
        }

        public string TimeNowKey
        {
            get
            {
                // Fixed key that IExpressionHost.FixedArgumentValue returns for this host.
                return "Run.TimeNow";
            }
        }

        // The host's fixed argument: the chart plots against the run's time.
        string IExpressionHost.FixedArgumentValue => TimeNowKey;

        public bool SupportsSeries
        {
            get
            {
                return true;
            }
        }

        public bool SupportsColor
        {
            get
            {
                // Line plots report no color support. Every other plot type does.
                return (this.GetPlotType() != StatusChartPlotType.Line);
            }
        }

        public bool IsAnimated
        {
            get
            {
                return true;
            }
        }

        public IDisplayContainer CreateAttachedVersion(ObjectHost host, AttachedObjectType attachedObject, Vector3 offset)
        {
            // The host creates the copy. Geometry, labels, range, look, rotation, height, summarization
            // and aggregation are copied onto it, and the binder contents are copied last.
            var attached = host.b(GetMinCorner(), GetMaxCorner(), false) as StatusChart;

            attached.SetCenter(GetCenter());
            attached.SetAssociatedObjectInstance(attachedObject);
            attached.SetTitle(GetTitle());
            attached.SetTextScale(GetTextScale());
            attached.SetXAxisLabel(GetXAxisLabel());
            attached.SetYAxisLabel(GetYAxisLabel());
            attached.SetRangeInterval(GetRangeInterval());
            attached.SetRangeUnit(GetRangeUnit());
            attached.SetLook(GetLook());
            // Rotation is set before CopyRotationSettingsTo, which copies any further rotation
            // settings.
            attached.Rotation = Rotation;
            attached.SetYHeight(GetYHeight());
            attached.SetSummarization(GetSummarization());
            attached.SetAggregation(GetAggregation());

            GetGridBinder().A(attached.GetGridBinder());
            CopyRotationSettingsTo(attached);

            // The offset is applied last, relative to the center copied above.
            attached.Offset(offset, SymbolAlignment.Relative);
            return attached;
        }

        public bool IsAttached
        {
            get
            {
                return this.AssociatedObjectInstance != null;                
            }
        }

        public AttachedObjectType AttachedObject
        {
            get
            {
                return this.AssociatedObjectInstance;
            }
            set
            {
                // Unlike calling SetAssociatedObjectInstance alone, assigning through this
                // property also forces expressions to recompile against the new object.
                this.SetAssociatedObjectInstance(value);
                this.RefreshProperties(true);
            }
        }
        #endregion

        #region INotifyPropertyChange Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is checked for null first, since raising an event with no subscribers
            // would throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Refresh

        public void Refresh(ReferenceKind kind)
        {
            // Only an indirect reference change forces recompilation. Other kinds just refresh the
            // expressions.
            RefreshProperties(kind == ReferenceKind.Indirect);
        }

        #endregion

        #region IParentObjectListener Members

        /// <summary>
        /// Each non-null expression from the binder is wrapped in a listener that calls
        /// OnReferenceChanged, and the action is run on that listener. The wrapper is rebuilt on
        /// every call.
        /// </summary>
        private void ForEachReferenceListener(Action<IParentObjectListener> action)
        {
            foreach (var evaluator in GetGridBinder().GetExpressions()) 
            {
                if (evaluator != null)
                    action.Invoke(ReferenceListenerFactory.Create(evaluator, OnReferenceChanged, null));
            }
        }

        public void UpdateForParentObjectPropertyChange(PropertyDefinition property, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectPropertyChange(property, kind));
        }

        public void UpdateForParentObjectStateChange(StateVariable2 state, PropertyGrid.ChangeKind kind)
        {
            // The binder handles state changes itself before the change is forwarded to the
            // expressions.
            GetGridBinder().A(state, kind);
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectStateChange(state, kind));
        }

        public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectEventChange(eventDefinition, kind));
        }

        public void UpdateForParentObjectMemberElementChange(Element element, PropertyGrid.ChangeKind kind)
        {
            // A rename of the attached element itself forces a recompile before the change is
            // forwarded.
            if (ReferenceEquals(element, this.AssociatedObjectInstance) && kind == PropertyGrid.ChangeKind.Renamed)
                RefreshProperties(true);
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectMemberElementChange(element, kind));
        }

        public void UpdateForParentObjectListChange(ListDefinition list, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectListChange(list, kind));
        }

        public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow tuple, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectListTupleChange(list, tuple, kind));
        }

        public void UpdateForParentObjectTableChange(Table2 table, PropertyGrid.ChangeKind kind)
        {
            // Table changes also go to the binder first, before the expression listeners.
            GetGridBinder().A(table, kind);
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectTableChange(table, kind));
        }

        public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectTableColumnChange(table, column, kind));
        }

        public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow tuple, PropertyInstance key, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectTableKeyChange(table, tuple, key, kind));
        }

        public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectWorkScheduleChange(schedule, kind));
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 pattern, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectDayPatternChange(pattern, kind));
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectChangeoverMatrixChange(matrix, kind));
        }

        public void UpdateForParentObjectLookupTableChange(UserFunctionTable table, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectLookupTableChange(table, kind));
        }

        public void UpdateForParentObjectRateTableChange(RateTable rateTable, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectRateTableChange(rateTable, kind));
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectNeuralNetworkModelChange(model, kind));
        }

        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition definition, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectTokenDefinitionChange(definition, kind));
        }

        public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel library, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectLibraryDefinitionChange(library, kind));
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNode point, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectTransferPointChange(point, kind));
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectExpressionFunctionChange(function, kind));
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, PropertyGrid.ChangeKind kind)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentObjectInputParameterChange(parameter, kind));
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
        {
            ForEachReferenceListener((listener) => listener.UpdateForParentElementFunctionHasDuplicateName(functionName));
        }

        public void CollectReferencedObjects(IReferenceCollector collector)
        {
            // Each expression's listener adds its own references to the collector.
            ForEachReferenceListener((listener) => listener.CollectReferencedObjects(collector));
        }
        #endregion
        #region Property grid functions

        private string GetAssociatedObjectName()
        {
            return this.AssociatedObjectInstance.InstanceName;
        }

        private Summarization GetSummarizationValue()
        {
            return GetSummarization();
        }

        private void SetSummarizationValue(Summarization value)
        {
            SetSummarization(value);
        }

        private bool CanEditSummarization()
        {
            // Summarization can be edited only with a table in the binder and a plot type other
            // than Line. Aggregation below uses the same rule.
            return GetGridBinder().HasTable() && this.GetPlotType() != StatusChartPlotType.Line;
        }

        private Aggregation GetAggregationValue()
        {
            return GetAggregation();
        }

        private void SetAggregationValue(Aggregation value)
        {
            SetAggregation(value);
        }

        private bool CanEditAggregation()
        {
            return GetGridBinder().HasTable() && this.GetPlotType() != StatusChartPlotType.Line;
        }
        #endregion
        
        #region Helper functions

        private void SetPlotTypeFromXml(StatusChartPlotType value)
        {
            SetPlotType(value);
        }

        private void SetTextScaleFromXml(float value)
        {
            SetTextScale(value);
        }

        private void SetYHeightFromXml(float value)
        {
            // Writes the field directly, without NotifyChanged, unlike SetYHeight.
            yHeight = value;
        }

        private void SetSummarizationFromXml(Summarization value)
        {
            SetSummarization(value);
        }

        private void SetAggregationFromXml(Aggregation value)
        {
            SetAggregation(value);
        }

        private void OnReferenceChanged(PropertyGrid.ChangeKind kind)
        {
            // Only removal or rename of a referenced item forces a recompile. Other change kinds
            // are ignored here.
            if (kind == PropertyGrid.ChangeKind.Removed || kind == PropertyGrid.ChangeKind.Renamed)
                RefreshProperties(true);
        }

        /// <summary>
        /// Draws one chart. At any time it holds either a plot chart (for Line) or a status chart
        /// (for other types); each update path destroys the other one. Points kept between updates
        /// sit in dataPoints.
        /// </summary>
        private class ChartDisplay : IDisplayInstance
        {
            private StatusChart chart;
            private IDisplayPlotChart plotChart;
            private IDisplayStatusChart statusChart;
            /// <summary>
            /// Number of points already sent to the status chart. UpdateChart uses it to choose
            /// between updating and adding, and it is reset when that chart is destroyed.
            /// </summary>
            private int statusChartPointCount;
            /// <summary>
            /// Counts values added to the plot chart. It is reset to 0 in DestroyPlot.
            /// </summary>
            private int plotValueCount;
            private readonly ObjectView objectView;
            /// <summary>
            /// Set at the end of UpdateGraphics. Code that runs earlier in an update sees the kind
            /// of the previous update.
            /// </summary>
            private bool lastUpdateWasAnimation;
            /// <summary>
            /// Next free plot line index. ClearPlotLines resets it to 0.
            /// </summary>
            private int nextPlotLineIndex;
            private Vector3 offset;

            public ChartDisplay(StatusChart owner, IModelScene scene, AgentPopulations.ChangeKind displayContext, Vector3 displayOffset)
            {
                chart = owner;
                Offset = displayOffset;
                statusChart = scene.CreateStatusChart();
                statusChart.Object = chart;
                objectView = displayContext as ObjectView;
                // Draws once as a static update with no run space. The guard at the top of
                // UpdateGraphics passes because statusChart was just created.
                this.UpdateGraphics(DisplayGroupKind.Static, scene, displayContext, Vector3.UNIT_SCALE, null, null, null);
            }
            
            /// <summary>
            /// May be replaced in UpdateGraphics by the list stored on the ObjectView for the
            /// current run space.
            /// </summary>
            private List<DataPoint> dataPoints = new List<DataPoint>();

            /// <summary>
            /// Maps a series name to its plot line index. A blank series is stored under "Series1".
            /// </summary>
            private readonly Dictionary<string, int> plotLineIndices = new Dictionary<string, int>();

            [System.Runtime.CompilerServices.SpecialName]
            private Dictionary<string, int> GetPlotLineIndices()
            {
                return plotLineIndices;
            }

            [System.Runtime.CompilerServices.SpecialName]
            private int GetNextPlotLineIndex()
            {
                return nextPlotLineIndex;
            }

            [System.Runtime.CompilerServices.SpecialName]
            private void SetNextPlotLineIndex(int value)
            {
                nextPlotLineIndex = value;
            }

            private void ClearPlotLines()
            {
                // Remove existing plot lines
                foreach (var index in this.GetPlotLineIndices().Values.OrderByDescending(i => i))
                {
                    // Indices are removed from highest to lowest.
                    plotChart.RemovePlotLine(index);
                }
                this.GetPlotLineIndices().Clear();
                this.SetNextPlotLineIndex(0);
            }

            /// <summary>
            /// Walks back from the end of points, over at most maxLookBack entries of any series,
            /// and returns the newest and second-newest points whose Series equals point.Series.
            /// For example, with series A,B,A,A (oldest first), the result is index 3 as
            /// PreviousNew and index 2 as Previous. If fewer matches are found within the window,
            /// one or both are null.
            /// </summary>
            private static (DataPoint PreviousNewDataPoint, DataPoint PreviousDataPoint) FindPreviousPoints(DataPoint point, int maxLookBack, List<DataPoint> points)
            {
                DataPoint previousNew = null;
                DataPoint previous = null;
                for (int looked = 0, index = points.Count - 1; index >= 0 && looked < maxLookBack; index--, looked++)
                {
                    var candidate = points[index];

                    if (candidate.Series != point.Series)
                        continue;

                    if (previousNew == null)
                    {
                        previousNew = candidate;
                        continue;
                    }

                    if (previous == null)
                    {
                        previous = candidate;
                        break;
                    }
                }
                return (previousNew, previous);
            }

            private FacilityModel GetFacilityModel(AgentPopulations.ChangeKind displayContext)
            {
                if (displayContext is ObjectHost host)
                {
                    return host.X();
                }
                else if (displayContext is IRunSpaceHost runSpaceHost)
                {
                    // For a run space host, the model comes from its run space definition. It is
                    // null when there is no run space.
                    return (FacilityModel)runSpaceHost.ObjectRunSpace?.Definition.definition;
                }

                return null;
            }
            /// <summary>
            /// Takes the current points from the binder for the run space and converts their
            /// arguments to times. It merges them into dataPoints, removing flat repeats, then
            /// draws a line plot or a status chart depending on the plot type.
            /// </summary>
            public void UpdateGraphics(DisplayGroupKind updateKind, IModelScene scene, AgentPopulations.ChangeKind displayContext, Vector3 scale, IDisplayTransform transform, ObjectRunSpace runSpace, PlacementContext placement)
            {
                // After DestroyGraphics both charts are null, so later updates do nothing.
                if (this.plotChart == null && this.statusChart == null)
                    return;

                // The display offset plus the location that LocationExtensions.A gives for this
                // chart and run space.
                Vector3 displayOffset = this.Offset + LocationExtensions.A(this.chart, runSpace);

                // When attached, the run space is switched to the one from the attached element,
                // so points are read there.
                if (runSpace != null && this.chart.AttachedObject != null)
                    runSpace = ((Element)this.chart.AttachedObject).GetRunSpace(runSpace) as ObjectRunSpace;
                bool hasStoredPoints = false;
                // The point list is kept on the ObjectView under this run space and chart, so it
                // outlives this display instance. hasStoredPoints is true only when that list
                // already held points.
                if (runSpace != null && this.objectView != null)
                {
                    this.dataPoints = (List<DataPoint>)this.objectView.GetExtraProperty(runSpace, this.chart);
                    if (this.dataPoints == null)
                    {
                        this.dataPoints = new List<DataPoint>();
                        this.objectView.SetExtraProperty(runSpace, this.chart, this.dataPoints);
                    }
                    else if (this.dataPoints?.Count > 0)
                    {
                        hasStoredPoints = true;
                    }                    
                }

                if (this.dataPoints == null)
                    this.dataPoints = new List<DataPoint>();

                // ToList copies the binder's points once, so the loops below all work on the same
                // points.
                List<DataPoint> newPoints = this.chart.GetGridBinder().A(runSpace).ToList();

                // With aggregation on, numeric arguments are turned into times here. The loop
                // below then sees DateTime values and does not shift them a second time.
                if (this.chart.GetAggregation() != Aggregation.None)
                {
                    foreach (var point in newPoints)
                    {
                        if (point.Argument is string)
                        {
                            if (runSpace != null)
                                WarningReporter.ReportRuntimeWarning(new ExpressionException(BitmapFactory.Cz()), BitmapFactory.Cf(), point.ArgumentString, runSpace);
                        }
                        else if (point.Argument is double)
                        {
                            double hours = (double)point.Argument;
                            point.Argument = this.GetFacilityModel(displayContext).Runtime.GetSettings().StartTime + TimeSpan.FromHours(hours);
                        }
                    }
                }

                //replace string arguments with the appropriate sim time string
                foreach (var point in newPoints)
                {
                    // When the binder's HtV is null, every point's argument is replaced by the run
                    // time source value, or by the chart start time if there is no run space.
                    // Otherwise, string arguments only produce a warning.
                    if(this.chart.GetGridBinder().HtV == null)
                        point.Argument = runSpace?.GetTimeSource().e() ?? this.chart.GetStartTime();
                    else if (point.Argument is string)
                    {
                        if (runSpace != null)
                            WarningReporter.ReportRuntimeWarning(new ExpressionException(BitmapFactory.Cz()), BitmapFactory.Cf(), point.ArgumentString, runSpace);
                    }
                    else if (point.Argument is double)
                    {
                        // A double argument is read as hours after the facility start time: 2.5
                        // becomes start + 2 h 30 min. This needs a non-null facility model for the
                        // display context.
                        double hours = (double)point.Argument;
                        point.Argument = this.GetFacilityModel(displayContext).Runtime.GetSettings().StartTime + TimeSpan.FromHours(hours);
                    }
                }

                // True only for the first animated update after a non-animated one.
                bool firstAnimationUpdate = (updateKind == DisplayGroupKind.Animated && !lastUpdateWasAnimation);
                // The stored list is rebuilt from scratch on static updates, on the first animated
                // update when nothing was stored, and whenever HtV is set. In all other cases new
                // points are appended.
                if (updateKind == DisplayGroupKind.Static || (firstAnimationUpdate && !hasStoredPoints) || this.chart.GetGridBinder().HtV != null)
                    this.dataPoints.Clear();

                foreach (var point in newPoints)
                {
                    // NaN values are never stored.
                    if (double.IsNaN(point.Value))
                        continue;

                    (DataPoint PreviousNewDataPoint, DataPoint PreviousDataPoint) previousPoints = FindPreviousPoints(point, 10, this.dataPoints);
                    // Looks at the last 10 stored entries for this point's series.
                    DataPoint previousNew = previousPoints.PreviousNewDataPoint;
                    DataPoint previous = previousPoints.PreviousDataPoint;

                    // If the last two stored points of the series and the new point have the same
                    // value, the newest stored point's argument is moved forward instead of a
                    // point being added. For example, 5 at t1 and 5 at t2, then 5 at t3, leaves
                    // two points: 5 at t1 and 5 at t3.
                    if (previousNew != null && previous != null && previous.Value == previousNew.Value && point.Value == previousNew.Value)
                    {
                        previousNew.Argument = point.Argument;
                    }
                    else
                    {
                        this.dataPoints.Add(point);
                    }
                }

                // A Line plot gets this update's new points. Other plot types get the whole merged
                // list.
                if (this.chart.GetPlotType() == StatusChartPlotType.Line)
                    this.UpdatePlot(updateKind, scene, scale, transform, runSpace, displayOffset, newPoints, displayContext, firstAnimationUpdate);
                else
                    this.UpdateChart(updateKind, scene, scale, transform, runSpace, displayOffset, dataPoints);

                lastUpdateWasAnimation = (updateKind == DisplayGroupKind.Animated);
            }

            /// <summary>
            /// Makes sure a plot chart exists and sets its parameters. It clears the plot lines
            /// when the set of series changed or HtV is set, then adds either all stored points or
            /// only the new ones.
            /// </summary>
            private void UpdatePlot(DisplayGroupKind updateKind, IModelScene scene, Vector3 scale, IDisplayTransform transform, ObjectRunSpace runSpace, Vector3 displayOffset, List<DataPoint> newPoints, AgentPopulations.ChangeKind displayContext, bool firstAnimationUpdate)
            {
                this.DestroyStatusChart(transform);

                bool created = false;
                // created records that this plot chart is new, so the full stored list is replayed
                // into it below.
                if (this.plotChart == null)
                {
                    this.plotChart = scene.CreateStatusPlot();
                    this.plotChart.Object = this.chart;
                    created = true;
                }

                this.plotChart.MoveTo((this.chart.GetCenter() + displayOffset) / scale);

                // With aggregation on, the start time comes from the display context, which must
                // be an ObjectView that is also an ObjectHost for this cast to succeed. Otherwise
                // the chart's own GetStartTime is used.
                if (this.chart.GetAggregation() != Aggregation.None)
                    this.plotChart.SetParameters(this.chart.GetWidth() / scale.x, this.chart.GetLength() / scale.z, this.chart.Rotation,
                                           this.chart.GetTitle(), this.chart.GetXAxisLabel(), this.chart.GetYAxisLabel(),
                                           this.chart.GetRangeInterval(), this.chart.GetRangeUnit(),
                                           ((ObjectHost)(ObjectView)displayContext).X().Runtime.GetSettings().StartTime,
                                           this.chart.GetLook(), this.chart.GetTextScale(),
                                           this.chart.GetSummarization(), this.chart.GetAggregation());
                else
                    this.plotChart.SetParameters(this.chart.GetWidth() / scale.x, this.chart.GetLength() / scale.z, this.chart.Rotation,
                                           this.chart.GetTitle(), this.chart.GetXAxisLabel(), this.chart.GetYAxisLabel(),
                                           this.chart.GetRangeInterval(), this.chart.GetRangeUnit(),
                                           this.chart.GetStartTime(),
                                           this.chart.GetLook(), this.chart.GetTextScale(),
                                           this.chart.GetSummarization(), this.chart.GetAggregation());

                // lastUpdateWasAnimation still holds the previous update's kind here, so this
                // matches firstAnimationUpdate.
                bool firstAnimation = (updateKind == DisplayGroupKind.Animated && !lastUpdateWasAnimation);
                if (runSpace == null || firstAnimation)
                {
                    // Lines are cleared when the sorted, distinct series names of the new points
                    // differ from the existing line keys. For example, new series {A, B} against
                    // keys {A} clears all lines.
                    if (newPoints.Select(point => point.Series).OrderBy(i => i).Distinct().SequenceEqual(this.GetPlotLineIndices().Keys.OrderBy(i => i).Distinct()) == false)
                        ClearPlotLines();
                }
                else if (this.chart.GetGridBinder().HtV != null)
                    ClearPlotLines();

                // The whole stored list is replayed when the plot is new, HtV is set or animation
                // has just started. Otherwise only this update's points are appended.
                if (created || this.chart.GetGridBinder().HtV != null || firstAnimationUpdate)
                    this.AddPlotValues(runSpace, 0, this.dataPoints);
                else
                    this.AddPlotValues(runSpace, 0, newPoints);

                // Leaving animation clears the plot values.
                if (lastUpdateWasAnimation && updateKind != DisplayGroupKind.Animated)
                    this.plotChart.ClearValues();
            }
            /// <summary>
            /// NaN points are skipped. Each new series name gets the next line index the first time
            /// it is seen, so lines are numbered in order of first appearance.
            /// </summary>
            private void AddPlotValues(ObjectRunSpace runSpace, int startIndex, List<DataPoint> points)
            {
                for (int index = startIndex; index < points.Count; index++)
                {
                    DataPoint point = points[index];
                    if (!double.IsNaN(point.Value))
                    {
                        string series = point.Series;
                        // Blank series names share one line labeled "Series1".
                        if (string.IsNullOrWhiteSpace(series))
                            series = "Series1";
                        if (!this.GetPlotLineIndices().TryGetValue(series, out int lineIndex))
                        {
                            lineIndex = this.GetNextPlotLineIndex();
                            this.GetPlotLineIndices()[series] = lineIndex;
                            this.SetNextPlotLineIndex(this.GetNextPlotLineIndex() + 1);
                        }
                        IPlotSeries line = this.plotChart.GetOrCreatePlotLine(lineIndex);
                        line.Label = series;
                        // Values are added only with a run space. The x value is the hours between
                        // the point time and runSpace.GetTimeSource().f(): 90 minutes later gives
                        // 1.5.
                        if (runSpace != null)
                        {
                            line.AddValue((point.ArgumentDateTime - runSpace.GetTimeSource().f()).TotalHours, point.Value);
                            this.plotValueCount++;
                        }
                    }
                }
            }

            /// <summary>
            /// Makes sure a status chart exists, computes the maximum time shown on the axis, sets
            /// parameters, and then updates the chart's points in place to match points.
            /// </summary>
            private void UpdateChart(DisplayGroupKind updateKind, IModelScene scene, Vector3 scale, IDisplayTransform transform, ObjectRunSpace runSpace, Vector3 displayOffset, List<DataPoint> points)
            {
                this.DestroyPlot(transform);

                if (this.statusChart == null)
                {
                    this.statusChart = scene.CreateStatusChart();
                    this.statusChart.Object = this.chart;
                }

                // If no point has a usable time, the maximum time stays at the chart's start time.
                DateTime? maximumTime = this.chart.GetStartTime();
                DateTime? lastTime = null;

                foreach (DataPoint point in points)
                {
                    DateTime argumentTime = point.ArgumentDateTime;
                    // DateTime.MinValue arguments are ignored. lastTime ends as the time of the
                    // last such point in list order.
                    if (argumentTime != DateTime.MinValue)
                        lastTime = argumentTime;
                }

                if (lastTime.HasValue)
                {
                    DateTime startTime = this.chart.GetStartTime();
                    DateTime endTime = startTime + this.chart.GetRangeDuration();
                    maximumTime = startTime;

                    // The window end is start plus GetRangeDuration. Only a last time past that
                    // end moves maximumTime away from the start.
                    if (lastTime.Value > endTime)
                    {
                        long step = this.chart.GetRangeDuration().Ticks / 4;
                        if (step > 0)
                        {
                            // This is a ceiling division in quarter-range steps. For a 1-hour
                            // range the step is 15 minutes. A last time 20 minutes past the end
                            // gives (20 + 15 - 1 tick) / 15 = 2 steps, so maximumTime = start + 30
                            // minutes.
                            long steps = (lastTime.Value.Ticks - endTime.Ticks + step - 1) / step;
                            maximumTime = startTime + TimeSpan.FromTicks(steps * step);
                        }
                    }
                }
                this.statusChart.MoveTo((this.chart.GetCenter() + displayOffset) / scale);
                // Width, length and height are divided by the scale's x, z and y. The plot type is
                // cast directly to EvlaRex.StatusChartType.
                this.statusChart.SetParameters(
                    this.chart.GetWidth() / scale.x, 
                    this.chart.GetLength() / scale.z, this.chart.Rotation,
                    this.chart.GetTitle(),
                    this.chart.GetLook(),
                    true, true,
                    this.chart.GetTextScale(),
                    this.chart.GetYHeight() / scale.y,
                    (EvlaRex.StatusChartType)this.chart.GetPlotType(),
                    StatusChartArgumentType.DateTime,
                    maximumTime,
                    this.chart.GetRangeInterval(), this.chart.GetRangeUnit(),
                    this.chart.GetXAxisLabel(), this.chart.GetYAxisLabel(),
                    this.chart.GetSummarization(), this.chart.GetAggregation());

                // Reuse and update existing data points
                for (int index = 0; index < points.Count; index++)
                {
                    // Indices below the count already sent are updated in place. Indices beyond it
                    // are added, and the count grows with them.
                    if (index >= this.statusChartPointCount)
                    {
                        this.statusChart.AddData(points[index]);
                        this.statusChartPointCount++;
                    }
                    else
                    {
                        this.statusChart.UpdateData(index, points[index]);
                    }
                }

                // Remove extra data points if needed
                while (this.statusChartPointCount > points.Count)
                {
                    // Surplus points are removed from the end. For example, 5 sent and 3 now
                    // present: indices 0 to 2 are updated, then 4 and 3 are removed.
                    this.statusChart.RemoveData(this.statusChartPointCount - 1);
                    this.statusChartPointCount--;
                }
            }
            /// <summary>
            /// Uses the transform to destroy the plot as a child when one is given, and destroys it
            /// directly otherwise. Clearing the field and count lets UpdatePlot create a fresh
            /// chart.
            /// </summary>
            private void DestroyPlot(IDisplayTransform transform)
            {
                if (this.plotChart != null)
                {
                    if (transform != null)
                        transform.DestroyChild(this.plotChart);
                    else
                        this.plotChart.Destroy();
                    this.plotChart = null;
                    this.plotValueCount = 0;
                }
            }
            /// <summary>
            /// Same pattern as DestroyPlot. Resetting statusChartPointCount makes the next
            /// UpdateChart add every point again.
            /// </summary>
            private void DestroyStatusChart(IDisplayTransform transform)
            {
                if (this.statusChart != null)
                {
                    if (transform != null)
                        transform.DestroyChild(this.statusChart);
                    else 
                        this.statusChart.Destroy();
                    this.statusChart = null;
                    this.statusChartPointCount = 0;
                }
            }

            /// <summary>
            /// Leaves both charts null, which makes later UpdateGraphics calls return at once.
            /// </summary>
            public void DestroyGraphics(IDisplayTransform transform)
            {
                this.DestroyPlot(transform);
                this.DestroyStatusChart(transform);
            }

            /// <summary>
            /// Yields at most one element, and the plot chart wins if both exist.
            /// </summary>
            public IEnumerable<IDrawingElement> TopLevelDisplays
            {
                get
                {
                    if (this.plotChart != null)
                        yield return this.plotChart;
                    else if (this.statusChart != null)
                        yield return this.statusChart;
                }
            }

            public Vector3 Offset
            {
                get
                {
                    return this.offset;
                }

                set
                {
                    this.offset = value;
                }
            }

            public IEnumerable<IDisplayInstance> ChildDisplays
            {
                get
                {
                    return null;
                }
            }

            public IDisplayContainer Source
            {
                get
                {
                    return this.chart;
                }
            }

            public IEnumerable<IMaterial> AppliedMaterials
            {
                get
                {
                    return null;
                }
            }
        }
        #endregion
    }
}
