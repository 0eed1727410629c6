/*
 * Describes the Agent object class of a simulation model and the expression functions that running
 * agents answer. AgentDefinition.DefineSchema builds on the inherited FacilityModel schema and
 * adds the agent's editable properties, its two states and its Destroyed event. AgentInstance,
 * made by CreateInstance, binds those same four properties by position to typed fields and creates
 * Agent2 run spaces. At run time each ElementFunction method casts the run space it is given to
 * Agent2, then reads either that agent or the population object returned by its
 * GetHierarchicalDisplayName(). The deprecated names forward to the current functions. The
 * definition also keeps a SupportsFacilityView flag, which is saved to and read from XML and whose
 * changes reach handlers kept in a list updated by compare-and-swap loops.
 */
#nullable disable warnings

namespace AgentModel
{
    /// <summary>
    /// Definition of the Agent object class. MyObjectClass, IsValidObjectType and
    /// GetInterfaceProcessInformation each report the Agent class on top of what the base class
    /// gives. Every instance it makes is an AgentInstance.
    /// </summary>
    internal class AgentDefinition : global::App.Facility.FacilityModel
    {
        public override Dorvetec.ObjectClass MyObjectClass { get { return Dorvetec.ObjectClass.Agent; } }
        protected override void DefineSchema()
        {
            // base.DefineSchema runs first. What the base class defines is therefore in place
            // before the agent's own properties are appended and before the inherited
            // ParentCostCenter, InitialCost and InitialCostRate entries are adjusted below.
            base.DefineSchema();
            // properties
            global::App.Storage.ExpressionPropertyDefinition initialDesiredSpeed = new global::App.Storage.ExpressionPropertyDefinition("InitialDesiredSpeed");
            initialDesiredSpeed.DisplayName = global::AddInContexts.ResourceStrings.ap(); initialDesiredSpeed.Description = global::AddInContexts.ResourceStrings.aP(); initialDesiredSpeed.CategoryName = global::AddInContexts.ResourceStrings.dE();
            // InitialDesiredSpeed is an expression property, so its default is the text "2.0"
            // rather than a number. Its unit type is TravelRate with default unit subtype 1.
            // Unlike the other three properties, it takes its category from dE() instead of DO().
            initialDesiredSpeed.DefaultString = "2.0"; initialDesiredSpeed.RequiredValue = false;
            initialDesiredSpeed.SetUnitType(global::App.Properties.NumericPropertyDefinition.NumericPropertyUnitType.TravelRate);
            initialDesiredSpeed.SetDefaultUnitSubType(1);
            // Both counts are integer-typed NumericPropertyDefinitions in the DO() category.
            // InitialNumberInSystem defaults to "0".
            global::App.Properties.NumericPropertyDefinition initialNumberInSystem = new global::App.Properties.NumericPropertyDefinition("InitialNumberInSystem", Dorvetec.DorvetecEnums.NumericDataType.Integer); initialNumberInSystem.DisplayName = global::AddInContexts.ResourceStrings.aq(); initialNumberInSystem.Description = global::AddInContexts.ResourceStrings.aQ(); initialNumberInSystem.CategoryName = global::AddInContexts.ResourceStrings.DO();
            initialNumberInSystem.DefaultString = "0"; initialNumberInSystem.RequiredValue = false;
            global::App.Properties.NumericPropertyDefinition maximumNumberInSystemLimit = new global::App.Properties.NumericPropertyDefinition("MaximumNumberInSystemLimit", Dorvetec.DorvetecEnums.NumericDataType.Integer); maximumNumberInSystemLimit.DisplayName = global::AddInContexts.ResourceStrings.ar(); maximumNumberInSystemLimit.Description = global::AddInContexts.ResourceStrings.aR(); maximumNumberInSystemLimit.CategoryName = global::AddInContexts.ResourceStrings.DO();
            // The limit defaults to "2500". For some loads, GetPropertyForLoad also sends a value
            // saved as MaximumNumberInSystem to this property.
            maximumNumberInSystemLimit.DefaultString = "2500"; maximumNumberInSystemLimit.RequiredValue = false;
            global::App.Storage.BooleanPropertyDefinition destroyable = new global::App.Storage.BooleanPropertyDefinition("Destroyable"); destroyable.DisplayName = global::AddInContexts.ResourceStrings.aN(); destroyable.Description = global::AddInContexts.ResourceStrings.am(); destroyable.CategoryName = global::AddInContexts.ResourceStrings.DO();
            // Destroyable defaults to "True". None of the four new properties is required
            // (RequiredValue is false on each).
            destroyable.DefaultString = "True"; destroyable.RequiredValue = false;
            // AgentInstance.BindPropertyInstanceReferences casts four consecutive entries in this
            // same order and these same types: expression, numeric, numeric, boolean. This list
            // and those casts have to change together, or a cast fails or a field gets the wrong
            // property.
            this.Bw().Add(initialDesiredSpeed); this.Bw().Add(initialNumberInSystem); this.Bw().Add(maximumNumberInSystemLimit); this.Bw().Add(destroyable);
            // The three inherited entries are fetched by name with RuleOrigin.Cod.
            // ParentCostCenter gets SetLocalVisible(false) with this definition's collection
            // passed along. InitialCost and InitialCostRate get descriptions from aO() and ao()
            // the same local way.
            this.Bw().A("ParentCostCenter", global::App.Bindings.RuleOrigin.Cod).SetLocalVisible(new System.Nullable<bool>(false), this.Bw());
            this.Bw().A("InitialCost", global::App.Bindings.RuleOrigin.Cod).SetLocalDescription(global::AddInContexts.ResourceStrings.aO(), this.Bw());
            this.Bw().A("InitialCostRate", global::App.Bindings.RuleOrigin.Cod).SetLocalDescription(global::AddInContexts.ResourceStrings.ao(), this.Bw());
            // states
            global::App.Containers.PoseElement movement = new global::App.Containers.PoseElement("Movement", false, false);
            // Movement starts at 0 in Length units and DesiredSpeed, below, at 1 in TravelRate
            // units. The DesiredSpeed state's starting value of 1 is independent of the
            // InitialDesiredSpeed property's default of 2.0.
            movement.NumericValue = (double)0;
            movement.Description = global::AddInContexts.ResourceStrings.aS(); movement.SetUnitType(Dorvetec.DorvetecEnums.UnitType.Length);
            global::App.Model.StateVariable2 desiredSpeed = new global::App.Model.StateVariable2("DesiredSpeed", false, false);
            desiredSpeed.NumericValue = (double)1;
            desiredSpeed.Description = global::AddInContexts.ResourceStrings.aM(); desiredSpeed.SetUnitType(Dorvetec.DorvetecEnums.UnitType.TravelRate);
            // Both states are registered through GetStates().b only after their value, description
            // and unit type are set.
            this.GetStates().b(movement); this.GetStates().b(desiredSpeed);
            // events
            global::App.FunctionBases.EventDefinition destroyedEvent = new global::App.FunctionBases.EventDefinition("Destroyed", false);
            destroyedEvent.Description = global::AddInContexts.ResourceStrings.an();
            this.GetEvents().B(destroyedEvent);
            // object types
            this.DefineObjectElements(Dorvetec.ObjectClass.Agent);
        }
        /// <summary>
        /// Of the three constructors, only this one and the private one that chains to it set the
        /// description from al() and turn ResourceLogic off. A definition built with a parentClass
        /// keeps what the base class gives those.
        /// </summary>
        protected AgentDefinition(string definitionName, global::AddInRegistry.ExperimentRunner modelObject, System.Guid guid, global::AgentStatistics.ModelContext appContext)
          : base(definitionName, modelObject, guid, appContext)
        {
            this.SetDescription(global::AddInContexts.ResourceStrings.al());
            this.ResourceLogic = false;
        }
        /// <summary>
        /// Builds a definition under ClassName "Agent" and ClassGuid. CreateDefinition and
        /// getDefaultDefinition both come through here, so each definition they make carries that
        /// same name and GUID.
        /// </summary>
        private AgentDefinition(global::AddInRegistry.ExperimentRunner modelObject, global::AgentStatistics.ModelContext appContext) : this(ClassName, modelObject, ClassGuid, appContext) { }
        public override global::App.Facility.FacilityModel CreateNewBaseClassDefinition()
        {
            // Each call builds a fresh definition from HXo through CreateDefinition rather than
            // returning the one GetFromContext finds, so callers get a new object every time.
            return AgentDefinition.CreateDefinition(HXo);
        }
        /// <summary>
        /// Same construction as getDefaultDefinition: a null ExperimentRunner and the given
        /// context, ending in the private constructor.
        /// </summary>
        public static AgentDefinition CreateDefinition(global::AgentStatistics.ModelContext iAppContext) { return new AgentDefinition((global::AddInRegistry.ExperimentRunner)null, iAppContext); }
        public static AgentDefinition GetFromContext(global::AgentStatistics.ModelContext iAppContext)
        {
            // The context is asked for the definition under ModelKeys.dQl and is handed
            // getDefaultDefinition, a function that can build one from that context.
            // CanShowInEventNameLists compares against what this returns.
            return iAppContext.A<AgentDefinition>(global::AgentStatistics.ModelContext.ModelKeys.dQl, getDefaultDefinition);
        }

