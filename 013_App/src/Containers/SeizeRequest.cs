/*
 * Pools and recycles the objects that describe a resource seize and a resource's travel between
 * two objects during a simulation run. SeizeRequestPool and TravelRequestPool each keep a singly
 * linked free list threaded through the objects' NextInPool property: Rent pops the head or
 * creates a new object, then calls Initialize, and Return calls Reset before pushing the object
 * back. A SeizeRequest collects SeizeResourceRequirement entries through TryEnqueueFromProperties
 * or TryEnqueueFromParameters, each validated before it counts. A TravelRequest schedules its own
 * arrival on the run clock and reports completion to the destination's resource state.
 */
using System;
using System.Collections.Generic;
using Dorvetec.DorvetecEnums;
using Dorvetec.Engine.Resources;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using Entity2 = StepDefinitions.Entity2;
using App.Storage;
using App.Tokens;
using AutoCompleteProviders;
using Resources;
using StepDefinitions;

namespace Containers
{
    /// <summary>
    /// Reusable seize request; Dispose hands the object to the release handler of the run captured
    /// in Initialize, so Initialize must have run first.
    /// </summary>
    internal class SeizeRequest : IDisposable
    {
        private SimulationRun simulationRun;
        /// <summary>
        /// Read-only collection built from the requirements list in the constructor; only entries
        /// below PoolIndex hold accepted requirements for the current use.
        /// </summary>
        public readonly ReadOnlyList<SeizeResourceRequirement> Requests;
        private Entity2 selection;
        private readonly EventHandler<ElementEventArgs> elementDisposedHandler;
        /// <summary>
        /// Grows but never shrinks, so requirement objects are reused across pool cycles; entries
        /// at or beyond PoolIndex are spare and already reset.
        /// </summary>
        private readonly List<SeizeResourceRequirement> requirements = new List<SeizeResourceRequirement>();
        /// <summary>
        /// Version of the selected entity captured in Initialize, compared in Selection to detect a
        /// changed entity; -1 means no selection.
        /// </summary>
        private int selectionVersion = -1;

        public SeizeRequest()
        {
            Requests = ItemSetFactory.Create<SeizeResourceRequirement>(requirements);
            // The delegate is stored once so the same instance can be added to and later removed
            // from the holder.
            elementDisposedHandler = OnElementDisposed;
        }

        internal void Initialize(TokenRunSpace token, ObjectRunSpace node, EnumPropertyItem filterTypeProperty, ExpressionProperty holderExpression, ExpressionProperty selectionExpression, bool waitsForCapacity)
        {
            Resource = token;
            Node = node;
            // Without a filter-type property the filter is None, which in turn leaves Holder and
            // selection null below.
            FilterType = filterTypeProperty != null ? (ResourcesFilterType)filterTypeProperty.GetEnumValue((IRunSpaceContext)token, token.ParentObjectRunSpace2) : ResourcesFilterType.None;
            // A holder token is resolved only for the Token filter, and the selection entity only
            // for the Task filter; at most one of the two is set.
            Holder = FilterType == ResourcesFilterType.Token && holderExpression != null ? ElementResolver.ResolveSpecificElement<TokenRunSpace>((IRunSpaceContext)token, (PropertyInstance)holderExpression, false, true) : null;
            selection = FilterType == ResourcesFilterType.Task && selectionExpression != null ? selectionExpression.Evaluate(token, token.ParentObjectRunSpace2).GetTask() : null;
            selectionVersion = selection?.GetVersion() ?? -1;

            // Subscribing lets OnElementDisposed clear Holder when it completes; Reset removes
            // this subscription before the request is reused.
            if (Holder != null)
                Holder.AddCompletedHandler(elementDisposedHandler);
            WaitsForCapacity = waitsForCapacity;

            // Captured here because Reset later sets Resource to null, while Dispose still needs
            // the run to reach its release handler.
            simulationRun = ((ElementRunSpace)Resource).GetRunSpaceContext();
        }

        public TokenRunSpace Resource { get; private set; }

        public ObjectRunSpace Node { get; private set; }

