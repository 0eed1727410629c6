/*
 * Runs a transfer node during a simulation. An entity arriving through AcceptEntity is admitted at
 * once if the capacity cell allows it; otherwise it waits in an entry-traveler queue ordered by
 * the definition's ranking. An admitted entity occupies the node and runs the OnEntered process.
 * It then either enters the associated object through the node's input logic or leaves by a link
 * that LinkSelector chooses. After an exit, a single recheck item is scheduled that drains the
 * queue head by head, and a capacity rise drains it immediately. The node also caches its
 * interface processes, one shortest-path node per network and its nearest neighbouring nodes,
 * while Initialize resets capacity, queue ranking and counters.
 */
namespace App.Containers;

using App.FunctionBases;
using System;
using System.Collections.Generic;
using System.Threading;

using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using App.Support;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using Logs;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using ValueProviders;
using X;

/// <summary>
/// Main Node implementation class.
/// </summary>
internal class TransferNode : BreakpointRunSpace
{
    /// <summary>
    /// The node's definition, used to evaluate per-entity expressions such as the admission
    /// override, ordering value, capacity, travel mode and service time.
    /// </summary>
    private readonly FacilityNode _definition;
    /// <summary>
    /// A single scheduled item that drains the entry queue after an exit. It is created inactive
    /// and handed to the time source only when not already linked, so at most one recheck is
    /// pending at a time.
    /// </summary>
    private ScheduledItem _capacityRecheck;
    private EventHandler<NodeOccupancyChangedEventArgs> _occupancyChanged;
    /// <summary>
    /// Entities currently on the node, raised by ComputeReverseDistance and lowered by RecordExit;
    /// ComputeForwardDistance compares it, less the uncounted occupants, against capacity.
    /// </summary>
    private int _occupantCount;
    /// <summary>
    /// Occupants whose IsAdmittedRegardlessOfCapacity() flag was set on entry. ComputeForwardDistance subtracts them from the
    /// occupant count before comparing against capacity.
    /// </summary>
    private int _uncountedOccupantCount;
    /// <summary>
    /// Capacity seen at the last OnCapacityChanged or Initialize; only a rise above it triggers an
    /// immediate drain of the entry queue.
    /// </summary>
    private double _lastCapacity;
    /// <summary>
    /// Entities routed into the input logic and not yet out of it; only OnInputEntered and
    /// OnInputExited change it.
    /// </summary>
    private int _routingInCount;
    /// <summary>
    /// The part of _routingInCount whose entity had its routing-in-to-enter flag set on entry.
    /// </summary>
    private int _routingInToEnterCount;
    private EventHandler<NodeTransitEventArgs> _routingInChanged;
    /// <summary>
    /// Input logic tying the node to its associated object. It stays null unless both definition
    /// fields checked in Initialize are set, and routing and classification code treats null as
    /// having no input.
    /// </summary>
    private NodeInput _nodeInput;
    /// <summary>
    /// Interface processes resolved in CacheInterfaceProcessRunSpaces; each stays null when the
    /// model has no such process, and the matching Fire method then does nothing.
    /// </summary>
    private ProcessFlow _onEnteredProcess;
    private ProcessFlow _onExitedProcess;
    private ProcessFlow _onEnteredToAssociatedProcess;
    private ProcessFlow _onEnteredFromAssociatedProcess;
    private ProcessFlow _onEnteredParkingProcess;
    private ProcessFlow _onExitedParkingProcess;
    /// <summary>
    /// Cached nearest other nodes: overall, with ready input, and with connected but not ready
    /// input; RefreshNearestNodes rebuilds all three together.
    /// </summary>
    private TransferNode _nearestNode;
    private TransferNode _nearestInputNode;
    private TransferNode _nearestOutputNode;
    /// <summary>
    /// Facility depth level at the last refresh; a higher current level marks the three cached
    /// nodes stale.
    /// </summary>
    private int _nearestNodesDepth;

    private readonly Dictionary<NetworkRunSpace, ShortestPathNode> _shortestPathNodes = [];

    public TransferNode(ObjectRunSpace parent, SimulationRun run, AttachedObjectType objectType) : base(parent, run, objectType)
    {
        _definition = (Definition as FacilityNode)!;
        // Changes to the capacity cell go to OnCapacityChanged, which clamps negatives and drains
        // the queue on a rise.
        GetNameWithDisplay()!.SubscribeStateChange(new ContextAction(OnCapacityChanged), null);
        _capacityRecheck = run.GetModelRecord()!.A()!;
        // The recheck item starts inactive and is only scheduled by ScheduleCapacityRecheck; its
        // handler drains the queue through IsRoot.
        _capacityRecheck.IsActive(false);
        _capacityRecheck.Handler(new BreakpointHandler(OnCapacityRecheck));
    }

    public Station2 IsReportable()
    {
        // Station at element slot 1; the station notifications compare against it to fire the
        // parking processes.
        return (Station2) ElementRunSpaces[1];
    }

    public Station2 ar() => IsReportable();

