/*
 * Defines a statistic element that follows one state variable through a simulation run, and the
 * abstract external resource state whose name its log can write. StateStatisticDefinition declares
 * eight properties and exposes static statistic functions. StateStatisticElement binds those
 * properties by position and creates a StateStatisticRunSpace for each run. The run space works in
 * phases. On design initialization it resolves the state reference, fixes the results naming and
 * creates a StateCollector. It then subscribes to state changes and records snapshots that feed
 * the collector, dependent collectors, the observation log and the stopping test. Each statistic
 * function first records a catch-up snapshot when time has moved on, then reads the collector.
 */
namespace App.Storage
{
    using System;
    using System.Collections.Generic;
    using AddInContexts;
    using AddInRegistry;
    using AgentStatistics;
    using App.Bindings;
    using App.Diagnostics;
    using App.Elements;
    using App.Expressions2;
    using App.Expressions3;
    using App.Facility;
    using App.Model;
    using AutoCompleteProviders;
    using Containers;
    using Parsing;
    using Dorvetec.Engine.Statistics;
    using Dorvetec.DorvetecEnums;
    using IResultsIdentity = global::Containers.IResultsIdentity;

    /// <summary>
    /// Holds the property layout shared by every StateStatistic element. The order of the
    /// PropertyDefinitions.Add calls at the end must match the positional reads in
    /// StateStatisticElement.BindPropertyInstanceReferences.
    /// </summary>
    internal class StateStatisticDefinition : ElementDefinitionBase
    {
        public StateStatisticDefinition(ModelContext context) : base("StateStatistic", context)
        {
            this.Image = ResourceStrings.StateStatisticImage;

            // The state reference is not required and defaults to empty text. Initialize resolves
            // it through ElementResolver.ResolveStateOfType with StateValueDataType.Any, so
            // numeric and non-numeric states are both accepted.
            StateReferenceProperty nameProp = new StateReferenceProperty("StateVariableName");
            nameProp.DisplayName = ResourceStrings.StatisticElement_Property_StateVariableName_DisplayName;
            nameProp.Description = ResourceStrings.StatisticElement_Property_StateVariableName_Description;
            nameProp.CategoryName = ResourceStrings.CategoryName_General;
            nameProp.DefaultString = string.Empty;
            nameProp.RequiredValue = false;

            // DataSource, Category and DataItem are evaluated as strings during design
            // initialization. Surrounding quotes, spaces and tabs are trimmed off. An empty result
            // falls back to a default chosen in the run space.
            PropertyDefinition dataSourceProp = new PropertyDefinition("DataSource");
            dataSourceProp.DisplayName = ResourceStrings.StatisticElement_Property_DataSource_DisplayName;
            dataSourceProp.Description = ResourceStrings.StatisticElement_Property_DataSource_Description;
            dataSourceProp.CategoryName = ResourceStrings.CategoryName_Results;
            dataSourceProp.DefaultString = string.Empty;
            dataSourceProp.RequiredValue = false;

            PropertyDefinition categoryProp = new PropertyDefinition("Category");
            categoryProp.DisplayName = ResourceStrings.StatisticElement_Property_Category_DisplayName;
            categoryProp.Description = ResourceStrings.StatisticElement_Property_Category_Description;
            categoryProp.CategoryName = ResourceStrings.CategoryName_Results;
            categoryProp.DefaultString = string.Empty;
            categoryProp.RequiredValue = false;

            PropertyDefinition dataItemProp = new PropertyDefinition("DataItem");
            dataItemProp.DisplayName = ResourceStrings.StatisticElement_Property_DataItem_DisplayName;
            dataItemProp.Description = ResourceStrings.StatisticElement_Property_DataItem_Description;
            dataItemProp.CategoryName = ResourceStrings.CategoryName_Results;
            dataItemProp.DefaultString = string.Empty;
            dataItemProp.RequiredValue = false;

            BooleanPropertyDefinition logDataProp = new BooleanPropertyDefinition("LogObservations");
            logDataProp.DisplayName = ResourceStrings.StatisticElement_Property_LogObservations_DisplayName;
            logDataProp.Description = ResourceStrings.StatisticElement_Property_LogObservations_Description;
            logDataProp.CategoryName = ResourceStrings.CategoryName_Results;
            logDataProp.DefaultString = "False";

            // DisplayCategory is tied to LogObservations through DependsOn with an Equal condition
            // on the value 1. It is the category passed with each logged observation, and it falls
            // back to StatisticSubject.ElementState when empty.
            PropertyDefinition loggingCategoryProp = new PropertyDefinition("DisplayCategory");
            loggingCategoryProp.DisplayName = ResourceStrings.StatisticElement_Property_DisplayCategory_DisplayName;
            loggingCategoryProp.Description = ResourceStrings.StatisticElement_Property_DisplayCategory_Description;
            loggingCategoryProp.CategoryName = ResourceStrings.CategoryName_Results;
            loggingCategoryProp.DefaultString = string.Empty;
            loggingCategoryProp.RequiredValue = false;
            loggingCategoryProp.DependsOn = logDataProp;
            loggingCategoryProp.SetDependsOnValue(1);
            loggingCategoryProp.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;

            EnumPropertyDefinition confidenceLevelProp = new EnumPropertyDefinition("ConfidenceLevel", typeof(StatisticConfidenceIntervalType));
            confidenceLevelProp.DisplayName = ResourceStrings.StatisticElement_Property_ConfidenceLevel_DisplayName;
            confidenceLevelProp.Description = ResourceStrings.StatisticElement_Property_ConfidenceLevel_Description;
            confidenceLevelProp.CategoryName = ResourceStrings.CategoryName_Termination;
            confidenceLevelProp.DefaultString = StatisticConfidenceIntervalType.Default.ToString();
            // The six override strings are display texts used in place of the enum member names.
            // The default is StatisticConfidenceIntervalType.Default, which the run space replaces
            // according to the number of replications required.
            confidenceLevelProp.ValidEnumValuesStringsOverride = new string[] { "None", "90%", "95%", "98%", "99%", "Default" };

            ExpressionPropertyDefinition stoppingConditionProp = new ExpressionPropertyDefinition("StoppingCondition");
            stoppingConditionProp.DisplayName = ResourceStrings.StatisticElement_Property_StoppingCondition_DisplayName;
            stoppingConditionProp.Description = ResourceStrings.StatisticElement_Property_StoppingCondition_Description;
            stoppingConditionProp.CategoryName = ResourceStrings.CategoryName_Termination;
            stoppingConditionProp.DefaultString = string.Empty;
            stoppingConditionProp.RequiredValue = false;

            // StateStatisticElement reads these in this exact order after the base properties.
            // Inserting or reordering entries would hand the wrong PropertyInstance to each field,
            // and the typed casts there would throw.
            PropertyDefinitions.Add(nameProp);
            PropertyDefinitions.Add(dataSourceProp);
            PropertyDefinitions.Add(categoryProp);
            PropertyDefinitions.Add(dataItemProp);
            PropertyDefinitions.Add(logDataProp);
            PropertyDefinitions.Add(loggingCategoryProp);
            PropertyDefinitions.Add(confidenceLevelProp);
            PropertyDefinitions.Add(stoppingConditionProp);
        }