        /// <summary>
        /// Adds one requirement built from model properties and returns true only if it passes
        /// Validate. Example: with PoolIndex 2 and two stored requirements, a new requirement is
        /// appended at slot 2; on success PoolIndex becomes 3, on failure the slot is reset and
        /// reused next call.
        /// </summary>
        public bool TryEnqueueFromProperties(ConstraintLogicRunSpace2 runSpace, ResolvedSlot<EnumPropertyItem> resourceTypePropertyInstance, ResolvedSlot<ObjectNameProperty> resourceNamePropertyInstance, ResolvedSlot<ViewBinding> resourceListNamePropertyInstance, ResolvedSlot<EnumPropertyItem> quantityTypePropertyInstance, ResolvedSlot<ExpressionProperty> numberOfResourcesPropertyInstance, ResolvedSlot<ExpressionProperty> unitsPerResourcePropertyInstance, ResolvedSlot<EnumPropertyItem> selectionGoalPropertyInstance, ResolvedSlot<ExpressionProperty> selectionValueExpressionPropertyInstance, ResolvedSlot<ExpressionProperty> selectionConditionPropertyInstance, ResolvedSlot<ExpressionProperty> resourceEfficiencyPropertyInstance, ResolvedSlot<EnumPropertyItem> moveOrReleaseOrderPropertyInstance, ResolvedSlot<ExpressionProperty> keepReservedConditionPropertyInstance, ResolvedSlot<ExpressionProperty> reservationTimeoutPropertyInstance, ResolvedSlot<ObjectReferenceProperty> onSeizedProcessPropertyInstance, ResolvedSlot<ObjectReferenceProperty> onReleasedProcessPropertyInstance, ResolvedSlot<EnumPropertyItem> requestMovePropertyInstance, ResolvedSlot<NodeNameProperty> destinationNodePropertyInstance, ResolvedSlot<ExpressionProperty> movePriorityPropertyInstance, ResolvedSlot<EnumPropertyItem> recordResourceCostPropertyInstance, ResolvedSlot<EnumPropertyItem> perUseCostAccrualMethodPropertyInstance, ResolvedSlot<ExpressionProperty> randomNumberStreamPropertyInstance, ResolvedSlot<ObjectReferenceProperty> onCapacityChangedProcessPropertyInstance, ResolvedSlot<ExpressionProperty> skipRequirementConditionPropertyInstance, int index, bool checkResourceCount = false)
        {
            // A skip condition that evaluates above zero for this index drops the requirement
            // without touching the pool or PoolIndex.
            if (skipRequirementConditionPropertyInstance.HasValue() && (double)skipRequirementConditionPropertyInstance.Evaluate((IRunSpaceContext)Resource, Resource.ParentObjectRunSpace2, index) > 0d)
                return false;

            SeizeResourceRequirement requirement;
            // Reuses the spare requirement at PoolIndex when one exists, otherwise appends a new
            // one bound to this request.
            if (PoolIndex < requirements.Count)
            {
                requirement = requirements[PoolIndex];
            }
            else
            {
                requirement = new SeizeResourceRequirement(this);
                requirements.Add(requirement);
            }

            requirement.Configure(runSpace, resourceTypePropertyInstance, resourceNamePropertyInstance, resourceListNamePropertyInstance, quantityTypePropertyInstance, numberOfResourcesPropertyInstance, unitsPerResourcePropertyInstance, selectionGoalPropertyInstance, selectionValueExpressionPropertyInstance, selectionConditionPropertyInstance, resourceEfficiencyPropertyInstance, moveOrReleaseOrderPropertyInstance, keepReservedConditionPropertyInstance, reservationTimeoutPropertyInstance, onSeizedProcessPropertyInstance, onReleasedProcessPropertyInstance, requestMovePropertyInstance, destinationNodePropertyInstance, movePriorityPropertyInstance, recordResourceCostPropertyInstance, perUseCostAccrualMethodPropertyInstance, randomNumberStreamPropertyInstance, onCapacityChangedProcessPropertyInstance, index);

            if (Validate(requirement, checkResourceCount))
            {
                PoolIndex = PoolIndex + 1;
                return true;
            }

            // The rejected requirement stays in the list but is reset, so the next call finds it
            // at the same PoolIndex.
            requirement.Reset();
            return false;
        }