    public QueueState<NodeRidePickupVisit> GetRunSpaceContext()
    {
        // Inbound queue at state slot 5; Initialize fixes its ranking to first-in-first-out.
        return (QueueState<NodeRidePickupVisit>) StateRunSpaces[5];
    }

    public QueueState<NodeRidePickupVisit> GetInboundQueue() => GetRunSpaceContext();

    public QueueState<EntryTraveler> GetHierarchicalDisplayName()
    {
        // Entry queue at state slot 6, holding entities that arrived while the node was full; its
        // ranking comes from the definition.
        return (QueueState<EntryTraveler>) StateRunSpaces[6];
    }

    public IntegerCell GetNameWithDisplay()
    {
        // Capacity cell at state slot 7, read as an integer for admission and as a double for the
        // infinity and negative checks.
        return (IntegerCell) StateRunSpaces[7];
    }

    internal void AddShortestPathNode(ShortestPathNode node)
    {
        // Dictionary.Add throws if a node is already registered for the same network, so each
        // network holds at most one shortest-path node here.
        _shortestPathNodes.Add(node.GetNetwork(), node);
    }

    internal void RemoveShortestPathNode(ShortestPathNode node)
    {
        // Removing for a network with no registered node does nothing.
        _shortestPathNodes.Remove(node.GetNetwork());
    }

    internal ShortestPathNode? GetShortestPathNode(NetworkRunSpace network)
    {
        // A null network and a network with no registered node both yield null.
        if (network is not null && _shortestPathNodes.TryGetValue(network, out ShortestPathNode? node))
        {
            return node;
        }
        return null;
    }

    /// <summary>
    /// Looks up the shortest-path node on the network of the facility this node currently belongs
    /// to.
    /// </summary>
    internal ShortestPathNode? GetHierarchicalNameWithDisplay() => GetShortestPathNode(CurrentFacilityRunSpace.GetHierarchicalDisplayName());

    internal ShortestPathNode? at() => GetHierarchicalNameWithDisplay();

    internal void A(ShortestPathNode node) => AddShortestPathNode(node);

    internal void a(ShortestPathNode node) => RemoveShortestPathNode(node);

    internal ShortestPathNode? A(NetworkRunSpace network) => GetShortestPathNode(network);

