/*
 * Holds the run-time state of one network link: how many travellers are on it, how many are
 * admitted but not yet on it, who waits in its entry queue, which way traffic flows, and how
 * movement along it is scheduled. A traveller trying to enter passes through CanTransferIn and
 * CanAccept, then BeginTransfer and CompleteTransfer, and either joins the entry queue or goes
 * straight to ArriveAtLink; TryAdmitNextEntity later pulls waiting travellers from that queue.
 * Movement on the link is driven by the MovementItems queue of edge items and a CrossTimeTracker,
 * whose crossings run ProcessMovementEvent, ReachEndOfLink, AdvanceHead and, on leaving,
 * FinishLinkExit. PendingEntity marks the one traveller whose entry is in progress and blocks
 * other admissions until it is cleared. Capacity, traffic rule and speed changes arrive through
 * state subscriptions made in the constructor, and Initialize must run first to set capacity,
 * rules, cells and statistics baselines.
 */
namespace App.Containers;

using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Memory;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Support;
using App.Tables;
using App.Tokens;
using AddInRegistry;
using AutoCompleteProviders;
using Engine;
using Parsing;
using Resources;
using PerformanceMonitor = global::Resources.PerformanceMonitor;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using System;
using System.Collections.Generic;
using System.Drawing;
using ValueProviders;
using LinkElement = App.Links.LinkElement;


#pragma warning disable CA2208
#pragma warning disable CA1019
#pragma warning disable CA1065
#pragma warning disable IDE1006
#pragma warning disable RCS1036
#pragma warning disable RCS1138
#pragma warning disable RCS1163
#pragma warning disable RCS1213
#pragma warning disable SX1309