        /// <summary>
        /// Same flow as TryEnqueueFromProperties, but takes already-resolved values instead of
        /// property slots and evaluates the skip condition with index 0.
        /// </summary>
        public bool TryEnqueueFromParameters(ConstraintLogicRunSpace2 runSpace, ObjectSeizeType seizeType, ObjectRunSpace resourceObject, ResolvedSlot<ViewBinding> resourceListNamePropertyInstance, QuantityType quantityType, ResolvedSlot<ExpressionProperty> numberOfResourcesPropertyInstance, ResolvedSlot<ExpressionProperty> unitsPerResourcePropertyInstance, SeizeSelectionGoal selectionGoal, ResolvedSlot<ExpressionProperty> selectionValueExpressionPropertyInstance, ResolvedSlot<ExpressionProperty> selectionConditionPropertyInstance, ResolvedSlot<ExpressionProperty> resourceEfficiencyPropertyInstance, ObjectReleaseOrder releaseOrder, ResolvedSlot<ExpressionProperty> keepReservedConditionPropertyInstance, ResolvedSlot<ExpressionProperty> reservationTimeoutPropertyInstance, ProcessFlow onSeizedProcess, ProcessFlow onReleasedProcess, SeizeRequestVisitType requestVisitType, TransferNode destinationNode, ResolvedSlot<ExpressionProperty> movePriorityPropertyInstance, bool recordResourceCost, SeizePerUseCostAccrualMethod perUseCostAccrualMethod, int randomNumberStream, ProcessFlow onCapacityChangedProcess, ResolvedSlot<ExpressionProperty> skipRequirementConditionPropertyInstance, bool checkResourceCount = false)
        {
            if (skipRequirementConditionPropertyInstance.HasValue() && (double)skipRequirementConditionPropertyInstance.Evaluate((IRunSpaceContext)Resource, Resource.ParentObjectRunSpace2, 0) > 0d)
                return false;

            SeizeResourceRequirement requirement;
            if (PoolIndex < requirements.Count)
            {
                requirement = requirements[PoolIndex];
            }
            else
            {
                requirement = new SeizeResourceRequirement(this);
                requirements.Add(requirement);
            }

            requirement.ConfigureDirect(runSpace, seizeType, resourceObject, resourceListNamePropertyInstance, quantityType, numberOfResourcesPropertyInstance, unitsPerResourcePropertyInstance, selectionGoal, selectionValueExpressionPropertyInstance, selectionConditionPropertyInstance, resourceEfficiencyPropertyInstance, releaseOrder, keepReservedConditionPropertyInstance, reservationTimeoutPropertyInstance, onSeizedProcess, onReleasedProcess, requestVisitType, destinationNode, movePriorityPropertyInstance, recordResourceCost, perUseCostAccrualMethod, randomNumberStream, onCapacityChangedProcess);

            if (Validate(requirement, checkResourceCount))
            {
                PoolIndex = PoolIndex + 1;
                return true;
            }

            requirement.Reset();
            return false;
        }

        /// <summary>
        /// Number of requirements accepted since the last Reset; also the slot the next enqueue
        /// attempt uses.
        /// </summary>
        public int PoolIndex { get; private set; }