    public void AcceptEntity(TravelingEntity entity, TokenRunSpace token)
    {
        // An entity admitted at once crosses the node inside TryAccept and never joins the entry
        // queue.
        if (TryAccept(entity, token)) { GetHierarchicalDisplayName().ClearStatistics(); return; }
        if (token.TraceFlag)
        {
            var message = string.Format(ResourceStrings.avb(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, HierarchicalName);
            token.traceMethod(token, ExperimentPhase.Member0, message);
        }
        // In the waiting state, ComputeForwardDistance lets this entity pass only once it heads
        // the entry queue, so later rechecks keep queue order.
        entity.SetLocationState(EntityLocationTransitionState.WaitingToTransferToNode);
        var traveler = ((ElementRunSpace) this).GetRunSpaceContext()!.GetEntryTravelerFactory()!.Create(token, entity, this);
        // Wraps the token and entity in an EntryTraveler and inserts it into the entry queue with
        // a value taken from the time source.
        GetHierarchicalDisplayName().InsertItem(((ElementRunSpace) this).GetRunSpaceContext()!.SignalSet!.A(traveler), GetTimeSource()!.d());
    }

    public void A(TravelingEntity entity, TokenRunSpace token) => AcceptEntity(entity, token);

    private bool TryAccept(TravelingEntity entity, TokenRunSpace token) => TryAccept(entity, token, null);

    private bool TryAcceptQueued(QueueItem<EntryTraveler> item) => TryAccept(item.E()!.GetEntity()!, item.E()!.GetToken()!, item);

    private bool TryAccept(TravelingEntity entity, TokenRunSpace token, QueueItem<EntryTraveler>? queuedItem)
    {
        // The definition's admission expression is evaluated for this entity through a pooled
        // proxy that is disposed afterwards. A result above zero admits the entity regardless of
        // capacity, and on entry it is then tallied as uncounted.
        using (var proxy = ((ElementRunSpace) this).GetRunSpaceContext()!.GetRunSpacePool()!.A(entity, this, ParentObjectRunSpace2, null)) { entity.SetAdmittedRegardlessOfCapacity((double) _definition.GetForwardDistanceSource()!.F(proxy, ParentObjectRunSpace2)! > 0d); }
        if (entity.IsAdmittedRegardlessOfCapacity() || ComputeForwardDistance(entity))
        {
            // A queued entity leaves the entry queue and its traveler is cleared before it
            // crosses, so IsRoot next sees the following head.
            if (queuedItem is not null)
            {
                var traveler = queuedItem.E();
                GetHierarchicalDisplayName().RemoveItem(queuedItem);
                traveler!.Clear();
            }
            if (token.TraceFlag)
            {
                var message = string.Format(ResourceStrings.aVy(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            // The entity occupies the node before crossing it; returning true tells IsRoot to try
            // the next queued entity.
            entity.OccupyNode(this);
            CrossNode(entity, token);
            return true;
        }
        return false;
    }

    /// <summary>
    /// An entity accepted at the node crosses it: the node's OnEntered process runs, then an entity
    /// with no destination but this node enters the node's associated object through its input
    /// logic, and any other leaves by the outbound link the node's link rule selects (with none it
    /// stays at the node).
    /// </summary>
    private void CrossNode(TravelingEntity entity, TokenRunSpace token)
    {
        entity.SetNewLocation(ParentObjectRunSpace2, EntityLocationType.Node, Location);
        entity.OutgoingNode = this;
        // A traveler on a global network travels on the global network of the facility it enters.
        if (entity.RaiseInitialized()?.Name == NetworkElementDefinition.GlobalScopeName) { entity.SetCurrentNetwork(CurrentFacilityRunSpace.GetHierarchicalDisplayName()); }
        FireOnEntered(entity);
        // The OnEntered process may already have moved the entity on (a transfer step took it off
        // the node) or begun destroying it: then it crosses no further.
        if (entity.CurrentLocationType != EntityLocationType.Node || !ReferenceEquals(entity.OutgoingNode, this) || entity.IsDestroyPending()) { return; }
        // Arriving at its own destination clears that destination, so the checks below treat the
        // entity as having none.
        if (ReferenceEquals(entity.DestinationNode, this)) { entity.DestinationNode = null; }
        // When input logic is ready and no destination remains, the entity goes into the
        // associated object. It is routed with no regulator, so container input logic uses its
        // store.
        if (NeedsDefaultCostCenter() && entity.DestinationNode is null)
        {
            FireOnEnteredToAssociated(entity);
            RouteEntity(token, entity, null);
            return;
        }
        // The current destination guides link selection, unless the entity auto-clears its
        // destination, in which case selection gets none.
        var selection = LinkSelector.CreateSelection(LinkSelector.SelectionReason.DiscreteTransfer, entity, this, entity.GetAutoClearDestination() ? null : entity.DestinationNode);
        LinkSelector.SelectLink(entity, this, selection)?.BeginTransfer(entity, token);
    }

    public void RouteEntity(TokenRunSpace token, TravelingEntity entity, RegulatorBlock regulator)
    {
        // Without input logic there is nowhere to route the entity, so nothing happens.
        if (IsTracked() is null) return;
        if (token.TraceFlag)
        {
            var message = string.Format(ResourceStrings.aVZ(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, IsTracked()!.GetParentElement().HierarchicalName);
            token.traceMethod(token, ExperimentPhase.Member0, message);
        }
        // An auto-clearing destination is dropped before hand-over, so the entity reaches the
        // input logic with none.
        if (entity.GetAutoClearDestination()) { entity.DestinationNode = null; }
        // Each listed logic type hands the entity to its own logic object through A; any other
        // logic type is ignored.
        switch (IsTracked()!.GetLogicType())
        {
        case NodeInputLogicType.Node: IsTracked()!.GetLogicNode()!.A(entity, token); break;
        case NodeInputLogicType.Station: IsTracked()!.GetLogicQueue()!.A(entity, token); break;
        case NodeInputLogicType.Container:
            // Container logic needs a regulator to request the transfer itself; without one it falls
            // back to the logic store.
            if (regulator is null) { IsTracked()!.GetLogicStore()!.A(entity, token); }
            else { regulator.RequestTransferWithContext(token, entity, TransferToType.Other, IsTracked()!); }
            break;

        }
    }

    /// <summary>
    /// Decides whether an entity may enter now by checking capacity, then queue order. Example:
    /// with capacity 3 and 4 occupants of whom 2 are uncounted, 4-2=2 &lt; 3 and the checks go on;
    /// with 5 occupants, 5-2=3 &gt;= 3 and the entity is refused.
    /// </summary>
    public bool ComputeForwardDistance(TravelingEntity entity)
    {
        if (GetRunSpaceOwner() - _uncountedOccupantCount >= GetNameWithDisplay()!.GetIntegerValue()) return false;
        // An empty entry queue gives no one priority, so free capacity alone admits the entity.
        if (GetHierarchicalDisplayName().NumberInQueue is 0) return true;

        // A fresh arrival competes with the queue by its ranking; an entity already waiting passes
        // only at the head, in the else branch.
        if (entity.LocationState() is not EntityLocationTransitionState.WaitingToTransferToNode)
        {
            var ranking = GetHierarchicalDisplayName().GetItemList()!.Ranking();
            switch (ranking) {
                // Under first-in-first-out, queued entities go first, so a new arrival waits.
                case QueueRanking.FirstInFirstOut: return false;
                // Under last-in-first-out, the newest arrival goes ahead of every queued entity.
                case QueueRanking.LastInFirstOut: return true;
                case QueueRanking.SmallestValueFirst:
                case QueueRanking.LargestValueFirst:
                    using (var proxy = ((ElementRunSpace) this).GetRunSpaceContext()!.GetRunSpacePool()!.A(entity, this, ParentObjectRunSpace2, null))
                    {
                        // The arrival's ordering value is compared strictly with the head's rank,
                        // so a tie loses to the queued entity. Example: smallest-first with head
                        // rank 5 admits an arrival valued 3 but holds one valued 5.
                        var entityValue = (double) _definition.GetOutputDistanceSource()!.F(proxy, ParentObjectRunSpace2)!;
                        var firstValue = GetHierarchicalDisplayName().GetItemList()!.First()!.GetOrderingRank();
                        return GetHierarchicalDisplayName().GetItemList()!.Ranking() is QueueRanking.SmallestValueFirst ? entityValue < firstValue : entityValue > firstValue;
                    }
                // Other rankings fall through to the final return and admit the entity.
                default: break;
            }
        }
        else
        {
            return ReferenceEquals(entity, GetHierarchicalDisplayName().GetItemList()!.First()!.E()!.GetEntity());
        }
        return true;
    }

    public void CheckTransferDeadlock(TokenRunSpace token, TravelingEntity entity, LinkRuntime link)
    {
        // Only raises a runtime warning, when the entity's bj() link and the given link are both
        // bidirectional and bj() can accept from the given link; the transfer itself is not
        // stopped.
        if (entity.bj() is not null && entity.bj()!.ConnectionType() is LinkType.Bidirectional && link.ConnectionType() is LinkType.Bidirectional && entity.bj()!.CanAcceptFrom(link))
        {
            token.runtimeWarningHandler(token.ParentObjectRunSpace2!, new RuntimeWarning("TransferStep_PotentialTransferDeadlockDetectedAtNode"), token, ResourceStrings.TransferDeadlockAtNodeHeading(), string.Format(ResourceStrings.TransferDeadlockAtNodeBody(), HierarchicalName), null);
        }
    }

    public void IsRoot()
    {
        // Drains the entry queue from its head. Each successful TryAcceptQueued removes the head,
        // and the first refusal ends the loop, so no later entity overtakes a blocked one.
        while (GetHierarchicalDisplayName().NumberInQueue > 0)
        {
            var item = GetHierarchicalDisplayName().GetItemList()!.First()!;
            if (!TryAcceptQueued(item))
            {
                break;
            }
        }
    }

    private void ScheduleCapacityRecheck()
    {
        // An item that is already linked is still pending, so it is not scheduled again; any
        // number of exits before it fires yield a single drain.
        if (!_capacityRecheck.IsLinked())
        {
            GetTimeSource()!.D(_capacityRecheck);
        }
    }

    /// <summary>
    /// The deferred drain runs when the scheduled item fires rather than inside RecordExit.
    /// </summary>
    private void OnCapacityRecheck(ScheduledItem item) => IsRoot();


    /// <summary>
    /// Release callback registered with the entry queue in Initialize. It removes the item from the
    /// queue, detaches the traveler's token from the entity's two contexts and disposes it, resets
    /// the entity's location state, notifies the entity's current station if there is one, and
    /// clears the traveler.
    /// </summary>
    private static void ReleaseQueuedTraveler(IRunSpaceContext context, QueueItem<EntryTraveler> item)
    {
        var traveler = item.E()!;
        item.RemoveFromParentQueueState(false);
        traveler.GetEntity()!.GetRunSpaceContext()!.a((IRunSpaceContext) traveler.GetToken()!);
        traveler.GetEntity()!.GetHierarchicalDisplayName()!.a((IRunSpaceContext) traveler.GetToken()!);
        traveler.GetToken()!.GetProcessFlow()!.DisposeToken(traveler.GetToken()!);
        traveler.GetEntity()!.SetLocationState(EntityLocationTransitionState.None);
        if (traveler.GetEntity()!.CurrentStation() is not null)
        {
            traveler.GetEntity()!.CurrentStation()!.C(traveler.GetEntity()!);
        }
        traveler.Clear();
    }

    internal void ComputeReverseDistance(TravelingEntity entity)
    {
        // Records an entry. An entity admitted regardless of capacity is also tallied as
        // uncounted, so it does not use up capacity.
        _occupantCount += 1;
        if (entity.IsAdmittedRegardlessOfCapacity()) { _uncountedOccupantCount += 1; }
        _occupancyChanged?.Invoke(this, new NodeOccupancyChangedEventArgs(entity, Dorvetec.Nodes.NodeOccupancyChangeType.EnteredNode));
    }

    internal void RecordExit(TravelingEntity entity, bool wasUncounted)
    {
        _occupantCount -= 1;
        // wasUncounted must match the flag recorded at entry, or the uncounted tally drifts from
        // the occupant count.
        if (wasUncounted) { _uncountedOccupantCount -= 1; }
        // Only a finite capacity can leave entities waiting, so a drain is scheduled only then.
        if (GetNameWithDisplay()!.GetDoubleValue() < double.PositiveInfinity) { ScheduleCapacityRecheck(); }
        _occupancyChanged?.Invoke(this, new NodeOccupancyChangedEventArgs(entity, Dorvetec.Nodes.NodeOccupancyChangeType.ExitedNode));

    }

    public event EventHandler<NodeOccupancyChangedEventArgs>? Occupy
    {
        add
        {
            // Lock-free subscription: the combined delegate is swapped in with CompareExchange,
            // and the loop retries if another thread changed the field in between.
            EventHandler<NodeOccupancyChangedEventArgs>? eventHandler=_occupancyChanged;
            EventHandler<NodeOccupancyChangedEventArgs>? eventHandler2;
            do
            {
                eventHandler2=eventHandler;
                EventHandler<NodeOccupancyChangedEventArgs>? value2=(EventHandler<NodeOccupancyChangedEventArgs>?)Delegate.Combine(eventHandler2, value);
                eventHandler=Interlocked.CompareExchange<EventHandler<NodeOccupancyChangedEventArgs>>(ref _occupancyChanged, value2, eventHandler2);
            }
            while (eventHandler!=eventHandler2);
        }
        remove
        {
            EventHandler<NodeOccupancyChangedEventArgs>? eventHandler=_occupancyChanged;
            EventHandler<NodeOccupancyChangedEventArgs>? eventHandler2;
            do
            {
                eventHandler2=eventHandler;
                EventHandler<NodeOccupancyChangedEventArgs>? value2=(EventHandler<NodeOccupancyChangedEventArgs>?)Delegate.Remove(eventHandler2, value);
                eventHandler=Interlocked.CompareExchange<EventHandler<NodeOccupancyChangedEventArgs>>(ref _occupancyChanged, value2, eventHandler2);
            }
            while (eventHandler!=eventHandler2);
        }
    }

    public int GetRunSpaceOwner() => _occupantCount;

    public int aV() => GetRunSpaceOwner();

    public int GetStartingCost() => _uncountedOccupantCount;

    /// <summary>
    /// Parking processes fire only for the node's own station at element slot 1.
    /// </summary>
    internal override void NotifyEntityEnteredStation(TravelingEntity entity, Station2? station) { if (ReferenceEquals(station, IsReportable())) { FireOnEnteredParking(entity); } }

    internal override void NotifyEntityExitedStation(TravelingEntity entity, Station2? station) { if (ReferenceEquals(station, IsReportable())) { FireOnExitedParking(entity); } }

    private void OnCapacityChanged(StateRunSpace state)
    {

        // A negative capacity is reported as a warning and replaced by zero before it is compared
        // with the last capacity.
        if (GetNameWithDisplay()!.GetDoubleValue() < 0)
        {
            runtimeWarningHandler(ParentObjectRunSpace2!, new RuntimeWarning("Node_InvalidTravelerCapacityAssignment"), null, string.Format(ResourceStrings.NegativeStateValueAssignedHeading(), GetNameWithDisplay()!.GetHierarchicalName(), GetNameWithDisplay()!.GetDoubleValue()), ResourceStrings.NegativeStateValueAssignedBody(), null);
            GetNameWithDisplay()!.UpdateDoubleValue(0);
        }

        // Only a rise, such as 2 to 5, drains the queue at once; a fall leaves current occupants
        // in place and only blocks new ones.
        var increased = GetNameWithDisplay()!.GetDoubleValue() > _lastCapacity;
        _lastCapacity = GetNameWithDisplay()!.GetDoubleValue();
        if (increased) { IsRoot(); }
    }


    public NodeOutboundTravelMode GetOutboundTravelMode(TravelingEntity entity)
    {
        // Evaluates the definition's travel-mode expression for this entity through a pooled proxy
        // disposed at the end of the method; the next two methods work the same way for the flow
        // strategy and the split rule.
        using var proxy = ((ElementRunSpace) this).GetRunSpaceContext()!.GetRunSpacePool()!.A(entity, this, ParentObjectRunSpace2, null);
        return (NodeOutboundTravelMode) _definition.GetInboundTime()!.A(proxy, ParentObjectRunSpace2)!;
    }

    public NodeOutputFlowStrategy GetOutputFlowStrategy(TravelingEntity entity)
    {
        using var proxy = ((ElementRunSpace) this).GetRunSpaceContext()!.GetRunSpacePool()!.A(entity, this, ParentObjectRunSpace2, null);
        return (NodeOutputFlowStrategy) _definition.GetReverseDistanceSource()!.A(proxy, ParentObjectRunSpace2)!;
    }

    public NodeSplitAllocationRule GetSplitAllocationRule(TravelingEntity entity)
    {
        using var proxy = ((ElementRunSpace) this).GetRunSpaceContext()!.GetRunSpacePool()!.A(entity, this, ParentObjectRunSpace2, null);
        return (NodeSplitAllocationRule) _definition.GetFacilityObject()!.A(proxy, ParentObjectRunSpace2)!;
    }

    public int ReleaseChildrenOnRun() => _routingInCount;

    public int aW() => ReleaseChildrenOnRun();

    private void SetRoutingInCount(int count) => _routingInCount = count;

    public int ResetStateFlags() => _routingInToEnterCount;

    public int aw() => ResetStateFlags();

    private void SetRoutingInToEnterCount(int count) => _routingInToEnterCount = count;

    /// <summary>
    /// Counts entities routed into the input logic. The "to enter" count only includes entities
    /// whose IsRoutingInToEnter() flag is set, and exits must mirror this exactly.
    /// </summary>
    internal void OnInputEntered(TravelingEntity entity)
    {
        var count = ReleaseChildrenOnRun();
        SetRoutingInCount(count + 1);
        // The flag is true only when input logic is ready and the entity may enter the logic's
        // parent element; it is recomputed on every entry.
        entity.SetRoutingInToEnter(NeedsDefaultCostCenter() && entity.CanEnterObject(IsTracked()!.GetParentElement()));

        if (entity.IsRoutingInToEnter()) { count = ResetStateFlags(); SetRoutingInToEnterCount(count + 1); }

        // Input logic refreshes its state after the counts change and before listeners hear the
        // event.
        IsTracked()?.RefreshState();

        _routingInChanged?.Invoke(this, new NodeTransitEventArgs(this, entity, true));
    }

    internal void OnInputExited(TravelingEntity entity)
    {
        var count = ReleaseChildrenOnRun();
        SetRoutingInCount(count - 1);

        // The flag is cleared after the decrement, so a second exit for the same entity cannot
        // lower the count again.
        if (entity.IsRoutingInToEnter()) { count = ResetStateFlags(); SetRoutingInToEnterCount(count - 1); entity.SetRoutingInToEnter(false); }

        IsTracked()?.RefreshState();

        _routingInChanged?.Invoke(this, new NodeTransitEventArgs(this, entity, false));
    }

    internal double MeasureLevel(TravelingEntity entity)
    {
        using (var proxy = ((ElementRunSpace) this).GetRunSpaceContext()!.GetRunSpacePool()!.A(entity, this, ParentObjectRunSpace2, null))
        {
            // The service-time expression is evaluated against the proxy's parent run space.
            var time = (double) _definition.GetServiceTime()!.A(proxy, proxy.ParentRunSpace, true)!;
            // A negative time is reported with its value converted to time units and its
            // expression text, but it is still returned to the caller.
            if (time < 0) { ErrorReporter.Report((IRunSpaceContext) this, string.Format(ResourceStrings.ln(), ((ElementRunSpace) this).GetRunSpaceContext()!.ConvertUnits(time, UnitType.Time).ToString(), ((ElementRunSpace) this).GetRunSpaceContext()!.GetUnitLabel(UnitType.Time) + " ", _definition.GetServiceTime()!.bD())); }
            return time;
        }
    }

    public event EventHandler<NodeTransitEventArgs>? OnNodeProcessCompleted
    {
        add
        {
            // Uses the same compare-and-swap retry as the Occupy event, here on the transit
            // handler field.
            EventHandler<NodeTransitEventArgs>? eventHandler=_routingInChanged;
            EventHandler<NodeTransitEventArgs>? eventHandler2;
            do
            {
                eventHandler2=eventHandler;
                EventHandler<NodeTransitEventArgs>? value2=(EventHandler<NodeTransitEventArgs>?)Delegate.Combine(eventHandler2, value);
                eventHandler=Interlocked.CompareExchange<EventHandler<NodeTransitEventArgs>>(ref _routingInChanged, value2, eventHandler2);
            }
            while (eventHandler!=eventHandler2);
        }
        remove
        {
            EventHandler<NodeTransitEventArgs>? eventHandler=_routingInChanged;
            EventHandler<NodeTransitEventArgs>? eventHandler2;
            do
            {
                eventHandler2=eventHandler;
                EventHandler<NodeTransitEventArgs>? value2=(EventHandler<NodeTransitEventArgs>?)Delegate.Remove(eventHandler2, value);
                eventHandler=Interlocked.CompareExchange<EventHandler<NodeTransitEventArgs>>(ref _routingInChanged, value2, eventHandler2);
            }
            while (eventHandler!=eventHandler2);
        }
    }

    /// <summary>
    /// Adds a handler that hears when a traveler is routed into the node's input logic or leaves it
    /// (the node transit events a node counter keeps its counts by).
    /// </summary>
    public void AddSeizedHandler(EventHandler<NodeTransitEventArgs> handler) => OnNodeProcessCompleted += handler;

    /// <summary>
    /// Removes a handler added through AddSeizedHandler.
    /// </summary>
    public void RemoveSeizedHandler(EventHandler<NodeTransitEventArgs> handler) => OnNodeProcessCompleted -= handler;

    public NodeInput? IsTracked() => _nodeInput;

    public NodeInput? aX() => IsTracked();

    private void SetNodeInput(NodeInput input) => _nodeInput = input;

    /// <summary>
    /// True when input logic exists and is ready. CrossNode then sends entities without a
    /// destination into the associated object, and RefreshNearestNodes counts the node as an input
    /// node.
    /// </summary>
    public bool NeedsDefaultCostCenter() => IsTracked() is not null && IsTracked()!.IsReady();

    public bool ax() => NeedsDefaultCostCenter();

    /// <summary>
    /// True when input logic exists and is connected; RefreshNearestNodes counts such a node as an
    /// output node only when it is not also ready.
    /// </summary>
    public bool IsParentCostCenterStale() => IsTracked() is not null && IsTracked()!.IsConnected();

    public bool aY() => IsParentCostCenterStale();

    protected override void CacheInterfaceProcessRunSpaces()
    {
        base.CacheInterfaceProcessRunSpaces();

        var model = Definition!.definition as FacilityModel;
        // Each interface process in the facility model is resolved to this node's run space; a
        // missing process, or a run space that is not a ProcessFlow, leaves the field null.
        _onEnteredProcess = ((Element?) model!.GetInterfaceProcess(NodeInterfaceProcess.OnEntered))?.GetRunSpace(this) as ProcessFlow;
        _onExitedProcess = ((Element?) model.GetInterfaceProcess(NodeInterfaceProcess.OnExited))?.GetRunSpace(this) as ProcessFlow;
        _onEnteredToAssociatedProcess = ((Element?) model.GetInterfaceProcess(NodeInterfaceProcess.OnEnteredToAssociatedObject))?.GetRunSpace(this) as ProcessFlow;
        _onEnteredFromAssociatedProcess = ((Element?) model.GetInterfaceProcess(NodeInterfaceProcess.OnEnteredFromAssociatedObject))?.GetRunSpace(this) as ProcessFlow;
        _onEnteredParkingProcess = ((Element?) model.GetInterfaceProcess(NodeInterfaceProcess.OnEnteredParking))?.GetRunSpace(this) as ProcessFlow;
        _onExitedParkingProcess = ((Element?) model.GetInterfaceProcess(NodeInterfaceProcess.OnExitedParking))?.GetRunSpace(this) as ProcessFlow;
    }

    internal void FireOnEntered(TravelingEntity entity)
    {
        // Runs only when the process exists and has routable exits; the entity is the only
        // argument passed.
        if (_onEnteredProcess is not null && _onEnteredProcess.HasRoutableExits)
        {
            _onEnteredProcess.ExecuteProcess(entity, null, null, (LotAllocation?) null, null, default, false, false);
        }
    }

    internal void FireOnExited(TravelingEntity entity)
    {
        if (_onExitedProcess is not null && _onExitedProcess.HasRoutableExits)
        {
            _onExitedProcess.ExecuteProcess(entity, null, null, (LotAllocation?) null, null, default, false, false);
        }
    }

    /// <summary>
    /// Reports whether the process exists at all, whether or not it has routable exits.
    /// </summary>
    internal bool IsSizeBindingPending() => _onEnteredToAssociatedProcess is not null;

    internal void FireOnEnteredToAssociated(TravelingEntity entity)
    {
        if (_onEnteredToAssociatedProcess is not null && _onEnteredToAssociatedProcess.HasRoutableExits)
        {
            _onEnteredToAssociatedProcess.ExecuteProcess(entity, null, null, (LotAllocation?) null, null, default, false, false);
        }
    }

    internal bool ExecuteOnRunInitialized() => _onEnteredFromAssociatedProcess is not null;

    internal void FireOnEnteredFromAssociated(TravelingEntity entity)
    {
        if (_onEnteredFromAssociatedProcess is not null && _onEnteredFromAssociatedProcess.HasRoutableExits)
        {
            _onEnteredFromAssociatedProcess.ExecuteProcess(entity, null, null, (LotAllocation?) null, null, default, false, false);
        }
    }

    internal void FireOnEnteredParking(TravelingEntity entity)
    {
        if (_onEnteredParkingProcess is not null && _onEnteredParkingProcess.HasRoutableExits)
        {
            _onEnteredParkingProcess.ExecuteProcess(entity, null, null, (LotAllocation?) null, null, default, false, false);
        }
    }

    internal void FireOnExitedParking(TravelingEntity entity)
    {
        if (_onExitedParkingProcess is not null && _onExitedParkingProcess.HasRoutableExits)
        {
            _onExitedParkingProcess.ExecuteProcess(entity, null, null, (LotAllocation?) null, null, default, false, false);
        }
    }

    public override void SetLocation(Location2 location, ObjectRunSpace.LocationAssignmentMode mode)
    {
        // When links are attached, only Runtime-mode assignments pass; every other mode throws
        // NotSupportedException before the base sets the location.
        if (_definition.CountLinks() > 0 && mode != ObjectRunSpace.LocationAssignmentMode.Runtime) { throw new NotSupportedException("Nodes with links attached cannot change position at runtime."); }
        base.SetLocation(location, mode);
    }

    public TransferNode? ExecuteOnCreated()
    {
        // The cache is rebuilt when the facility's depth level has risen past the level recorded
        // at the last refresh; the two methods below use the same check.
        if (_nearestNodesDepth < CurrentFacilityRunSpace.GetDepthLevel()) { RefreshNearestNodes(); }
        return _nearestNode;
    }

    public TransferNode? az() => ExecuteOnCreated();

    public TransferNode? ExecuteOnDestroying()
    {
        if (_nearestNodesDepth < CurrentFacilityRunSpace.GetDepthLevel()) { RefreshNearestNodes(); }
        return _nearestInputNode;
    }

    public TransferNode? BA() => ExecuteOnDestroying();

    public TransferNode? ExecuteOnWarmUpEnding()
    {
        if (_nearestNodesDepth < CurrentFacilityRunSpace.GetDepthLevel()) { RefreshNearestNodes(); }
        return _nearestOutputNode;
    }

    public TransferNode? Ba() => ExecuteOnWarmUpEnding();

    private void RefreshNearestNodes()
    {
        _nearestNode = null;
        _nearestInputNode = null;
        _nearestOutputNode = null;

        var nearestDistance = double.NaN;
        var nearestInputDistance = double.NaN;
        var nearestOutputDistance = double.NaN;

        foreach (TransferNode node in CurrentFacilityRunSpace.NodeRunSpaces!)
        {
            if (!ReferenceEquals(node, this))
            {
                // Nodes whose input logic shares this node's parent element are skipped; a node
                // with no input logic on either side is always considered.
                if (IsTracked() is null || node.IsTracked() is null || !ReferenceEquals(node.IsTracked()!.GetParentElement(), IsTracked()!.GetParentElement()))
                {
                    var offset = Location - node.Location;
                    // Squared distance keeps the same order as distance without a square root; for
                    // example, offsets of 1, 2 and 2 give 9.
                    var distanceSquared = offset.bGL * offset.bGL + offset.bGl * offset.bGl + offset.bGM * offset.bGM;
                    // The null check seeds each minimum from the first candidate, since
                    // comparisons with the NaN start are false; strict less-than keeps the earlier
                    // node on ties.
                    if (_nearestNode is null || distanceSquared < nearestDistance)
                    {
                        _nearestNode = node;
                        nearestDistance = distanceSquared;
                    }
                    // A node with ready input counts as an input node and one that is connected
                    // but not ready counts as an output node; any other node counts only toward
                    // the overall nearest.
                    if (node.NeedsDefaultCostCenter())
                    {
                        if (_nearestInputNode is null || distanceSquared < nearestInputDistance)
                        {
                            _nearestInputNode = node;
                            nearestInputDistance = distanceSquared;
                        }
                    }
                    else if (node.IsParentCostCenterStale())
                    {
                        if (_nearestOutputNode is null || distanceSquared < nearestOutputDistance)
                        {
                            _nearestOutputNode = node;
                            nearestOutputDistance = distanceSquared;
                        }
                    }
                }
            }
        }
        // Recording the depth keeps the cache current until the level rises again.
        _nearestNodesDepth = CurrentFacilityRunSpace.GetDepthLevel();
    }

    protected override IElementData CreateElementData() => new TransferNodeData(this);

    /// <summary>
    /// Returns the runtime data made by CreateElementData as INodeRuntimeData, or null if the
    /// element data is of another type.
    /// </summary>
    public INodeRuntimeData? EvaluateSizeIndex() => ((ElementRunSpace) this).GetElementData() as INodeRuntimeData;

    public override void Initialize(bool initializeState, bool initializeStatistics)
    {
        base.Initialize(initializeState, initializeStatistics);
        if (initializeState)
        {
            // The node input is built only when both definition fields are set, with its logic run
            // space resolved in the parent object.
            if (_definition.HIw is not null && _definition.HIX is not null)
            {
                SetNodeInput(new NodeInput(this, ((Element) _definition.HIX).GetRunSpace(ParentObjectRunSpace2) as BreakpointRunSpace));
            }
            GetRunSpaceContext()!.SetRanking(QueueRanking.FirstInFirstOut, null);
            // Entry-queue ordering takes its ranking and ordering expression from the definition,
            // with ReleaseQueuedTraveler as the release callback.
            GetHierarchicalDisplayName()!.SetRanking((QueueRanking) _definition.GetOutputConstraintSource()!.A(this, ParentObjectRunSpace2)!, _definition.GetOutputDistanceSource(), (context, item) => ReleaseQueuedTraveler(context, item));
            _occupantCount = 0;
            _uncountedOccupantCount = 0;
            SetRoutingInCount(0);
            SetRoutingInToEnterCount(0);
            // Initial capacity is floored, so 2.7 gives 2. _lastCapacity is set first, so a change
            // notification from setting the cell would see no rise.
            var capacity = Math.Floor((double) _definition.GetInputDistanceSource()!.F(this, ParentObjectRunSpace2)!);
            _lastCapacity = capacity;
            GetNameWithDisplay()!.SetDoubleValue(capacity);
        }

        if (initializeStatistics)
        {
            GetRunSpaceContext()!.EnableStatistics();
            GetHierarchicalDisplayName()!.EnableStatistics();
        }
    }

    public override void Clear(ResultKind kind)
    {
        if (kind != ResultKind.Member3 || kind != 0)
        {
            ((ElementRunSpace) this).GetRunSpaceContext()!.GetRunClock()!.F(_capacityRecheck);
            IsTracked()?.StopListening();
        }
        base.Clear(kind);
    }

}