        /// <summary>
        /// Every instance created here is private in scope. The static Create below relies on this
        /// method always returning a StateStatisticElement for its cast.
        /// </summary>
        public override ObjectInstance CreateInstance(String name)
        {
            return new StateStatisticElement(this, name, ElementScope.Private);
        }

        /// <summary>
        /// Goes through the definition's master instance for the given context, so the new element
        /// shares that instance's property layout.
        /// </summary>
        public static StateStatisticElement Create(String name, ModelContext context)
        {
            return (StateStatisticElement)ElementDefinitionBase.GetMasterInstance<StateStatisticDefinition>(context).CreateInstance(name);
        }

        public override Type ElementType
        {
            get { return typeof(StateStatisticElement); }
        }

        public override Type RunSpaceType
        {
            // The run-space type reported here must be the class that CreateElementRunSpace
            // builds, because the static functions below cast their runSpace argument to it.
            get { return typeof(StateStatisticRunSpace); }
        }

        #region<Dorvetec Functions for Statistics>
        [Dorvetec.Containers.ElementFunction(
            "Minimum",
            IsStatisticFunction = true,
            HasDynamicUnits = true)]
        public static double GetMinimum(ElementRunSpace runSpace, IRunSpaceContext context)
        {
            // The cast throws InvalidCastException if the function is bound to a run space of
            // another element type; this holds for all five statistic functions.
            StateStatisticRunSpace rs = (StateStatisticRunSpace)runSpace;

            // Brings the collector up to the current time before reading, so time spent since the
            // last state change is counted in the result.
            Check_HistorySnapshotRecorded_NeedsTimePositionChanged(rs);

            return rs.GetMinimumValue();
        }