        /// <summary>
        /// Checks run in a fixed order and the first failure returns false: missing parent object,
        /// empty resource list, non-positive resource count, then non-positive default units. Trace
        /// messages are written only when tracing is on.
        /// </summary>
        private bool Validate(SeizeResourceRequirement requirement, bool checkResourceCount)
        {
            // ParentObject and Specific seizes cannot proceed without a resolved object; this case
            // returns false without a trace message.
            if ((requirement.SeizeType() == ObjectSeizeType.ParentObject || requirement.SeizeType() == ObjectSeizeType.Specific) && requirement.ParentObject() == null)
                return false;

            if (requirement.SeizeType() == ObjectSeizeType.FromList && requirement.ResourceItems().Count == 0)
            {
                // An unbound list is silently rejected; only a bound list that happens to be empty
                // is traced.
                if (!requirement.ResourceList().IsUnbound() && Resource.TraceFlag)
                {
                    // With a seize step the message names only the node; otherwise it also
                    // includes the host parent's name in lower case.
                    if (requirement.SeizeStep() != null)
                    {
                        string message = string.Format(ResourceStrings.ResourceListEmpty(), Node.HierarchicalName, requirement.SeizeType().ToString(), requirement.ResourceList().Name);
                        Resource.traceMethod(Resource, ExperimentPhase.Member0, message);
                    }
                    else
                    {
                        string message = string.Format(ResourceStrings.ResourceListEmptyInObject(), Node.HierarchicalName, Resource.simulationHost.Parent.Name.ToLower(), requirement.SeizeType().ToString(), requirement.ResourceList().Name);
                        Resource.traceMethod(Resource, ExperimentPhase.Member0, message);
                    }
                }
                return false;
            }

            // The cache is reset before the count and units checks, which read values from the
            // requirement.
            requirement.ResetCache();

            // The count check runs only when the caller asks for it; for example a count of 0 with
            // checkResourceCount true rejects the requirement.
            if (checkResourceCount && requirement.GetResourceCount() <= 0)
            {
                if (Resource.TraceFlag)
                {
                    if (requirement.SeizeStep() != null)
                    {
                        string message = string.Format(ResourceStrings.InvalidResourceCount(), Node.HierarchicalName, requirement.GetResourceCount().ToString(), requirement.SeizeType().ToString(), requirement.ResourceLabel());
                        Resource.traceMethod(Resource, ExperimentPhase.Member0, message);
                    }
                    else
                    {
                        string message = string.Format(ResourceStrings.InvalidResourceCountInObject(), Node.HierarchicalName, Resource.simulationHost.Parent.Name.ToLower(), requirement.GetResourceCount().ToString(), requirement.SeizeType().ToString(), requirement.ResourceLabel());
                        Resource.traceMethod(Resource, ExperimentPhase.Member0, message);
                    }
                }

                return false;
            }

            // Units are checked only when the requirement reports a default units value; a value
            // of 0 or less rejects it.
            if (requirement.TryGetDefaultUnits(out int units) && units <= 0)
            {
                if (Resource.TraceFlag)
                {
                    if (requirement.SeizeStep() != null)
                    {
                        string message = string.Format(ResourceStrings.InvalidUnits(), Node.HierarchicalName, units.ToString(), requirement.SeizeType().ToString(), requirement.ResourceLabel());
                        Resource.traceMethod(Resource, ExperimentPhase.Member0, message);
                    }
                    else
                    {
                        string message = string.Format(ResourceStrings.InvalidUnitsInObject(), Node.HierarchicalName, Resource.simulationHost.Parent.Name.ToLower(), units.ToString(), requirement.SeizeType().ToString(), requirement.ResourceLabel());
                        Resource.traceMethod(Resource, ExperimentPhase.Member0, message);
                    }
                }

                return false;
            }

            return true;
        }

        public ResourcesFilterType FilterType { get; private set; }

        public TokenRunSpace Holder { get; private set; }

        /// <summary>
        /// Returns the selected entity only while its version still matches the one captured in
        /// Initialize. Example: captured version 3, current version 4 gives null.
        /// </summary>
        public Entity2 Selection
        {
            get
            {
                if (selection != null && selection.GetVersion() == selectionVersion)
                    return selection;
                return null;
            }
        }

        public bool WaitsForCapacity { get; private set; }

        /// <summary>
        /// Clears whichever of Resource or Holder matches the completed element, so the request no
        /// longer refers to it.
        /// </summary>
        void OnElementDisposed(object sender, ElementEventArgs args)
        {
            if (ReferenceEquals(args.Element, Resource))
                Resource = null;
            else if (ReferenceEquals(args.Element, Holder))
                Holder = null;
        }

        /// <summary>
        /// Link to the next free request in SeizeRequestPool; null while the request is rented.
        /// </summary>
        public SeizeRequest NextInPool { get; set; }