        /// <summary>
        /// Fixed class identity, handed to the base constructor by the private constructor.
        /// </summary>
        public static readonly System.Guid ClassGuid = new System.Guid("{319A96C1-CB6F-4fcc-9170-E621A107C806}");

        /// <summary>
        /// Constructor for a definition with an explicit parentClass. It passes no GUID and leaves
        /// the description and ResourceLogic to the base. When appContext is omitted, null goes to
        /// the base.
        /// </summary>
        public AgentDefinition(string definitionName, global::AddInRegistry.ExperimentRunner modelObject, global::App.Facility.FacilityModel parentClass, global::AgentStatistics.ModelContext appContext = null)
          : base(definitionName, modelObject, parentClass, appContext)
        { }
        /// <summary>
        /// FacilityModel.Get(HXo) is looked up on every read; nothing is cached here.
        /// </summary>
        protected override global::App.Facility.FacilityModel ImplicitBaseClassCore { get { return global::App.Facility.FacilityModel.Get(HXo); } }
        /// <summary>
        /// Each instance is an AgentInstance with Private element scope; the name is passed through
        /// as given.
        /// </summary>
        public override global::App.Model.ObjectInstance CreateInstance(string name) { return new AgentInstance(this, name, Dorvetec.DorvetecEnums.ElementScope.Private); }
        public override void GetInterfaceProcessInformation(System.Collections.Generic.ICollection<global::PropertyGrid.INamedIndex> interfaceProcesses)
        {
            // Base entries are collected first, then the AgentInterfaceProcess items for the Agent
            // class are appended to the same collection.
            base.GetInterfaceProcessInformation(interfaceProcesses);
            this.AddInterfaceProcessItems(interfaceProcesses, typeof(Dorvetec.Containers.AgentInterfaceProcess), Dorvetec.ObjectClass.Agent);
        }
        protected override bool ShowCreatedDestroyingProcesses { get { return true; } }
        /// <summary>
        /// AgentType is accepted directly; any other value is decided by the base class, so this
        /// only widens what the base accepts.
        /// </summary>
        public override bool IsValidObjectType(Dorvetec.DorvetecEnums.ValidObjectType objectType)
        {
            return objectType == Dorvetec.DorvetecEnums.ValidObjectType.AgentType || base.IsValidObjectType(objectType);
        }
        public override bool SupportsFacilityView
        {
            get { return supportsFacilityView; }
            // Handlers run only when the value actually changes, so setting the same value twice
            // raises facilityViewChanged once. The ?. operator reads the field once, so a handler
            // list emptied by another thread after the null test is not invoked as null.
            // SetSupportsFacilityView, used on load, assigns the field without raising the event.
            set { if (supportsFacilityView != value) { this.supportsFacilityView = value; this.facilityViewChanged?.Invoke(this, global::System.EventArgs.Empty); } }
        }
        public void AddFacilityViewChanged(global::System.EventHandler handler)
        {
            // Adds a handler without a lock. The current list is read and combined with the
            // handler into a new delegate, which is swapped in only if the field still holds the
            // list that was read. Adding the same handler twice puts it in the list twice.
            global::System.EventHandler eventHandler = this.facilityViewChanged;
            global::System.EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                global::System.EventHandler value = (global::System.EventHandler)global::System.Delegate.Combine(eventHandler2, handler);
                // CompareExchange returns what the field held at the moment of the attempt. If
                // that is not the list just combined from, another thread changed it; the loop
                // combines again from that newer list, so no concurrent subscription is lost.
                eventHandler = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler>(ref this.facilityViewChanged, value, eventHandler2);
            }
            while ((object)eventHandler != (object)eventHandler2);
        }
        public void RemoveFacilityViewChanged(global::System.EventHandler handler)
        {
            // Mirror of AddFacilityViewChanged using Delegate.Remove. Removing a handler that is
            // not in the list leaves the list unchanged. For a handler added twice, each call
            // takes out only its last occurrence.
            global::System.EventHandler eventHandler = this.facilityViewChanged;
            global::System.EventHandler eventHandler2;
            do
            {
                eventHandler2 = eventHandler;
                global::System.EventHandler value = (global::System.EventHandler)global::System.Delegate.Remove(eventHandler2, handler);
                eventHandler = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler>(ref this.facilityViewChanged, value, eventHandler2);
            }
            while ((object)eventHandler != (object)eventHandler2);
        }
        public override bool CanShowInEventNameLists(global::App.FunctionBases.EventDefinition definedEvent)
        {
            //Agent definition hidden in nameLists
            if (this == AgentDefinition.GetFromContext(HXo))
                return false;

            return base.CanShowInEventNameLists(definedEvent);
        }
        /// <summary>
        /// The expression function "TimeCreated" returns GetStartingCost of the run space (the
        /// ObjectRunSpace's, the clock time it was made; Agent2 hides that name with its active
        /// flag), in time units.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("TimeCreated", UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double TimeCreated(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::App.Facility.ObjectRunSpace)(global::AgentModel.Agent2)(object)runSpace).GetStartingCost(); }
        /// <summary>
        /// Elapsed time since creation: the d() value of the agent's GetTimeSource() minus the same
        /// GetStartingCost value TimeCreated returns. For example, 50 and 20 give 30. As in every
        /// function here, the cast through object to Agent2 throws InvalidCastException for any
        /// other run-space type.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("TimeInSystem", UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double TimeInSystem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return (((global::AgentModel.Agent2)(object)runSpace).GetTimeSource().d() - ((global::App.Facility.ObjectRunSpace)(global::AgentModel.Agent2)(object)runSpace).GetStartingCost()); }
        /// <summary>
        /// Reports J() of the object the agent's IsReportable() returns, tagged with the Length
        /// unit type.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("TotalDistanceTraveled", UnitType = Dorvetec.DorvetecEnums.UnitType.Length)]
        public static double TotalDistanceTraveled(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).IsReportable().J(); }
        /// <summary>
        /// The Population functions read the object returned by the agent's
        /// GetHierarchicalDisplayName(); PopulationContains treats two agents with the same such
        /// object as one population. This first function returns its current GetRunSpaceCount.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("Population", 26)]
        [Dorvetec.Containers.ElementFunction("Population.NumberInSystem", IsPopulationFunction = true)]
        public static double PopulationNumberInSystem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetRunSpaceCount(); }
        /// <summary>
        /// The minimum, maximum and average of the count carry IsStatisticFunction, which the plain
        /// NumberInSystem above does not.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Population.NumberInSystem.Minimum", IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationNumberInSystemMinimum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetMinimumCount(); }
        [Dorvetec.Containers.ElementFunction("Population.NumberInSystem.Maximum", IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationNumberInSystemMaximum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetMaximumCount(); }
        [Dorvetec.Containers.ElementFunction("Population.NumberInSystem.Average", IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationNumberInSystemAverage(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetAverageCount(); }
        /// <summary>
        /// All three time statistics carry the Time unit type.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("Population.TimeInSystem", 45)]
        [Dorvetec.Containers.ElementFunction("Population.TimeInSystem.Minimum", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double PopulationTimeInSystemMinimum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetMinimumTime(); }
        [Dorvetec.Containers.ElementFunction("Population.TimeInSystem.Maximum", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double PopulationTimeInSystemMaximum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetMaximumTime(); }
        [Dorvetec.Containers.ElementFunction("Population.TimeInSystem.Average", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double PopulationTimeInSystemAverage(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetAverageTime(); }
        /// <summary>
        /// NumberObservations returns GetTimedEntryCount and, being a count, carries no Time unit.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Population.TimeInSystem.NumberObservations", IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationTimeInSystemNumberObservations(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetTimedEntryCount(); }
        /// <summary>
        /// Cost statistics carry the Currency unit. Their NumberObservations comes from
        /// GetTimedExitCount, whereas the time statistics above use GetTimedEntryCount.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("Population.CostPerItem", 45)]
        [Dorvetec.Containers.ElementFunction("Population.CostPerItem.Average", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Currency)]
        public static double PopulationCostPerItemAverage(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetAverageCost(); }
        [Dorvetec.Containers.ElementFunction("Population.CostPerItem.Minimum", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Currency)]
        public static double PopulationCostPerItemMinimum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetMinimumCost(); }
        [Dorvetec.Containers.ElementFunction("Population.CostPerItem.Maximum", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Currency)]
        public static double PopulationCostPerItemMaximum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetMaximumCost(); }
        [Dorvetec.Containers.ElementFunction("Population.CostPerItem.NumberObservations", IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCostPerItemNumberObservations(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetTimedExitCount(); }
        /// <summary>
        /// NumberCreated and NumberDestroyed return GetEntryCount and GetExitCount. The deprecated
        /// NumberCreated and NumberDestroyed names further down reach these same two calls.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Population.NumberCreated", IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationNumberCreated(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetEntryCount(); }
        [Dorvetec.Containers.ElementFunction("Population.NumberDestroyed", IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationNumberDestroyed(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetExitCount(); }
        /// <summary>
        /// Each Capacity function first checks the agent's GetResourceState() and returns 0 when it
        /// is null, without reading the population object. A result of 0 can therefore mean either
        /// no resource state or a real zero.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("Population.Capacity", 42)]
        [Dorvetec.Containers.ElementFunction("Population.Capacity", IsResourceFunction = true, IsPopulationFunction = true)]
        public static double PopulationCapacity(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().GetAccumulatedValue(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Average", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityAverage(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().GetAverageLevel(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Minimum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityMinimum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().GetMinimumLevel(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Maximum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityMaximum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().GetMaximumLevel(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Allocated", IsResourceFunction = true, IsPopulationFunction = true)]
        public static double PopulationCapacityAllocated(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().GetSecondaryTotal(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Allocated.Average", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityAllocatedAverage(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().GetUtilizationPercent(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Allocated.Minimum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityAllocatedMinimum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().GetTimeWeightedLevel(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Allocated.Maximum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityAllocatedMaximum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().GetSecondaryLevel(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Allocated.Total", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityAllocatedTotal(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().Q(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Remaining", IsResourceFunction = true, IsPopulationFunction = true)]
        public static double PopulationCapacityRemaining(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().GetAccumulatedDifference(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Utilized", IsResourceFunction = true, IsPopulationFunction = true)]
        public static double PopulationCapacityUtilized(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().GetTertiaryTotal(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Utilized.Average", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityUtilizedAverage(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().r(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Utilized.Minimum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityUtilizedMinimum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().q(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.Utilized.Maximum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityUtilizedMaximum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().R(); }
        [Dorvetec.Containers.ElementFunction("Population.Capacity.ScheduledUtilization", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
        public static double PopulationCapacityScheduledUtilization(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetResourceState() == null) { return 0; } return agent.GetHierarchicalDisplayName().S(); }
        /// <summary>
        /// Adds one to GetNameWithDisplay(), so 0 reports 1 and 4 reports 5. Unlike most of its
        /// neighbours it carries no IsPopulationFunction flag. The deprecated MemberIndex forwards
        /// here.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Population.Index")]
        public static double PopulationIndex(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).GetNameWithDisplay() + 1; }
        /// <summary>
        /// Returns the population's first run space, converted by an explicit ExpressionValue cast.
        /// An empty list gives ExpressionValue.ElementReferenceValue.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Population.FirstItem", IsPopulationFunction = true, ElementReferenceReturnType = typeof(global::AgentModel.AgentDefinition))]
        public static global::Engine.ExpressionValue PopulationFirstItem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetHierarchicalDisplayName().RunSpaces.Count > 0) { return (global::Engine.ExpressionValue)agent.GetHierarchicalDisplayName().RunSpaces[0]; } return global::Engine.ExpressionValue.ElementReferenceValue; }
        /// <summary>
        /// Same as FirstItem at the other end, index Count - 1: with three members it returns
        /// RunSpaces[2]. An empty list gives ElementReferenceValue.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Population.LastItem", IsPopulationFunction = true, ElementReferenceReturnType = typeof(global::AgentModel.AgentDefinition))]
        public static global::Engine.ExpressionValue PopulationLastItem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; if (agent.GetHierarchicalDisplayName().RunSpaces.Count > 0) { return (global::Engine.ExpressionValue)agent.GetHierarchicalDisplayName().RunSpaces[agent.GetHierarchicalDisplayName().RunSpaces.Count - 1]; } return global::Engine.ExpressionValue.ElementReferenceValue; }
        /// <summary>
        /// The index argument counts from 1 and is truncated by the int cast, so 2.9 selects item
        /// 2. With three members, 1 to 3 return RunSpaces[0] to RunSpaces[2], while 0, negatives
        /// and 4 or more are out of range. Out of range throws an ExpressionException built from
        /// MV() and the function name when the agent's run-space context reports
        /// IsIndexRangeErrorThrown; otherwise it returns ElementReferenceValue.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Population.ItemAtIndex", new string[] {
   "index" }, IsPopulationFunction = true, ElementReferenceReturnType = typeof(global::AgentModel.AgentDefinition))]
        public static global::Engine.ExpressionValue PopulationItemAtIndex(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] args) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; int index = (int)args[0].GetNumber(); if (agent.GetHierarchicalDisplayName().RunSpaces.Count < index || index < 1) { if (agent.GetRunSpaceContext().IsIndexRangeErrorThrown()) throw new global::Engine.ExpressionException(string.Format(global::AddInContexts.ResourceStrings.MV(), "Population.ItemAtIndex")); return global::Engine.ExpressionValue.ElementReferenceValue; } return (global::Engine.ExpressionValue)agent.GetHierarchicalDisplayName().RunSpaces[index - 1]; }
        /// <summary>
        /// Returns IndexOf plus one, so the first member gives 1. An argument that is not an Agent2
        /// gives 0, and an Agent2 for which IndexOf reports -1 also gives 0. In both cases 0 means
        /// not found.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Population.IndexOfItem", new string[] {
   "entity" }, IsPopulationFunction = true)]
        public static double PopulationIndexOfItem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] args) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; global::AgentModel.Agent2 item = args[0].GetElement() as global::AgentModel.Agent2; if (item != null) return agent.GetHierarchicalDisplayName().RunSpaces.IndexOf(item) + 1; return 0; }
        /// <summary>
        /// Decided by population identity, not by searching RunSpaces. The result is 1 when the
        /// argument is an Agent2 whose GetHierarchicalDisplayName() is == to this agent's, else 0.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Population.Contains", new string[] {
   "entity" }, IsPopulationFunction = true)]
        public static double PopulationContains(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context, global::Engine.ExpressionValue[] args) { global::AgentModel.Agent2 agent = (global::AgentModel.Agent2)(object)runSpace; global::AgentModel.Agent2 item = args[0].GetElement() as global::AgentModel.Agent2; if (item != null && agent.GetHierarchicalDisplayName() == item.GetHierarchicalDisplayName()) return 1; return 0; }
        /// <summary>
        /// Wraps the Name of the population's GetOwner() in an ExpressionValue. Unlike the other
        /// deprecated names, it computes its own result rather than forwarding.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Population.Name", IsPopulationFunction = true)]
        public static global::Engine.ExpressionValue PopulationName(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return new global::Engine.ExpressionValue(((global::AgentModel.Agent2)(object)runSpace).GetHierarchicalDisplayName().GetOwner().Name); }
        /// <summary>
        /// The deprecated names below return what a current function returns by calling it. Some
        /// forward in two steps, such as MinimumNumberInSystem through NumberInSystemMinimum to
        /// PopulationNumberInSystemMinimum, so renaming a middle method affects both.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("MemberIndex")]
        public static double MemberIndex(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.PopulationIndex(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("NumberInSystem", IsPopulationFunction = true)]
        public static double NumberInSystem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.PopulationNumberInSystem(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("NumberInSystem.Minimum", IsPopulationFunction = true)]
        public static double NumberInSystemMinimum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.PopulationNumberInSystemMinimum(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("NumberInSystem.Maximum", IsPopulationFunction = true)]
        public static double NumberInSystemMaximum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.PopulationNumberInSystemMaximum(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("NumberInSystem.Average", IsPopulationFunction = true)]
        public static double NumberInSystemAverage(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.PopulationNumberInSystemAverage(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("TimeInSystem.Minimum", IsPopulationFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double TimeInSystemMinimum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.PopulationTimeInSystemMinimum(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("TimeInSystem.Maximum", IsPopulationFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double TimeInSystemMaximum(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.PopulationTimeInSystemMaximum(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("TimeInSystem.Average", IsPopulationFunction = true, UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double TimeInSystemAverage(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.PopulationTimeInSystemAverage(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("NumberCreated", IsPopulationFunction = true)]
        public static double NumberCreated(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.PopulationNumberCreated(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("NumberDestroyed", IsPopulationFunction = true)]
        public static double NumberDestroyed(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.PopulationNumberDestroyed(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("MinimumNumberInSystem", IsPopulationFunction = true)]
        public static double MinimumNumberInSystem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.NumberInSystemMinimum(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("AverageNumberInSystem", IsPopulationFunction = true)]
        public static double AverageNumberInSystem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.NumberInSystemAverage(runSpace, context); }
        /// <summary>
        /// MinimumTimeInSystem, MaximumTimeInSystem and AverageTimeInSystem declare no UnitType,
        /// although the functions they reach carry Time.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("MinimumTimeInSystem", IsPopulationFunction = true)]
        public static double MinimumTimeInSystem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.TimeInSystemMinimum(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("MaximumTimeInSystem", IsPopulationFunction = true)]
        public static double MaximumTimeInSystem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.TimeInSystemMaximum(runSpace, context); }
        [Dorvetec.Containers.DeprecatedElementFunction("AverageTimeInSystem", IsPopulationFunction = true)]
        public static double AverageTimeInSystem(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return AgentDefinition.TimeInSystemAverage(runSpace, context); }
        /// <summary>
        /// Adds one to c() of the agent's TableRows, so 0 reports row 1. TableRowCount, below,
        /// returns D() unchanged.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("TableRow")]
        public static double TableRow(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).TableRows.c() + 1; }
        [Dorvetec.Containers.DeprecatedElementFunction("TableRowCount")]
        public static double TableRowCount(global::App.Elements.ElementRunSpace runSpace, global::AutoCompleteProviders.IRunSpaceContext context) { return ((global::AgentModel.Agent2)(object)runSpace).TableRows.D(); }
        protected override void WriteAttributesToXml(global::System.Xml.XmlWriter xmlWriter, global::Parsing.XmlWriteContext writeContext)
        {
            // Base attributes are written first, then SupportsFacilityView from the field.
            // ReadAttributesFromXml follows the same order.
            base.WriteAttributesToXml(xmlWriter, writeContext);
            global::Parsing.XmlHelper.A(xmlWriter, "SupportsFacilityView", this.supportsFacilityView);
        }
        protected override void ReadAttributesFromXml(global::System.Xml.XmlReader xmlReader, global::AddInContexts.LoadContext loadContext)
        {
            base.ReadAttributesFromXml(xmlReader, loadContext);
            // The SupportsFacilityView attribute is tied to SetSupportsFacilityView, which assigns
            // the field directly, so a value set this way raises no facilityViewChanged.
            global::Parsing.XmlHelper.A(xmlReader, "SupportsFacilityView", SetSupportsFacilityView);
        }

        /// <summary>
        /// Backing value for SupportsFacilityView; false until set or loaded.
        /// </summary>
        private bool supportsFacilityView;
        /// <summary>
        /// Multicast handler list for SupportsFacilityView changes, null while no handler is
        /// subscribed. Only the property setter reads it to raise the event, and only the two
        /// compare-and-swap loops replace it.
        /// </summary>
        private global::System.EventHandler facilityViewChanged;
        /// <summary>
        /// The name the private constructor hands to the base.
        /// </summary>
        public static readonly string ClassName = "Agent";

        private void SetSupportsFacilityView(bool value)
        {
            this.supportsFacilityView = value;
        }
        /// <summary>
        /// The function GetFromContext passes to the context. Like CreateDefinition, it builds
        /// through the private constructor with a null ExperimentRunner.
        /// </summary>
        private static readonly global::System.Func<global::AgentStatistics.ModelContext, AgentDefinition> getDefaultDefinition = iApContext=> new AgentDefinition(null, iApContext);

        public override global::App.Model.PropertyDefinition GetPropertyForLoad(string name, global::AddInContexts.LoadContext context)
        {
            // For loads whose context L() value is below 134, a name NameComparer.a accepts
            // against MaximumNumberInSystem is answered with the MaximumNumberInSystemLimit entry.
            // Every other name, and every name on other loads, goes to the base lookup.
            if (context.L() < 134 && global::Csv.NameComparer.a(name, "MaximumNumberInSystem"))
                return Bw().A("MaximumNumberInSystemLimit", global::App.Bindings.RuleOrigin.Cod);
            return base.GetPropertyForLoad(name, context);
        }
    }

    /// <summary>
    /// Per-instance side of the agent. It holds the four agent properties as typed fields, creates
    /// Agent2 run spaces, and adds the Member7 option to both auto-complete queries it forwards.
    /// </summary>
    internal class AgentInstance : global::App.Facility.AttachedObjectType
    {
        protected override int BindPropertyInstanceReferences(int index)
        {
            // The base binds its own entries first and returns the next free index. This override
            // takes the next four entries and returns the index after them for any further
            // override. If the base returns 10, entries 10 to 13 are bound here and 14 is
            // returned.
            index = base.BindPropertyInstanceReferences(index);
            this.initialDesiredSpeedProperty = (global::App.Storage.ExpressionProperty)base.propertyGroup[index++];
            this.initialNumberInSystemProperty = (global::App.Properties.NumericProperty)base.propertyGroup[index++];
            this.maximumNumberInSystemLimitProperty = (global::App.Properties.NumericProperty)base.propertyGroup[index++];
            this.destroyableProperty = (global::App.Storage.BooleanProperty)base.propertyGroup[index++];
            return index;
        }

        public global::App.Storage.ExpressionProperty ParentCostCenterProperty() { return initialDesiredSpeedProperty; }
        public global::App.Properties.NumericProperty InitialCostProperty() { return initialNumberInSystemProperty; }
        public global::App.Properties.NumericProperty InitialCostRateProperty() { return maximumNumberInSystemLimitProperty; }
        public global::App.Storage.BooleanProperty LimitProperty() { return destroyableProperty; }

        /// <summary>
        /// Whether the agent is referenced by an absolute or a relative path; the auto-complete
        /// hint is shown for an agent with either flag set.
        /// </summary>
        public bool AbsolutePathReferencingSet() { return absolutePathReferencingSet; }
        public bool RelativePathReferencingSet() { return relativePathReferencingSet; }

        public override global::App.Elements.ElementRunSpace CreateElementRunSpace(global::App.Facility.ObjectRunSpace parentObject, global::AddInRegistry.SimulationRun visualState)
        {
            // Makes an Agent2 with a null RunSpaceManager. CreateDynamicRunSpace, below, is the
            // same call with the caller's stateInitializer and, being virtual, can be replaced by
            // a derived instance.
            return new Agent2(parentObject, visualState, this, null);
        }
        public virtual global::AgentModel.Agent2 CreateDynamicRunSpace(global::App.Facility.ObjectRunSpace parentObject, global::AddInRegistry.SimulationRun visualState, global::AgentStatistics.RunSpaceManager stateInitializer)
        {
            return new Agent2(parentObject, visualState, this, stateInitializer);
        }

        /// <summary>
        /// Assigned only by BindPropertyInstanceReferences and null until it has run.
        /// </summary>
        private global::App.Storage.ExpressionProperty initialDesiredSpeedProperty;
        private global::App.Properties.NumericProperty initialNumberInSystemProperty;
        private global::App.Properties.NumericProperty maximumNumberInSystemLimitProperty;
        private global::App.Storage.BooleanProperty destroyableProperty;
        private bool absolutePathReferencingSet;
        private bool relativePathReferencingSet;
        /// <summary>
        /// Passes the defining AgentDefinition, the name and the scope straight to the base.
        /// AgentDefinition.CreateInstance always asks for Private scope.
        /// </summary>
        public AgentInstance(global::AgentModel.AgentDefinition definingObject, string name, Dorvetec.DorvetecEnums.ElementScope propertyScope)
            : base(definingObject, name, propertyScope)
        { }

        /// <summary>
        /// The agent's size changed: it takes the new length, width and height, as the other size
        /// handlers (OnDimensionsChanged) apply a size. Derived agents refresh what depends on the
        /// size before calling this.
        /// </summary>
        protected virtual void HandleSizeChanged(global::App.Containers.SizeChange change, bool notify)
        {
            SetSize(change.Current.Length, change.Current.Width, change.Current.Height);
        }

        public override global::App.Memory.IAutoCompleteSource GetAutoCompleteObject(string enumName, global::App.Memory.AutoCompleteOptions matchType, global::App.Facility.FacilityModel facility)
        {
            // Member7 is ORed into whatever options the caller gave, so it is included even if the
            // caller left it out, and setting it again changes nothing. GetAutoCompleteChoices,
            // below, does the same, so both queries reach the base with matching options.
            matchType |= global::App.Memory.AutoCompleteOptions.Member7;
            return base.GetAutoCompleteObject(enumName, matchType, facility);
        }
        public override void GetAutoCompleteChoices(global::System.Collections.Generic.List<global::App.Memory.AutoCompleteChoice> result, global::App.Memory.AutoCompleteOptions matchType, global::App.Facility.FacilityModel facility)
        {
            matchType |= global::App.Memory.AutoCompleteOptions.Member7;
            base.GetAutoCompleteChoices(result, matchType, facility);
        }
    }
}