        [Dorvetec.Containers.ElementFunction(
            "Maximum",
            IsStatisticFunction = true,
            HasDynamicUnits = true)]
        public static double GetMaximum(ElementRunSpace runSpace, IRunSpaceContext context)
        {
            StateStatisticRunSpace rs = (StateStatisticRunSpace)runSpace;

            Check_HistorySnapshotRecorded_NeedsTimePositionChanged(rs);

            return rs.GetMaximumValue();
        }

        [Dorvetec.Containers.ElementFunction(
            "Average",
            IsStatisticFunction = true,
            HasDynamicUnits = true)]
        public static double GetAverage(ElementRunSpace runSpace, IRunSpaceContext context)
        {
            StateStatisticRunSpace rs = (StateStatisticRunSpace)runSpace;

            Check_HistorySnapshotRecorded_NeedsTimePositionChanged(rs);

            return rs.GetAverageValue();
        }

        [Dorvetec.Containers.ElementFunction(
            "LastRecordedValue",
            IsStatisticFunction = true,
            HasDynamicUnits = true)]
        public static double GetLastRecordedValue(ElementRunSpace runSpace, IRunSpaceContext context)
        {
            StateStatisticRunSpace rs = (StateStatisticRunSpace)runSpace;

            Check_HistorySnapshotRecorded_NeedsTimePositionChanged(rs);

            return rs.GetLastRecordedValue();
        }

        [Dorvetec.Containers.ElementFunction(
            "HalfWidth",
            IsStatisticFunction = true,
            HasDynamicUnits = true)]
        public static double GetHalfWidth(ElementRunSpace runSpace, IRunSpaceContext context)
        {
            StateStatisticRunSpace rs = (StateStatisticRunSpace)runSpace;

            Check_HistorySnapshotRecorded_NeedsTimePositionChanged(rs);

            return rs.GetHalfWidthValue();
        }