        /// <summary>
        /// Only the first PoolIndex requirements are reset here, because rejected ones were already
        /// reset during enqueue.
        /// </summary>
        internal void Reset()
        {
            for (int i = 0; i < PoolIndex; ++i)
                requirements[i].Reset();
            PoolIndex = 0;

            Resource = null;
            Node = null;
            FilterType = ResourcesFilterType.None;

            if (Holder != null)
            {
                // Unsubscribes before clearing so a completed holder cannot call into a request
                // that has since been reused.
                Holder.RemoveCompletedHandler(elementDisposedHandler);
                Holder = null;
            }

            selection = null;
            selectionVersion = -1;
            simulationRun = null;

            NextInPool = null;
        }

        public void Dispose()
        {
            simulationRun.GetReleaseHandler().Return(this);
        }
    }

    internal class SeizeRequestPool
    {
        /// <summary>
        /// Head of the free list; requests are handed out in last-returned, first-rented order.
        /// </summary>
        private SeizeRequest firstFree;

        public SeizeRequest Rent(TokenRunSpace token, ObjectRunSpace node, EnumPropertyItem filterTypeProperty = null, ExpressionProperty holderExpression = null, ExpressionProperty selectionExpression = null, bool waitsForCapacity = false)
        {
            SeizeRequest request;
            // An empty free list makes the pool allocate, so the pool grows to the peak number of
            // requests in use at once.
            if (firstFree == null)
            {
                request = new SeizeRequest();
            }
            else
            {
                request = firstFree;
                firstFree = request.NextInPool;
                // Detaching the link keeps a rented request from pointing into the free list.
                request.NextInPool = null;
            }

            request.Initialize(token, node, filterTypeProperty, holderExpression, selectionExpression, waitsForCapacity);
            return request;
        }

        /// <summary>
        /// Forwards unchanged to Rent.
        /// </summary>
        public SeizeRequest A(TokenRunSpace token, ObjectRunSpace node, EnumPropertyItem filterTypeProperty = null, ExpressionProperty holderExpression = null, ExpressionProperty selectionExpression = null, bool waitsForCapacity = false) => Rent(token, node, filterTypeProperty, holderExpression, selectionExpression, waitsForCapacity);

        /// <summary>
        /// Forwards unchanged to Rent.
        /// </summary>
        public SeizeRequest CreateRequest(TokenRunSpace token, ObjectRunSpace node, EnumPropertyItem filterTypeProperty = null, ExpressionProperty holderExpression = null, ExpressionProperty selectionExpression = null, bool waitsForCapacity = false) => Rent(token, node, filterTypeProperty, holderExpression, selectionExpression, waitsForCapacity);

        /// <summary>
        /// Reset runs before the push, so any request on the free list holds no resource, node,
        /// holder or run.
        /// </summary>
        public void Return(SeizeRequest request)
        {
            request.Reset();
            request.NextInPool = firstFree;
            firstFree = request;
        }
    }

    /// <summary>
    /// Reusable travel record that ends by calling CompleteTravel on the destination's resource
    /// state, either when its scheduled arrival fires or when the origin agent raises its
    /// initialized event.
    /// </summary>
    internal class TravelRequest
    {
        private readonly SimulationRun simulationRun;
        /// <summary>
        /// Pending clock entry for the arrival; null when none was scheduled or after it fired.
        /// </summary>
        private ScheduledItem scheduledItem;
        private readonly BreakpointHandler arrivalHandler;
        private readonly EventHandler originInitializedHandler;

        public TravelRequest(SimulationRun simulationRun)
        {
            this.simulationRun = simulationRun;
            arrivalHandler = OnArrival;
            originInitializedHandler = OnOriginInitialized;
        }