/// <summary>
/// Represents the runtime state of a link during a simulation run.
/// One instance of this class is created for each link instance that is created during the execution of a simulation run.
/// </summary>
internal class LinkRuntime : BreakpointRunSpace
{
    /// <summary>
    /// Cast of Definition; read for segment geometry, end nodes and every property expression this
    /// runtime evaluates.
    /// </summary>
    private readonly NetworkLink link;
    private readonly LinkElement linkElement;
    /// <summary>
    /// Cached result of ComputeAvailableCapacity. SetAvailableCapacity writes it and raises
    /// availableCapacityChanged only when the value actually changes, so every path that alters
    /// capacity, tracked count or pending count must call it again.
    /// </summary>
    private int availableCapacity;
    /// <summary>
    /// Multicast handler list, changed only by the compare-exchange loops in
    /// AddAvailableCapacityChanged and RemoveAvailableCapacityChanged.
    /// </summary>
    private Action<LinkRuntime> availableCapacityChanged;
    /// <summary>
    /// Counter raised by GetRuntimeData and lowered by DecrementOccupancy; its time-weighted mean
    /// comes from flowArea.
    /// </summary>
    private int numberInFlow;
    private int totalEntered;
    private int totalExited;
    private int minimumNumberInFlow;
    private int maximumNumberInFlow;
    /// <summary>
    /// Integral of numberInFlow over the d() readings up to lastFlowChangeTime; GetFlowArea adds
    /// the open interval since that point.
    /// </summary>
    private double flowArea;
    private double lastFlowChangeTime;
    /// <summary>
    /// Start of the averaging window used by UpdateLogResourceUsage; set once per first replication
    /// in Initialize.
    /// </summary>
    private double statisticsStartTime;
    /// <summary>
    /// This and the next three fields hold the levels of the four accumulated values taken in
    /// Initialize; the reported totals subtract them so only growth since then counts.
    /// </summary>
    private double areaBaseline;
    private double dimensionBaseline;
    private double weightedAreaBaseline;
    private double weightedDimensionBaseline;
    /// <summary>
    /// Admission slots handed out by AdmitTraveler and given back by ComputeForwardDistance,
    /// FlipDirection or ReleaseTraveler; counted against capacity in ComputeAvailableCapacity and
    /// in the traffic check of CanAccept.
    /// </summary>
    private int pendingCount;
    private TrafficDirection trafficDirection;
    private Action<LinkRuntime> trafficDirectionChanged;
    /// <summary>
    /// Becomes true when a traveller with IsFlowPiece() enters and is cleared only in Initialize;
    /// while set, most statistics are reported with the Member0 flag.
    /// </summary>
    private bool transferBlocked;
    /// <summary>
    /// Bit set behind IsBlocked and IsReserved; the Blocked bit doubles as the visited mark in
    /// CanAcceptFrom.
    /// </summary>
    private LinkFlags flags;
    private TrafficDirectionRule directionRule;
    /// <summary>
    /// The traveller whose entry is in progress. While non-null, CanAccept refuses every other
    /// traveller and TryAdmitNextEntity admits nobody.
    /// </summary>
    private TravelingEntity pendingEntity;
    /// <summary>
    /// Constant delay read once in the constructor; null when the property gave NaN or infinity, in
    /// which case GetTravelDelay evaluates the expression on each call.
    /// </summary>
    private readonly double? fixedTravelDelay;
    /// <summary>
    /// Capacity seen by the previous OnCapacityChanged call, so an admission pass runs only when
    /// capacity rises.
    /// </summary>
    private double lastCapacity;
    private LinkedQueue<EdgeNode> movementItems;
    /// <summary>
    /// Starting point for AdvanceHead's scan; null means the scan starts from the first movement
    /// item. It is moved back whenever the item it names is removed.
    /// </summary>
    internal QueueItem<EdgeNode> headItem;
    private CrossTimeTracker movementScheduler;
    /// <summary>
    /// Cached delegate for GetMovementPriority, passed to every MovementScheduler().Start call so
    /// no new delegate is made per schedule.
    /// </summary>
    private readonly Func<object, int> movementPriority;
    private readonly BreakpointHandler movementHandler;
    /// <summary>
    /// Travellers whose end-of-link handling waits for a leader; created on first use, and
    /// ReachEndOfLink ignores members until CompleteEndOfLink removes them.
    /// </summary>
    private HashSet<TravelingEntity> deferredEntities;
    /// <summary>
    /// Nesting count: only the 0→1 and 1→0 transitions in SuspendMovement and ResumeMovement change
    /// the rate.
    /// </summary>
    private int movementSuspensions;
    /// <summary>
    /// Cell layout from InitializeCells; both cell fields stay zero when the link does not align to
    /// cell locations.
    /// </summary>
    private double cellLength;
    private int cellCount;
    private CrossTimeTracker cellTracker;
    /// <summary>
    /// Makes ApplyAutoAlign act only on its first call per instance.
    /// </summary>
    private bool cellsAligned;
    /// <summary>
    /// Nesting count for BeginMovementHold and EndMovementHold; CanMove is false while it is above
    /// zero.
    /// </summary>
    private int movementHoldCount;
    /// <summary>
    /// Created inactive in the constructor and scheduled on the first hold; when it fires,
    /// OnMovementHoldEvent sets the rate to zero.
    /// </summary>
    private readonly ScheduledItem movementHoldEvent;
    /// <summary>
    /// This and the next six fields are filled by CacheInterfaceProcessRunSpaces and stay null when
    /// no matching process exists; each Fire method checks for that.
    /// </summary>
    private ProcessFlow onEnteredProcess;
    private ProcessFlow onExitedProcess;
    private ProcessFlow onReachedEndProcess;
    private ProcessFlow onCollidedProcess;
    private ProcessFlow onCollisionClearedProcess;
    private ProcessFlow onTrailingEdgeEnteredProcess;
    private ProcessFlow onTurnedAroundProcess;
    /// <summary>
    /// Networks told about direction, queue and rule changes; AddListener keeps it free of nulls
    /// and duplicates.
    /// </summary>
    private readonly List<NetworkRunSpace> listeners = new List<NetworkRunSpace>();
    /// <summary>
    /// OnMovementRateChanged opens a scope with b() while it pushes the new rate to travellers, and
    /// UpdateMovementRate reads A() before deciding to set a rate.
    /// </summary>
    private readonly UpdateLock updateLock = new UpdateLock(null);
    /// <summary>
    /// Positive infinity means no limit; Math.Min in UpdateMovementRate then leaves the desired
    /// speed unchanged.
    /// </summary>
    private double movementLimit = double.PositiveInfinity;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "HAA0605", MessageId = "Allocation of a closure and delegate instance in a repeatedly called method.", Justification = "Closures and delegates are cached.")]
    public LinkRuntime(ObjectRunSpace parentRunSpace, SimulationRun run, NetworkLink networkLink) : base(parentRunSpace, run, networkLink)
    {
        // linkElement below is read from this cast, so Definition has to be a NetworkLink here.
        link = this.Definition as NetworkLink;
        linkElement = link.definition as LinkElement;

        // Tracker that watches GetHierarchicalNameWithDisplay for the zero crossing that
        // ScheduleMovement sets up.
        this.SetMovementScheduler(new CrossTimeTracker(this.GetHierarchicalNameWithDisplay()));

        // The hold event is built once and kept inactive; BeginMovementHold and EndMovementHold
        // only schedule and unschedule this same item.
        movementHoldEvent = ((ElementRunSpace)this).GetRunSpaceContext().GetModelRecord().A();
        movementHoldEvent.IsActive(false);
        movementHoldEvent.Handler(new BreakpointHandler(this.OnMovementHoldEvent));

        // Queue of edge items for travellers moving on the link; Initialize later sets its ranking
        // to FirstInFirstOut.
        this.SetMovementItems(new LinkedQueue<EdgeNode>(((ElementRunSpace)this).GetRunSpaceContext().TransferSet));

        // cache some common delegates/closures
        movementPriority = this.GetMovementPriority;
        movementHandler = this.ProcessMovementEvent;
        // ./cache some common delegates/closures

        this.DesiredSpeed.SubscribeStateChange(new ContextAction(this.OnDesiredSpeedChanged), default(StateRunSpace.ArrayIndex?));
        this.GetHierarchicalDisplayName().A(new ContextAction(this.OnMovementRateChanged), default(StateRunSpace.ArrayIndex?));
        this.IsRoot().SubscribeStateChange(new ContextAction(this.OnTrafficRuleChanged), default(StateRunSpace.ArrayIndex?));
        this.GetElementData().SubscribeStateChange(new ContextAction(this.OnCapacityChanged), default(StateRunSpace.ArrayIndex?));

        // Read once; a property that yields a usable constant spares GetTravelDelay a pooled
        // expression evaluation on each call.
        fixedTravelDelay = GetFixedTravelDelay(link);
    }

    /// <summary>
    /// Each accessor below casts one fixed slot of StateRunSpaces; if a slot holds another type the
    /// cast throws InvalidCastException.
    /// </summary>
    new public IntegerCell IsReportable() => (IntegerCell)StateRunSpaces[5];

    public DoubleState DesiredSpeed => (DoubleState)StateRunSpaces[6];

    new public AccumulatedValue GetHierarchicalDisplayName() => (AccumulatedValue)StateRunSpaces[7];

    new public QueueState<LinkTraversal> GetNameWithDisplay() => (QueueState<LinkTraversal>)StateRunSpaces[8];

    new public StateElement GetHierarchicalNameWithDisplay() => (StateElement)StateRunSpaces[9];

    new public IntegerCell IsRoot() => (IntegerCell)StateRunSpaces[10];

    new public IntegerCell GetElementData() => (IntegerCell)StateRunSpaces[11];

    new public AccumulatedValue GetRunSpaceOwner() => (AccumulatedValue)StateRunSpaces[12];

    new public AccumulatedValue GetStartingCost() => (AccumulatedValue)StateRunSpaces[13];

    new public AccumulatedValue ReleaseChildrenOnRun() => (AccumulatedValue)StateRunSpaces[14];

    new public AccumulatedValue ResetStateFlags() => (AccumulatedValue)StateRunSpaces[15];

    new public VolumeWeightRunSpace IsTracked() => (VolumeWeightRunSpace)StateRunSpaces[16];

    new public DoubleState NeedsDefaultCostCenter() => (DoubleState)StateRunSpaces[17];

    new public DoubleState IsParentCostCenterStale() => (DoubleState)StateRunSpaces[18];

    /// <summary>
    /// Returns the live list, not a copy, so the add and remove methods below and the notification
    /// loops all work on the same instance.
    /// </summary>
    new internal List<NetworkRunSpace> IsSizeBindingPending() => listeners;

    /// <summary>
    /// Null is ignored and a network already present is not added again, so each listener receives
    /// a notification once.
    /// </summary>
    internal void AddListener(NetworkRunSpace network)
    {
        if (network != null)
        {
            List<NetworkRunSpace> networks = IsSizeBindingPending();
            if (networks.Contains(network) == false)
                networks.Add(network);
        }
    }

    /// <summary>
    /// Removes one listener if present; null or an unknown network is ignored.
    /// </summary>
    internal void RemoveListener(NetworkRunSpace network)
    {
        if (network != null)
        {
            List<NetworkRunSpace> networks = IsSizeBindingPending();
            if (networks.Contains(network))
                networks.Remove(network);
        }
    }

    /// <summary>
    /// Travellers currently in the IsTracked queue, i.e. those already on the link.
    /// </summary>
    new public int ExecuteOnRunInitialized() => this.IsTracked().NumberInQueue;

    /// <summary>
    /// Infinite capacity maps to int.MaxValue, which CanAccept treats as unlimited. Otherwise,
    /// capacity 5 with 2 tracked and 1 pending gives 5 - 2 - 1 = 2; lowering capacity to 1 with 2
    /// tracked gives -1, and CanAccept then refuses.
    /// </summary>
    private int ComputeAvailableCapacity() => this.GetElementData().GetDoubleValue() == double.PositiveInfinity
        ? int.MaxValue
        : (int)this.GetElementData().GetDoubleValue() - this.ExecuteOnRunInitialized() - PendingCount();

    #region ILinkRuntime implementation

    new public int ExecuteOnDestroying() => availableCapacity;

    /// <summary>
    /// Equal values return early, so handlers see only real changes.
    /// </summary>
    private void SetAvailableCapacity(int value)
    {
        if (availableCapacity == value)
            return;

        availableCapacity = value;
        availableCapacityChanged?.Invoke(this);
    }

    /// <summary>
    /// Lock-free add: Combine builds the new list from the snapshot, and the loop repeats until
    /// CompareExchange finds the field still holding that snapshot, so a concurrent add or remove
    /// is not lost.
    /// </summary>
    public void AddAvailableCapacityChanged(Action<LinkRuntime> handler)
    {
        System.Action<LinkRuntime> current = availableCapacityChanged;
        System.Action<LinkRuntime> previous;
        do
        {
            previous = current;
            System.Action<LinkRuntime> combined = (System.Action<LinkRuntime>)System.Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref availableCapacityChanged, combined, previous);
        } while ((object)current != (object)previous);
    }

    /// <summary>
    /// Same retry loop as the add, using Delegate.Remove; removing a handler that is not present
    /// leaves the list as it was.
    /// </summary>
    public void RemoveAvailableCapacityChanged(Action<LinkRuntime> handler)
    {
        System.Action<LinkRuntime> current = availableCapacityChanged;
        System.Action<LinkRuntime> previous;
        do
        {
            previous = current;
            System.Action<LinkRuntime> combined = (System.Action<LinkRuntime>)System.Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref availableCapacityChanged, combined, previous);
        } while ((object)current != (object)previous);
    }

    new public int ExecuteOnWarmUpEnding() => numberInFlow;


    private void SetNumberInFlow(int value)
        => numberInFlow = value;

    /// <summary>
    /// Minimum, maximum and average occupancy come straight from the IsTracked queue's statistics.
    /// </summary>
    new public double ExecuteOnRunEnding()
        => this.IsTracked().MinimumNumberWaiting;

    new public double EvaluateSizeIndex()
        => this.IsTracked().MaximumNumberWaiting;

    new public double ResetSizeIndex()
        => this.IsTracked().AverageNumberWaiting;

    /// <summary>
    /// Running count of entries, raised by ComputeForwardDistance and reset in Initialize.
    /// </summary>
    new public int RunInitializationSequence() => totalEntered;

    private void SetTotalEntered(int value)
        => totalEntered = value;

    /// <summary>
    /// Running count of exits, raised by ComputeReverseDistance and reset in Initialize.
    /// </summary>
    new public int RaiseInitialized() => totalExited;

    private void SetTotalExited(int value)
        => totalExited = value;

    /// <summary>
    /// Kept by DecrementOccupancy and GetRuntimeData and reset to the current count in Initialize.
    /// </summary>
    new public int GetIsInitialized() => minimumNumberInFlow;

    new public int GetResourceState() => maximumNumberInFlow;

    /// <summary>
    /// Example: flowArea 40 at a d() reading of 10 with statisticsStartTime 0 gives 4. With zero
    /// elapsed, the division would be by zero, so the current count is returned instead.
    /// </summary>
    new public double UpdateLogResourceUsage()
    {
        // Time-weighted average using area under the number-in-flow curve.

        double now = this.GetTimeSource().d();

        if (now == statisticsStartTime) // no time has elapsed
            return ExecuteOnWarmUpEnding(); // return the current simple average

        return GetFlowArea() / (now - statisticsStartTime);
    }

    /// <summary>
    /// Closes the open interval on the fly: area 12, count 3, last change at 4 and d() now 6 gives
    /// 12 + 3 × 2 = 18. The fields themselves change only when the count changes.
    /// </summary>
    private double GetFlowArea() => flowArea + ExecuteOnWarmUpEnding() * (this.GetTimeSource().d() - lastFlowChangeTime);

    new public double GetSupportsFacilityView() => this.IsTracked().MinimumTimeWaiting;

    new public double GetDepthLevel() => this.IsTracked().MaximumTimeWaiting;

    public double AverageDwellTime() => this.IsTracked().AverageTimeWaiting;

    /// <summary>
    /// Each of these four values is the growth of one accumulated value since the baseline taken in
    /// Initialize.
    /// </summary>
    new public double GetHasSizeExpression() => this.GetRunSpaceOwner().GetLevel() - areaBaseline;

    new public double GetMaximumSize() => this.GetStartingCost().GetLevel() - dimensionBaseline;

    new public double GetMinimumSize() => this.ReleaseChildrenOnRun().GetLevel() - weightedAreaBaseline;

    new public double GetNominalSize() => this.ResetStateFlags().GetLevel() - weightedDimensionBaseline;
    #endregion ILinkRuntime implementation

    public int PendingCount() => pendingCount;

    private void SetPendingCount(int value)
        => pendingCount = value;

    public Dorvetec.DorvetecEnums.TrafficDirection CurrentTrafficDirection() => trafficDirection;

    /// <summary>
    /// Listeners are told before the event handlers run, and repeated writes of the same direction
    /// notify no one.
    /// </summary>
    private void SetTrafficDirection(Dorvetec.DorvetecEnums.TrafficDirection direction)
    {
        if (trafficDirection == direction)
            return;

        trafficDirection = direction;
        NotifyListenersOfDirection();
        trafficDirectionChanged?.Invoke(this);
    }

    /// <summary>
    /// Same lock-free add pattern as AddAvailableCapacityChanged.
    /// </summary>
    public void AddTrafficDirectionChanged(Action<LinkRuntime> handler)
    {
        System.Action<LinkRuntime> current = trafficDirectionChanged;
        System.Action<LinkRuntime> previous;
        do
        {
            previous = current;
            System.Action<LinkRuntime> combined = (System.Action<LinkRuntime>)System.Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref trafficDirectionChanged, combined, previous);
        } while ((object)current != (object)previous);
    }

    /// <summary>
    /// Same lock-free remove pattern as RemoveAvailableCapacityChanged.
    /// </summary>
    public void RemoveTrafficDirectionChanged(Action<LinkRuntime> handler)
    {
        System.Action<LinkRuntime> current = trafficDirectionChanged;
        System.Action<LinkRuntime> previous;
        do
        {
            previous = current;
            System.Action<LinkRuntime> combined = (System.Action<LinkRuntime>)System.Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref trafficDirectionChanged, combined, previous);
        } while ((object)current != (object)previous);
    }

    /// <summary>
    /// Passes this runtime to HandleLinkRemoved on every non-null listener whenever the traffic
    /// direction changes.
    /// </summary>
    private void NotifyListenersOfDirection()
    {
        List<NetworkRunSpace> networks = this.IsSizeBindingPending();
        if (networks == null)
            return;

        foreach (NetworkRunSpace network in networks)
            network?.HandleLinkRemoved(this);
    }

    /// <summary>
    /// Records a traveller entering the link. It counts the entry, inserts the traveller into the
    /// occupancy queue at the current time, and turns a pending admission into occupancy. Direction
    /// follows the end it came from: from the start node it is Forward.
    /// </summary>
    public void ComputeForwardDistance(TravelingEntity t)
    {
        // The entry count is taken through its getter and written back plus one.
        int traffic = RunInitializationSequence();
        this.SetTotalEntered(traffic + 1);

        // The traveller enters the tracked queue with the d() reading, which the queue's time
        // statistics are based on.
        this.IsTracked().InsertItem(((ElementRunSpace)this).GetRunSpaceContext().EntitySet.A(t), this.GetTimeSource().d());

        // A traveller with a TraversalHandler was counted by AdmitTraveler, so its slot moves from
        // pending to tracked here and capacity is not taken twice.
        if (t.TraversalHandler != null)
        {
            traffic = PendingCount();
            this.SetPendingCount(traffic - 1);
        }

        // Recomputed after both the insert and the pending change so the cached value reflects
        // both.
        this.SetAvailableCapacity(this.ComputeAvailableCapacity());

        this.SetTrafficDirection(t.OutgoingNode == StartNode()
            ? TrafficDirection.Forward
            : TrafficDirection.Reverse);

        // Once set, transferBlocked stays set until Initialize and switches most reported
        // statistics to the Member0 flag.
        if (t.IsFlowPiece())
            this.SetTransferBlocked(true);
    }

    /// <summary>
    /// Records a traveller leaving the link: counts the exit, takes it out of the tracked queue and
    /// frees its capacity.
    /// </summary>
    public void ComputeReverseDistance(TravelingEntity t)
    {
        int traffic = RaiseInitialized();
        this.SetTotalExited(traffic + 1);

        this.IsTracked().RemoveQueueItem(t);

        this.SetAvailableCapacity(this.ComputeAvailableCapacity());

        // Direction drops to None only when nobody is on the link and nobody is admitted; until
        // then the last direction keeps blocking opposite traffic in CanAccept.
        if (PendingCount() + this.IsTracked().NumberInQueue == 0)
            this.SetTrafficDirection(TrafficDirection.None);
    }

    /// <summary>
    /// A traveller with a handler only gives back its pending slot. Any other traveller reverses
    /// the current traffic direction; anything that is not Forward becomes Forward.
    /// </summary>
    public void FlipDirection(TravelingEntity t)
    {
        // A traveller with a TraversalHandler returns its pending slot, which can free capacity
        // for the next admission pass.
        if (t.TraversalHandler != null)
        {
            int traffic = PendingCount();
            this.SetPendingCount(traffic - 1);

            this.SetAvailableCapacity(this.ComputeAvailableCapacity());
        }
        else
        {
            this.SetTrafficDirection(CurrentTrafficDirection() == TrafficDirection.Forward
                ? TrafficDirection.Reverse
                : TrafficDirection.Forward);
        }
    }

    /// <summary>
    /// Adds one to numberInFlow. The area is closed with the old count first and lastFlowChangeTime
    /// moved only afterwards; swapping these steps would weight the interval with the new count.
    /// </summary>
    new public void GetRuntimeData()
    {
        flowArea = GetFlowArea();

        int k = ExecuteOnWarmUpEnding();
        this.SetNumberInFlow(k + 1);
        if (maximumNumberInFlow < ExecuteOnWarmUpEnding())
            maximumNumberInFlow = ExecuteOnWarmUpEnding();

        lastFlowChangeTime = this.GetTimeSource().d();
    }

    /// <summary>
    /// Mirror of GetRuntimeData for a decrease, tracking the minimum instead of the maximum.
    /// </summary>
    public void DecrementOccupancy()
    {
        flowArea = GetFlowArea();

        int k = ExecuteOnWarmUpEnding();
        this.SetNumberInFlow(k - 1);
        if (minimumNumberInFlow > ExecuteOnWarmUpEnding())
            minimumNumberInFlow = ExecuteOnWarmUpEnding();

        lastFlowChangeTime = this.GetTimeSource().d();
    }

    /// <summary>
    /// Reserves a slot for a traveller about to enter and sets the direction it will travel. Links
    /// with IsInTransfer set (zero length, as decided in Initialize) skip all pending bookkeeping.
    /// </summary>
    public void AdmitTraveler(Dorvetec.DorvetecEnums.TrafficDirection direction)
    {
        if (IsInTransfer())
            return;

        int traffic = PendingCount();
        this.SetPendingCount(traffic + 1);

        this.SetAvailableCapacity(this.ComputeAvailableCapacity());

        this.SetTrafficDirection(direction);
    }

    /// <summary>
    /// Gives back a slot from AdmitTraveler; as in ComputeReverseDistance, the direction falls to
    /// None once the link is empty and nothing is pending.
    /// </summary>
    public void ReleaseTraveler()
    {
        if (IsInTransfer())
            return;

        int traffic = PendingCount();
        this.SetPendingCount(traffic - 1);

        this.SetAvailableCapacity(this.ComputeAvailableCapacity());
        if (PendingCount() + this.IsTracked().NumberInQueue == 0)
            this.SetTrafficDirection(TrafficDirection.None);
    }

    #region Transfer flags

    public bool IsTransferBlocked() => transferBlocked;

    private void SetTransferBlocked(bool flagSet) => transferBlocked = flagSet;

    /// <summary>
    /// Bits stored in the flags field; Blocked is bit 0 and Reserved is bit 1.
    /// </summary>
    [System.Flags]
    private enum LinkFlags : int
    {
        None = 0,
        Blocked = 1 << 0,
        Reserved = 1 << 1,
    }

    /// <summary>
    /// Clears both bits at once.
    /// </summary>
    protected void ResetStateFlags2() => flags = LinkFlags.None;

    /// <summary>
    /// True only when every bit of flag is set in flags.
    /// </summary>
    private bool HasFlag(LinkFlags flag) => (flags & flag) == flag;

    private void SetFlag(LinkFlags flag, bool yes)
    {
        if (yes)
            flags |= flag;
        else
            flags &= ~flag;
    }

    public bool IsBlocked() => this.HasFlag(LinkFlags.Blocked);

    /// <summary>
    /// Sets or clears the Blocked bit; CanAcceptFrom uses it as the visited mark for its recursive
    /// search.
    /// </summary>
    new public void SetNeedsDefaultCostCenter(bool yes)
        => this.SetFlag(LinkFlags.Blocked, yes);

    public bool IsReserved() => this.HasFlag(LinkFlags.Reserved);

    /// <summary>
    /// Sets or clears the Reserved bit; ResetMovementState sets it whenever the link rate is below
    /// movementLimit.
    /// </summary>
    new public void SetParentCostCenterStale(bool yes)
        => this.SetFlag(LinkFlags.Reserved, yes);

    #endregion Transfer flags


    public Dorvetec.DorvetecEnums.TrafficDirectionRule DirectionRule() => directionRule;

    private void SetDirectionRule(Dorvetec.DorvetecEnums.TrafficDirectionRule direction) => directionRule = direction;

    public TravelingEntity PendingEntity() => pendingEntity;

    private void SetPendingEntity(TravelingEntity t) => pendingEntity = t;

    /// <summary>
    /// With a fixed delay, the expression is not evaluated at all. Otherwise a pooled proxy is
    /// taken for the traveller and disposed by the using block.
    /// </summary>
    public double GetTravelDelay(TravelingEntity t, bool forRelease = true)
    {
        if (fixedTravelDelay is double limit)
            return limit;

        using (ElementRunSpaceProxy inputs = ((ElementRunSpace)this).GetRunSpaceContext().GetRunSpacePool().A(t, this, ParentObjectRunSpace2, null))
        {
            // The value comes from F() on the delay property, evaluated against the proxy and the
            // parent run space.
            double minLimit = (double)link.AutoAlignOptionsProperty().F(inputs, ParentObjectRunSpace2);
            if (double.IsNaN(minLimit))
                ErrorReporter.Report(this, string.Format(ResourceStrings.le(), minLimit, link.AutoAlignOptionsProperty().bD()));

            // An infinite value is reported only when forRelease is false and the run context does
            // not allow infinite link weights.
            if (double.IsInfinity(minLimit) && !forRelease && !((ElementRunSpace)this).GetRunSpaceContext().IsInfinityLinkWeightAllowed())
                ErrorReporter.Report(this, string.Format(ResourceStrings.le(), minLimit, link.AutoAlignOptionsProperty().bD()));

            // Negative results become zero; for example -3 is returned as 0.
            if (minLimit < 0)
                minLimit = 0;

            return minLimit;
        }
    }

    /// <summary>
    /// Reads the property once without evaluating it for any traveller. NaN or infinity gives null,
    /// which makes GetTravelDelay evaluate on each call; -2 becomes 0.
    /// </summary>
    private static double? GetFixedTravelDelay(NetworkLink networkLink)
    {
        double delay = networkLink.AutoAlignOptionsProperty().bK();

        if (double.IsNaN(delay))
            return null;

        if (double.IsInfinity(delay))
            return null;

        if (delay < 0)
            delay = 0;

        return delay;
    }

    #region Inbound queue

    /// <summary>
    /// Admits at most one traveller per call: ArriveAtLink sets PendingEntity, so a further pass
    /// waits until ClearPendingEntity, FinishLinkExit or ProcessMovementEvent clears it and calls
    /// this again.
    /// </summary>
    public void TryAdmitNextEntity()
    {
        // Update the inbound queue status

        if (PendingEntity() == null
            && this.GetNameWithDisplay().NumberInQueue != 0
            && this.IsRoot().GetIntegerValue() != 3
            && this.GetElementData().GetIntegerValue() > 0)
        {
            // Stays null when nobody qualifies; then nothing is admitted and only the reporting
            // flag below is updated.
            QueueItem<LinkTraversal> tooklink = null;
            if (ConnectionType() == Dorvetec.DorvetecEnums.LinkType.Bidirectional)
            {
                // On bidirectional links, the first queued traveller for which IsTurnedAround() holds gets
                // priority. If that traveller cannot be admitted, the scan stops and falls through
                // to the general pass.
                foreach (QueueItem<LinkTraversal> ce in this.GetNameWithDisplay().GetItemList().Enumerate())
                {
                    if (ce.E().GetRunSpace().IsTurnedAround())
                    {
                        if (this.CanAdmit(ce.E()) == false)
                            break;

                        tooklink = ce;
                        break;
                    }
                }
            }
            if (tooklink == null)
            {
                // In the general pass, unidirectional links and the FIFO rule stop after the head
                // item, so a blocked head blocks everyone behind it. Other rules let later
                // travellers pass a blocked one.
                foreach (QueueItem<LinkTraversal> ce in this.GetNameWithDisplay().GetItemList().Enumerate())
                {
                    if (this.CanAdmit(ce.E()))
                    {
                        tooklink = ce;
                        break;
                    }

                    if (ConnectionType() == Dorvetec.DorvetecEnums.LinkType.Unidirectional)
                        break;

                    if (DirectionRule() == Dorvetec.DorvetecEnums.TrafficDirectionRule.FirstInEntryQueue)
                        break;
                }
            }

            // The item leaves the entry queue before ArriveAtLink runs, so ArriveAtLink and its
            // callers see the queue without it.
            if (tooklink != null)
            {
                LinkTraversal traveler = tooklink.E();
                this.GetNameWithDisplay().RemoveItem(tooklink);

                this.ArriveAtLink(traveler.GetRunSpace(), traveler.GetLink());
                traveler.Finish();
            }
        }

        // ArriveAtLink sets this value to 1; it returns to 0 whenever no entry is in progress
        // after a pass.
        if (PendingEntity() == null)
            this.IsReportable().SetIntegerValue(0);
    }
    #endregion Inbound queue

    /// <summary>
    /// Direction is derived from which end node the traveller leaves from. The traffic-owner case
    /// lets a traveller already on this bidirectional link reverse against the current direction,
    /// and its own slot is not counted against it.
    /// </summary>
    public bool CanTransferIn(TravelingEntity t)
    {
        // A traveller leaving from neither end node keeps None, and CanAccept refuses None.
        TrafficDirection direction = TrafficDirection.None;
        if (t.OutgoingNode == StartNode())
            direction = TrafficDirection.Forward;
        else if (t.OutgoingNode == EndNode())
            direction = TrafficDirection.Reverse;

        // Traffic-owner status needs a bidirectional link, t.bj() equal to this runtime, a known
        // direction and a direction different from the current one.
        bool isTrafficOwner = ConnectionType() == Dorvetec.DorvetecEnums.LinkType.Bidirectional
            && t.bj() == this
            && direction != TrafficDirection.None
            && direction != CurrentTrafficDirection();

        return this.CanAccept(t, direction, isTrafficOwner);
    }

    /// <summary>
    /// Used for travellers already in the entry queue: direction comes from the queued traversal
    /// and traffic-owner status is never granted.
    /// </summary>
    public bool CanAdmit(LinkTraversal traversal) => this.CanAccept(traversal.GetRunSpace(), traversal.GetDirection(), false);

    /// <summary>
    /// Checks run in order: pending entry, capacity, rule value 3 and None direction, flow receiver
    /// state, link type with current traffic, then the entry-queue rule. The first failing check
    /// returns false.
    /// </summary>
    private bool CanAccept(TravelingEntity t, TrafficDirection direction, bool isTrafficOwner)
    {
        // The pending traveller itself may pass only as traffic owner; every other traveller waits
        // until the entry completes.
        if (PendingEntity() != null)
        {
            if (PendingEntity() != t || isTrafficOwner == false)
                return false;
        }

        // A traveller with a handler already holds a pending slot and a traffic owner already
        // holds its own place, so each adds 1 back. Example: available 0, handler present, not
        // owner gives 0 + 1 + 0 = 1, which passes.
        if (ExecuteOnDestroying() != int.MaxValue
            && ExecuteOnDestroying() + (t.TraversalHandler != null ? 1 : 0) + (isTrafficOwner ? 1 : 0) < 1)
        {
            return false;
        }

        // && binds tighter than ||, so None is rejected regardless of TraversalHandler.
        if (t.TraversalHandler == null
            && this.IsRoot().GetIntegerValue() == 3
            || direction == TrafficDirection.None)
        {
            return false;
        }

        // A traveller with GetRunSpaceOwner() level 0 and a flow receiver that is not active is
        // refused.
        if (t.GetRunSpaceOwner().GetLevel() == 0
            && t.HasFlowReceiver()
            && t.IsFlowReceiverActive() == false)
        {
            return false;
        }

        // Unidirectional links accept only Forward traffic.
        if (ConnectionType() == Dorvetec.DorvetecEnums.LinkType.Unidirectional)
        {
            return direction == TrafficDirection.Forward;
        }
        else
        {
            // Counts everyone else on or admitted to the link; a traffic owner subtracts itself so
            // it can reverse alone. Example: one tracked traveller that is the owner gives b = 0,
            // so the direction check below is skipped.
            int b = this.ExecuteOnRunInitialized() + PendingCount(); // number in queue + number in traffic;
            if (isTrafficOwner)
                b--;

            // Any other traveller on or admitted to the link in another direction blocks entry.
            if (b > 0 && direction != CurrentTrafficDirection())
                return false;

            // Travellers with a TraversalHandler skip the entry-queue rules and are accepted from
            // here on.
            if (t.TraversalHandler == null)
            {
                // compare against the inbound queue rule
                switch (DirectionRule())
                {
                    // An empty entry queue admits anyone; otherwise the answer depends on whether
                    // this traveller is already waiting and on the queue's ranking.
                    case Dorvetec.DorvetecEnums.TrafficDirectionRule.FirstInEntryQueue:
                    {
                        if (this.GetNameWithDisplay().NumberInQueue == 0)
                            return true;

                        // FIFO inbound queue is on

                        if (t.LocationState() != EntityLocationTransitionState.WaitingToTransferToLink)
                        {
                            // A non-owner, or any traveller when the queue head has
                            // IsTurnedAround() true, is judged against the queue ranking; a
                            // traffic owner behind a head without IsTurnedAround() passes.
                            if (isTrafficOwner == false || this.GetNameWithDisplay().GetItemList().First().E().GetRunSpace().IsTurnedAround())
                            {
                                // FIFO refuses newcomers while anyone waits; LIFO lets them in at
                                // once; ranked queues compare ranks below. Any other ranking
                                // reaches the break and ends at the final true.
                                switch (this.GetNameWithDisplay().GetItemList().Ranking()) /* Sorting rule */
                                {
                                    /* FirstInFirstOut */
                                    case Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut:
                                        return false;

                                    /* LastInFirstOut */
                                    case Dorvetec.DorvetecEnums.QueueRanking.LastInFirstOut:
                                        return true;

                                    /* LargestValueFirst: */
                                    /* SmallestValueFirst: */
                                    case Dorvetec.DorvetecEnums.QueueRanking.LargestValueFirst:
                                    case Dorvetec.DorvetecEnums.QueueRanking.SmallestValueFirst:
                                    {
                                        // The newcomer's rank comes from the same
                                        // GetReverseDistanceSource expression that Initialize
                                        // gives the queue as its ranking source, so both ranks are
                                        // on the same scale.
                                        using (ElementRunSpaceProxy inputs = ((ElementRunSpace)this).GetRunSpaceContext().GetRunSpacePool().A(t, this, ParentObjectRunSpace2, null))
                                        {
                                            double tRank = (double)link.GetReverseDistanceSource().F(inputs, ParentObjectRunSpace2);
                                            double sRank = this.GetNameWithDisplay().GetItemList().First().GetOrderingRank();

                                            // Example: HighestRankFirst, newcomer rank 7 and head
                                            // rank 5 gives 7 > 5, so the newcomer is admitted.
                                            return this.GetNameWithDisplay().GetItemList().Ranking() == Dorvetec.DorvetecEnums.QueueRanking.LargestValueFirst
                                                ? tRank > sRank
                                                : tRank < sRank;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // A traveller already waiting in the queue may enter only if it is at
                            // the head.
                            return t == this.GetNameWithDisplay().GetItemList().First().E().GetRunSpace(); // FIFO::
                        }

                        break; // FIFO
                    }

                    // With travellers waiting, a direction allowed by the rule passes; otherwise
                    // entry is allowed only if every queued traveller goes the same way as this
                    // one.
                    case Dorvetec.DorvetecEnums.TrafficDirectionRule.PreferDesiredDirection:
                    {
                        if (this.GetNameWithDisplay().NumberInQueue == 0)
                            return true;

                        // CanUseDirection applies the rule value held by IsRoot().
                        if (this.CanUseDirection(direction))
                            return true;

                        // A single queued traveller with another direction refuses; if the loop
                        // finishes, the break leads to the final true.
                        foreach (QueueItem<LinkTraversal> ce in this.GetNameWithDisplay().GetItemList().Enumerate())
                        {
                            if (direction != ce.E().GetDirection())
                                return false;
                        }

                        break;
                    }

                    case Dorvetec.DorvetecEnums.TrafficDirectionRule.MatchDesiredDirection:
                    {
                        // Only the rule value decides; the entry queue is not looked at.
                        return this.CanUseDirection(direction);
                    }
                }

            } // if (t.TraversalHandler == null)
        }

        // Reached when every check above passed or a rule case fell through with break.
        return true;
    }

    #region Implement Moveable interface

    /// <summary>
    /// Starts a traveller's move onto this link. For IsTurnedAround() travellers not turning within the link,
    /// readiness comes from GetNominalSize instead of CanTransferIn.
    /// </summary>
    public void BeginTransfer(TravelingEntity traveler,
                TokenRunSpace token)
    {
        // Computed once and carried through any deferral so the decision reflects the state at the
        // start of the transfer.
        bool requiresDelayAtNodeA = traveler.IsTurnedAround() && traveler.GetMinimumSize() != Dorvetec.DorvetecEnums.NetworkTurnaroundMethod.Reverse
                    ? !traveler.GetNominalSize()
                    : !this.CanTransferIn(traveler);

        if (traveler.IsTurnedAround())
        {
            if (token.TraceFlag)
            {
                string msg1 = string.Format(ResourceStrings.aVx(), traveler.HierarchicalName, traveler.CurrentLocationDescriptionString, traveler.GetMinimumSize());
                token.traceMethod(token, ExperimentPhase.Member0, msg1);
            }

            // Travellers that turn some other way either raise a deadlock warning when they must
            // wait, or hand off through TurnAround(); neither continues to CompleteTransfer.
            if (traveler.GetMinimumSize() != Dorvetec.DorvetecEnums.NetworkTurnaroundMethod.Reverse)
            {
                if (requiresDelayAtNodeA)
                {
                    // The transfer stops after the warning; the traveller is neither queued nor
                    // moved here.
                    token.runtimeWarningHandler(token.ParentObjectRunSpace2, new RuntimeWarning("TransferStep_PotentialTransferDeadlockDetectedAtNode"), token, ResourceStrings.NetworkTurnaroundDeadlockHeading(), string.Format(ResourceStrings.NetworkTurnaroundDeadlockBody(), traveler.OutgoingNode.HierarchicalName, traveler.HierarchicalName, traveler.GetMinimumSize()), null);
                    return;
                }

                // Travellers that do not turn by Reverse and need no wait hand off to TurnAround
                // instead of entering.
                traveler.TurnAround();
                return;
            }

            traveler.EnumerateChildRunSpaces();
            traveler.CurrentFacilityRunSpace.RegisterToken(traveler);

            // While a stop is requested, the rest of the transfer is put into an item due at the
            // same d() reading and passed to e(); OnDeferredTransfer unpacks the same tuple and
            // calls CompleteTransfer.
            if (this.GetTimeSource().IsStopRequested())
            {
                ScheduledItem csPendingEvent = this.GetTimeSource().a().A();
                csPendingEvent.DueTime(this.GetTimeSource().d());
                csPendingEvent.State(System.Tuple.Create(traveler, token, requiresDelayAtNodeA));
                csPendingEvent.Handler(new BreakpointHandler(this.OnDeferredTransfer));
                this.GetTimeSource().e(csPendingEvent);
                return;
            }
        }

        this.CompleteTransfer(traveler, token, requiresDelayAtNodeA);
    }


    /// <summary>
    /// Either queues the traveller in the entry queue or puts it on the link at once; the flag
    /// comes from BeginTransfer.
    /// </summary>
    private void CompleteTransfer(TravelingEntity traveler, TokenRunSpace token, bool requiresDelayAtNodeA)
    {
        if (requiresDelayAtNodeA)
        {
            // CanAccept reads this state: a traveller already waiting may enter only from the head
            // of a FIFO-rule queue.
            traveler.SetLocationState(EntityLocationTransitionState.WaitingToTransferToLink);

            if (token.TraceFlag)
            {
                string msg2 = string.Format(ResourceStrings.avB(), traveler.HierarchicalName, traveler.CurrentLocationDescriptionString, HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, msg2);
            }

            // A LinkTraversal ties token, traveller and this link; it is what the entry queue
            // holds and what TryAdmitNextEntity and RemoveQueuedEntity later take apart.
            LinkTraversal csTraveler = ((ElementRunSpace)token).GetRunSpaceContext().GetEntityHelper().Acquire(token, traveler, this);

            this.GetNameWithDisplay().InsertItem(((ElementRunSpace)token).GetRunSpaceContext().TaskSet.A(csTraveler), token.GetTimeSource().d());

            // An IsTurnedAround() traveller may have been queued behind others, so an admission pass runs right
            // away.
            if (traveler.IsTurnedAround())
                TryAdmitNextEntity();

            // The state is read again after the admission pass above, and deadlock checking runs
            // only while it is still WaitingToTransferToLink.
            if (traveler.LocationState() == EntityLocationTransitionState.WaitingToTransferToLink)
                traveler.OutgoingNode?.CheckTransferDeadlock(token, traveler, this);
        }
        else
        {
            // The entry queue's statistics are cleared before the traveller goes straight onto the
            // link.
            this.GetNameWithDisplay().ClearStatistics();
            this.ArriveAtLink(traveler, token);
        }
    }


    /// <summary>
    /// Takes a traveller's queue item from GetIsInitialized() out of this link's movement queue and
    /// keeps the scan start, the neighbouring traveller's crossing and the flow totals consistent.
    /// </summary>
    private void RemoveOutboundMovement(TravelingEntity traveler)
    {
        // The entity behind g() is read before the removal; afterwards it could no longer be
        // reached from the removed item.
        TravelingEntity leader = traveler.GetIsInitialized().g()?.E().GetEntity();
        this.MovementItems().Remove(traveler.GetIsInitialized());

        // Without moving headItem back, AdvanceHead would start its next scan from an item no
        // longer in the queue.
        if (this.headItem == traveler.GetIsInitialized())
            this.headItem = traveler.GetIsInitialized().GetPrevious();

        if (leader != null && leader != traveler)
            leader.RescheduleHeadCrossing();

        this.UpdateFlowTotals(traveler); // Check link level entity counters
    }


    /// <summary>
    /// Puts a traveller onto this link: takes it off the end of the link it came from, queues its
    /// movement item here, sets its heading and destination, marks it as the pending entry and
    /// reschedules crossings.
    /// </summary>
    public void ArriveAtLink(TravelingEntity t, TokenRunSpace token)
    {
        if (token.TraceFlag)
        {
            string msg = string.Format(ResourceStrings.avA(), t.HierarchicalName, t.CurrentLocationDescriptionString, HierarchicalName);
            token.traceMethod(token, ExperimentPhase.Member0, msg);
        }

        // Read before t.A(this) below, which may change what bj() returns.
        LinkRuntime oLink = t.bj();

        bool outboundMovementTrafficExists = false;
        bool traffic_wasTransferring = false;
        // Both flags are captured before RemoveOutboundMovement so the traveller's stop or hold on
        // the old link can be restored after it has arrived here.
        if (oLink != null && t.IsAtEndOfLink())
        {
            outboundMovementTrafficExists = t.BW();
            traffic_wasTransferring = t.bM() != null;

            oLink.RemoveOutboundMovement(t);
        }
        else
        {
            t.GetResourceState();
        }


        // The movement item enters with the d() reading, and flow totals are recomputed only after
        // it is in the queue.
        this.MovementItems().Enqueue(t.GetIsInitialized(), this.GetTimeSource().d());

        t.SetAtEndOfLink(false);
        t.SetParentCostCenterStale(false);

        this.UpdateFlowTotals(t); // Check link level entity counters

        // From the start node the traveller takes the first segment's direction; from the end node
        // it takes the last segment's direction with each component negated, e.g. (1, 0, 0)
        // becomes (-1, 0, 0).
        if (t.OutgoingNode == StartNode())
        {
            t.linkIndex = 0;

            if (link.SegmentCount > 0)
                ((Agent2)t).IsReportable().a(link.SegmentDirections[0]);

            // A destination is filled in only when none is set or auto-clear is on; it is the far
            // end from where the traveller came in.
            if (t.DestinationNode == null || t.GetAutoClearDestination())
                t.DestinationNode = EndNode();
        }
        else
        {
            t.linkIndex = link.SegmentCount - 1;

            if (link.SegmentCount > 0)
            {
                DoubleVector3 segmentDirection = link.SegmentDirections[t.linkIndex];
                DoubleVector3 transferVelocity = new DoubleVector3(-segmentDirection.bGL, -segmentDirection.bGl, -segmentDirection.bGM);
                ((Agent2)t).IsReportable().a(transferVelocity);
            }

            if (t.DestinationNode == null || t.GetAutoClearDestination())
                t.DestinationNode = StartNode();
        }

        t.LinkToken = token;
        // From here until the pending entry is cleared, CanAccept refuses all other travellers and
        // TryAdmitNextEntity admits nobody.
        this.SetPendingEntity(t);

        PendingEntity().GetRunSpaceContext().A(PendingEntity());

        this.IsReportable().SetIntegerValue(1);

        t.A(this);

        // If bj() is no longer this runtime after t.A(this), no movement is scheduled here.
        if (t.bj() != this)
            return;

        if (t.IsMoving())
        {
            // The tracker starts from base.GetMaximumSize() with rate -j(); ScheduleMovement
            // watches for the Negative crossing of 0.
            this.ScheduleMovement(base.GetMaximumSize(), -((Agent2)t).IsReportable().j(), t.GetIsInitialized());
            this.ScheduleTrailingEdgeEntered(t);
        }

        // The link under the traveller's head and, if different, the link under its tail both
        // rescan, since both movement queues changed.
        t.bj().AdvanceHead();

        if (t.GetTailLink() != t.bj())
            t.GetTailLink().AdvanceHead();
        t.RescheduleHeadCrossing();

        t.RescheduleTailCrossing();

        // A traveller that had BW() set on the old link and now has a j() of 0 is stopped on the
        // old link again.
        if (outboundMovementTrafficExists && ((Agent2)t).IsReportable().j() == 0.0)
        {
            t.StopOnLink(oLink);
        }

        // A traveller that had a non-null bM() and is ready to transfer is held at this link's
        // end.
        if (traffic_wasTransferring && t.IsReadyToTransfer())
        {
            t.HoldAtLinkEnd(this);
        }
    }

    #endregion Implement Moveable interface

    #region Exposed Methods

    /// <summary>
    /// Finishes the pending entry, detaches the traveller from its station and container when this
    /// link is in its linkList, and then runs an admission pass.
    /// </summary>
    public void ClearPendingEntity()
    {
        if (PendingEntity() != null)
        {
            bool inQueue = false;
            // Checks whether this runtime appears in the traveller's linkList.
            foreach (LinkRuntime runtime in PendingEntity().linkList)
            {
                if (runtime == this)
                {
                    inQueue = true;
                    break;
                }
            }

            if (inQueue)
            {
                // Station handling runs only when the traveller has a station whose aR() is some
                // other entity.
                if (PendingEntity().CurrentStation() != null && PendingEntity().CurrentStation().aR() != PendingEntity())
                {
                    PendingEntity().CurrentStation().a(PendingEntity());
                    PendingEntity().StartCellRange(0, 0, ((ElementRunSpace)this).GetRunSpaceContext().GetRootRunSpace());
                }

                PendingEntity().CurrentContainer()?.A(PendingEntity());
            }

            PendingEntity().GetHierarchicalDisplayName().A(PendingEntity());

            // Cleared before TryAdmitNextEntity, which admits nobody while a pending entry exists.
            this.SetPendingEntity(null);
            this.TryAdmitNextEntity();
        }
    }

    #endregion

    #region Implement Non-available Location interface

    /// <summary>
    /// Removal callback handed to the entry queue in Initialize: takes the traversal out of its
    /// queue, disposes its token, resets the traveller's location state to None and finishes the
    /// traversal.
    /// </summary>
    private static void RemoveQueuedEntity(IRunSpaceContext owner, QueueItem<LinkTraversal> item)
    {
        LinkTraversal traveler = item.E();

        ((ElementRunSpace)traveler.GetLink()).GetRunSpaceContext();
        // Called with false on the item, after which the remaining steps work only on the
        // traversal and its traveller.
        item.RemoveFromParentQueueState(false);

        traveler.GetRunSpace().GetRunSpaceContext().a(traveler.GetLink());
        traveler.GetRunSpace().GetHierarchicalDisplayName().a(traveler.GetLink());
        traveler.GetLink().GetProcessFlow().DisposeToken(traveler.GetLink());

        traveler.GetRunSpace().SetLocationState(EntityLocationTransitionState.None);
        traveler.GetRunSpace().CurrentStation()?.C(traveler.GetRunSpace());

        traveler.Finish();
    }

    /// <summary>
    /// Recursive search for whether a traveller from other waits in this queue, either directly or
    /// via a chain of bidirectional links. The Blocked flag marks this link as visited during the
    /// search, which stops cycles, and it is cleared on every exit path.
    /// </summary>
    public bool CanAcceptFrom(LinkRuntime other)
    {
        // Marked before scanning so a chain of bidirectional links that leads back here stops at
        // this link.
        this.SetNeedsDefaultCostCenter(true);
        foreach (QueueItem<LinkTraversal> queued in this.GetNameWithDisplay().GetItemList().Enumerate())
        {
            TravelingEntity entity = queued.E().GetRunSpace();

            if (entity.bj() == other)
            {
                this.SetNeedsDefaultCostCenter(false);
                return true;
            }

            // Recursion follows only bidirectional links that are not already marked by an active
            // search.
            if (entity.bj() != null
                && entity.bj().ConnectionType() == Dorvetec.DorvetecEnums.LinkType.Bidirectional
                && entity.bj().IsBlocked() == false
                && entity.bj().CanAcceptFrom(other))
            {
                this.SetNeedsDefaultCostCenter(false);
                return true;
            }
        }
        this.SetNeedsDefaultCostCenter(false);
        return false;
    }

    #endregion Implement Non-available Location interface



    /// <summary>
    /// Turns a traveller around at the end of this link: the schedule is cleared, direction flips,
    /// and the traveller is placed back on the link at the right segment and offset for the new
    /// direction.
    /// </summary>
    public void ReleaseToNextLink(TravelingEntity t)
    {
        CancelMovementSchedule();

        // Cleared so the next AdvanceHead scan starts from the first movement item.
        this.headItem = null;

        this.FlipDirection(t);

        if (t.bj() == this)
        {
            // With more than one link in its list, the traveller's distance is shortened by GetLengthBehindHeadLink().
            if (t.linkList.Count == 1)
                ((Agent2)t).IsReportable().c(((ObjectRunSpace)t).GetMaximumSize());
            else
                ((Agent2)t).IsReportable().c(((ObjectRunSpace)t).GetMaximumSize() - t.GetLengthBehindHeadLink());

            // Segments are numbered 0 to hops. CumulativeDistances holds each segment's end
            // distance measured from the start node.
            int hops = link.SegmentCount - 1;
            Location2 newLocation;
            // Forward walk. Example: CumulativeDistances [3, 7, 10] and Level 5: 5 > 3 moves to
            // segment 1 with offset 5 - 3 = 2; 5 > 7 is false, so the traveller sits 2 along
            // segment 1, starting at InteriorPoints[0].
            if (CurrentTrafficDirection() == Dorvetec.DorvetecEnums.TrafficDirection.Forward)
            {
                t.linkIndex = 0;
                double nextHopLength = this.CumulativeDistances()[0];
                double positionAlongLink = ((Agent2)t).IsReportable().Level();
                // Each step subtracts the length of the segment just passed and loads the next
                // segment's length.
                while (t.linkIndex < hops && ((Agent2)t).IsReportable().Level() > this.CumulativeDistances()[t.linkIndex])
                {
                    positionAlongLink -= nextHopLength;
                    t.linkIndex++;
                    nextHopLength = this.CumulativeDistances()[t.linkIndex] - this.CumulativeDistances()[t.linkIndex - 1];
                }

                ((Agent2)t).IsReportable().a(link.SegmentDirections[t.linkIndex]);

                // Segment 0 starts at the start node; segment i starts at InteriorPoints[i - 1].
                if (t.linkIndex == 0) // first HopVector
                    newLocation = this.StartNode().Location + ((Agent2)t).IsReportable().m() * positionAlongLink;
                else
                    newLocation = link.InteriorPoints[t.linkIndex - 1] + ((Agent2)t).IsReportable().m() * positionAlongLink;

                if (t.DestinationNode == null || t.GetAutoClearDestination())
                    t.DestinationNode = EndNode();
            }
            else
            {
                // Reverse walk from the last segment. With base.GetMaximumSize() 10, [3, 7, 10]
                // and Level 5: 5 > 10 - 7 moves to segment 1 with offset 5 - 3 = 2; 5 > 10 - 3 is
                // false, so the traveller sits 2 back from InteriorPoints[1].
                t.linkIndex = hops;
                double nextHopLength = t.linkIndex == 0 ? this.CumulativeDistances()[0] : this.CumulativeDistances()[t.linkIndex] - this.CumulativeDistances()[t.linkIndex - 1];
                double positionAlongLink = ((Agent2)t).IsReportable().Level();
                while (t.linkIndex > 0 && ((Agent2)t).IsReportable().Level() > base.GetMaximumSize() - this.CumulativeDistances()[t.linkIndex - 1])
                {
                    positionAlongLink -= nextHopLength;
                    t.linkIndex--;
                    nextHopLength = t.linkIndex == 0 ? this.CumulativeDistances()[0] : this.CumulativeDistances()[t.linkIndex] - this.CumulativeDistances()[t.linkIndex - 1];
                }

                // The segment direction is negated because the traveller moves against the
                // segment's drawn direction.
                DoubleVector3 hopVector = link.SegmentDirections[t.linkIndex];
                ((Agent2)t).IsReportable().a(-hopVector);

                // The last segment starts, in this direction, at the end node; segment i starts at
                // InteriorPoints[i].
                if (t.linkIndex == hops) // last HopVector
                    newLocation = this.EndNode().Location + ((Agent2)t).IsReportable().m() * positionAlongLink;
                else
                    newLocation = link.InteriorPoints[t.linkIndex] + ((Agent2)t).IsReportable().m() * positionAlongLink;

                if (t.DestinationNode == null || t.GetAutoClearDestination())
                    t.DestinationNode = StartNode();
            }

            // Places the traveller at the computed point with location type Link.
            t.A(ParentObjectRunSpace2, EntityLocationType.Link, newLocation, 0, t.IsTracked(), false);

            // The schedule covers only the distance left, base.GetMaximumSize() minus the
            // traveller's Level().
            this.ScheduleMovement(base.GetMaximumSize() - ((Agent2)t).IsReportable().Level(), -((Agent2)t).IsReportable().j(), t.GetIsInitialized());
            t.RescheduleHeadCrossing();
            // The turned traveller becomes the pending entry again, which blocks other admissions
            // until it is cleared.
            this.SetPendingEntity(t);

            this.IsReportable().SetIntegerValue(1);

            this.FireOnTurnedAround(t);
        }
    }

    // Error trap
    private void OnCapacityChanged(StateRunSpace state)
    {
        // A negative capacity is reported and replaced by 0.
        if (this.GetElementData().GetDoubleValue() < 0)
        {
            this.runtimeWarningHandler(ParentObjectRunSpace2, new RuntimeWarning("Link_InvalidTravelerCapacityAssignment"), null,
                string.Format(ResourceStrings.NegativeStateValueAssignedHeading(), this.GetElementData().GetHierarchicalName(), this.GetElementData().GetDoubleValue()), ResourceStrings.NegativeStateValueAssignedBody(), null);

            this.GetElementData().UpdateDoubleValue(0);
        }

        // Recomputed before the comparison so the admission pass sees the new available capacity.
        this.SetAvailableCapacity(this.ComputeAvailableCapacity());

        // Only a rise runs an admission pass: going from 2 to 4 admits, going from 4 to 3 does
        // not.
        bool capacityIncreased = this.GetElementData().GetDoubleValue() > lastCapacity;
        lastCapacity = this.GetElementData().GetDoubleValue();
        if (capacityIncreased)
            TryAdmitNextEntity();
    }

    public LinkedQueue<EdgeNode> MovementItems() => movementItems;

    private void SetMovementItems(LinkedQueue<EdgeNode> outboundMovements) => movementItems = outboundMovements;

    public CrossTimeTracker MovementScheduler() => movementScheduler;

    private void SetMovementScheduler(CrossTimeTracker val) => movementScheduler = val;

    /// <summary>
    /// Sets the watched state with B(start, rate) and arms the tracker for a Negative crossing of
    /// 0. Callers pass a remaining distance and -j(). The queue item is the event state that
    /// ProcessMovementEvent reads back.
    /// </summary>
    public void ScheduleMovement(double start, double rate, object csAgentItem)
    {
        this.GetHierarchicalNameWithDisplay().B(start, rate);

        this.MovementScheduler().Start(0, CrossDirection.Negative, movementHandler, csAgentItem, movementPriority, null, false);
    }

    /// <summary>
    /// Both values become NaN and the tracker is reset, so no crossing event stays pending.
    /// </summary>
    public void CancelMovementSchedule()
    {
        this.GetHierarchicalNameWithDisplay().B(double.NaN, double.NaN);

        this.MovementScheduler().Reset();
    }

    /// <summary>
    /// Gives priority 2 to a leading-edge item whose entity has an infinite j(), and 3 to every
    /// other item.
    /// </summary>
    private int GetMovementPriority(object csOutboundMovementItem)
    {
        EdgeNode csOutboundMovement = (csOutboundMovementItem as QueueItem<EdgeNode>).E();

        return csOutboundMovement.GetEdgeType() == TravelerEdgeType.LeadingEdge && double.IsInfinity(((Agent2)csOutboundMovement.GetEntity()).IsReportable().j()) ? 2 : 3;
    }

    /// <summary>
    /// Traveler arriving at the node at the end of the link
    /// </summary>
    /// <param name="context"></param>
    public void ProcessMovementEvent(ScheduledItem context)
    {
        // The state is the queue item passed to ScheduleMovement, so a leading-edge item and a
        // trailing-edge item take different paths below.
        QueueItem<EdgeNode> item = context.State() as QueueItem<EdgeNode>;
        EdgeNode link_Data = item.E();

        // Sometimes the item will be on a link movement event, but the traveler may be off the link due to the movement being cleared early.
        if (link_Data.GetEntity().bj() == null)
            return;

        // Leading edge: remember the item for the next scan and hand over to ReachEndOfLink.
        if (link_Data.GetEdgeType() == TravelerEdgeType.LeadingEdge)
        {
            headItem = item;
            this.ReachEndOfLink(link_Data.GetEntity());
            return;
        }

        // A collided traveller still on this link whose CollisionTime() is later than the d()
        // reading has its GetRunSpaceOwner() level set to 0.
        if (link_Data.GetEntity().HasCollided() && link_Data.GetEntity().bj() == this && link_Data.GetEntity().CollisionTime() > this.GetTimeSource().d())
            link_Data.GetEntity().GetRunSpaceOwner().SetLevel(0);

        // A collided traveller still at the end of this link also loses its other movement item
        // here.
        if (link_Data.GetEntity().HasCollided() && link_Data.GetEntity().bj() == this && link_Data.GetEntity().IsAtEndOfLink())
            this.RemoveOutboundMovement(link_Data.GetEntity());

        // The entity behind g() of the ApplyPendingCostTransfers() item is read before that item
        // is removed.
        TravelingEntity csLeadTraveler = null;
        if (link_Data.GetEntity().ApplyPendingCostTransfers().g() is QueueItem<EdgeNode> link_Movement)
            csLeadTraveler = link_Movement.E().GetEntity();

        this.MovementItems().Remove(link_Data.GetEntity().ApplyPendingCostTransfers());
        // That traveller is touched only if bj() for it matches this traveller's tail link; when
        // ready to transfer it gets d() with the link length and, if a flow piece, is released
        // from the link end.
        if (csLeadTraveler != null && csLeadTraveler.bj() == link_Data.GetEntity().GetTailLink())
        {
            if (csLeadTraveler.IsReadyToTransfer())
            {
                ((Agent2)csLeadTraveler).IsReportable().d(base.GetMaximumSize());

                if (csLeadTraveler.IsFlowPiece())
                    csLeadTraveler.ReleaseFromLinkEnd(this);
            }

            csLeadTraveler.RescheduleHeadCrossing();
        }

        // Hands this link to the traveller's a() before the link rescans.
        link_Data.GetEntity().a(this);

        // With nobody tracked the schedule is cancelled; otherwise the next item is scheduled.
        if (this.ExecuteOnRunInitialized() == 0)
            this.CancelMovementSchedule();
        else
            this.AdvanceHead();

        // A traveller still on other links gets its tail crossing scheduled; one with an empty
        // linkList gets GetDepthLevel() instead.
        if (link_Data.GetEntity().linkList.Count > 0)
            link_Data.GetEntity().ScheduleTailCrossing();
        else
            link_Data.GetEntity().GetDepthLevel();

        // The pending entry is cleared before the admission pass so it is not blocked by this
        // traveller.
        if (this.PendingEntity() == link_Data.GetEntity())
            this.SetPendingEntity(null);

        this.TryAdmitNextEntity();
    }

    /// <summary>
    /// Handles a traveller's head reaching the end of this link, or puts the handling off until a
    /// stop request is served or a collided leader clears.
    /// </summary>
    public void ReachEndOfLink(TravelingEntity t)
    {
        // Skip entities whose end of link processing is deferred
        if (this.IsDeferred(t))
        {
            return;
        }

        // The node reached depends on the traffic direction: Forward reaches the end node, any
        // other direction the start node.
        if (CurrentTrafficDirection() == Dorvetec.DorvetecEnums.TrafficDirection.Forward)
            t.OutgoingNode = EndNode();
        else
            t.OutgoingNode = StartNode();

        t.SetAtEndOfLink(true);

        // Captured before t.A(...) so CompleteEndOfLink can tell whether j() changed and
        // reschedule only then.
        double travelDistance = ((Agent2)t).IsReportable().j();

        t.A(ParentObjectRunSpace2, EntityLocationType.EndOfLink, t.OutgoingNode.Location, 0, t.IsTracked(), false);

        // Listeners get HandleQueueChanged before the OnReachedEnd process runs.
        List<NetworkRunSpace> networks = this.IsSizeBindingPending();
        if (networks != null)
            foreach (NetworkRunSpace network in networks)
                network?.HandleQueueChanged(this);

        this.FireOnReachedEnd(t);

        t.TouchMovement();

        // As in BeginTransfer, the rest of the handling is queued at the same d() reading through
        // e() while a stop is requested.
        if (this.GetTimeSource().IsStopRequested())
        {
            ScheduledItem csPendingEvent = this.GetTimeSource().a().A();
            csPendingEvent.DueTime(this.GetTimeSource().d());
            csPendingEvent.State(System.Tuple.Create(t, travelDistance));
            csPendingEvent.Handler(new BreakpointHandler(this.OnDeferredEndOfLink));
            this.GetTimeSource().e(csPendingEvent);
            return;
        }

        // Stays false unless DeferEndOfLink scheduled a later completion, in which case nothing
        // more happens now.
        bool found = false;
        // A moving traveller that is flagged by IsFlowPiece() may have to wait for its leader;
        // DeferEndOfLink decides.
        if (t.BW() && t.IsFlowPiece())
            found = this.DeferEndOfLink(t, travelDistance);

        if (found == false)
            this.CompleteEndOfLink(t, travelDistance);
    }

    /// <summary>
    /// Creates the set on first use.
    /// </summary>
    private void MarkDeferred(TravelingEntity t)
    {
        if (deferredEntities == null)
            deferredEntities = new HashSet<TravelingEntity>();

        deferredEntities.Add(t);
    }

    private void ClearDeferred(TravelingEntity t) => deferredEntities?.Remove(t);

    private bool IsDeferred(TravelingEntity t) => deferredEntities?.Contains(t) ?? false;

    /// <summary>
    /// The first movement item's entity is the leader. Deferral needs that leader to be collided,
    /// to be a different traveller and to have BW() set.
    /// </summary>
    private bool DeferEndOfLink(TravelingEntity t, double travelDistance)
    {
        TravelingEntity csLeadTraveler = this.MovementItems().First()?.E().GetEntity();
        if (csLeadTraveler != null && csLeadTraveler.HasCollided() && csLeadTraveler != t && csLeadTraveler.BW())
        {
            double leaderTime = csLeadTraveler.CollisionTime();
            // Example: leader CollisionTime 8 with d() at 5 schedules completion at 8 via A(); a
            // CollisionTime of 0, or one below the d() reading, completes at once.
            if (leaderTime > 0
                && leaderTime >= this.GetTimeSource().d())
            {
                ScheduledItem csPendingEvent = this.GetTimeSource().a().A();
                csPendingEvent.DueTime(leaderTime);
                csPendingEvent.State(System.Tuple.Create(t, travelDistance));
                csPendingEvent.Handler(new BreakpointHandler(this.OnLeaderDeferredEndOfLink));
                this.GetTimeSource().A(csPendingEvent);

                // Marked so ReachEndOfLink ignores the traveller until the deferred completion
                // runs.
                this.MarkDeferred(t);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Stops, resumes or holds the traveller, rescans the link, and finally moves a held traveller
    /// into the node at the end.
    /// </summary>
    private void CompleteEndOfLink(TravelingEntity t, double travelDistance)
    {
        if (t.bj() == this && t.IsAtEndOfLink())
        {
            // With BW() set, a traveller that has not collided is stopped and a collided one is
            // resumed; without it the traveller is held at the end.
            if (t.BW())
            {
                if (t.HasCollided() == false)
                    t.StopOnLink(this);
                else
                    t.ResumeOnLink(this);
            }
            else
            {
                t.HoldAtLinkEnd(this);
            }
        }

        // Rescan runs before the j() comparison so the link's schedule is current first.
        this.AdvanceHead();

        if (((Agent2)t).IsReportable().j() != travelDistance)
        {
            t.RescheduleHeadCrossing();
            t.RescheduleTailCrossing();
        }

        // Cleared here so later end-of-link crossings for the traveller are handled again.
        this.ClearDeferred(t);

        // A traveller held at the end goes on into the node there, as a transfer from the end of a
        // link takes it.
        if (t.bj() == this && t.IsAtEndOfLink() && !t.BW())
        {
            t.TakeOffLink(this);
            t.OutgoingNode.AcceptEntity(t, t.LinkToken);
        }
    }

    // Queue position changed.
    public void AdvanceHead()
    {
        // Example: items A, B, C with A's leading edge at the end: A is skipped through g(), B is
        // scheduled, and headItem becomes B's GetPrevious().
        QueueItem<EdgeNode> item = this.headItem ?? this.MovementItems().First();

        while (item is not null)
        {
            EdgeNode movement = item.E();
            if (movement?.GetEntity() == null)
                ErrorReporter.Report(this, string.Format(ResourceStrings.kz(), ((ElementRunSpace)this).GetHierarchicalDisplayName())); // Traveler null object check

            // Leading edges already at the end of the link have nothing left to cross and are
            // passed over.
            if (movement.GetEntity().IsAtEndOfLink() && movement.GetEdgeType() == TravelerEdgeType.LeadingEdge)
            {
                item = item.g();

                continue;
            }

            // Schedules the first item that still has distance left, using GetDistanceToLinkEnd
            // for its edge type.
            this.ScheduleMovement(movement.GetEntity().GetDistanceToLinkEnd(movement.GetEdgeType()), -((Agent2)movement.GetEntity()).IsReportable().j(), item);
            this.headItem = item.GetPrevious();

            break;
        }

        // Queue is empty so scheduled movements need to be put to pending state
        if (item is null)
        {
            this.CancelMovementSchedule();
        }
    }

    /// <summary>
    /// Removes a traveller that leaves back through the node behind it: its movement items leave
    /// this queue, it leaves into that node, neighbours are rescheduled and the next admission may
    /// run.
    /// </summary>
    public void FinishLinkExit(TravelingEntity t)
    {
        QueueItem<EdgeNode> next;
        EdgeNode outboundMovementNext = null;
        EdgeNode inboundMovementNext = null;
        // The GetIsInitialized() item is removed only when this is the traveller's sole link; its
        // g() neighbour is remembered before removal.
        if (t.bj() == this && t.linkList.Count == 1)
        {
            next = t.GetIsInitialized().g();
            if (next is not null)
                outboundMovementNext = next.E();

            if (this.headItem == t.GetIsInitialized())
                this.headItem = null;

            this.MovementItems().Remove(t.GetIsInitialized());

            t.UpdateLogResourceUsage();
        }

        // The ApplyPendingCostTransfers() item is removed only when it sits in this link's queue
        // and the traveller's tail link is this one.
        if (t.GetTailLink() == this && t.ApplyPendingCostTransfers()?.GetQueue() == this.MovementItems())
        {
            next = t.ApplyPendingCostTransfers().g();
            if (next != null)
                inboundMovementNext = next.E();

            this.MovementItems().Remove(t.ApplyPendingCostTransfers());

            t.GetDepthLevel();
        }

        {
            // The traveller leaves toward the node behind the traffic direction: Forward leaves at
            // the start node, any other direction at the end node.
            var newLocation = CurrentTrafficDirection() == Dorvetec.DorvetecEnums.TrafficDirection.Forward
                              ? StartNode()
                              : EndNode();

            t.LeaveNode(newLocation);
        }

        t.a(this);

        // A leading-edge neighbour of the removed tail item is released from the link end.
        if (inboundMovementNext != null && inboundMovementNext.GetEdgeType() == TravelerEdgeType.LeadingEdge)
            inboundMovementNext.GetEntity().ReleaseFromLinkEnd(this);

        // The rescan runs before the neighbours are rescheduled so they see the new queue.
        AdvanceHead();

        // Each neighbour is rescheduled once, never the leaving traveller itself, and the second
        // is skipped if it is the same item as the first.
        if (outboundMovementNext is not null && outboundMovementNext.GetEntity() != null && outboundMovementNext.GetEntity() != t)
            outboundMovementNext.GetEntity().RescheduleHeadCrossing();
        if (inboundMovementNext is not null && inboundMovementNext.GetEntity() != t && inboundMovementNext != outboundMovementNext)
            inboundMovementNext.GetEntity().RescheduleHeadCrossing();

        if (this.PendingEntity() == t)
            this.SetPendingEntity(null);

        this.UpdateFlowTotals(t);

        // Admission is retried only for travellers where IsTurnedAround() is false.
        if (t.IsTurnedAround() == false)
            this.TryAdmitNextEntity();
    }

    /// <summary>
    /// The rule value is checked against the TrafficDirection enum; values outside it are reported.
    /// Listeners then get HandleLinkAdded, and an admission pass runs because the new rule may let
    /// waiting travellers in.
    /// </summary>
    private void OnTrafficRuleChanged(StateRunSpace state)
    {
        if (Enum.IsDefined(typeof(Dorvetec.DorvetecEnums.TrafficDirection), this.IsRoot().GetIntegerValue()) == false)
        {
            ErrorReporter.Report(this, string.Format(ResourceStrings.lc(), this.IsRoot().GetIntegerValue(), this.IsRoot().GetHierarchicalName()));
        }

        List<NetworkRunSpace> networks = this.IsSizeBindingPending();
        if (networks != null)
            foreach (NetworkRunSpace network in networks)
                network?.HandleLinkAdded(this);

        this.TryAdmitNextEntity();
    }

    /// <summary>
    /// Rule value 3 allows only None, 2 forbids Forward and 1 forbids Reverse.
    /// Any other direction value is refused.
    /// </summary>
    public bool CanUseDirection(Dorvetec.DorvetecEnums.TrafficDirection direction)
    {
        // Example with rule value 1: Forward is refused, Reverse and Either pass, None is refused.
        switch (direction)
        {
            case Dorvetec.DorvetecEnums.TrafficDirection.None:
            {
                if (this.IsRoot().GetIntegerValue() != 3)
                    return false;

                break;
            }
            case Dorvetec.DorvetecEnums.TrafficDirection.Either:
            {
                if (this.IsRoot().GetIntegerValue() == 3)
                    return false;

                break;
            }
            case Dorvetec.DorvetecEnums.TrafficDirection.Forward:
            {
                if (this.IsRoot().GetIntegerValue() == 2 || this.IsRoot().GetIntegerValue() == 3)
                    return false;

                break;
            }
            case Dorvetec.DorvetecEnums.TrafficDirection.Reverse:
            {
                if (this.IsRoot().GetIntegerValue() == 1 || this.IsRoot().GetIntegerValue() == 3)
                    return false;

                break;
            }
            default:
                return false;
        }

        return true;
    }

    #region implement IMovementSuspender

    public override bool HasMovementCharacteristics => true;

    public override int CurrentNumberMovementSuspensions => movementSuspensions;

    /// <summary>
    /// Only the first suspension changes the rate; nested ones just count.
    /// </summary>
    public override void SuspendMovement()
    {
        movementSuspensions++;

        if (movementSuspensions == 1)
        {
            UpdateMovementRate();
        }
    }

    /// <summary>
    /// A resume with no suspension outstanding is ignored, so the count never goes below zero; the
    /// rate is recomputed when the last one ends.
    /// </summary>
    public override void ResumeMovement()
    {
        if (movementSuspensions > 0)
        {
            movementSuspensions--;

            if (movementSuspensions == 0)
            {
                UpdateMovementRate();
            }
        }
    }

    #endregion implement IMovementSuspender

    /// <summary>
    /// Fired by the hold event that BeginMovementHold schedules; sets the rate to zero.
    /// </summary>
    private void OnMovementHoldEvent(ScheduledItem item)
    {
        this.GetHierarchicalDisplayName().SetRate(0);
    }

    #region Reset Movement State

    /// <summary>
    /// Brings the link rate in line with suspensions, holds and movementLimit, and updates the
    /// Reserved flag.
    /// </summary>
    private void ResetMovementState()
    {
        SetParentCostCenterStale(false);

        // A NaN or negative rate is reported in display units before any clamping.
        if (double.IsNaN(GetHierarchicalDisplayName().GetRate()) || GetHierarchicalDisplayName().GetRate() < 0d)
        {
            ErrorReporter.Report(this, string.Format(ResourceStrings.lD(), ((ElementRunSpace)this).GetRunSpaceContext().ConvertUnits(GetHierarchicalDisplayName().GetRate(), Dorvetec.DorvetecEnums.UnitType.TravelRate).ToString(), ((ElementRunSpace)this).GetRunSpaceContext().GetUnitLabel(Dorvetec.DorvetecEnums.UnitType.TravelRate), HierarchicalName));
        }

        // Silent setters are used so these corrections do not raise rate-change notifications
        // again.
        if (CanMove() == false)
        {
            GetHierarchicalDisplayName().SetRateSilently(0d);
            if (((ElementRunSpace)this).GetRunSpaceContext().TraceFlag)
            {
                ((ElementRunSpace)this).GetRunSpaceContext().traceMethod(null, ExperimentPhase.Member0, string.Format(ResourceStrings.arz(), ((ElementRunSpace)this).GetHierarchicalDisplayName()));
            }
        }
        else if (movementLimit < GetHierarchicalDisplayName().GetRate())
        {
            GetHierarchicalDisplayName().SetRateSilently(movementLimit);
            if (((ElementRunSpace)this).GetRunSpaceContext().TraceFlag)
            {
                ((ElementRunSpace)this).GetRunSpaceContext().traceMethod(null, ExperimentPhase.Member0, string.Format(ResourceStrings.aSA(), ((ElementRunSpace)this).GetHierarchicalDisplayName(), movementLimit));
            }
        }

        // Example: limit 5 and rate 3 sets Reserved; rate 5 leaves it clear. With no limit
        // (infinity), any finite rate sets it.
        if (GetHierarchicalDisplayName().GetRate() < movementLimit)
            SetParentCostCenterStale(true);
    }

    /// <summary>
    /// True only when there are no suspensions and no holds.
    /// </summary>
    private bool CanMove() => CurrentNumberMovementSuspensions <= 0 && MovementHoldCount() <= 0;

    private void OnDesiredSpeedChanged(StateRunSpace state)
    {
        UpdateMovementRate();
    }

    /// <summary>
    /// Runs after the rate state changes: normalizes the rate, then pushes it to every leading-edge
    /// traveller on the link inside one update scope.
    /// </summary>
    private void OnMovementRateChanged(StateRunSpace state)
    {
        ResetMovementState();

        double num = GetHierarchicalDisplayName().GetRate();

        using (UpdateLock.UpdateScope scope = updateLock.b())
        {
            // True right after a traveller with BW() on this link was updated; the next leading
            // edge without those conditions is then rescheduled once and the flag is cleared.
            bool needAggregateUpdate = false;
            foreach (QueueItem<EdgeNode> movementItem in MovementItems().Enumerate())
            {
                EdgeNode link_Data = movementItem.E();

                if (link_Data.GetEdgeType() == TravelerEdgeType.LeadingEdge)
                {
                    // Travellers with Bw() get the negated rate, and a negative level is clamped
                    // to 0.
                    if (link_Data.GetEntity().Bw())
                    {
                        link_Data.GetEntity().GetHierarchicalNameWithDisplay().SetRate(-num);

                        if (link_Data.GetEntity().GetHierarchicalNameWithDisplay().GetLevel() < 0)
                        {
                            link_Data.GetEntity().GetHierarchicalNameWithDisplay().SetLevel(0);
                        }
                    }

                    // A traveller with BW() whose bj() is this link gets the new rate through
                    // a(num).
                    if (link_Data.GetEntity().BW() && link_Data.GetEntity().bj() == this)
                    {
                        ((Agent2)link_Data.GetEntity()).IsReportable().a(num);

                        if (num != 0)
                        {
                            link_Data.GetEntity().RescheduleHeadCrossing();
                        }
                        else
                        {
                            link_Data.GetEntity().RescheduleHeadCrossing();
                        }

                        needAggregateUpdate = true;
                    }
                    else
                    {
                        if (needAggregateUpdate)
                        {
                            link_Data.GetEntity().RescheduleHeadCrossing();
                        }

                        needAggregateUpdate = false;
                    }

                    // Every leading-edge traveller is touched, whichever branch it took.
                    link_Data.GetEntity().TouchMovement();
                }
            }
        }
    }

    #endregion Reset Movement State

    #region Movement suspension management

    public double CellLength() => cellLength;

    private void SetCellLength(double value) => cellLength = value;

    public int CellCount() => cellCount;

    private void SetCellCount(int value) => cellCount = value;

    /// <summary>
    /// Cell layout applies only with CellLocation alignment; otherwise length and count are both 0.
    /// </summary>
    private void InitializeCells()
    {
        if ((Dorvetec.DorvetecEnums.EntityAlignment)link.StartSpacingProperty().A(this, ParentObjectRunSpace2) == Dorvetec.DorvetecEnums.EntityAlignment.CellLocation)
        {
            if ((Dorvetec.DorvetecEnums.LinkCellSpacingType)link.CellSpacingTypeProperty().A(this, ParentObjectRunSpace2) == Dorvetec.DorvetecEnums.LinkCellSpacingType.FixedNumberCells)
            {
                // Fixed count: 20 long with 4 cells gives cells of 5. A count below 1 is reported.
                double num = (double)link.StartNameProperty().F(this, ParentObjectRunSpace2);
                int i = (int)num;

                this.SetCellCount(i);

                if (CellCount() < 1)
                {
                    ErrorReporter.Report(this, link.StartNameProperty(), string.Format(ResourceStrings.lE(), CellCount().ToString(), HierarchicalName));
                }

                this.SetCellLength(base.GetMaximumSize() / CellCount());
            }
            else
            {
                // Fixed length: 20 long with cells of 6 gives Floor(20 / 6) = 3 cells. A length of
                // 0 or less is reported.
                this.SetCellLength((double)link.EndNameProperty().F(this, ParentObjectRunSpace2));
                if (CellLength() <= 0)
                {
                    ErrorReporter.Report(this, link.EndNameProperty(), string.Format(ResourceStrings.lb(), ((ElementRunSpace)this).GetRunSpaceContext().ConvertUnits(CellLength(), Dorvetec.DorvetecEnums.UnitType.Length).ToString(), ((ElementRunSpace)this).GetRunSpaceContext().GetUnitLabel(Dorvetec.DorvetecEnums.UnitType.Length), HierarchicalName));
                }

                this.SetCellCount((int)System.Math.Floor(base.GetMaximumSize() / CellLength()));
            }

            // The tracker watches GetHierarchicalDisplayName for a positive crossing at the
            // cell-rounded length, Ceiling(20 / 6) × 6 = 24 for the example; OnCellBoundaryReached
            // then resets the level to 0.
            cellTracker = new CrossTimeTracker(GetHierarchicalDisplayName(), false);
            cellTracker.Start(System.Math.Ceiling(base.GetMaximumSize() / CellLength()) * CellLength(), CrossDirection.Positive, new BreakpointHandler(this.OnCellBoundaryReached), this, false);
        }
        else
        {
            this.SetCellLength(0);
            this.SetCellCount(0);
        }
    }

    /// <summary>
    /// Acts only on its first call. With WithFirstEntity, the watched level is set to that
    /// traveller's Level() so later boundaries line up with it.
    /// </summary>
    public void ApplyAutoAlign(TravelingEntity traveler)
    {
        if (cellsAligned == false)
        {
            cellsAligned = true;

            if ((Dorvetec.DorvetecEnums.LinkAutoAlignCellsOption)link.AutoAlignCellsProperty().A(this, ParentObjectRunSpace2) == Dorvetec.DorvetecEnums.LinkAutoAlignCellsOption.WithFirstEntity)
                GetHierarchicalDisplayName().SetLevel(((Agent2)traveler).IsReportable().Level());
        }
    }

    /// <summary>
    /// Resets the cell level to 0 inside two profiler scopes; each scope may be null and is
    /// disposed in finally even if the reset throws.
    /// </summary>
    private void OnCellBoundaryReached(ScheduledItem item)
    {
        System.Nullable<PerformanceMonitor.ProfilerScope> outerScope = ((ElementRunSpace)this).GetRunSpaceContext().GetProfileTimer()?.A("Reset Movement State");
        try
        {
            System.Nullable<PerformanceMonitor.ProfilerScope> innerScope = ((ElementRunSpace)this).GetRunSpaceContext().GetProfileTimer()?.a("Reset Movement State (" + HierarchicalName + ")", Definition);
            try
            {
                GetHierarchicalDisplayName().SetLevel(0d);
            }
            finally
            {
                if (innerScope.HasValue) innerScope.GetValueOrDefault().Dispose();
            }
        }
        finally
        {
            if (outerScope.HasValue) outerScope.GetValueOrDefault().Dispose();
        }
    }

    #endregion Movement suspension management

    public int MovementHoldCount() => movementHoldCount;

    private void SetMovementHoldCount(int value) => movementHoldCount = value;

    /// <summary>
    /// Only the 0→1 transition schedules the hold event through D(), and only if the event is not
    /// already linked.
    /// </summary>
    public void BeginMovementHold()
    {
        int count = MovementHoldCount();
        this.SetMovementHoldCount(count + 1);

        if (count == 0 && movementHoldEvent.IsLinked() == false)
        {
            this.GetTimeSource().D(movementHoldEvent);
        }

    }

    /// <summary>
    /// On reaching 0 the hold event is unscheduled through F() if linked, and the rate returns to
    /// DesiredSpeed.
    /// </summary>
    public void EndMovementHold()
    {
        int count = MovementHoldCount() - 1;
        this.SetMovementHoldCount(count);
        if (count == 0)
        {
            if (movementHoldEvent.IsLinked())
                this.GetTimeSource().F(movementHoldEvent);

            this.GetHierarchicalDisplayName().SetRate(this.DesiredSpeed.GetValue());
        }
    }

    public double MovementLimit() => movementLimit;

    /// <summary>
    /// Sets the rate ceiling and recomputes the rate at once.
    /// </summary>
    new public void SetMinimumSize(double distance)
    {
        movementLimit = distance;

        UpdateMovementRate();
    }

    /// <summary>
    /// Infinity removes the ceiling.
    /// </summary>
    public void ClearMovementLimit()
    {
        movementLimit = double.PositiveInfinity;

        UpdateMovementRate();
    }

    /// <summary>
    /// Example with limit 5: any suspension gives false; rate 3 with no hold gives false; otherwise
    /// desired speed 6 gives true and 4 gives false.
    /// </summary>
    public bool IsMovementAllowed()
    {
        if (movementSuspensions > 0)
            return false;

        if (GetHierarchicalDisplayName().GetRate() < movementLimit && MovementHoldCount() == 0)
            return false;

        return DesiredSpeed.GetValue() >= movementLimit;
    }

    /// <summary>
    /// Example: limit 4 and desired 6 give 4; any suspension gives 0.
    /// </summary>
    private void UpdateMovementRate()
    {
        double newValue = Math.Min(movementLimit, this.DesiredSpeed.GetValue());
        if (CurrentNumberMovementSuspensions > 0)
            newValue = 0;

        // An unchanged rate fires no rate-change notification, so travellers at the end are
        // signalled directly.
        if (GetHierarchicalDisplayName().GetRate() == newValue)
        {
            // If the value doesn't change, we still need to check if any waiting travelers
            // on the link can proceed.
            SignalTravelersAtEnd();
            return;
        }

        // Otherwise the rate is set when the new value is 0, when updateLock.A() is false, or when
        // the current rate is above the limit.
        if (newValue == 0
            || updateLock.A() == false
            || GetHierarchicalDisplayName().GetRate() > movementLimit)
        {
            this.GetHierarchicalDisplayName().SetRate(newValue);
        }
    }

    /// <summary>
    /// Calls OnLinkRateUnchanged for every leading-edge traveller on this link with BW() set, and
    /// also notifies its flow receiver's constraining flow source when it has one.
    /// </summary>
    private void SignalTravelersAtEnd()
    {
        foreach (QueueItem<EdgeNode> movementItem in MovementItems().Enumerate())
        {
            EdgeNode csOutboundMovement = movementItem.E();
            if (csOutboundMovement.GetEdgeType() == TravelerEdgeType.LeadingEdge
                && csOutboundMovement.GetEntity().BW()
                && csOutboundMovement.GetEntity().bj() == this)
            {
                csOutboundMovement.GetEntity().OnLinkRateUnchanged();

                if (csOutboundMovement.GetEntity().HasFlowReceiver())
                {
                    csOutboundMovement.GetEntity().GetFlowReceiver().ClearConstrainingVolumeFlow().OnFlowSourceChanged(csOutboundMovement.GetEntity().GetFlowReceiver());
                }
            }
        }
    }

    /// <summary>
    /// Reports occupancy statistics from the tracked queue, entry and exit totals, the flow count,
    /// dwell times and the four accumulated growth values, then the base statistics.
    /// </summary>
    public override void GetReportedStatistics(IStatisticsArchive observationStatisticsCollector)
    {
        if (((ElementRunSpace)this).IsReportable())
        {
            // Member1 needs at least one entry and transferBlocked clear.
            StatisticFlag flag = RunInitializationSequence() > 0 && IsTransferBlocked() == false ? StatisticFlag.Member1 : StatisticFlag.Member0;
            string label = StatisticsLabels.biz;
            string subject = StatisticSubject.bJF;

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJp,
                StatisticGroup.bjH,
                subject,
                (IDataSourceInfoProvider)this,
                ResetSizeIndex(),
                label,
                flag,
                UnitType.Unspecified);

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJp,
                StatisticGroup.bjI,
                subject,
                (IDataSourceInfoProvider)this,
                ExecuteOnRunEnding(),
                label,
                flag,
                UnitType.Unspecified);

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJp,
                StatisticGroup.bjh,
                subject,
                (IDataSourceInfoProvider)this,
                EvaluateSizeIndex(),
                label,
                flag,
                UnitType.Unspecified);

            subject = StatisticSubject.bJc;

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJQ,
                StatisticGroup.bjj,
                subject,
                (IDataSourceInfoProvider)this,
                RunInitializationSequence(),
                label,
                flag,
                UnitType.Unspecified);

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJq,
                StatisticGroup.bjj,
                subject,
                (IDataSourceInfoProvider)this,
                RaiseInitialized(),
                label,
                flag,
                UnitType.Unspecified);

            // The flow-count group uses its own average instead of the entry count for its flag.
            flag = UpdateLogResourceUsage() > 0 && IsTransferBlocked() == false ? StatisticFlag.Member1 : StatisticFlag.Member0;
            subject = StatisticSubject.bJF;

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJs,
                StatisticGroup.bjH,
                subject,
                (IDataSourceInfoProvider)this,
                UpdateLogResourceUsage(),
                label,
                flag,
                UnitType.Unspecified);

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJs,
                StatisticGroup.bjI,
                subject,
                (IDataSourceInfoProvider)this,
                GetIsInitialized(),
                label,
                flag,
                UnitType.Unspecified);

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJs,
                StatisticGroup.bjh,
                subject,
                (IDataSourceInfoProvider)this,
                GetResourceState(),
                label,
                flag,
                UnitType.Unspecified);

            // Dwell-time statistics depend on at least one exit.
            flag = RaiseInitialized() > 0 && IsTransferBlocked() == false ? StatisticFlag.Member1 : StatisticFlag.Member0;
            subject = StatisticSubject.bJD;

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJS,
                StatisticGroup.bjH,
                subject,
                (IDataSourceInfoProvider)this,
                AverageDwellTime(),
                label,
                flag,
                UnitType.Time);

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJS,
                StatisticGroup.bjI,
                subject,
                (IDataSourceInfoProvider)this,
                GetSupportsFacilityView(),
                label,
                flag,
                UnitType.Time);

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJS,
                StatisticGroup.bjh,
                subject,
                (IDataSourceInfoProvider)this,
                GetDepthLevel(),
                label,
                flag,
                UnitType.Time);

            // The four accumulated values are flagged Member1 only while transferBlocked is set.
            flag = IsTransferBlocked() ? StatisticFlag.Member1 : StatisticFlag.Member0;
            label = StatisticsLabels.bJC;
            subject = StatisticSubject.bJc;
            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJY,
                StatisticGroup.bjj,
                subject,
                (IDataSourceInfoProvider)this,
                GetHasSizeExpression(),
                label,
                flag,
                UnitType.Volume);

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJZ,
                StatisticGroup.bjj,
                subject,
                (IDataSourceInfoProvider)this,
                GetMinimumSize(),
                label,
                flag,
                UnitType.Weight);

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJy,
                StatisticGroup.bjj,
                subject,
                (IDataSourceInfoProvider)this,
                GetMaximumSize(),
                label,
                flag,
                UnitType.Volume);

            observationStatisticsCollector.ReportStatistic(
                QueueStatisticNames.bJz,
                StatisticGroup.bjj,
                subject,
                (IDataSourceInfoProvider)this,
                GetNominalSize(),
                label,
                flag,
                UnitType.Weight);

            base.GetReportedStatistics(observationStatisticsCollector);
        }
    }

    /// <summary>
    /// Returns false only for IsTracked(); every other state variable returns true.
    /// </summary>
    public override bool ReportStateStatistics(StateRunSpace currentStateVariable)
    {
        if (currentStateVariable == this.IsTracked())
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Resolves each of the seven interface processes to this instance's ProcessFlow; one that is
    /// not defined or not a ProcessFlow leaves its field null.
    /// </summary>
    protected override void CacheInterfaceProcessRunSpaces()
    {
        base.CacheInterfaceProcessRunSpaces();

        FacilityModel linkRuntimeElement = this.Definition.definition as FacilityModel;

        {
            ProcessElement process;

            process = linkRuntimeElement.GetInterfaceProcess(LinkInterfaceProcess.OnEntered);
            onEnteredProcess = ((Element)process)?.GetRunSpace(this) as ProcessFlow;

            process = linkRuntimeElement.GetInterfaceProcess(LinkInterfaceProcess.OnExited);
            onExitedProcess = ((Element)process)?.GetRunSpace(this) as ProcessFlow;

            process = linkRuntimeElement.GetInterfaceProcess(LinkInterfaceProcess.OnReachedEnd);
            onReachedEndProcess = ((Element)process)?.GetRunSpace(this) as ProcessFlow;

            process = linkRuntimeElement.GetInterfaceProcess(LinkInterfaceProcess.OnCollided);
            onCollidedProcess = ((Element)process)?.GetRunSpace(this) as ProcessFlow;

            process = linkRuntimeElement.GetInterfaceProcess(LinkInterfaceProcess.OnCollisionCleared);
            onCollisionClearedProcess = ((Element)process)?.GetRunSpace(this) as ProcessFlow;

            process = linkRuntimeElement.GetInterfaceProcess(LinkInterfaceProcess.OnTrailingEdgeEntered);
            onTrailingEdgeEnteredProcess = ((Element)process)?.GetRunSpace(this) as ProcessFlow;

            process = linkRuntimeElement.GetInterfaceProcess(LinkInterfaceProcess.OnTurnedAround);
            onTurnedAroundProcess = ((Element)process)?.GetRunSpace(this) as ProcessFlow;
        }
    }

    /// <summary>
    /// Each Fire method runs its cached process for the traveller only if it exists and has
    /// routable exits; otherwise the call does nothing.
    /// </summary>
    internal void FireOnEntered(TravelingEntity traveler)
    {
        if (onEnteredProcess != null && onEnteredProcess.HasRoutableExits)
            onEnteredProcess.ExecuteProcess(traveler, null, null, null, null, default(ConstraintFilter), false, false);
    }

    internal void FireOnExited(TravelingEntity traveler)
    {
        if (onExitedProcess != null && onExitedProcess.HasRoutableExits)
            onExitedProcess.ExecuteProcess(traveler, null, null, null, null, default(ConstraintFilter), false, false);
    }

    internal void FireOnReachedEnd(TravelingEntity traveler)
    {
        if (onReachedEndProcess != null && onReachedEndProcess.HasRoutableExits)
            onReachedEndProcess.ExecuteProcess(traveler, null, null, null, null, default(ConstraintFilter), false, false);
    }

    internal void FireOnCollided(TravelingEntity traveler)
    {
        if (onCollidedProcess != null && onCollidedProcess.HasRoutableExits)
            onCollidedProcess.ExecuteProcess(traveler, null, null, null, null, default(ConstraintFilter), false, false);
    }

    internal void FireOnCollisionCleared(TravelingEntity traveler)
    {
        if (onCollisionClearedProcess != null && onCollisionClearedProcess.HasRoutableExits)
            onCollisionClearedProcess.ExecuteProcess(traveler, null, null, null, null, default(ConstraintFilter), false, false);
    }

    internal void FireOnTrailingEdgeEntered(TravelingEntity traveler)
    {
        if (onTrailingEdgeEnteredProcess != null && onTrailingEdgeEnteredProcess.HasRoutableExits)
            onTrailingEdgeEnteredProcess.ExecuteProcess(traveler, null, null, null, null, default(ConstraintFilter), false, false);
    }

    internal void FireOnTurnedAround(TravelingEntity traveler)
    {
        if (onTurnedAroundProcess != null && onTurnedAroundProcess.HasRoutableExits)
            onTurnedAroundProcess.ExecuteProcess(traveler, null, null, null, null, default(ConstraintFilter), false, false);
    }

    /// <summary>
    /// firstRun sets up queues, capacity, rules, cells, speed and traffic state; firstReplication
    /// resets counters and takes the statistics baselines.
    /// </summary>
    public override void Initialize(bool firstRun, bool firstReplication)
    {
        base.Initialize(firstRun, firstReplication);

        if (firstRun)
        {
            link.A(this, false);

            // Setup the movement queue
            this.IsTracked().SetRanking(QueueRanking.FirstInFirstOut, null);
            // The ranking comes from a property; the rank expression and RemoveQueuedEntity are
            // handed to the entry queue with it.
            this.GetNameWithDisplay().SetRanking((Dorvetec.DorvetecEnums.QueueRanking)link.GetForwardDistanceSource().A(this, ParentObjectRunSpace2), link.GetReverseDistanceSource(), RemoveQueuedEntity);

            // Setup the outbound movement queue.
            MovementItems().Drain(Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut);

            // Set the traveler capacity
            double capacity = Math.Floor((double)link.GetInputDistanceSource().F(this, ParentObjectRunSpace2));
            // Capacity is floored, so 3.7 becomes 3. lastCapacity is set before the write, so if
            // the write reaches OnCapacityChanged the value is not above lastCapacity and no
            // admission pass runs.
            this.lastCapacity = capacity;
            this.GetElementData().SetDoubleValue(capacity);

            //update our count by the number in transit or waiting to transfer for the link capacity
            this.SetAvailableCapacity(this.ComputeAvailableCapacity());

            // Set the Inbound Queue Rule
            this.SetDirectionRule((Dorvetec.DorvetecEnums.TrafficDirectionRule)link.GetOutputConstraintSource().A(this, ParentObjectRunSpace2));
            // Cells are laid out after the capacity and rule are set.
            this.InitializeCells();

            this.DesiredSpeed.SetValue((double)link.GetFacilityObject().F(this, ParentObjectRunSpace2));

            // The rule value is converted from double to int, so 2.9 becomes 2.
            this.IsRoot().SetIntegerValue((int)(double)link.GetOutputDistanceSource().F(this, ParentObjectRunSpace2));

            // A link whose length is not fixed and evaluates to 0 is marked in transfer;
            // AdmitTraveler and ReleaseTraveler then skip pending bookkeeping, and
            // UpdateFlowTotals uses the given traveller alone.
            if (!link.LengthIsFixedProperty().A(this, ParentObjectRunSpace2) && (double)link.LengthProperty().F(this, ParentObjectRunSpace2) == 0.0)
                this.SetInTransfer(true);
            else
                this.SetInTransfer(false);

            this.SetNumberInFlow(0);

            this.SetTrafficDirection(Dorvetec.DorvetecEnums.TrafficDirection.None);

            this.SetTransferBlocked(false);
        }

        if (firstReplication)
        {
            this.IsTracked().EnableStatistics();
            this.GetNameWithDisplay().EnableStatistics();

            this.SetTotalEntered(0);
            this.SetTotalExited(0);
            // Minimum and maximum restart from the current count rather than from zero, so
            // travellers already on the link are included.
            this.minimumNumberInFlow = this.ExecuteOnWarmUpEnding();
            this.maximumNumberInFlow = this.ExecuteOnWarmUpEnding();
            this.flowArea = 0;
            this.lastFlowChangeTime = this.GetTimeSource().d();
            // The four baselines taken here are subtracted by the reported growth values.
            this.areaBaseline = this.GetRunSpaceOwner().GetLevel();
            this.dimensionBaseline = this.GetStartingCost().GetLevel();
            this.weightedAreaBaseline = this.ReleaseChildrenOnRun().GetLevel();
            this.weightedDimensionBaseline = this.ResetStateFlags().GetLevel();
            this.statisticsStartTime = this.GetTimeSource().d();
        }
    }


    private bool isInTransfer;

    #region Outbound Traffic

    /// <summary>
    /// Set only in Initialize from the length properties.
    /// </summary>
    public bool IsInTransfer() => isInTransfer;

    private void SetInTransfer(bool value) => isInTransfer = value;
    #endregion Outbound Traffic

    #region Link Definition properties - could be user defined
    private Dorvetec.DorvetecEnums.LinkType connectionType;

    /// <summary>
    /// Set from outside through SetConnectionType; Unidirectional accepts only Forward traffic and
    /// Bidirectional allows traffic owners and the turned-around priority scan.
    /// </summary>
    public Dorvetec.DorvetecEnums.LinkType ConnectionType() => connectionType;

    internal void SetConnectionType(Dorvetec.DorvetecEnums.LinkType value) => connectionType = value;

    public int SegmentCount() => link.SegmentCount;

    /// <summary>
    /// Segment end distances from the start node; ReleaseToNextLink indexes it by segment, so it
    /// must have one entry per segment.
    /// </summary>
    private double[] cumulativeDistances;

    public double[] CumulativeDistances() => cumulativeDistances;

    internal void SetCumulativeDistances(double[] value) => cumulativeDistances = value;

    public DoubleVector3[] SegmentVectors() => link.SegmentDirections;


    private TransferNode startNode;
    /// <summary>
    /// Resolved on first use and cached; a node that is not a TransferNode gives null and is looked
    /// up again on the next call.
    /// </summary>
    public TransferNode StartNode() => startNode ?? (startNode = ((Element)link.BeginNode).GetRunSpace(this.ParentObjectRunSpace2) as TransferNode);


    private TransferNode endNode;
    public TransferNode EndNode() => endNode ?? (endNode = ((Element)link.EndNode).GetRunSpace(this.ParentObjectRunSpace2) as TransferNode);

    /// <summary>
    /// The start node stands for the link's location, and assigning a location at run time always
    /// throws.
    /// </summary>
    public override ObjectRunSpace ObjectUsedAsMyLogicalLocation => this.StartNode();
    public override bool SupportsRuntimeLocationAssignment => false;
    public override void SetLocation(Location2 location, ObjectRunSpace.LocationAssignmentMode mode) => throw new System.NotSupportedException("Setting a location is not supported for Link objects.");
    #endregion Link Definition properties - could be user defined

    #region Transportation
    new public Location2 SetNominalSize(double distance) => link.B(distance, this);

    public DoubleVector3 GetOrientationAt(double distance) => link.b(distance, this);

    public IEnumerable<Location2> GetLocationsInRange(double start, double end, DoubleVector3 normal) => link.A(start, end, normal, this);

    public LinkFlowConstraintMode FlowConstraint() => this.linkElement.FlowConstraintMode;

    /// <summary>
    /// Sets the rates of the four accumulated values from traveller volume, outflow and density;
    /// non-volumetric travellers leave them unchanged.
    /// </summary>
    public void UpdateFlowTotals(TravelingEntity t)
    {
        if (t.IsVolumetric() == false)
            return;

        double n = 0;
        double n1 = 0;
        double n2 = 0;
        double n3 = 0;
        // In transfer, only the given traveller counts; otherwise the parameter is reused for
        // every leading edge in the movement queue.
        if (this.IsInTransfer())
        {
            var entityArea = t.GetCurrentVolume();
            var entityDimen = t.GetOutflowRate();

            n = entityArea;
            n2 = entityArea * t.GetDensity();

            n1 = entityDimen;
            n3 = entityDimen * t.GetDensity();
        }
        else
        {
            foreach (QueueItem<EdgeNode> t1 in this.MovementItems().Enumerate())
            {
                var outboundMovement = t1.E();
                if (outboundMovement.GetEdgeType() == TravelerEdgeType.LeadingEdge)
                {
                    t = outboundMovement.GetEntity();

                    var entityArea = t.GetCurrentVolume();
                    var entityDimen = t.GetOutflowRate();

                    // Example: two leading edges with volumes 2 and 3 and densities 10 and 1 give
                    // n = 5 and n2 = 2 × 10 + 3 × 1 = 23.
                    n += entityArea;
                    n2 += entityArea * t.GetDensity();

                    n1 += entityDimen;
                    n3 += entityDimen * t.GetDensity();
                }
            }
        }

        this.GetRunSpaceOwner().SetRate(n);
        this.ReleaseChildrenOnRun().SetRate(n2);
        this.GetStartingCost().SetRate(n1);
        this.ResetStateFlags().SetRate(n3);
    }

    /// <summary>
    /// Example: limit 2, area 3 and share 0.5 give a volume rate of 3, and density 4 gives a weight
    /// rate of 12. A held or suspended link returns 0; any unit type not listed returns infinity.
    /// </summary>
    public double GetFlowRate(TravelingEntity t, Dorvetec.DorvetecEnums.FlowRateUnitType flowUnitType)
    {
        if (CanMove() == false)
            return 0;
        if (this.IsMovementAllowed())
        {
            // Flow = limit × cross-section area at full depth × GetCrossSectionShare(). A rate that is not limited
            // returns infinity.
            double n = movementLimit * this.GetAreaForHeight(((ObjectRunSpace)this).GetHierarchicalNameWithDisplay().N()) * t.GetCrossSectionShare();
            switch (flowUnitType)
            {
                case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                    return n;
                case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                    return n * t.GetDensity();
            }
        }
        return double.PositiveInfinity;
    }

    /// <summary>
    /// Stores the rate in both units: a weight rate of 12 at density 4 stores 3 and 12; a volume
    /// rate of 3 at that density stores 3 and 12.
    /// </summary>
    public void SetFlowRate(TravelingEntity t, Dorvetec.DorvetecEnums.FlowRateUnitType flowUnitType, double totalFlowRate)
    {
        switch (flowUnitType)
        {
            case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
                this.NeedsDefaultCostCenter().SetValue(totalFlowRate);
                this.IsParentCostCenterStale().SetValue(totalFlowRate * t.GetDensity());
                break;

            case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
                this.NeedsDefaultCostCenter().SetValue(totalFlowRate / t.GetDensity());
                this.IsParentCostCenterStale().SetValue(totalFlowRate);
                break;
        }
    }

    private IShapeGeometry crossSection;

    /// <summary>
    /// Untransformed movement cross section area and scalar dimension for area.
    /// </summary>
    public IShapeGeometry CrossSection()
    {
        // Built on the first call and reused; later changes to the shape or height properties are
        // not read again.
        if (crossSection == null)
        {
            Dorvetec.DorvetecEnums.LinkCrossSectionShape linkAreaShape = (Dorvetec.DorvetecEnums.LinkCrossSectionShape)this.link.CrossSectionShapeProperty().A(this, this.ParentObjectRunSpace2);
            double sectionHeight = (double)this.link.CrossSectionHeightProperty().F(this, this.ParentObjectRunSpace2);
            // A negative, infinite or NaN height is reported, and the cross section is still built
            // from it.
            if (sectionHeight < 0.0 || double.IsInfinity(sectionHeight) || double.IsNaN(sectionHeight))
                ErrorReporter.Report(this, this.link.CrossSectionHeightProperty(), string.Format(ResourceStrings.lC(), sectionHeight, this.HierarchicalName));

            double length = ((ObjectRunSpace)this).GetHierarchicalNameWithDisplay().m();
            var depth = ((ObjectRunSpace)this).GetHierarchicalNameWithDisplay().N();

            crossSection = LinkElement.CrossSectionFactory.CreateCrossSection(linkAreaShape, length, depth, sectionHeight);
        }

        return crossSection;
    }

    /// <summary>
    /// Return the height for a given area.
    /// </summary>
    /// <param name="area"></param>
    internal double GetHeightForArea(double area) => System.Math.Min(((ObjectRunSpace)this).GetHierarchicalNameWithDisplay().N(), this.CrossSection().HeightForArea(area));

    /// <summary>
    /// Returns the area for a given height.
    /// </summary>
    /// <param name="height"></param>
    internal double GetAreaForHeight(double height) => this.CrossSection().AreaForHeight(height);

    /// <summary>
    /// Converts the link cross section to an array of vertex points.
    /// </summary>
    /// <param name="height"></param>
    public PointF[] GetShapeApproximation(double height) => this.CrossSection().ShapeApproximationForHeight(height);

    #endregion Transportation

    /// <summary>
    /// Creates the data object that RuntimeData later casts back.
    /// </summary>
    protected override IElementData CreateElementData() => new LinkRuntimeData(this);

    internal ILinkRuntimeData RuntimeData() => ((ElementRunSpace)this).GetElementData() as ILinkRuntimeData;

    /// <summary>
    /// Unpacks the tuple stored by BeginTransfer; the tuple's types must match what was stored
    /// there, or the cast yields null.
    /// </summary>
    private void OnDeferredTransfer(ScheduledItem scheduled)
    {
        var item = scheduled.State() as Tuple<TravelingEntity, TokenRunSpace, bool>;

        this.CompleteTransfer(item.Item1, item.Item2, item.Item3);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "HAA0101:Array allocation for params parameter", Justification = "Concern is a false positive")]
    private void OnDeferredEndOfLink(ScheduledItem scheduled)
    {
        var item = scheduled.State() as Tuple<TravelingEntity, double>;

        this.CompleteEndOfLink(item.Item1, item.Item2);
    }

    /// <summary>
    /// The traveller's trailing edge enters the link once its head has moved the length of it that
    /// still lies behind the link (GetLengthBehindHeadLink) at its speed: then it has left where it came from, the link
    /// takes the next traveller from its entry queue and the link's OnTrailingEdgeEntered process runs.
    /// </summary>
    private void ScheduleTrailingEdgeEntered(TravelingEntity t)
    {
        ScheduledItem csPendingEvent = this.GetTimeSource().a().A();
        // Example: 6 still behind at velocity 2 schedules the event 3 after the d() reading.
        csPendingEvent.DueTime(this.GetTimeSource().d() + t.GetLengthBehindHeadLink() / ((Agent2)t).IsReportable().GetVelocity());
        csPendingEvent.State(t);
        csPendingEvent.Handler(new BreakpointHandler(this.OnTrailingEdgeEntered));
        this.GetTimeSource().A(csPendingEvent);
    }

    private void OnTrailingEdgeEntered(ScheduledItem scheduled)
    {
        var t = (TravelingEntity)scheduled.State();
        // Ignored if the pending entry has changed since scheduling, so a traveller turned around
        // or taken off meanwhile does not clear another's entry.
        if (this.PendingEntity() != t)
            return;

        this.ClearPendingEntity();
        this.FireOnTrailingEdgeEntered(t);
    }

    /// <summary>
    /// Scheduled by DeferEndOfLink at the leader's CollisionTime; completes like
    /// OnDeferredEndOfLink and removes the traveller from the deferred set.
    /// </summary>
    private void OnLeaderDeferredEndOfLink(ScheduledItem scheduled)
    {
        var item = scheduled.State() as Tuple<TravelingEntity, double>;

        this.CompleteEndOfLink(item.Item1, item.Item2);
    }
}

#pragma warning restore RCS1213 // 'void .cctor()' is redundant.
#pragma warning restore IDE1006
#pragma warning restore CA2208
#pragma warning restore SX1309
#pragma warning restore CA1019
#pragma warning restore CA1065
#pragma warning restore RCS1036
#pragma warning restore RCS1138
#pragma warning restore RCS1163