        /// <summary>
        /// Records a snapshot when the current time has moved past the last recorded time,
        /// so that the statistics read afterwards are up to date.
        /// </summary>
        /// <param name="rs"></param>
        private static void Check_HistorySnapshotRecorded_NeedsTimePositionChanged(StateStatisticRunSpace rs)
        {
            // Does nothing unless the run context reports that state variables are recorded. Only
            // scalar states qualify, because GetLastRecordedTime returns NaN for other kinds. For
            // example, if the last observation was at time 10 and the clock reads 12.5, an
            // Unspecified snapshot is recorded. That reason does not notify dependent collectors,
            // but it still logs and evaluates the stopping condition.
            if (rs.GetRunSpaceContext().IsStateVariableRecorded())
            {
                if (rs.GetStatistic().Kind == Expressions3.StateReference.IndexKind.Scalar && rs.GetTimeSource().GetCurrentTime() > rs.GetLastRecordedTime())
                {
                    rs.RecordUnspecifiedSnapshot();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// The design-time object: it keeps typed references to its eight property instances for the
    /// run space to evaluate, and it does no computation of its own.
    /// </summary>
    internal class StateStatisticElement : Element
    {
        private Facility.StateReference _NameProperty;
        private PropertyInstance _DataSourceProperty;
        private PropertyInstance _CategoryProperty;
        private PropertyInstance _DataItemProperty;
        private BooleanProperty _LogDataProperty;
        private PropertyInstance _LoggingCategoryProperty;
        private EnumPropertyItem _ConfidenceLevelProperty;
        private ExpressionProperty _StoppingConditionProperty;

        #region <Definition Properties Access>
        public Facility.StateReference GetStateVariableName() { return _NameProperty; }
        public PropertyInstance GetDataSource() { return _DataSourceProperty; }
        public PropertyInstance GetCategory() { return _CategoryProperty; }
        public PropertyInstance GetDataItem() { return _DataItemProperty; }
        public BooleanProperty GetLogObservations() { return _LogDataProperty; }
        public PropertyInstance GetDisplayCategory() { return _LoggingCategoryProperty; }
        public EnumPropertyItem GetConfidenceLevel() { return _ConfidenceLevelProperty; }
        public ExpressionProperty GetStoppingCondition() { return _StoppingConditionProperty; }
        #endregion

        public StateStatisticElement(StateStatisticDefinition definition, string name, ElementScope scope) : base(definition, name, scope)
        {
        }

        #region <Bind Properties>
        /// <summary>
        /// The base class binds its own properties first and returns the next free index. This
        /// class then takes its eight in definition order and returns the index after the last one.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int i)
        {
            i = base.BindPropertyInstanceReferences(i);
            _NameProperty = (Facility.StateReference)propertyGroup[i++];
            _DataSourceProperty = propertyGroup[i++];
            _CategoryProperty = propertyGroup[i++];
            _DataItemProperty = propertyGroup[i++];
            _LogDataProperty = (BooleanProperty)propertyGroup[i++];
            _LoggingCategoryProperty = propertyGroup[i++];
            _ConfidenceLevelProperty = (EnumPropertyItem)propertyGroup[i++];
            _StoppingConditionProperty = (ExpressionProperty)propertyGroup[i++];
            return i;
        }
        #endregion

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run)
        {
            // A new run space is made for each parent object run space and simulation run, and
            // each one keeps its own collector and cached names.
            return new StateStatisticRunSpace(parent, run, this);
        }

        public override int IconIndex
        {
            get { return 9; }
        }
    }

    /// <summary>
    /// Per-run counterpart of the element. Its results-naming fields and collector are filled only
    /// when the resolved state reference is scalar, and all statistic reads return NaN for any
    /// other kind.
    /// </summary>
    internal class StateStatisticRunSpace : ElementRunSpace, IResultsIdentity
    {
        /// <summary>
        /// String.Trim with this set strips double quotes, spaces and tabs from both ends
        /// repeatedly. For example, an evaluated value of quote, space, Queue, space, quote becomes
        /// Queue.
        /// </summary>
        private static readonly char[] cCharsToTrimOffExpressionProperties = new char[] { '"', ' ', '\t' };

        private readonly StateStatisticElement _instance;
        private Expressions3.StateReference _statistic;
        private StateCollector _collector;
        /// <summary>
        /// Created on the first AddObserver call and set to null by Clear. These collectors are fed
        /// only by snapshots caused by a value change or an ended acceleration duration.
        /// </summary>
        private List<StateCollector> _dependentStatistics;
        private bool _logObservations;
        /// <summary>
        /// Created on first need and reused across reschedules. It is released back to the clock's
        /// item pool in Clear.
        /// </summary>
        private ScheduledItem _implicitChangeItem;
        /// <summary>
        /// Set during design initialization when the stopping condition has non-blank expression
        /// text, so blank conditions are never evaluated.
        /// </summary>
        private bool _checkStoppingCondition;
        private string _explicitObjectType;
        private string _explicitObjectName;
        private string _explicitDataSource;
        private string _explicitFullDataSource;
        private string _explicitCategory;
        private string _explicitDataItem;
        private string _explicitLoggingCategory;
        /// <summary>
        /// Records whether DataItem evaluated to empty before it was replaced by
        /// QueueStatisticNames.State.
        /// </summary>
        private bool _isDataItemDefault;

        public StateStatisticRunSpace(ObjectRunSpace parent, SimulationRun run, Element element)
            : base(parent, run, element)
        {
            _instance = this.Definition as StateStatisticElement;
        }

        public Expressions3.StateReference GetStatistic()
        {
            return _statistic;
        }

        public double GetTimeWeightedTotal()
        {
            // Gives the state's current numeric value for a scalar numeric state, and NaN
            // otherwise. GetReportedStatistics reports it under StatisticGroup.Total.
            if (GetStatistic().Kind != Expressions3.StateReference.IndexKind.Scalar || !GetStatistic().IsNumber)
            {
                return double.NaN;
            }
            return GetStatistic().NumericValue;
        }

        internal void AddObserver(StateCollector dependentStatistic)
        {
            // Duplicates are allowed, so a collector added twice receives each snapshot twice.
            if (_dependentStatistics == null)
            {
                _dependentStatistics = new List<StateCollector>();
            }
            _dependentStatistics.Add(dependentStatistic);
        }
        internal void RemoveObserver(StateCollector dependentStatistic)
        {
            // The null-conditional keeps removal a no-op when nothing was ever added or after
            // Clear. List.Remove drops only the first matching entry.
            _dependentStatistics?.Remove(dependentStatistic);
        }

        public bool GetLoggingEnabled()
        {
            return _logObservations;
        }

        private void OnStateChanged(StateRunSpace state)
        {
            // Reached through the observer registered on the state in Initialize or
            // OnRootInitialized.
            RecordSnapshot(RecordStateSnapshotReason.ValueOrParameterChanged);
        }

        private void OnImplicitStateChange(ScheduledItem item)
        {
            // Handler of the scheduled item set up in RecordSnapshot. It fires when the continuous
            // state's time of next implicit change is reached.
            RecordSnapshot(RecordStateSnapshotReason.AccelerationDurationEnded);
        }

        internal void RecordUnspecifiedSnapshot()
        {
            RecordSnapshot(RecordStateSnapshotReason.Unspecified);
        }

        /// <summary>
        /// Does its steps in this order: feed this run space's collector, notify dependents for
        /// change reasons, schedule the next implicit change, log, then test the stopping
        /// condition. Logging and the stop test therefore see a collector that already includes
        /// this snapshot.
        /// </summary>
        private void RecordSnapshot(RecordStateSnapshotReason reason)
        {
            _collector.RecordSnapshot(reason);
            if (reason == RecordStateSnapshotReason.ValueOrParameterChanged || reason == RecordStateSnapshotReason.AccelerationDurationEnded)
            {
                if (_dependentStatistics != null)
                {
                    foreach (StateCollector dependentStatistic in _dependentStatistics)
                    {
                        dependentStatistic.RecordSnapshot(reason);
                    }
                }
            }

            // For a continuous state whose next implicit change lies ahead, the scheduled item is
            // set to that time. For example, with the clock at 5 and the next change at 8, the
            // item is due at 8. When it fires, another snapshot is recorded and the next change is
            // scheduled in turn.
            if (GetStatistic().IsContinuous2)
            {
                if (GetStatistic().Variable.TimeOfNextImplicitStateChange > GetTimeSource().GetCurrentTime())
                {
                    // The item is created inactive with OnImplicitStateChange as its handler, and
                    // only once per run space until Clear releases it.
                    if (_implicitChangeItem == null)
                    {
                        _implicitChangeItem = GetRunSpaceContext().GetModelRecord().CreateScheduledItem();
                        _implicitChangeItem.IsActive(false);
                        _implicitChangeItem.Handler(new BreakpointHandler(OnImplicitStateChange));
                    }
                    _implicitChangeItem.DueTime(GetStatistic().Variable.TimeOfNextImplicitStateChange);
                    // An item that is already linked in the clock is moved to its new due time
                    // rather than scheduled a second time.
                    if (!_implicitChangeItem.IsLinked())
                    {
                        GetRunSpaceContext().GetRunClock().Schedule(_implicitChangeItem);
                    }
                    else
                    {
                        GetRunSpaceContext().GetRunClock().Reschedule(_implicitChangeItem);
                    }
                }
                else if (_implicitChangeItem != null)
                {
                    GetRunSpaceContext().GetRunClock().Cancel(_implicitChangeItem);
                }
            }

            if (GetLoggingEnabled())
            {
                // The state text is the external resource state's name when the variable is one.
                // Otherwise it is the value's string form for a non-numeric state, and null for a
                // plain numeric state.
                BoxSpec snapshot = GetStatistic().TakeSnapshot();
                DateTime time = GetTimeSource().GetCurrentDateTime();
                string stateText = null;
                ExternalResourceState externalState = GetStatistic().Variable as ExternalResourceState;
                if (externalState != null)
                {
                    stateText = externalState.GetStateText();
                }
                else if (!GetStatistic().IsNumber)
                {
                    stateText = GetStatistic().Value.ToString();
                }

                // When a continuous state changes value and the snapshot's Top differs from its
                // Right, two rows are logged at the same time stamp: first one with Right, then
                // the usual one with Top. The third numeric column is the snapshot's Depth when
                // valid, otherwise 0 for numeric states and NaN for others.
                if (GetStatistic().IsContinuous2 && reason == RecordStateSnapshotReason.ValueOrParameterChanged && snapshot.Top != snapshot.Right)
                {
                    GetRunSpaceContext().LogTransport(time, this, ResultsObjectType, ResultsObjectName, ResultsFullDataSource, ResultsCategory, ResultsDataItem,
                        snapshot.Right, snapshot.Bottom, snapshot.IsValid ? snapshot.Depth : GetStatistic().IsNumber ? 0d : double.NaN,
                        GetStatistic().Unit, stateText, LoggingDisplayCategory);
                }
                GetRunSpaceContext().LogTransport(time, this, ResultsObjectType, ResultsObjectName, ResultsFullDataSource, ResultsCategory, ResultsDataItem,
                    snapshot.Top, snapshot.Bottom, snapshot.IsValid ? snapshot.Depth : GetStatistic().IsNumber ? 0d : double.NaN,
                    GetStatistic().Unit, stateText, LoggingDisplayCategory);
            }

            // The stopping condition is evaluated on every recorded snapshot, but only when
            // Initialize found it set. Any positive result asks the time source to stop the
            // run.
            if (_checkStoppingCondition && (double)_instance.GetStoppingCondition().Evaluate(this, ParentObjectRunSpace2) > 0d)
            {
                // The trace names the element by its hierarchical name and is written only when
                // tracing is on, before the stop request.
                if (TraceFlag)
                {
                    string message = string.Format(ResourceStrings.StatisticElement_StoppingConditionTrace, HierarchicalName);
                    traceMethod(null, ExperimentPhase.Member0, message);
                }
                GetTimeSource().RequestStop(null);
            }
        }

        /// <summary>
        /// Each of these readers returns NaN for a non-scalar state instead of touching the
        /// collector, which is only created for scalar states.
        /// </summary>
        public double GetMinimumValue()
        {
            if (GetStatistic().Kind != Expressions3.StateReference.IndexKind.Scalar)
            {
                return double.NaN;
            }
            return _collector.GetMinimum();
        }

        public double GetMaximumValue()
        {
            if (GetStatistic().Kind != Expressions3.StateReference.IndexKind.Scalar)
            {
                return double.NaN;
            }
            return _collector.GetMaximum();
        }

        public double GetAverageValue()
        {
            if (GetStatistic().Kind != Expressions3.StateReference.IndexKind.Scalar)
            {
                return double.NaN;
            }
            return _collector.GetAverage();
        }

        public double GetHalfWidthValue()
        {
            if (GetStatistic().Kind != Expressions3.StateReference.IndexKind.Scalar)
            {
                return double.NaN;
            }
            return _collector.GetHalfWidth();
        }

        public double GetLastRecordedValue()
        {
            if (GetStatistic().Kind != Expressions3.StateReference.IndexKind.Scalar)
            {
                return double.NaN;
            }
            // The last observation's Top is its value and its Left is its time.
            // GetLastRecordedTime is what the catch-up check compares with the current time.
            return _collector.GetLastObservation().Top;
        }

        public double GetLastRecordedTime()
        {
            if (GetStatistic().Kind != Expressions3.StateReference.IndexKind.Scalar)
            {
                return double.NaN;
            }
            return _collector.GetLastObservation().Left;
        }

        public override UnitType DynamicUnits
        {
            // Supplies the units for the statistic functions marked HasDynamicUnits: the resolved
            // state's unit.
            get { return UnitType; }
        }

        public override void GetReportedStatistics(IStatisticsArchive archive)
        {
            // Reports five statistics under the same data item, category and data source, and only
            // for reportable scalar states. For a non-numeric state, Total is NaN because
            // GetTimeWeightedTotal returns NaN.
            if (GetStatistic().Kind == Expressions3.StateReference.IndexKind.Scalar && IsReportable())
            {
                archive.ReportStatistic(ResultsDataItem, StatisticGroup.Minimum, ResultsCategory, this, GetMinimumValue(), ResultsDataSource, StatisticFlag.Member1, GetStatistic().Unit);
                archive.ReportStatistic(ResultsDataItem, StatisticGroup.Maximum, ResultsCategory, this, GetMaximumValue(), ResultsDataSource, StatisticFlag.Member1, GetStatistic().Unit);
                archive.ReportStatistic(ResultsDataItem, StatisticGroup.Average, ResultsCategory, this, GetAverageValue(), ResultsDataSource, StatisticFlag.Member1, GetStatistic().Unit);
                archive.ReportStatistic(ResultsDataItem, StatisticGroup.HalfWidth, ResultsCategory, this, GetHalfWidthValue(), ResultsDataSource, StatisticFlag.Member1, GetStatistic().Unit);
                archive.ReportStatistic(ResultsDataItem, StatisticGroup.Total, ResultsCategory, this, GetTimeWeightedTotal(), ResultsDataSource, StatisticFlag.Member1, GetStatistic().Unit);
            }
        }

        /// <summary>
        /// Runs in three phases whose order matters. Design initialization resolves the state,
        /// fixes the results names and creates the collector. Run initialization then configures
        /// that collector. A final design step subscribes to changes, or defers that until the root
        /// run space is initialized.
        /// </summary>
        public override void Initialize(bool initializeDesign, bool initializeRun)
        {
            base.Initialize(initializeDesign, initializeRun);

            if (initializeDesign)
            {
                _statistic = ElementResolver.ResolveStateOfType(this, _instance.GetStateVariableName(), ElementResolver.StateValueDataType.Any);

                if (GetStatistic().Kind == Expressions3.StateReference.IndexKind.Scalar)
                {
                    // ResultsDataSource reads the field just assigned, so an empty or
                    // whitespace-and-quotes-only value falls back to the element's Name.
                    _explicitDataSource = _instance.GetDataSource().EvaluateString(this, ParentObjectRunSpace2).Trim(cCharsToTrimOffExpressionProperties);
                    if (string.IsNullOrEmpty(ResultsDataSource))
                    {
                        _explicitDataSource = Name;
                    }
                    _explicitCategory = _instance.GetCategory().EvaluateString(this, ParentObjectRunSpace2).Trim(cCharsToTrimOffExpressionProperties);
                    if (string.IsNullOrEmpty(ResultsCategory))
                    {
                        _explicitCategory = StatisticSubject.ElementState;
                    }
                    _explicitDataItem = _instance.GetDataItem().EvaluateString(this, ParentObjectRunSpace2).Trim(cCharsToTrimOffExpressionProperties);
                    // The flag is captured before the fallback below, so
                    // IsDefaultedResultsDataItem still tells whether the user left DataItem empty.
                    _isDataItemDefault = string.IsNullOrEmpty(ResultsDataItem);
                    if (IsDefaultedResultsDataItem)
                    {
                        _explicitDataItem = QueueStatisticNames.State;
                    }
                    // Maps the data source info onto the results identity: Units becomes the
                    // object type, Description the object name and Title the full data source.
                    DataSourceInfo statisticsDataSource = GetStatisticsDataSourceInfo(ResultsDataSource);
                    _explicitObjectType = statisticsDataSource.Units;
                    _explicitObjectName = statisticsDataSource.Description;
                    _explicitFullDataSource = statisticsDataSource.Title;

                    _explicitLoggingCategory = _instance.GetDisplayCategory().EvaluateString(this, ParentObjectRunSpace2).Trim(cCharsToTrimOffExpressionProperties);
                    if (string.IsNullOrEmpty(LoggingDisplayCategory))
                    {
                        _explicitLoggingCategory = StatisticSubject.ElementState;
                    }

                    _logObservations = _instance.GetLogObservations().GetValue(this, ParentObjectRunSpace2);
                    // This flag is cached once per design initialization and only records whether
                    // a condition is set. The stop test at each snapshot accepts any positive value.
                    _checkStoppingCondition = !string.IsNullOrWhiteSpace(_instance.GetStoppingCondition().GetExpressionText());
                    // A fresh collector replaces any earlier one on each design initialization,
                    // and it starts with no confidence level set.
                    _collector = new StateCollector(this);
                }
            }

            if (initializeRun)
            {
                if (GetStatistic().Kind == Expressions3.StateReference.IndexKind.Scalar)
                {
                    if (GetStatistic().IsNumber)
                    {
                        // Traced cases: with 0 replications required, Default becomes None; with
                        // 1, Default becomes the context's confidence level and an explicit level
                        // such as 95% is kept; with more than 1, any choice becomes None. The
                        // chosen level goes to the collector.
                        StatisticConfidenceIntervalType confidenceLevelType =
                            (StatisticConfidenceIntervalType)_instance.GetConfidenceLevel().GetEnumValue(this, ParentObjectRunSpace2);
                        if (ParentObjectRunSpace2.GetRunSpaceContext().GetReplicationsRequired() <= 1)
                        {
                            if (confidenceLevelType == StatisticConfidenceIntervalType.Default)
                            {
                                if (ParentObjectRunSpace2.GetRunSpaceContext().GetReplicationsRequired() == 0)
                                {
                                    confidenceLevelType = StatisticConfidenceIntervalType.None;
                                }
                                else
                                {
                                    confidenceLevelType = ParentObjectRunSpace2.GetRunSpaceContext().GetConfidenceLevel();
                                }
                            }
                        }
                        else
                        {
                            confidenceLevelType = StatisticConfidenceIntervalType.None;
                        }
                        _collector.SetConfidenceLevel(confidenceLevelType);
                        // The collector is reset and seeded with one Unspecified snapshot only for
                        // a run-only initialization or when the root is already initialized.
                        // Otherwise OnRootInitialized does the reset later.
                        if (!initializeDesign || GetRunSpaceContext().GetRootRunSpace().GetIsInitialized())
                        {
                            _collector.Reset();
                            _collector.RecordSnapshot(RecordStateSnapshotReason.Unspecified);
                        }
                    }
                }
            }

            if (initializeDesign)
            {
                if (GetStatistic().Kind == Expressions3.StateReference.IndexKind.Scalar)
                {
                    // While the root run space is still initializing, subscription and the first
                    // snapshot are deferred to OnRootInitialized, and Initialize returns here.
                    if (!GetRunSpaceContext().GetRootRunSpace().GetIsInitialized())
                    {
                        GetRunSpaceContext().GetRootRunSpace().AddInitializedHandler(new EventHandler(OnRootInitialized));
                        return;
                    }
                    // Subscribes, then records a full Unspecified snapshot. That snapshot logs,
                    // schedules any implicit change and can already trigger the stopping
                    // condition.
                    GetStatistic().AddObserver(new ContextAction(OnStateChanged));
                    RecordSnapshot(RecordStateSnapshotReason.Unspecified);
                }
            }
        }

        /// <summary>
        /// The deferred half of Initialize. It resets the collector first so nothing recorded
        /// before the root finished initializing is counted, then subscribes and records the
        /// starting snapshot.
        /// </summary>
        private void OnRootInitialized(object sender, EventArgs e)
        {
            _collector.Reset();
            GetStatistic().AddObserver(new ContextAction(OnStateChanged));
            RecordSnapshot(RecordStateSnapshotReason.Unspecified);
        }

        public override void Clear(ResultKind kind)
        {
            if (GetStatistic().Kind == Expressions3.StateReference.IndexKind.Scalar)
            {
                // Unsubscribes with a new delegate over the same handler. The implicit-change item
                // is cancelled and returned to the clock's pool.
                GetStatistic().RemoveObserver(new ContextAction(OnStateChanged));
            }
            if (_implicitChangeItem != null)
            {
                GetRunSpaceContext().GetRunClock().Cancel(_implicitChangeItem);
                GetRunSpaceContext().GetRunClock().GetItemPool().Release(_implicitChangeItem);
                _implicitChangeItem = null;
            }
            // After this, the statistic readers and RecordSnapshot need another design
            // initialization, because the collector is gone.
            _collector = null;
            _dependentStatistics = null;

            base.Clear(kind);
        }

        #region <ExpressionProperty Evaluated Accessor Operations>
        public UnitType UnitType
        {
            // The following accessors return values cached during design initialization; all the
            // string ones are null for a non-scalar state.
            get { return GetStatistic().Unit; }
        }

        public string ResultsObjectType
        {
            get { return _explicitObjectType; }
        }

        public string ResultsObjectName
        {
            get { return _explicitObjectName; }
        }

        public string ResultsDataSource
        {
            get { return _explicitDataSource; }
        }

        public string ResultsFullDataSource
        {
            get { return _explicitFullDataSource; }
        }

        public string ResultsCategory
        {
            get { return _explicitCategory; }
        }

        public string ResultsDataItem
        {
            get { return _explicitDataItem; }
        }

        public string LoggingDisplayCategory
        {
            get { return _explicitLoggingCategory; }
        }

        public bool IsDefaultedResultsDataItem
        {
            get { return _isDataItemDefault; }
        }
        #endregion
    }
}

namespace App.Model
{
    using Dorvetec.Engine.Resources;

    /// <summary>
    /// A list state standing for a resource's state from outside the resource's own state machine:
    /// once attached to a capacity tracker, its value is the state the tracker reports, its name the
    /// state's name, and whether that state counts as utilized decides the tracker's utilization;
    /// a change of it is a change of the tracker's state. Its state log writes the state's name.
    /// </summary>
    internal abstract class ExternalResourceState : StateRunSpace
    {
        /// <summary>
        /// Only subclasses construct this, passing the state value property and owning run space
        /// straight to StateRunSpace.
        /// </summary>
        protected ExternalResourceState(StateValueProperty property, App.Elements.ElementRunSpace runSpace)
            : base(property, runSpace)
        {
        }

        /// <summary>The value of the current state.</summary>
        public abstract int m();

        /// <summary>The name of the current state.</summary>
        public abstract string M();

        /// <summary>Whether the state of the given value counts as utilized.</summary>
        public abstract ResourceUtilizationType C(int stateValue);

        /// <summary>The text a state log writes for the current state: its name.</summary>
        public string GetStateText() => M();
    }
}
