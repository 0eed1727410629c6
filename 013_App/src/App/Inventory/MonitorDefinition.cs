/*
 * Watches numeric simulation states and reacts when one changes or crosses a threshold.
 * MonitorDefinition declares the user-facing properties, two states (Enabled and
 * CurrentThresholdValue) and one event. MonitorElement binds the property instances by position,
 * and MonitorRunSpace runs them during a replication. When the run space's first state turns true,
 * it builds one ThresholdCrossing for the main properties and one for each repeating row; each
 * watches its state through observers or a scheduled crossing-time tracker. A detection calls
 * FireMonitor, which traces, raises the event and can start a token in a process, and turning the
 * state false or clearing the run releases the crossings for reuse.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tokens;
using Constraints;
using Csv;
using Dorvetec.DorvetecEnums;

namespace App.Inventory
{
    /// <summary>
    /// Element definition whose constructor registers the monitor's schema; several positions fixed
    /// here are read back by index in the element and run space below.
    /// </summary>
    class MonitorDefinition : ElementDefinitionBase
    {
        /// <summary>
        /// The eight top-level definitions are added as StateVariableName, MonitorType,
        /// CrossingDirection, InitialThresholdValue, MonitoredStateVariables, TriggerCondition,
        /// TriggeredProcessName, InitiallyEnabled. MonitorElement.BindPropertyInstanceReferences
        /// consumes them in that same order, so any insertion or reordering here must be mirrored
        /// there.
        /// </summary>
        public MonitorDefinition(ModelContext context) : base("Monitor", context)
        {
            this.SetDescription(ResourceStrings.MonitorDescription());
            StateReferenceProperty stateVariableNameDefinition = new StateReferenceProperty("StateVariableName");
            stateVariableNameDefinition.DisplayName = ResourceStrings.StateVariableNameDisplayName();
            stateVariableNameDefinition.Description = ResourceStrings.StateVariableNameDescription();
            stateVariableNameDefinition.CategoryName = ResourceStrings.MainCategory();
            stateVariableNameDefinition.DefaultString = string.Empty;
            stateVariableNameDefinition.SetDontUseAssociatedObjects(true);
            stateVariableNameDefinition.RequiredValue = false;
            StateReferenceProperty stateVariableName = stateVariableNameDefinition;
            EnumPropertyDefinition monitorType = new EnumPropertyDefinition("MonitorType",typeof(MonitorType));
            monitorType.DisplayName = ResourceStrings.MonitorTypeDisplayName();
            monitorType.Description = ResourceStrings.MonitorTypeDescription();
            monitorType.CategoryName = ResourceStrings.MainCategory();
            monitorType.DefaultString = MonitorType.DiscreteStateChange.ToString();
            EnumPropertyDefinition crossingDirectionDefinition = new EnumPropertyDefinition("CrossingDirection",typeof(CrossDirection));
            crossingDirectionDefinition.DisplayName = ResourceStrings.CrossingDirectionDisplayName();
            crossingDirectionDefinition.Description = ResourceStrings.CrossingDirectionDescription();
            crossingDirectionDefinition.CategoryName = ResourceStrings.MainCategory();
            crossingDirectionDefinition.DefaultString = CrossDirection.Positive.ToString();
            // Direction and the initial threshold name MonitorType as their dependency, so whether
            // they are required follows the chosen monitor type.
            crossingDirectionDefinition.DependsOnProperty = monitorType;
            crossingDirectionDefinition.RequiredWhenPropertyHasValue(1d);
            EnumPropertyDefinition crossingDirection = crossingDirectionDefinition;
            ExpressionPropertyDefinition initialThresholdDefinition = new ExpressionPropertyDefinition("InitialThresholdValue");
            initialThresholdDefinition.DisplayName = ResourceStrings.InitialThresholdValueDisplayName();
            initialThresholdDefinition.Description = ResourceStrings.InitialThresholdValueDescription();
            initialThresholdDefinition.CategoryName = ResourceStrings.MainCategory();
            initialThresholdDefinition.DefaultString = "0.0";
            // The threshold takes its unit from whichever state StateVariableName selects, so it
            // is entered in that state's units.
            initialThresholdDefinition.SetUnitTypeProperty(stateVariableName);
            initialThresholdDefinition.DependsOnProperty = monitorType;
            initialThresholdDefinition.RequiredWhenPropertyHasValue(1d);
            ExpressionPropertyDefinition initialThreshold = initialThresholdDefinition;
            // Lets one monitor watch further states; each row repeats the main settings and adds a
            // threshold state variable of its own.
            RepeatingPropertyDefinition monitoredStateVariables = new RepeatingPropertyDefinition("MonitoredStateVariables", this);
            monitoredStateVariables.DisplayName = ResourceStrings.MonitoredStateVariablesDisplayName();
            monitoredStateVariables.Description = ResourceStrings.MonitoredStateVariablesDescription();
            monitoredStateVariables.CategoryName = ResourceStrings.MainCategory();
            monitoredStateVariables.RequiredValue = false;
            StateReferenceProperty monitoredStateVariableNameDefinition = new StateReferenceProperty("MonitoredStateVariablesStateVariableName");
            monitoredStateVariableNameDefinition.DisplayName = ResourceStrings.StateVariableNameDisplayName();
            monitoredStateVariableNameDefinition.Description = ResourceStrings.StateVariableNameDescription();
            monitoredStateVariableNameDefinition.CategoryName = ResourceStrings.MainCategory();
            monitoredStateVariableNameDefinition.DefaultString = string.Empty;
            monitoredStateVariableNameDefinition.SetDontUseAssociatedObjects(true);
            monitoredStateVariableNameDefinition.RequiredValue = false;
            StateReferenceProperty monitoredStateVariableName = monitoredStateVariableNameDefinition;
            EnumPropertyDefinition monitoredMonitorType = new EnumPropertyDefinition("MonitoredStateVariablesMonitorType",typeof(MonitorType));
            monitoredMonitorType.DisplayName = ResourceStrings.MonitorTypeDisplayName();
            monitoredMonitorType.Description = ResourceStrings.MonitorTypeDescription();
            monitoredMonitorType.CategoryName = ResourceStrings.MainCategory();
            monitoredMonitorType.DefaultString = MonitorType.DiscreteStateChange.ToString();
            EnumPropertyDefinition monitoredCrossingDirectionDefinition = new EnumPropertyDefinition("MonitoredStateVariablesCrossingDirection",typeof(CrossDirection));
            monitoredCrossingDirectionDefinition.DisplayName = ResourceStrings.CrossingDirectionDisplayName();
            monitoredCrossingDirectionDefinition.Description = ResourceStrings.CrossingDirectionDescription();
            monitoredCrossingDirectionDefinition.CategoryName = ResourceStrings.MainCategory();
            monitoredCrossingDirectionDefinition.DefaultString = CrossDirection.Positive.ToString();
            monitoredCrossingDirectionDefinition.DependsOnProperty = monitoredMonitorType;
            monitoredCrossingDirectionDefinition.RequiredWhenPropertyHasValue(1d);
            EnumPropertyDefinition monitoredCrossingDirection = monitoredCrossingDirectionDefinition;
            ExpressionPropertyDefinition monitoredInitialThresholdDefinition = new ExpressionPropertyDefinition("MonitoredStateVariablesInitialThresholdValue");
            monitoredInitialThresholdDefinition.DisplayName = ResourceStrings.MonitoredInitialThresholdValueDisplayName();
            monitoredInitialThresholdDefinition.Description = ResourceStrings.MonitoredInitialThresholdValueDescription();
            monitoredInitialThresholdDefinition.CategoryName = ResourceStrings.MainCategory();
            monitoredInitialThresholdDefinition.DefaultString = "0.0";
            monitoredInitialThresholdDefinition.SetUnitTypeProperty(monitoredStateVariableName);
            monitoredInitialThresholdDefinition.DependsOnProperty = monitoredMonitorType;
            monitoredInitialThresholdDefinition.RequiredWhenPropertyHasValue(1d);
            ExpressionPropertyDefinition monitoredInitialThreshold = monitoredInitialThresholdDefinition;
            // Per-row threshold holder, limited to discrete states and marked assignable because
            // ThresholdCrossing.Start writes the initial threshold into it when that state has not
            // changed yet.
            StateReferenceProperty thresholdStateVariableNameDefinition = new StateReferenceProperty("MonitoredStateVariablesThresholdStateVariableName");
            thresholdStateVariableNameDefinition.DisplayName = ResourceStrings.ThresholdStateVariableNameDisplayName();
            thresholdStateVariableNameDefinition.Description = ResourceStrings.ThresholdStateVariableNameDescription();
            thresholdStateVariableNameDefinition.CategoryName = ResourceStrings.MainCategory();
            thresholdStateVariableNameDefinition.DefaultString = string.Empty;
            thresholdStateVariableNameDefinition.SetReferenceType(StateReferenceType.DiscreteState);
            thresholdStateVariableNameDefinition.SetIsAssignable(true);
            thresholdStateVariableNameDefinition.RequiredValue = false;
            thresholdStateVariableNameDefinition.DependsOnProperty = monitoredMonitorType;
            thresholdStateVariableNameDefinition.RequiredWhenPropertyHasValue(1d);
            StateReferenceProperty thresholdStateVariableName = thresholdStateVariableNameDefinition;
            // Child order fixes the cell indices StartMonitoring reads from each row: 0 name, 1
            // type, 2 direction, 3 initial threshold, 4 threshold state variable.
            monitoredStateVariables.ChildDefinitions.Add(monitoredStateVariableName);
            monitoredStateVariables.ChildDefinitions.Add(monitoredMonitorType);
            monitoredStateVariables.ChildDefinitions.Add(monitoredCrossingDirection);
            monitoredStateVariables.ChildDefinitions.Add(monitoredInitialThreshold);
            monitoredStateVariables.ChildDefinitions.Add(thresholdStateVariableName);
            // MonitorElement binds this expression as EnabledProperty, and FireMonitor evaluates
            // it to decide whether a detection fires.
            ExpressionPropertyDefinition triggerCondition = new ExpressionPropertyDefinition("TriggerCondition");
            triggerCondition.DisplayName = ResourceStrings.TriggerConditionDisplayName();
            triggerCondition.Description = ResourceStrings.TriggerConditionDescription();
            triggerCondition.CategoryName = ResourceStrings.MainCategory();
            triggerCondition.DefaultString = string.Empty;
            triggerCondition.RequiredValue = false;
            ElementReferenceProperty triggeredProcessName = new ElementReferenceProperty("TriggeredProcessName",typeof(ProcessElement));
            triggeredProcessName.DisplayName = ResourceStrings.TriggeredProcessNameDisplayName();
            triggeredProcessName.Description = ResourceStrings.TriggeredProcessNameDescription();
            triggeredProcessName.CategoryName = ResourceStrings.MainCategory();
            triggeredProcessName.DefaultString = string.Empty;
            triggeredProcessName.RequiredValue = false;
            triggeredProcessName.AllowProcessReturnValues = false;
            EnumPropertyDefinition initiallyEnabled = new EnumPropertyDefinition("InitiallyEnabled",typeof(BooleanType));
            initiallyEnabled.DisplayName = ResourceStrings.InitiallyEnabledDisplayName();
            initiallyEnabled.Description = ResourceStrings.InitiallyEnabledDescription();
            initiallyEnabled.CategoryName = ResourceStrings.AdvancedCategory;
            initiallyEnabled.DefaultString = "True";
            this.GetPropertyDefinitions().Add(stateVariableNameDefinition);
            this.GetPropertyDefinitions().Add(monitorType);
            this.GetPropertyDefinitions().Add(crossingDirection);
            this.GetPropertyDefinitions().Add(initialThreshold);
            this.GetPropertyDefinitions().Add(monitoredStateVariables);
            this.GetPropertyDefinitions().Add(triggerCondition);
            this.GetPropertyDefinitions().Add(triggeredProcessName);
            this.GetPropertyDefinitions().Add(initiallyEnabled);
            // MonitorRunSpace reads its state run spaces by index 0 and 1 and its event by index
            // 0, so these additions must stay in this order.
            StateVariable2 enabledState = new StateVariable2("Enabled",false,false,NumericDataType.Boolean);
            enabledState.Description = ResourceStrings.EnabledStateDescription();
            StateVariable2 currentThresholdState = new StateVariable2("CurrentThresholdValue",false,false,NumericDataType.Real);
            currentThresholdState.Description = ResourceStrings.CurrentThresholdValueDescription();
            // The current threshold shares the unit of the selected state variable, matching
            // InitialThresholdValue.
            currentThresholdState.SetUnitTypeColumn(stateVariableNameDefinition);
            this.GetStates().AddState(enabledState);
            this.GetStates().AddState(currentThresholdState);
            EventDefinition monitorEvent = new EventDefinition("Event",false);
            monitorEvent.Description = ResourceStrings.EventDescription();
            this.GetEvents().AddEvent(monitorEvent);
        }

        /// <summary>
        /// Each instance is created with private scope.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new MonitorElement(this, name, ElementScope.Private);
        }

        /// <summary>
        /// Looks up the registered definition for the context; the cast holds because
        /// CreateInstance here builds a MonitorElement.
        /// </summary>
        public static MonitorElement Create(string name, ModelContext context)
        {
            return (MonitorElement)GetDefinition<MonitorDefinition>(context).CreateInstance(name);
        }

        public override Type ElementType
        {
            get
            {
                return typeof(MonitorElement);
            }
        }

        public override Type RunSpaceType
        {
            get
            {
                return typeof(MonitorRunSpace);
            }
        }

        /// <summary>
        /// Maps property names from older files onto current definitions. Example: version 30 with
        /// "OnEventProcess" fails the first test on the name, then 30 &lt; 89 maps it to
        /// TriggeredProcessName; version 95 goes straight to the base lookup, as does any unmatched
        /// name.
        /// </summary>
        public override PropertyDefinition GetPropertyForLoad(string name, LoadContext version)
        {
            if (version.GetFileVersion() < 43 && NameComparer.AreEqual(name, "ThresholdValue"))
            {
                return GetPropertyDefinitions().Find("InitialThresholdValue", RuleOrigin.Legacy);
            }
            else if (version.GetFileVersion() < 89)
            {
                if (NameComparer.AreEqual(name, "OnEventProcess") || NameComparer.AreEqual(name, "OnChangeDetectedProcess"))
                {
                    return GetPropertyDefinitions().Find("TriggeredProcessName", RuleOrigin.Legacy);
                }
            }

            return base.GetPropertyForLoad(name, version);
        }
    }

    /// <summary>
    /// Holds typed handles to the monitor's property instances, filled by position when the
    /// property group is bound.
    /// </summary>
    class MonitorElement : Element
    {
        public Facility.StateReference StateVariableNameProperty { get; private set; }

        public EnumPropertyItem MonitorTypeProperty { get; private set; }

        public EnumPropertyItem CrossingDirectionProperty { get; private set; }

        public ExpressionProperty InitialThresholdProperty { get; private set; }

        public RepeatGroup MonitoredStateVariables { get; private set; }

        public ExpressionProperty EnabledProperty { get; private set; }

        public ObjectReferenceProperty TriggeredProcessNameProperty { get; private set; }

        public EnumPropertyItem InitiallyEnabledProperty { get; private set; }

        public MonitorElement(MonitorDefinition definition, string name, ElementScope scope) : base(definition, name, scope) { }

        /// <summary>
        /// Calls base first so Offset points past inherited properties, then takes one slot per
        /// top-level definition in MonitorDefinition's order and returns the advanced offset.
        /// EnabledProperty takes the sixth slot, which holds the TriggerCondition expression.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int Offset)
        {
            Offset = base.BindPropertyInstanceReferences(Offset);
            this.StateVariableNameProperty = (Facility.StateReference)this.propertyGroup[Offset++];
            this.MonitorTypeProperty = (EnumPropertyItem)this.propertyGroup[Offset++];
            this.CrossingDirectionProperty = (EnumPropertyItem)this.propertyGroup[Offset++];
            this.InitialThresholdProperty = (ExpressionProperty)this.propertyGroup[Offset++];
            this.MonitoredStateVariables = (RepeatGroup)this.propertyGroup[Offset++];
            this.EnabledProperty = (ExpressionProperty)this.propertyGroup[Offset++];
            this.TriggeredProcessNameProperty = (ObjectReferenceProperty)this.propertyGroup[Offset++];
            this.InitiallyEnabledProperty = (EnumPropertyItem)this.propertyGroup[Offset++];
            return Offset;
        }

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace element, SimulationRun replicationRun)
        {
            return new MonitorRunSpace(element, replicationRun, this);
        }

        public override int IconIndex
        {
            get
            {
                return 4;
            }
        }
    }

    /// <summary>
    /// Per-replication runtime of a monitor; owns a pool of ThresholdCrossing objects and starts or
    /// stops them as its first state switches.
    /// </summary>
    class MonitorRunSpace : ElementRunSpace
    {
        private readonly MonitorElement monitor;
        /// <summary>
        /// Used as the monitor's on/off switch: Initialize sets it, OnEnabledChanged reacts to it
        /// and StartMonitoring refuses to run while it is false.
        /// </summary>
        public BooleanStateVariable StateChangeEvents
        {
            get
            {
                return (BooleanStateVariable)this.StateRunSpaces[0];
            }
        }

        /// <summary>
        /// Default threshold holder: AddMonitor hands it to every crossing whose threshold state
        /// slot has no value, so several crossings can share it.
        /// </summary>
        public DoubleState ThresholdCrossEvents
        {
            get
            {
                return (DoubleState)this.StateRunSpaces[1];
            }
        }

        /// <summary>
        /// The event raised by FireMonitor on each accepted detection.
        /// </summary>
        public ElementEvent Timer
        {
            get
            {
                return this.EventRunSpaces[0];
            }
        }

        /// <summary>
        /// True only when TriggerCondition evaluated to exactly 1 at Initialize; FireMonitor then
        /// re-evaluates the condition on each firing, and otherwise fires without evaluating it.
        /// </summary>
        private bool conditionEnabled;
        /// <summary>
        /// Resolved at Initialize; null means a firing only raises the event.
        /// </summary>
        private ProcessFlow triggeredProcess;
        /// <summary>
        /// Stops crossings from being built twice, for example when a deferred OnRootInitialized
        /// arrives after monitoring already began.
        /// </summary>
        private bool monitoringStarted;
        /// <summary>
        /// Only the first activeCrossingCount entries are live; the rest are released objects kept
        /// for reuse.
        /// </summary>
        private List<ThresholdCrossing> crossings = new List<ThresholdCrossing>();
        private int activeCrossingCount;
        /// <summary>
        /// Last seen switch value, so OnEnabledChanged acts only on true/false transitions.
        /// </summary>
        private bool wasEnabled;

        /// <summary>
        /// Subscribes once for the run space's lifetime; all starting and stopping is driven from
        /// changes of the switch state.
        /// </summary>
        public MonitorRunSpace(ObjectRunSpace element, SimulationRun replicationRun, Element definition) : base(element, replicationRun, definition)
        {
            this.monitor = this.Definition as MonitorElement;
            this.StateChangeEvents.SubscribeStateChange(new ContextAction(OnEnabledChanged), null);
        }

        /// <summary>
        /// Called by a crossing after it has recorded its current value. Example: if
        /// TriggerCondition gave 0 at Initialize, conditionEnabled is false and every detection
        /// fires; if it gave 1, a later evaluation of 0 suppresses that firing. Accepted firings
        /// trace, raise the event, then start a token in the triggered process.
        /// </summary>
        private void FireMonitor(ThresholdCrossing crossing)
        {
            if (!conditionEnabled || (double)this.monitor.EnabledProperty.EvaluateValue(this, ParentObjectRunSpace2) > 0d)
            {
                if (this.TraceFlag)
                {
                    if (crossing.MonitorKind == MonitorType.DiscreteStateChange)
                    {
                        this.traceMethod(null, ExperimentPhase.Member0, string.Format(ResourceStrings.MonitorValueChangeTrace(), this.HierarchicalName, crossing.StateValue.QualifiedName(this)));
                    }
                    else
                    {
                        // The threshold is converted to display units for the trace; a unit code
                        // of zero gets no label, so the format receives null in that position.
                        UnitType unitType = crossing.StateValue.Unit;
                        string text = this.GetRunSpaceContext().ConvertUnits(crossing.Threshold, unitType).ToString();
                        string text2 = ((int)unitType != 0) ? (" " + this.GetRunSpaceContext().GetUnitLabel(unitType)) : null;
                        this.traceMethod(null, ExperimentPhase.Member0, string.Format(ResourceStrings.MonitorThresholdCrossTrace(), new object[]
                        {
                        this.HierarchicalName,
                        crossing.StateValue.QualifiedName(this),
                        text,
                        text2,
                        crossing.Direction.ToString().ToLower()
                        }));
                    }
                    this.traceMethod(null, ExperimentPhase.Member0, string.Format(ResourceStrings.MonitorFiringEventTrace(), this.Timer.GetHierarchicalName()));
                }
                this.Timer.Fire(this.ParentObjectRunSpace2);
                if (this.triggeredProcess != null)
                {
                    // The token is created with this monitor's parent as context; state
                    // assignments configured on the process reference are applied before the token
                    // executes.
                    TokenRunSpace token = this.triggeredProcess.CreateToken(null, null, this.ParentObjectRunSpace2, this.triggeredProcess.ParentObjectRunSpace2, null, null, this.TableRows);
                    LabelAndKind[] array = this.monitor.TriggeredProcessNameProperty.GetStateAssignments(token, this.ParentObjectRunSpace2);
                    if (array != null)
                    {
                        this.triggeredProcess.ApplyStateAssignments(token, array);
                    }
                    this.triggeredProcess.ExecuteToken(token);
                }
            }
        }

        /// <summary>
        /// Returns false without side effects when the switch is off or crossings already exist.
        /// Otherwise builds the main-property crossing with index -1 and an empty threshold state
        /// slot, then one per repeating row; rows pass cell 4 before cell 3 because AddMonitor
        /// takes the threshold state variable before the initial threshold.
        /// </summary>
        private bool StartMonitoring()
        {
            if (!this.StateChangeEvents.Value || this.monitoringStarted)
            {
                return false;
            }
            this.AddMonitor(new ResolvedSlot<Facility.StateReference>(this.monitor.StateVariableNameProperty), new ResolvedSlot<EnumPropertyItem>(this.monitor.MonitorTypeProperty), new ResolvedSlot<EnumPropertyItem>(this.monitor.CrossingDirectionProperty), ResolvedSlot<Facility.StateReference>.Empty, new ResolvedSlot<ExpressionProperty>(this.monitor.InitialThresholdProperty), -1);
            // Rows are counted and read only here, so edits to the table take effect after a stop
            // and a new start.
            int num = this.monitor.MonitoredStateVariables.GetRowCount(this, this.ParentObjectRunSpace2, this);
            for (int i = 0; i < num; i++)
            {
                using (TableCellCursor stateVariableIterator = this.monitor.MonitoredStateVariables.OpenRow(i, this, this.ParentObjectRunSpace2, this, DefinitionKind.Repeating))
                {
                    this.AddMonitor(stateVariableIterator.GetSlot<Facility.StateReference>(0), stateVariableIterator.GetSlot<EnumPropertyItem>(1), stateVariableIterator.GetSlot<EnumPropertyItem>(2), stateVariableIterator.GetSlot<Facility.StateReference>(4), stateVariableIterator.GetSlot<ExpressionProperty>(3), i);
                }
            }
            this.monitoringStarted = true;
            return true;
        }

        /// <summary>
        /// Deferred start registered by OnEnabledChanged; StartMonitoring's own checks make it do
        /// nothing if the switch went off or monitoring began in the meantime.
        /// </summary>
        private void OnRootInitialized(object sender, EventArgs e)
        {
            this.StartMonitoring();
        }

        /// <summary>
        /// Resolves one monitored state and gives a ThresholdCrossing its settings; index selects
        /// the repeating row, or -1 for the main properties.
        /// </summary>
        private void AddMonitor(ResolvedSlot<Facility.StateReference> stateVariableNamePropertyInstance, ResolvedSlot<EnumPropertyItem> monitorTypePropertyInstance, ResolvedSlot<EnumPropertyItem> crossingDirectionPropertyInstance, ResolvedSlot<Facility.StateReference> thresholdStateVariableNamePropertyInstance, ResolvedSlot<ExpressionProperty> initialThresholdValuePropertyInstance, int index)
        {
            Expressions3.StateReference stateValue = ElementResolver.ResolveStateByPropertyOfType(this, stateVariableNamePropertyInstance, index, ElementResolver.StateValueDataType.Number);
            // A resolved reference whose Kind is not zero gets no crossing and takes no pool
            // entry.
            if ((int)stateValue.Kind != 0)
            {
                return;
            }
            MonitorType monitorType = (MonitorType)monitorTypePropertyInstance.EvaluateEnum(this, this.ParentObjectRunSpace2, index);
            if (monitorType == MonitorType.CrossingStateChange)
            {
                CrossDirection crossDirection = (CrossDirection)crossingDirectionPropertyInstance.EvaluateEnum(this, this.ParentObjectRunSpace2, index);
                double num = (double)initialThresholdValuePropertyInstance.Evaluate(this, this.ParentObjectRunSpace2, index);
                // A row's own threshold state is resolved in the monitored state's unit; otherwise
                // the monitor's second state holds the threshold.
                Expressions3.StateReference threshold = thresholdStateVariableNamePropertyInstance.HasValue() ? ElementResolver.ResolveStateWithUnit(this, thresholdStateVariableNamePropertyInstance, index, ElementResolver.StateValueDataType.Number, stateValue.Unit) : new Expressions3.StateReference(this.ThresholdCrossEvents);
                this.StartCrossing(stateValue, monitorType, crossDirection, threshold, num);
                return;
            }
            // Discrete monitors get placeholder settings, Positive, an empty threshold reference
            // and NaN, none of which HasValueChanged reads.
            this.StartCrossing(stateValue, monitorType, CrossDirection.Positive, Expressions3.StateReference.Empty, double.NaN);
        }

        /// <summary>
        /// Reuses a released pool entry when one exists, else grows the pool. Example: a start with
        /// three rows fills four entries; after a stop, a restart with two rows reuses entries 0 to
        /// 2 and the list keeps four.
        /// </summary>
        private void StartCrossing(Expressions3.StateReference stateVariable, MonitorType monitorType, CrossDirection crossingDirection, Expressions3.StateReference thresholdObject, double initialThreshold)
        {
            ThresholdCrossing crossing;
            if (activeCrossingCount < crossings.Count)
            {
                crossing = crossings[activeCrossingCount];
            }
            else
            {
                crossing = new ThresholdCrossing(this);
                crossings.Add(crossing);
            }
            activeCrossingCount++;
            crossing.Start(stateVariable, monitorType, crossingDirection, thresholdObject, initialThreshold);
        }

        /// <summary>
        /// Releases only live entries, keeping the objects, and clears monitoringStarted so the
        /// next rising edge can rebuild.
        /// </summary>
        private void StopMonitoring()
        {
            for (int i = 0; i < activeCrossingCount; i++)
            {
                crossings[i].Release();
            }
            activeCrossingCount = 0;
            monitoringStarted = false;
        }

        /// <summary>
        /// Acts on edges only. A falling edge stops monitoring; a rising edge starts at once when
        /// the root run space is initialized or triggering isn't prevented, and otherwise waits for
        /// the root's initialized event. wasEnabled is updated last so both tests compare against
        /// the previous value.
        /// </summary>
        private void OnEnabledChanged(StateRunSpace state)
        {
            if (!this.StateChangeEvents.Value && wasEnabled)
            {
                this.StopMonitoring();
            }
            else if (this.StateChangeEvents.Value && !wasEnabled)
            {
                if (this.GetRunSpaceContext().GetRootRunSpace().GetIsInitialized() || !this.GetRunSpaceContext().IsMonitorTriggeringPrevented())
                {
                    this.StartMonitoring();
                }
                else
                {
                    this.GetRunSpaceContext().GetRootRunSpace().AddInitializedHandler(new EventHandler(OnRootInitialized));
                }
            }
            wasEnabled = this.StateChangeEvents.Value;
        }

        /// <summary>
        /// Only a run that takes the current user state re-evaluates the condition, resolves the
        /// process and sets the switch. Monitoring then starts through OnEnabledChanged, the
        /// handler subscribed in the constructor; the condition and process are set first so
        /// FireMonitor has them once crossings run.
        /// </summary>
        public override void Initialize(bool getCurrentUserState, bool relatedToFixedSpeedSetup)
        {
            base.Initialize(getCurrentUserState, relatedToFixedSpeedSetup);
            if (getCurrentUserState)
            {
                conditionEnabled = (1d == this.monitor.EnabledProperty.EvaluateNumber(this, this.ParentObjectRunSpace2));
                triggeredProcess = ElementResolver.ResolveSpecificElement<ProcessFlow>(this, this.monitor.TriggeredProcessNameProperty, false, false);
                this.StateChangeEvents.Value = this.monitor.InitiallyEnabledProperty.GetNumericValue(this, this.ParentObjectRunSpace2) > 0d;
            }
        }

        /// <summary>
        /// Resetting wasEnabled makes the next true value a rising edge, so a following run
        /// rebuilds its crossings.
        /// </summary>
        public override void Clear(ResultKind endType)
        {
            this.StopMonitoring();
            wasEnabled = false;
            base.Clear(endType);
        }

        /// <summary>
        /// Watches one numeric state for a change or a threshold crossing; between Start and
        /// Release it holds observers, an optional capacity subscription and an optional
        /// crossing-time tracker.
        /// </summary>
        private class ThresholdCrossing
        {
            private readonly MonitorRunSpace owner;
            /// <summary>
            /// Delegates are created once so Release removes the same instances Start added, across
            /// every reuse of this object.
            /// </summary>
            public ThresholdCrossing(MonitorRunSpace owner)
            {
                this.owner = owner;
                this.valueChanged = new ContextAction(OnValueChanged);
                this.thresholdChanged = new ContextAction(OnThresholdChanged);
                this.capacityChanged = new ContextAction(OnCapacityChanged);
                this.crossedHandler = new BreakpointHandler(OnCrossed);
            }

            internal Expressions3.StateReference StateValue { get; private set; }

            internal MonitorType MonitorKind { get; private set; }

            internal CrossDirection Direction { get; private set; }

            /// <summary>
            /// NaN until Start sets it for a crossing monitor; released and discrete entries keep
            /// NaN.
            /// </summary>
            internal double Threshold { get; private set; } = double.NaN;

            /// <summary>
            /// CheckForChange runs before lastThreshold is updated, so moving the threshold past
            /// the current value counts. Example, Positive: value 5, old threshold 6, new threshold
            /// 4; 5 &gt; 4 and lastValue 5 &lt;= lastThreshold 6, so it fires. Updating
            /// lastThreshold first would test 5 &lt;= 4 and miss it.
            /// </summary>
            private void OnThresholdChanged(StateRunSpace state)
            {
                if ((int)this.thresholdState.Kind == 0)
                {
                    this.Threshold = this.thresholdState.NumericValue;
                    this.ScheduleCrossing();
                    this.CheckForChange();
                    this.lastThreshold = this.Threshold;
                }
            }

            private void OnValueChanged(StateRunSpace state)
            {
                if ((int)this.StateValue.Kind == 0)
                {
                    this.CheckForChange();
                }
            }

            /// <summary>
            /// The value is recorded in both branches, and before FireMonitor, so a change made
            /// while firing is compared against the value that caused this firing.
            /// </summary>
            private void CheckForChange()
            {
                if ((this.MonitorKind == MonitorType.DiscreteStateChange && this.HasValueChanged()) || (this.MonitorKind == MonitorType.CrossingStateChange && this.HasCrossedThreshold()))
                {
                    this.RecordValue();
                    this.owner.FireMonitor(this);
                    return;
                }
                this.RecordValue();
            }

            /// <summary>
            /// Continuous states are compared with the value predicted from the last rate, so
            /// steady movement alone is no change. Example: lastValue 10 at time 3 with rate 2; at
            /// time 5 the prediction is 14, so 14 is no change and 15 is.
            /// </summary>
            private bool HasValueChanged()
            {
                return this.StateValue.NumericValue != (this.isContinuous ? this.ExtrapolatedValue() : this.lastValue);
            }

            /// <summary>
            /// A crossing needs the current value beyond the new threshold and the earlier value at
            /// or before the old one. Example, Positive, threshold 10: previous 8, now 12 returns
            /// true; previous 11, now 12 returns false. The continuous test is strict, and any
            /// other direction returns false.
            /// </summary>
            private bool HasCrossedThreshold()
            {
                switch (this.Direction)
                {
                    case CrossDirection.Positive:
                        if (this.StateValue.NumericValue > this.Threshold)
                        {
                            if ((!this.isContinuous && this.lastValue <= this.lastThreshold) || (this.isContinuous && this.ExtrapolatedValue() < this.lastThreshold))
                            {
                                return true;
                            }
                        }
                        break;
                    case CrossDirection.Negative:
                        if (this.StateValue.NumericValue < this.Threshold)
                        {
                            if ((!this.isContinuous && this.lastValue >= this.lastThreshold) || (this.isContinuous && this.ExtrapolatedValue() > this.lastThreshold))
                            {
                                return true;
                            }
                        }
                        break;
                }
                return false;
            }

            /// <summary>
            /// These fields form the baseline for comparisons; Release resets them to NaN or Empty.
            /// </summary>
            private double initialThreshold = double.NaN;
            private Expressions3.StateReference thresholdState;
            private bool isContinuous;
            private double lastValue = double.NaN;
            /// <summary>
            /// Set only for continuous crossing monitors on a container's content queue at array
            /// position 0 or 2.
            /// </summary>
            private ContainerRunSpace container;
            private double lastTime = double.NaN;
            private double lastThreshold = double.NaN;
            /// <summary>
            /// Created lazily by ScheduleCrossing and dropped by Release.
            /// </summary>
            private CrossTimeTracker crossTracker;
            private double lastRate = double.NaN;
            private ContextAction thresholdChanged;
            private ContextAction valueChanged;
            private ContextAction capacityChanged;
            /// <summary>
            /// Linear prediction from the last record; before the first RecordValue it is NaN, and
            /// every comparison with NaN is false.
            /// </summary>
            private double ExtrapolatedValue()
            {
                return this.lastValue + (this.owner.GetTimeSource().GetCurrentTime() - this.lastTime) * this.lastRate;
            }

            /// <summary>
            /// Captures value, time and rate together, the snapshot HasValueChanged,
            /// HasCrossedThreshold and ExtrapolatedValue read.
            /// </summary>
            private void RecordValue()
            {
                this.lastValue = this.StateValue.NumericValue;
                this.lastTime = this.owner.GetTimeSource().GetCurrentTime();
                this.lastRate = this.StateValue.RateValue;
            }

            /// <summary>
            /// Priorities default to 3 and become 4 in two container cases: a positive crossing
            /// exactly at the capacity matching the array position (0 primary, 2 secondary), or a
            /// negative crossing at zero at position 0 or 2. The tracker restarts only when
            /// threshold, direction or a priority differs. Example: capacity moving from 10 to 12
            /// with threshold 10 turns priorities from 4 back to 3 and restarts it.
            /// </summary>
            private void ScheduleCrossing()
            {
                if (this.crossTracker == null)
                {
                    this.crossTracker = new CrossTimeTracker(this.StateValue.Variable, this.StateValue.ArrayPosition);
                }
                int currentPriority = 3;
                int futurePriority = 3;
                if (this.container != null)
                {
                    if (this.Direction == CrossDirection.Positive)
                    {
                        if ((this.StateValue.ArrayPosition == 0 && this.Threshold == this.container.PrimaryCapacity().GetValue()) || (this.StateValue.ArrayPosition == 2 && this.Threshold == this.container.SecondaryCapacity().GetValue()))
                        {
                            currentPriority = 4;
                            futurePriority = 4;
                        }
                    }
                    else if (this.StateValue.ArrayPosition == 0 || this.StateValue.ArrayPosition == 2)
                    {
                        if (this.Threshold == 0d)
                        {
                            currentPriority = 4;
                            futurePriority = 4;
                        }
                    }
                }
                if (this.crossTracker.CrossValue != this.Threshold || this.crossTracker.Direction != this.Direction || this.crossTracker.CurrentPriority() != currentPriority || this.crossTracker.FuturePriority() != futurePriority)
                {
                    this.crossTracker.Start(this.Threshold, this.Direction, this.crossedHandler, this, currentPriority, futurePriority, false);
                }
            }

            /// <summary>
            /// Tracker callback: records and fires directly, without running HasCrossedThreshold.
            /// </summary>
            private void OnCrossed(ScheduledItem item)
            {
                this.RecordValue();
                this.owner.FireMonitor(this);
            }

            /// <summary>
            /// A capacity change can change the priorities ScheduleCrossing picks, so it
            /// reschedules.
            /// </summary>
            private void OnCapacityChanged(StateRunSpace state)
            {
                if (this.container != null)
                {
                    this.ScheduleCrossing();
                }
            }

            private BreakpointHandler crossedHandler;
            /// <summary>
            /// Configures this entry for one state; the order of steps below decides which handlers
            /// see the initial values.
            /// </summary>
            internal void Start(Expressions3.StateReference stateVariable, MonitorType monitorType, CrossDirection crossingDirection, Expressions3.StateReference thresholdObject, double threshold)
            {
                this.StateValue = stateVariable;
                this.isContinuous = stateVariable.IsContinuous2;
                this.MonitorKind = monitorType;
                this.Direction = crossingDirection;
                this.thresholdState = thresholdObject;
                this.initialThreshold = threshold;
                if (this.MonitorKind == MonitorType.CrossingStateChange)
                {
                    // An already changed threshold state is adopted as is; otherwise the initial
                    // threshold is written into it. The write comes before thresholdChanged is
                    // attached below, so it does not call this entry's OnThresholdChanged.
                    if ((int)this.thresholdState.Kind == 0)
                    {
                        if (this.thresholdState.Variable.IsChanged())
                        {
                            this.Threshold = this.thresholdState.NumericValue;
                        }
                        else
                        {
                            this.Threshold = this.initialThreshold;
                            this.thresholdState.NumericValue = this.Threshold;
                        }
                    }
                    else
                    {
                        // Without a threshold state the initial threshold stays fixed for this
                        // entry.
                        this.Threshold = this.initialThreshold;
                    }
                    this.lastThreshold = this.Threshold;
                }
                // Baseline so the first change is compared with the value at start rather than
                // NaN.
                this.RecordValue();
                this.StateValue.AddObserver(this.valueChanged);
                if ((int)this.thresholdState.Kind == 0)
                {
                    this.thresholdState.AddObserver(this.thresholdChanged);
                }
                // Only continuous crossing monitors are scheduled here; other entries are checked
                // on value changes, and OnThresholdChanged also schedules.
                if (this.MonitorKind == MonitorType.CrossingStateChange && this.isContinuous)
                {
                    ContainerRunSpace candidate = this.StateValue.Variable.GetRunSpace() as ContainerRunSpace;
                    if (candidate != null)
                    {
                        // Subscribes to the capacity matching the array position, the one
                        // ScheduleCrossing compares against.
                        if (this.StateValue.Variable == candidate.ContentQueue() && (this.StateValue.ArrayPosition == 0 || this.StateValue.ArrayPosition == 2))
                        {
                            this.container = candidate;
                            if (this.StateValue.ArrayPosition == 0)
                            {
                                this.container.PrimaryCapacity().SubscribeStateChange(this.capacityChanged, null);
                            }
                            else
                            {
                                this.container.SecondaryCapacity().SubscribeStateChange(this.capacityChanged, null);
                            }
                        }
                    }
                    this.ScheduleCrossing();
                }
            }

            /// <summary>
            /// Undoes Start; container is set only for positions 0 and 2, so the else branch is
            /// position 2. Fields are reset so a later Start begins clean; MonitorKind and
            /// Direction are left because Start sets them.
            /// </summary>
            internal void Release()
            {
                this.StateValue.RemoveObserver(this.valueChanged);
                if ((int)this.thresholdState.Kind == 0)
                {
                    this.thresholdState.RemoveObserver(this.thresholdChanged);
                }
                if (this.container != null)
                {
                    if (this.StateValue.ArrayPosition == 0)
                    {
                        this.container.PrimaryCapacity().UnsubscribeStateChange(this.capacityChanged, null);
                    }
                    else
                    {
                        this.container.SecondaryCapacity().UnsubscribeStateChange(this.capacityChanged, null);
                    }
                    this.container = null;
                }
                if (this.crossTracker != null)
                {
                    this.crossTracker.Reset();
                    this.crossTracker = null;
                }
                this.StateValue = Expressions3.StateReference.Empty;
                this.isContinuous = false;
                this.thresholdState = Expressions3.StateReference.Empty;
                this.initialThreshold = double.NaN;
                this.lastThreshold = double.NaN;
                this.Threshold = double.NaN;
                this.lastValue = double.NaN;
                this.lastRate = double.NaN;
                this.lastTime = double.NaN;
            }
        }
    }
}