        /// <summary>
        /// Stores the travel data and schedules arrival. An infinite duration schedules nothing, so
        /// travel then completes only through the origin-initialized event.
        /// </summary>
        internal void Initialize(ObjectRunSpace origin, ObjectRunSpace destination, ListReference2 moveMode, double distance, double duration)
        {
            Origin = origin;
            // The initialized handler is attached only when the origin is an Agent2; Reset
            // detaches it under the same test.
            Agent2 agent = Origin as Agent2;
            if (agent != null)
                agent.AddInitializedHandler(originInitializedHandler);

            Destination = destination;
            MoveMode = moveMode;
            Distance = distance;
            Duration = duration;

            if (!double.IsPositiveInfinity(Duration))
            {
                scheduledItem = simulationRun.GetModelRecord().Rent();
                scheduledItem.Handler(arrivalHandler);
                // A duration above double.Epsilon is scheduled at current time plus duration, for
                // example time 10 with duration 2.5 gives due time 12.5; zero or tiny durations
                // run at the current time through ScheduleNow.
                if (Duration > double.Epsilon)
                {
                    // The current time comes from the destination's time source, not the origin's.
                    scheduledItem.DueTime(Destination.GetTimeSource().GetCurrentTime() + Duration);
                    simulationRun.GetRunClock().Schedule(scheduledItem);
                    return;
                }
                simulationRun.GetRunClock().ScheduleNow(scheduledItem);
            }
        }

        public ObjectRunSpace Origin { get; private set; }

        /// <summary>
        /// Returns the same object as Origin.
        /// </summary>
        public ObjectRunSpace SeizedResource() => Origin;

        /// <summary>
        /// Returns the same object as Origin.
        /// </summary>
        public ObjectRunSpace A() => Origin;

        public ObjectRunSpace Destination { get; private set; }

        public ListReference2 MoveMode { get; private set; }

        /// <summary>
        /// Publicly settable, unlike the other travel values; Reset does not clear it, and the next
        /// Initialize overwrites it.
        /// </summary>
        public double Distance { get; set; }

        public double Duration { get; private set; }

        private void OnArrival(ScheduledItem item)
        {
            // Cleared first so a later Reset does not cancel an item that has already fired.
            scheduledItem = null;
            Destination.GetResourceState().CompleteTravel(this, true, true, false);
        }

        private void OnOriginInitialized(object sender, EventArgs args)
        {
            // Completes travel with the same arguments as OnArrival but leaves scheduledItem set,
            // so Reset still cancels any arrival still pending.
            Destination.GetResourceState().CompleteTravel(this, true, true, false);
        }

        public TravelRequest NextInPool { get; set; }

        /// <summary>
        /// Cancels and returns a pending arrival to the model record, detaches the agent handler,
        /// and clears references. Distance and Duration stay until the next Initialize.
        /// </summary>
        internal void Reset()
        {
            if (scheduledItem != null)
            {
                simulationRun.GetRunClock().Cancel(scheduledItem);
                simulationRun.GetModelRecord().Return(scheduledItem);
                scheduledItem = null;
            }

            // Detaching must happen before Origin is cleared, since the agent is found through
            // Origin.
            Agent2 agent = Origin as Agent2;
            if (agent != null)
                agent.RemoveInitializedHandler(originInitializedHandler);

            Origin = null;
            Destination = null;
            MoveMode = ListReference2.Empty;
            NextInPool = null;
        }
    }

    internal class TravelRequestPool
    {
        /// <summary>
        /// Passed to every TravelRequest this pool creates, so all requests it rents share one run
        /// clock and model record.
        /// </summary>
        private readonly SimulationRun simulationRun;
        private TravelRequest firstFree;

        public TravelRequestPool(SimulationRun simulationRun)
        {
            this.simulationRun = simulationRun;
        }

        /// <summary>
        /// Pops the free-list head or creates a new request, then initializes it, which may
        /// schedule an arrival right away.
        /// </summary>
        public TravelRequest Rent(ObjectRunSpace origin, ObjectRunSpace destination, ListReference2 moveMode, double distance, double duration)
        {
            TravelRequest request;
            if (firstFree == null)
            {
                request = new TravelRequest(simulationRun);
            }
            else
            {
                request = firstFree;
                firstFree = request.NextInPool;
                request.NextInPool = null;
            }

            request.Initialize(origin, destination, moveMode, distance, duration);
            return request;
        }

        /// <summary>
        /// Reset cancels any pending arrival before the request rejoins the free list, so a
        /// recycled request cannot receive a stale arrival.
        /// </summary>
        public void Return(TravelRequest request)
        {
            request.Reset();
            request.NextInPool = firstFree;
            firstFree = request;
        }
    }
}
