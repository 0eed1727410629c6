/*
 * Keeps the run-time stock record for one stock location of a material. It tracks the quantity on
 * hand, in total and per lot id; quantities held against reservation entries; backordered
 * quantities; the NetBackorders figure; a queue of waiting orders; and the statistics read through
 * the public accessors. Receipts and withdrawals all pass through ReceiveStock. The callers of
 * ReceiveStock are ProcessOrderAllocation, ScheduleProduction, OnProductionCompleted and the
 * state-change callback. Each change refreshes the running integrals, the cached inventory
 * position and the fill-cycle tracker. When MaterialRunSpace is a different run space, most
 * changes are repeated on its run logic, so a parent record adds up the records below it.
 * Initialize wires the policies before orders flow, ResetStatistics opens a statistics window, and
 * Reset empties the record and pulls its calendar items.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Memory;
using App.Model;
using App.Storage;
using App.Support2;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Csv;
using Engine;
using Resources;
using Dorvetec.DorvetecEnums;

using StockRequirement = App.FunctionBases.StockRequirement;

namespace Logs;

/// <summary>
/// The two state objects and the queue are built elsewhere and handed in. Subscribing to the states
/// lets a model write to either state come back as a stock or backorder adjustment.
/// </summary>
internal sealed class StockBuffer
{
    /// <summary>
    /// Built once in the constructor by ItemSetFactory.A over productionRecords. It is the object
    /// returned by ProductionEvents and GetStockReservations.
    /// </summary>
    private readonly ReadOnlyList<StockReservation> productionEvents;
    private readonly ElementRunSpace runSpace;
    private readonly SimulationRun simulationRun;
    private readonly CalendarCore calendar;
    /// <summary>
    /// Mirrors OnHand. Every ReceiveStock writes it, and a write from the model is turned into a
    /// ReceiveStock call by OnOnHandStateChanged.
    /// </summary>
    private readonly DoubleState onHandState;
    /// <summary>
    /// Mirrors NetBackorders. AdjustNetBackorders writes it, and OnBackorderStateChanged turns
    /// outside writes into an adjustment.
    /// </summary>
    private readonly DoubleState netBackorderState;
    private readonly QueueState<StockRequirement> orderQueue;
    /// <summary>
    /// Its handler runs AllocateQueuedOrders. ScheduleAllocation hands it to the calendar only when
    /// it is not already linked, so many requests in a row lead to a single allocation pass.
    /// </summary>
    private readonly ScheduledItem allocationEvent;
    /// <summary>
    /// Its handler is OnReviewEvent, which asks the replenishment policy for a reorder.
    /// ScheduleReview enters it only when unlinked, so repeated triggers give one review.
    /// </summary>
    private readonly ScheduledItem reviewEvent;
    private readonly OrderTally orderTally;
    private readonly FillCycleTracker fillCycleTracker;
    private readonly BreakpointHandler productionHandler;
    /// <summary>
    /// Ledger used for ConstraintScope.Request. globalConstraints serves
    /// ConstraintScope.RequestedItem, and any other scope touches neither.
    /// </summary>
    private readonly ConstraintLedger localConstraints;
    private readonly ConstraintLedger globalConstraints;
    private bool logStockChanges;
    private bool logReplenishment;
    /// <summary>
    /// Start of the current statistics window, set by ResetStatistics. AverageOnHand,
    /// TimeAverageDemand and the fill-cycle figures divide by the span since this value.
    /// </summary>
    private double statisticsStartTime;
    /// <summary>
    /// With onHandIntegral, holds the area under OnHand up to this stamp. OnHandIntegral() extends
    /// it to the present, and ReceiveStock stores that extension before the level changes.
    /// </summary>
    private double onHandTimestamp;
    private double onHandIntegral;
    private ExpressionProperty unitCostExpression;
    private bool unitCostEnabled;
    /// <summary>
    /// Backing field of NetPosition. Writing the property raises LevelChanged on a change. Writing
    /// this field directly, as the currentOnly and no-notify paths do, changes the value silently.
    /// </summary>
    private double netPosition;
    /// <summary>
    /// Sum over all owners of min(reservedByOwner, backorderByOwner).
    /// UpdateReservedBackorderOverlap maintains it incrementally, and InventoryPosition uses it so
    /// an owner's quantity is not subtracted twice.
    /// </summary>
    private double reservedBackorderOverlap;
    private ExpressionProperty backorderAllowedExpression;
    private bool backorderAllowedEnabled;
    private ExpressionProperty demandAcceptedExpression;
    private bool demandAcceptedEnabled;
    private AllowBackorderPolicy backorderPolicy;
    private ExpressionProperty backorderPolicyExpression;
    private ObjectReferenceProperty backorderProcessProperty;
    private ProcessFlow backorderProcess;
    /// <summary>
    /// With demandIntegral, holds the area under DemandTotal up to this stamp. DemandIntegral()
    /// extends it, and RecordBackorder stores the extension before DemandTotal moves.
    /// </summary>
    private double demandTimestamp;
    private double demandIntegral;
    private ExpressionProperty backorderLimitExpression;
    private ObjectReferenceProperty releaseProcessProperty;
    private ProcessFlow releaseProcess;
    /// <summary>
    /// Null means stale. Every method that changes OnHand, NetBackorders, DemandTotal,
    /// BackorderQuantity or the overlap clears it, and InventoryPosition recomputes it on the next
    /// read.
    /// </summary>
    private double? cachedInventoryPosition;
    private InventoryReviewPeriod reviewPeriod;
    private TimerTask reviewTimer;
    private PolicyBinding policyBinding;
    private ReplenishmentContext replenishmentContext;
    private ObjectReferenceProperty replenishProcessProperty;
    private ProcessFlow replenishProcess;
    /// <summary>
    /// Keyed by the lotId string passed to ReceiveStock. A lot's entry can go negative or infinite
    /// just as OnHand can.
    /// </summary>
    private readonly Dictionary<string, double> onHandByName = new Dictionary<string, double>();
    /// <summary>
    /// The StockReservation records added and removed through AddProductionRecord and
    /// RemoveProductionRecord. The consume loops and SumByOwnerAndName scan it in list order.
    /// </summary>
    private readonly List<StockReservation> productionRecords = new List<StockReservation>();
    /// <summary>
    /// Signed totals from AddComponentStock, keyed by the entry's owner. reservedByName is keyed by
    /// component id and reservedByComponent by the whole entry. All three move together by the same
    /// amount.
    /// </summary>
    private readonly Dictionary<ObjectRunSpace, double> reservedByOwner = new Dictionary<ObjectRunSpace, double>();
    private readonly Dictionary<string, double> reservedByName = new Dictionary<string, double>();
    private readonly Dictionary<ReservationRequest, double> reservedByComponent = new Dictionary<ReservationRequest, double>();
    /// <summary>
    /// Number of records per entry. The count goes up in AddProductionRecord and down in
    /// RemoveProductionRecord, and the key stays after the count falls to zero.
    /// </summary>
    private readonly Dictionary<ReservationRequest, int> recordCountByComponent = new Dictionary<ReservationRequest, int>();
    /// <summary>
    /// Signed totals from RecordBackorder per owner. These are compared with reservedByOwner to
    /// keep reservedBackorderOverlap.
    /// </summary>
    private readonly Dictionary<ObjectRunSpace, double> backorderByOwner = new Dictionary<ObjectRunSpace, double>();
    /// <summary>
    /// One entry per delayed production still waiting in the calendar. OnProductionCompleted finds
    /// an entry by its calendar item, and Reset pulls them all.
    /// </summary>
    private readonly List<PendingProduction> pendingProductions = new List<PendingProduction>();

    /// <summary>
    /// Only run-space wiring happens here. Material, stock site and policies arrive later through
    /// Initialize, so no order or stock call should come before Initialize.
    /// </summary>
    internal StockBuffer(ElementRunSpace runSpace, DoubleState onHandState, DoubleState netBackorderState, QueueState<StockRequirement> orderQueue)
    {
        this.runSpace = runSpace;
        simulationRun = runSpace.GetRunSpaceContext();
        calendar = runSpace.GetTimeSource();
        this.onHandState = onHandState;
        this.onHandState.SubscribeStateChange(new ContextAction(OnOnHandStateChanged), default(StateRunSpace.ArrayIndex?));
        this.netBackorderState = netBackorderState;
        this.netBackorderState.SubscribeStateChange(new ContextAction(OnBackorderStateChanged), default(StateRunSpace.ArrayIndex?));
        this.orderQueue = orderQueue;
        productionHandler = new BreakpointHandler(OnProductionCompleted);
        // Both calendar items start inactive with their handlers attached. They only enter the
        // calendar through ScheduleAllocation or ScheduleReview.
        allocationEvent = calendar.a().A();
        allocationEvent.IsActive(false);
        allocationEvent.Handler(new BreakpointHandler(OnAllocationEvent));
        reviewEvent = calendar.a().A();
        reviewEvent.IsActive(false);
        reviewEvent.Handler(new BreakpointHandler(OnReviewEvent));
        orderTally = new OrderTally(this);
        fillCycleTracker = new FillCycleTracker(this, calendar);
        localConstraints = new ConstraintLedger(this);
        globalConstraints = new ConstraintLedger(this);
        productionEvents = ItemSetFactory.A<StockReservation>(productionRecords);
    }

    /// <summary>
    /// Raised only by the NetPosition setter, and only when FloatComparer.A does not match the old
    /// and new values. The event args carry the old value then the new one.
    /// </summary>
    public event EventHandler<LevelChangedEventArgs> LevelChanged;

    public InventoryElementRunSpace MaterialRunSpace { get; private set; }

    public BreakpointRunSpace StockRunSpace { get; private set; }

    /// <summary>The site the stock is held at (StockRunSpace), as a lot allocation's source and destination site are read.</summary>
    public BreakpointRunSpace Hsx => StockRunSpace;

    public double OnHand { get; private set; }

    /// <summary>
    /// Time-weighted mean of OnHand since statisticsStartTime, with spans taken from calendar.d().
    /// Example: 10 held for 2 units then 4 held for 3 units gives (20 + 12) / 5 = 6.4. With no
    /// elapsed span it returns the current OnHand.
    /// </summary>
    public double AverageOnHand
    {
        get
        {
            double elapsed = calendar.d() - statisticsStartTime;
            if (elapsed <= 0d)
            {
                return OnHand;
            }
            return OnHandIntegral() / elapsed;
        }
    }

    /// <summary>
    /// ResetStatistics sets PeakLevel and TroughLevel to OnHand. After that, only ReceiveStock
    /// widens them.
    /// </summary>
    public double PeakLevel { get; private set; }

    public double TroughLevel { get; private set; }

    /// <summary>
    /// Sum of the magnitudes of negative ReceiveStock quantities. TotalReceived sums the
    /// non-negative ones, skipping currentOnly calls.
    /// </summary>
    public double TotalWithdrawn { get; private set; }

    public double TotalReceived { get; private set; }

    public double AccruedCost { get; private set; }

    /// <summary>
    /// Total added through AddComponentStock; a negative quantity there lowers it. NetPosition is
    /// OnHand minus this value.
    /// </summary>
    public double BackorderQuantity { get; private set; }

    public ReadOnlyList<StockReservation> ProductionEvents
    {
        get
        {
            return productionEvents;
        }
    }

    /// <summary>
    /// The setter compares old and new values through FloatComparer.A so that tiny drifts raise no
    /// LevelChanged.
    /// </summary>
    public double NetPosition
    {
        get
        {
            return netPosition;
        }
        private set
        {
            double previous = netPosition;
            netPosition = value;
            if (!FloatComparer.A(netPosition, previous, 1E-09, 1E-12))
            {
                LevelChanged?.Invoke(this, new LevelChangedEventArgs(previous, netPosition));
            }
        }
    }

    /// <summary>
    /// Running total of RecordBackorder quantities, which may be negative. TimeAverageDemand
    /// integrates it over time.
    /// </summary>
    public double DemandTotal { get; private set; }

    public double TimeAverageDemand
    {
        get
        {
            double elapsed = calendar.d() - statisticsStartTime;
            if (elapsed <= 0d)
            {
                return DemandTotal;
            }
            return DemandIntegral() / elapsed;
        }
    }

    /// <summary>
    /// Lowest DemandTotal seen since ResetStatistics. RecordBackorder lowers it, and
    /// ResetStatistics restarts it from the current DemandTotal instead of zero.
    /// </summary>
    public double FulfilledDemand { get; private set; }

    /// <summary>
    /// Highest DemandTotal seen since ResetStatistics, raised in RecordBackorder.
    /// </summary>
    public double FulfillmentFloor { get; private set; }

    /// <summary>
    /// Changed only through AdjustNetBackorders. A reorder in OnReviewEvent raises it. Production
    /// flagged recordAsOrderReceived lowers it, but never below zero.
    /// </summary>
    public double NetBackorders { get; private set; }

    /// <summary>
    /// The spike demand and the three zone sizes stay null until their setters run, either from the
    /// replenishment context or from a child buffer.
    /// </summary>
    public double? QualifiedSpikeDemand { get; private set; }

    public double? RedZoneSize { get; private set; }

    public double? YellowZoneSize { get; private set; }

    public double? GreenZoneSize { get; private set; }

    /// <summary>
    /// The order counters below all come from orderTally. ResetStatistics clears them, and the
    /// NotifyNewDemand, ReleaseBackorder, ReleaseBackorderOrder, RetractOrder and fill calls feed
    /// them.
    /// </summary>
    public int ReceivedOrderCount
    {
        get
        {
            return orderTally.ReceivedOrderCount;
        }
    }

    public double ReceivedQuantity
    {
        get
        {
            return orderTally.ReceivedQuantity;
        }
    }

    public int BackorderedOrderCount
    {
        get
        {
            return orderTally.BackorderedOrderCount;
        }
    }

    public double BackorderedQuantity
    {
        get
        {
            return orderTally.BackorderedQuantity;
        }
    }

    public int AllocatedOrderCount
    {
        get
        {
            return orderTally.AllocatedOrderCount;
        }
    }

    public double AllocatedQuantity
    {
        get
        {
            return orderTally.AllocatedQuantity;
        }
    }

    public double ImmediateFillPercent
    {
        get
        {
            return orderTally.ImmediateFillPercent;
        }
    }

    public double BackorderFillPercent
    {
        get
        {
            return orderTally.BackorderFillPercent;
        }
    }

    /// <summary>
    /// The fill-cycle figures come from fillCycleTracker, which watches whether OnHand is at or
    /// below zero.
    /// </summary>
    public int FillCycleCount
    {
        get
        {
            return fillCycleTracker.CycleCount;
        }
    }

    public double AverageFillCycleTime
    {
        get
        {
            return fillCycleTracker.AverageCycleTime;
        }
    }

    public double FillCycleExposure
    {
        get
        {
            return fillCycleTracker.CycleIntegral;
        }
    }

    public double FillCycleRate
    {
        get
        {
            return fillCycleTracker.CycleRate;
        }
    }

    /// <summary>
    /// Each named accessor has a short-named twin returning the same value. The names do not always
    /// match the property read: QuantityReserved returns BackorderQuantity, QuantityBackordered
    /// returns DemandTotal, and the Minimum/MaximumQuantityBackordered pair return FulfilledDemand
    /// and FulfillmentFloor.
    /// </summary>
    public double AverageQuantityInStock() => AverageOnHand;

    public double C() => AverageOnHand;

    public double MinimumQuantityInStock() => TroughLevel;

    public double c() => TroughLevel;

    public double MaximumQuantityInStock() => PeakLevel;

    public double D() => PeakLevel;

    public double QuantityConsumed() => TotalWithdrawn;

    public double d() => TotalWithdrawn;

    public double QuantityProduced() => TotalReceived;

    public double E() => TotalReceived;

    public double QuantityReserved() => BackorderQuantity;

    public double F() => BackorderQuantity;

    /// <summary>
    /// Reads reservedByOwner through OnHandByOwner, so it returns the owner's total from
    /// AddComponentStock, or 0 for an unknown owner.
    /// </summary>
    public double QuantityReservedTo(ObjectRunSpace owner) => OnHandByOwner(owner);

    public double A(ObjectRunSpace owner) => OnHandByOwner(owner);

    public double PeggedQuantityInStock(string lotId) => OnHandByName(lotId);

    public double A(string lotId) => OnHandByName(lotId);

    /// <summary>
    /// Reads reservedByName, which is keyed by component id, through BackorderByName.
    /// </summary>
    public double PeggedQuantityReserved(string lotId) => BackorderByName(lotId);

    /// <summary>
    /// Scans every record in productionRecords, so its cost grows with the number of live records.
    /// </summary>
    public double PeggedQuantityReservedTo(ObjectRunSpace owner, string lotId) => SumByOwnerAndName(owner, lotId);

    public double A(ObjectRunSpace owner, string lotId) => SumByOwnerAndName(owner, lotId);

    public double QuantityBackordered() => DemandTotal;

    public double h() => DemandTotal;

    public double AverageQuantityBackordered() => TimeAverageDemand;

    public double I() => TimeAverageDemand;

    public double MinimumQuantityBackordered() => FulfilledDemand;

    public double i() => FulfilledDemand;

    public double MaximumQuantityBackordered() => FulfillmentFloor;

    public double J() => FulfillmentFloor;

    /// <summary>
    /// The order counts are ints widened to double so that every accessor in this group has the
    /// same return type.
    /// </summary>
    public double NumberOrders() => ReceivedOrderCount;

    public double N() => ReceivedOrderCount;

    public double QuantityDemanded() => ReceivedQuantity;

    public double n() => ReceivedQuantity;

    public double NumberBalked() => BackorderedOrderCount;

    public double O() => BackorderedOrderCount;

    public double QuantityBalked() => BackorderedQuantity;

    public double o() => BackorderedQuantity;

    public double NumberReneged() => AllocatedOrderCount;

    public double P() => AllocatedOrderCount;

    public double QuantityReneged() => AllocatedQuantity;

    public double p() => AllocatedQuantity;

    public double OrderFillRate() => ImmediateFillPercent;

    public double Q() => ImmediateFillPercent;

    public double QuantityFillRate() => BackorderFillPercent;

    public double q() => BackorderFillPercent;

    public double StockoutTotalTime() => FillCycleExposure;

    public double S() => FillCycleExposure;

    public double StockoutPercentTime() => FillCycleRate;

    public double s() => FillCycleRate;

    public double StockoutNumberOccurrences() => FillCycleCount;

    public double R() => FillCycleCount;

    public double StockoutAverageTime() => AverageFillCycleTime;

    public double r() => AverageFillCycleTime;

    public double UsageCostCharged() => AccruedCost;

    public double e() => AccruedCost;

    /// <summary>
    /// Return null until the matching setter has run. ReplenishmentContext exposes these same
    /// values as NaN instead.
    /// </summary>
    public double? k() => QualifiedSpikeDemand;

    public double? l() => RedZoneSize;

    public double? M() => YellowZoneSize;

    public double? m() => GreenZoneSize;

    public ReadOnlyList<StockReservation> GetStockReservations() => ProductionEvents;

    /// <summary>
    /// These add and remove handlers on the same multicast delegate that Reset sets to null.
    /// </summary>
    public void AddLevelChanged(EventHandler<LevelChangedEventArgs> handler) => LevelChanged += handler;

    public void RemoveLevelChanged(EventHandler<LevelChangedEventArgs> handler) => LevelChanged -= handler;

    /// <summary>
    /// Stores the material, site and policy inputs and resolves the three process flows. The
    /// replenish flow is resolved only when a review period is set. The backorder flow is skipped
    /// under Never, and the release flow under Always. The three enabled flags are true only when
    /// the expression exists and its A(...) result equals exactly 1 at this moment. Later calls
    /// read the flags and do not recheck them.
    /// </summary>
    internal void Initialize(InventoryElementRunSpace materialRunSpace, BreakpointRunSpace stockRunSpace, InventoryReviewPeriod period, TimerTask timer, PolicyBinding binding, bool logReplenishmentRuns, ObjectReferenceProperty replenishProperty, QueueRanking ranking, ExpressionProperty rankingExpression, ExpressionProperty allowedExpression, ExpressionProperty acceptedExpression, ExpressionProperty costExpression, AllowBackorderPolicy policy, ExpressionProperty policyExpression, ObjectReferenceProperty backorderProperty, ExpressionProperty limitExpression, ObjectReferenceProperty releaseProperty, bool logChanges)
    {
        MaterialRunSpace = materialRunSpace;
        StockRunSpace = stockRunSpace;
        reviewPeriod = period;
        reviewTimer = timer;
        policyBinding = binding;
        logReplenishment = logReplenishmentRuns;
        replenishProcessProperty = replenishProperty;
        replenishProcess = period != InventoryReviewPeriod.None && replenishProperty != null ? ElementResolver.ResolveSpecificElement<ProcessFlow>(runSpace, replenishProperty, false, false) : null;
        // CompleteRankedItem becomes the queue's completion callback, so ranked items report
        // whether their backorder policy is still unevaluated.
        orderQueue.SetRanking(ranking, rankingExpression, CompleteRankedItem);
        backorderAllowedExpression = allowedExpression;
        backorderAllowedEnabled = backorderAllowedExpression != null && backorderAllowedExpression.A(runSpace, runSpace.ParentObjectRunSpace2) == 1d;
        demandAcceptedExpression = acceptedExpression;
        demandAcceptedEnabled = demandAcceptedExpression != null && demandAcceptedExpression.A(runSpace, runSpace.ParentObjectRunSpace2) == 1d;
        unitCostExpression = costExpression;
        unitCostEnabled = unitCostExpression != null && unitCostExpression.A(runSpace, runSpace.ParentObjectRunSpace2) == 1d;
        backorderPolicy = policy;
        backorderPolicyExpression = policyExpression;
        backorderProcessProperty = backorderProperty;
        backorderProcess = policy != AllowBackorderPolicy.Never && backorderProperty != null ? ElementResolver.ResolveSpecificElement<ProcessFlow>(runSpace, backorderProperty, false, false) : null;
        backorderLimitExpression = limitExpression;
        releaseProcessProperty = releaseProperty;
        releaseProcess = policy != AllowBackorderPolicy.Always && releaseProperty != null ? ElementResolver.ResolveSpecificElement<ProcessFlow>(runSpace, releaseProperty, false, false) : null;
        logStockChanges = logChanges;
        // Brings the state in line with OnHand. OnOnHandStateChanged acts only when the two
        // differ.
        onHandState.SetValue(OnHand);
        // Continuous review schedules a first review right away. Timer review subscribes
        // OnReviewTimer to the timer's activation. With None, no review is ever scheduled from
        // here.
        switch (reviewPeriod)
        {
            case InventoryReviewPeriod.Continuous:
                ScheduleReview();
                break;
            case InventoryReviewPeriod.Timer:
                reviewTimer?.Activation().A(runSpace, new EventHandler<EventFiredArgs>(OnReviewTimer), false);
                break;
        }
        // With no replenishment policy, no context is created. OnReviewEvent then sees a null
        // policy and treats the review as no reorder.
        if (policyBinding.ReplenishmentPolicy != null)
        {
            replenishmentContext = new ReplenishmentContext(runSpace, this);
        }
    }

    /// <summary>
    /// Opens a new statistics window at the current calendar.d() value. Peak and trough restart at
    /// the current level. The demand extremes restart at the current DemandTotal. Both integrals
    /// restart at zero with fresh stamps, so averages cover only time after this call.
    /// </summary>
    internal void ResetStatistics()
    {
        PeakLevel = OnHand;
        TroughLevel = OnHand;
        TotalWithdrawn = 0d;
        TotalReceived = 0d;
        AccruedCost = 0d;
        onHandIntegral = 0d;
        onHandTimestamp = calendar.d();
        FulfilledDemand = DemandTotal;
        FulfillmentFloor = DemandTotal;
        demandIntegral = 0d;
        demandTimestamp = calendar.d();
        orderTally.ResetTally();
        fillCycleTracker.ResetCycle();
        orderQueue.EnableStatistics();
        statisticsStartTime = calendar.d();
    }

    /// <summary>
    /// Returns 0 for an unknown name, since TryGetValue leaves the default. A null name throws
    /// ArgumentNullException from the dictionary.
    /// </summary>
    public double OnHandByName(string name)
    {
        double quantity;
        onHandByName.TryGetValue(name, out quantity);
        return quantity;
    }

    /// <summary>
    /// Applies a signed quantity change: positive receives stock, negative withdraws it. The
    /// on-hand integral is closed at the old level first, then OnHand, the lot total, the extremes
    /// and the totals change. The change may be logged and mirrored to onHandState. Allocation or
    /// review may then be scheduled, and the change is repeated on the parent before any immediate
    /// allocation runs. With currentOnly, the level moves without adding to TotalReceived, without
    /// raising LevelChanged and without scheduling.
    /// </summary>
    internal void ReceiveStock(TokenRunSpace tokenRunSpace, ObjectRunSpace owner, double quantity, string lotId, string ownerName, string ownerDisplayName, int taskId, string bomGroupName, string bomName, string componentId, bool tryAllocateImmediately, bool currentOnly = false)
    {
        quantity = FloatComparer.A(quantity, 1E-08);
        // Must run before OnHand changes, so the elapsed span is weighted by the level that held
        // during it.
        onHandIntegral = OnHandIntegral();
        // Infinite quantities are assigned rather than added. Adding +∞ to a level that is already
        // −∞ would give NaN, while assignment keeps the sign of the incoming change.
        if (double.IsPositiveInfinity(quantity))
        {
            OnHand = double.PositiveInfinity;
        }
        else if (double.IsNegativeInfinity(quantity))
        {
            OnHand = double.NegativeInfinity;
        }
        else
        {
            OnHand = FloatComparer.A(OnHand + quantity, 1E-08);
        }
        double existing;
        if (onHandByName.TryGetValue(lotId, out existing))
        {
            if (double.IsPositiveInfinity(quantity))
            {
                onHandByName[lotId] = double.PositiveInfinity;
            }
            else if (double.IsNegativeInfinity(quantity))
            {
                onHandByName[lotId] = double.NegativeInfinity;
            }
            else
            {
                onHandByName[lotId] = FloatComparer.A(existing + quantity, 1E-08);
            }
        }
        else
        {
            // A new lot key starts at the raw quantity, which can be negative when a withdrawal
            // names an unseen lot.
            onHandByName.Add(lotId, quantity);
        }
        if (PeakLevel < OnHand)
        {
            PeakLevel = OnHand;
        }
        if (TroughLevel > OnHand)
        {
            TroughLevel = OnHand;
        }
        // A zero quantity lands in the received branch and adds nothing. A currentOnly receipt
        // changes OnHand but not TotalReceived.
        if (quantity >= 0d)
        {
            TotalReceived = TotalReceived + (!currentOnly ? quantity : 0d);
        }
        else
        {
            TotalWithdrawn = TotalWithdrawn + -1d * quantity;
        }
        // The new stamp marks where the next integral segment starts, now at the new level.
        onHandTimestamp = calendar.d();
        cachedInventoryPosition = null;
        if (logStockChanges && MaterialRunSpace != null)
        {
            runSpace.GetRunSpaceContext().LogTokenRun(calendar.e(), tokenRunSpace, owner, MaterialRunSpace, StockRunSpace, runSpace, lotId, ownerName, ownerDisplayName, taskId, bomGroupName, bomName, componentId, quantity, OnHand, OnHandByName(lotId));
        }
        // The currentOnly branch writes the netPosition field directly, so no LevelChanged event
        // fires and no allocation or review is scheduled.
        if (currentOnly)
        {
            onHandState.SetValue(OnHand);
            netPosition = OnHand - BackorderQuantity;
        }
        else
        {
            onHandState.SetValue(OnHand);
            NetPosition = OnHand - BackorderQuantity;
            // A receipt schedules a deferred allocation pass unless the caller asked for immediate
            // allocation. In that case AllocateQueuedOrders runs at the end of this method
            // instead.
            if (quantity > 0d && !tryAllocateImmediately)
            {
                ScheduleAllocation();
            }
            // Only withdrawals trigger a review here, and only under continuous review, since only
            // they can push the position down.
            if (quantity < 0d && reviewPeriod == InventoryReviewPeriod.Continuous)
            {
                ScheduleReview();
            }
        }
        // The tracker looks only at OnHand crossing zero, so a zero change is skipped.
        if (quantity != 0d)
        {
            fillCycleTracker.UpdateCycle();
        }
        // The parent gets the same signed quantity and flags. With tryAllocateImmediately, the
        // parent allocates its own queue before this buffer does.
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            MaterialRunSpace.GetRunLogic().ReceiveStock(tokenRunSpace, owner, quantity, lotId, ownerName, ownerDisplayName, taskId, bomGroupName, bomName, componentId, tryAllocateImmediately, currentOnly);
        }
        if (quantity > 0d & tryAllocateImmediately)
        {
            AllocateQueuedOrders();
        }
    }

    /// <summary>
    /// Fulfils quantity for a queued order. It first consumes matching reservation records, charges
    /// cost if asked, and squares the order's backordered figure with its remaining quantity. It
    /// then withdraws the stock through ReceiveStock, adds the fill to the tally, and finally
    /// starts the optional process with a rented lot allocation.
    /// </summary>
    internal void ProcessOrderAllocation(StockRequirement order, double quantity, bool applyCost, ProcessFlow process, LabelAndKind[] assignments)
    {
        ConsumeReservations(order.TokenRunSpace, order.StockKey, quantity);
        if (runSpace.TraceFlag && (order.TokenRunSpace?.TraceFlag ?? true))
        {
            string message = string.Format(ResourceStrings.arU(),
                order.OwnerObjectRunSpace.HierarchicalName,
                quantity,
                MaterialRunSpace?.HierarchicalName ?? "<none>",
                !string.IsNullOrEmpty(order.LotID) ? order.LotID : "<unspecified>",
                StockRunSpace?.HierarchicalName ?? "<none>",
                !string.IsNullOrEmpty(order.ComponentID) ? order.ComponentID : "<unspecified>",
                order.LotItem?.HierarchicalName ?? "<none>",
                order.ComponentItem?.HierarchicalName ?? "<none>");
            runSpace.traceMethod(order.TokenRunSpace, ExperimentPhase.Member0, message);
        }
        if (applyCost)
        {
            // The unit value from GetAvailableQuantity times the quantity. For example, 5 units at
            // 2.5 gives 12.5. That amount is added to the owner's Cost level, passed to every cost
            // center from the iterator, and added to AccruedCost up the material chain.
            double cost = quantity * GetAvailableQuantity(order.TokenRunSpace, order.OwnerObjectRunSpace);
            order.OwnerObjectRunSpace.Cost.InitializeState(order.OwnerObjectRunSpace.Cost.GetLevel() + cost, order.OwnerObjectRunSpace.Cost.GetRate());
            CostUpdateIterator iterator = CostCenterEnumeration.A(order.OwnerObjectRunSpace).A();
            // The try/finally ensures the iterator is disposed even if a cost update throws.
            try
            {
                while (iterator.MoveNext())
                {
                    iterator.GetCurrent().UpdateCostStateAndRate(cost, 0d);
                }
            }
            finally
            {
                iterator.Dispose();
            }
            ApplyAccruedCost(cost);
        }
        // When the remaining and backordered figures differ, the difference is recorded as a
        // backorder change. For example, remaining 3 with backordered 5 records −2. DemandTotal
        // and the owner's backorder then drop by 2, and order.QuantityBackordered becomes 3.
        if (order.IsBackordered && !FloatComparer.A(order.QuantityRemaining, order.QuantityBackordered, 1E-09, 1E-12))
        {
            RecordBackorder(order, order.OwnerObjectRunSpace, order.QuantityRemaining - order.QuantityBackordered);
        }
        TravelingEntity entity = order.OwnerObjectRunSpace as TravelingEntity;
        string ownerName = entity?.HierarchicalName ?? string.Empty;
        string ownerDisplayName = ((ElementRunSpace)entity)?.GetHierarchicalDisplayName() ?? string.Empty;
        // Withdraws with tryAllocateImmediately false, so this call never starts another
        // allocation pass from inside one. Under continuous review it does schedule a review.
        ReceiveStock(order.TokenRunSpace, order.OwnerObjectRunSpace, -quantity, order.LotID, ownerName, ownerDisplayName, order.TokenRunSpace?.GetEntity()?.C() ?? 0, order.ComponentItem?.HierarchicalName ?? string.Empty, order.LotItem?.HierarchicalName ?? string.Empty, order.ComponentID, false, false);
        // Only orders that went through NotifyNewDemand count toward the fill tally, so
        // unannounced orders leave the fill percentages alone.
        if (order.NotifiedNewDemandOrder)
        {
            AddFillAmount(order, quantity);
        }
        // The process token gets a lot allocation for the quantity and lot id, built from
        // MaterialRunSpace's connection to StockRunSpace and the target of the token's active
        // resource.
        if (process != null)
        {
            LotAllocation allocation = simulationRun.GetLotAllocationPool().Rent(MaterialRunSpace, MaterialRunSpace?.FindConnection(StockRunSpace), order.TokenRunSpace?.ActiveResource?.GetTarget(), quantity, order.LotID);
            TokenRunSpace token = process.CreateToken(null, null, order.OwnerObjectRunSpace, runSpace.ParentLink ?? runSpace.ParentObjectRunSpace2, order.TokenRunSpace?.GetEntity(), allocation, order.TokenRunSpace?.TableRows);
            if (assignments != null)
            {
                process.ApplyStateAssignments(token, assignments);
            }
            process.ExecuteToken(token);
        }
    }

    /// <summary>
    /// Adds produced stock, either right away or after leadTime. With a positive lead time, a
    /// PendingProduction is kept and the stock arrives in OnProductionCompleted. Otherwise
    /// NetBackorders may be lowered and ReceiveStock runs now. Either way the optional process
    /// starts immediately, before any delayed stock arrives.
    /// </summary>
    internal void ScheduleProduction(TokenRunSpace token, ObjectRunSpace ownerObjectRunSpace, BillOfMaterialsGroupRunSpace bomGroup, BillOfMaterialsRunSpace bom, string componentID, string lotID, double quantity, double leadTime, bool recordAsOrderReceived, ProcessFlow process, LabelAndKind[] assignments, bool immediatelyTryAllocate)
    {
        bool traceFlag = runSpace.TraceFlag && (token != null ? token.TraceFlag : true);
        if (leadTime > 0d)
        {
            if (traceFlag)
            {
                string message = string.Format(ResourceStrings.arX(),
                    ((ElementRunSpace)ownerObjectRunSpace).GetHierarchicalDisplayName(),
                    simulationRun.ConvertUnits(calendar.d() + leadTime, UnitType.Time),
                    simulationRun.GetUnitLabel(UnitType.Time),
                    quantity,
                    MaterialRunSpace?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(lotID) ? lotID : "<unspecified>",
                    StockRunSpace?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(componentID) ? componentID : "<unspecified>",
                    bom?.HierarchicalName ?? "<none>",
                    bomGroup?.HierarchicalName ?? "<none>");
                runSpace.traceMethod(token, ExperimentPhase.Member0, message);
            }
            ScheduledItem item = simulationRun.GetModelRecord().A();
            item.Handler(productionHandler);
            // double.Epsilon is the smallest positive double, so only a lead time equal to it
            // takes the else branch. That branch hands the item to calendar.D without setting a
            // due time.
            if (leadTime > double.Epsilon)
            {
                item.DueTime(calendar.d() + leadTime);
                calendar.A(item);
            }
            else
            {
                calendar.D(item);
            }
            // Owner, BOM and component details are stored as strings and values. The completion
            // handler then needs nothing from the token or owner objects.
            pendingProductions.Add(new PendingProduction(item, quantity, bomGroup?.HierarchicalName ?? string.Empty, bom?.HierarchicalName ?? string.Empty, componentID, lotID, ownerObjectRunSpace is TravelingEntity, ownerObjectRunSpace.HierarchicalName, ((ElementRunSpace)ownerObjectRunSpace).GetHierarchicalDisplayName(), token?.GetEntity()?.C() ?? 0, recordAsOrderReceived, immediatelyTryAllocate));
        }
        else
        {
            if (traceFlag)
            {
                string message = string.Format(ResourceStrings.arW(),
                    ownerObjectRunSpace.HierarchicalName,
                    quantity,
                    MaterialRunSpace?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(lotID) ? lotID : "<unspecified>",
                    StockRunSpace?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(componentID) ? componentID : "<unspecified>",
                    bom?.HierarchicalName ?? "<none>",
                    bomGroup?.HierarchicalName ?? "<none>");
                runSpace.traceMethod(token, ExperimentPhase.Member0, message);
            }
            // Lowers NetBackorders by no more than its current value. For example, NetBackorders 4
            // with a quantity of 10 subtracts 4. fromProduction true keeps this decrease from
            // scheduling a review.
            if (NetBackorders > 0d & recordAsOrderReceived)
            {
                AdjustNetBackorders(-1d * Math.Min(NetBackorders, quantity), true);
            }
            TravelingEntity entity = ownerObjectRunSpace as TravelingEntity;
            ReceiveStock(token, ownerObjectRunSpace, quantity, lotID, entity?.HierarchicalName ?? string.Empty, ((ElementRunSpace)entity)?.GetHierarchicalDisplayName() ?? string.Empty, token?.GetEntity()?.C() ?? 0, bomGroup?.HierarchicalName ?? string.Empty, bom?.HierarchicalName ?? string.Empty, componentID, immediatelyTryAllocate, false);
        }
        if (process != null)
        {
            // The lot allocation here uses the token's active-resource source and the
            // material-to-stock connection, the reverse of the pair used for withdrawals.
            LotAllocation allocation = simulationRun.GetLotAllocationPool().Rent(MaterialRunSpace, token?.ActiveResource?.GetSource(), MaterialRunSpace?.FindConnection(StockRunSpace), quantity, lotID);
            TokenRunSpace processToken = process.CreateToken(null, null, ownerObjectRunSpace, runSpace.ParentLink ?? runSpace.ParentObjectRunSpace2, token?.GetEntity(), allocation, token?.TableRows);
            if (assignments != null)
            {
                process.ApplyStateAssignments(processToken, assignments);
            }
            process.ExecuteToken(processToken);
        }
    }

    /// <summary>
    /// Returns the per-unit value that ProcessOrderAllocation multiplies by quantity. That is the
    /// cost expression's result, evaluated for this owner and site when enabled; otherwise the
    /// parent's answer; otherwise 0. A negative result is reported and still returned.
    /// </summary>
    internal double GetAvailableQuantity(TokenRunSpace tokenRunSpace, ObjectRunSpace owner)
    {
        if (unitCostExpression != null && unitCostEnabled)
        {
            // The pooled proxy is disposed by the using block once the expression has been read.
            using (ElementRunSpaceProxy proxy = simulationRun.GetRunSpacePool().A(owner, StockRunSpace, runSpace.ParentObjectRunSpace2, tokenRunSpace?.TableRows))
            {
                ExpressionValue value = unitCostExpression.A(proxy, runSpace.ParentObjectRunSpace2, runSpace, null);
                if ((double)value < 0d)
                {
                    ErrorReporter.Report(runSpace, unitCostExpression, string.Format(ResourceStrings.lm(), value, unitCostExpression.bD()));
                }
                return (double)value;
            }
        }
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            return MaterialRunSpace.GetRunLogic().GetAvailableQuantity(tokenRunSpace, owner);
        }
        return 0d;
    }

    /// <summary>
    /// Adds the amount here and at every level of the material chain above, so each level's
    /// AccruedCost includes its children's charges.
    /// </summary>
    internal void ApplyAccruedCost(double cost)
    {
        AccruedCost = AccruedCost + cost;
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            MaterialRunSpace.GetRunLogic().ApplyAccruedCost(cost);
        }
    }

    public double OnHandByOwner(ObjectRunSpace owner)
    {
        double quantity;
        reservedByOwner.TryGetValue(owner, out quantity);
        return quantity;
    }

    public double BackorderByName(string name)
    {
        double quantity;
        reservedByName.TryGetValue(name, out quantity);
        return quantity;
    }

    /// <summary>
    /// Adds the quantities of records whose target is the owner and whose note matches the name
    /// exactly with ordinal comparison. An empty list gives 0.
    /// </summary>
    public double SumByOwnerAndName(ObjectRunSpace owner, string name)
    {
        double total = 0d;
        foreach (StockReservation reservation in productionRecords)
        {
            if (reservation.GetTarget() == owner && string.Equals(reservation.GetNote(), name, StringComparison.Ordinal))
            {
                total += reservation.GetQuantity();
            }
        }
        return total;
    }

    public double OnHandByComponent(ReservationRequest entry)
    {
        double quantity;
        reservedByComponent.TryGetValue(entry, out quantity);
        return quantity;
    }

    /// <summary>
    /// Raises the per-entry count and, when a distinct material parent exists, passes the record up
    /// and returns. BillOfMaterials.AddUsage therefore runs only once per record, at the buffer
    /// with no distinct parent.
    /// </summary>
    internal void AddProductionRecord(StockReservation record)
    {
        productionRecords.Add(record);
        int count;
        if (recordCountByComponent.TryGetValue(record.GetEntry(), out count))
        {
            recordCountByComponent[record.GetEntry()] = count + 1;
        }
        else
        {
            recordCountByComponent.Add(record.GetEntry(), 1);
        }
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            MaterialRunSpace.GetRunLogic().AddProductionRecord(record);
            return;
        }
        record.BillOfMaterials?.AddUsage(record);
    }

    /// <summary>
    /// Mirrors AddProductionRecord: the count drops by one, and BillOfMaterials.RemoveUsage runs
    /// only at the buffer with no distinct parent.
    /// </summary>
    internal void RemoveProductionRecord(StockReservation record)
    {
        productionRecords.Remove(record);
        int count;
        recordCountByComponent.TryGetValue(record.GetEntry(), out count);
        recordCountByComponent[record.GetEntry()] = count - 1;
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            MaterialRunSpace.GetRunLogic().RemoveProductionRecord(record);
            return;
        }
        record.BillOfMaterials?.RemoveUsage(record);
    }

    internal int CountByComponent(ReservationRequest entry)
    {
        int count;
        recordCountByComponent.TryGetValue(entry, out count);
        return count;
    }

    /// <summary>
    /// Draws up to quantity from the records whose entry equals the given one, walking the list in
    /// order. The index moves only past non-matching records, so a matching record at the same
    /// index is drawn from again. When FloatComparer.A matches the running total to quantity, the
    /// total is set to quantity and the loop ends. A quantity of zero or less does nothing and
    /// traces nothing.
    /// </summary>
    internal void ConsumeFromRecords(TokenRunSpace token, ReservationRequest entry, double quantity)
    {
        if (quantity <= 0d)
        {
            return;
        }
        if (runSpace.TraceFlag && (token != null ? token.TraceFlag : true))
        {
            string message = string.Format(ResourceStrings.ars(),
                entry.GetOwner().HierarchicalName,
                quantity,
                MaterialRunSpace?.HierarchicalName ?? "<none>",
                !string.IsNullOrEmpty(entry.GetComponentId()) ? entry.GetComponentId() : "<unspecified>",
                StockRunSpace?.HierarchicalName ?? "<none>",
                !string.IsNullOrEmpty(entry.GetLotId()) ? entry.GetLotId() : "<unspecified>",
                entry.HTb?.HierarchicalName ?? "<none>",
                entry.HTB?.HierarchicalName ?? "<none>");
            runSpace.traceMethod(token, ExperimentPhase.Member0, message);
        }
        double consumed = 0d;
        int index = 0;
        while (index < productionRecords.Count && consumed < quantity)
        {
            if (productionRecords[index].GetEntry().Equals(entry))
            {
                consumed += productionRecords[index].ConsumeWithoutNotify(quantity - consumed, token);
                if (FloatComparer.A(consumed, quantity, 1E-09, 1E-12))
                {
                    consumed = quantity;
                }
            }
            else
            {
                index++;
            }
        }
    }

    /// <summary>
    /// Adds a signed amount to the reservation totals: overall, per owner, per component id and per
    /// entry. The position and net values are captured first for comparison. With notify, a
    /// NetPosition rise schedules allocation; for example, OnHand 10 with BackorderQuantity 6 gives
    /// 4, and a −2 change gives 6. A drop in InventoryPosition under continuous review schedules a
    /// review. The same change is passed to the parent.
    /// </summary>
    internal void AddComponentStock(ReservationRequest entry, double quantity, bool notify = true)
    {
        quantity = FloatComparer.A(quantity, 1E-08);
        double previousPosition = InventoryPosition();
        double previousNet = NetPosition;
        BackorderQuantity = FloatComparer.A(BackorderQuantity + quantity, 1E-08);
        double previousReserved = 0d;
        double existing;
        if (reservedByOwner.TryGetValue(entry.GetOwner(), out existing))
        {
            previousReserved = existing;
            reservedByOwner[entry.GetOwner()] = FloatComparer.A(existing + quantity, 1E-08);
        }
        else
        {
            reservedByOwner.Add(entry.GetOwner(), quantity);
        }
        // The owner's backorder is unchanged by this call, so the overlap update receives the old
        // reserved amount and the current backordered amount.
        double backordered;
        backorderByOwner.TryGetValue(entry.GetOwner(), out backordered);
        UpdateReservedBackorderOverlap(entry.GetOwner(), previousReserved, backordered);
        if (reservedByName.TryGetValue(entry.GetComponentId(), out existing))
        {
            reservedByName[entry.GetComponentId()] = FloatComparer.A(existing + quantity, 1E-08);
        }
        else
        {
            reservedByName.Add(entry.GetComponentId(), quantity);
        }
        if (reservedByComponent.TryGetValue(entry, out existing))
        {
            reservedByComponent[entry] = FloatComparer.A(existing + quantity, 1E-08);
        }
        else
        {
            reservedByComponent.Add(entry, quantity);
        }
        cachedInventoryPosition = null;
        if (notify)
        {
            NetPosition = OnHand - BackorderQuantity;
            if (NetPosition > previousNet)
            {
                ScheduleAllocation();
            }
        }
        else
        {
            // Without notify, NetPosition is updated silently and no allocation is scheduled.
            netPosition = OnHand - BackorderQuantity;
        }
        if (reviewPeriod == InventoryReviewPeriod.Continuous && InventoryPosition() < previousPosition)
        {
            ScheduleReview();
        }
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            MaterialRunSpace.GetRunLogic().AddComponentStock(entry, quantity, notify);
        }
    }

    /// <summary>
    /// How much of the entry's component can still be promised. If the owner may backorder, the
    /// answer is unlimited. When total reservations for the component fit within on hand, it is on
    /// hand less other entries' reservations: 10 on hand, 6 reserved, 4 of them this entry's gives
    /// 8. Otherwise it is the smaller of on hand and the entry's own reservation: 5, 8 and 3 gives
    /// 3.
    /// </summary>
    public double AvailableToPromise(TokenRunSpace token, ReservationRequest entry)
    {
        if (AllowsBackorderFor(token, entry.GetOwner()))
        {
            return double.PositiveInfinity;
        }
        double onHand = OnHandByName(entry.GetComponentId());
        double reservedTotal = BackorderByName(entry.GetComponentId());
        double reservedForEntry = OnHandByComponent(entry);
        if (reservedTotal < onHand || FloatComparer.A(reservedTotal, onHand, 1E-09, 1E-12))
        {
            return onHand - (reservedTotal - reservedForEntry);
        }
        return Math.Min(onHand, reservedForEntry);
    }

    /// <summary>
    /// Reads only the enabled flag from Initialize, never the expression, then asks each parent in
    /// turn. AllocateQueuedOrders uses it to decide whether an empty stock can still be allocated
    /// from.
    /// </summary>
    internal bool IsBackorderAllowed()
    {
        if (backorderAllowedEnabled)
        {
            return true;
        }
        return runSpace != MaterialRunSpace && MaterialRunSpace != null && MaterialRunSpace.GetRunLogic().IsBackorderAllowed();
    }

    /// <summary>
    /// Evaluates the expression for this owner and site on every call, and a result above 0 means
    /// yes. Without an enabled expression, the parent decides, and a buffer with no distinct parent
    /// answers false.
    /// </summary>
    internal bool AllowsBackorderFor(TokenRunSpace tokenRunSpace, ObjectRunSpace owner)
    {
        if (backorderAllowedExpression != null && backorderAllowedEnabled)
        {
            using (ElementRunSpaceProxy proxy = simulationRun.GetRunSpacePool().A(owner, StockRunSpace, runSpace.ParentObjectRunSpace2, tokenRunSpace?.TableRows))
            {
                return (double)backorderAllowedExpression.A(proxy, runSpace.ParentObjectRunSpace2, runSpace, null) > 0d;
            }
        }
        return runSpace != MaterialRunSpace && MaterialRunSpace != null && MaterialRunSpace.GetRunLogic().AllowsBackorderFor(tokenRunSpace, owner);
    }

    /// <summary>
    /// Same pattern as AllowsBackorderFor, but token.TableRows is read without a null check, so a
    /// token is required whenever the expression is enabled.
    /// </summary>
    internal bool AcceptsDemandFor(TokenRunSpace token, ObjectRunSpace owner)
    {
        if (demandAcceptedExpression != null && demandAcceptedEnabled)
        {
            using (ElementRunSpaceProxy proxy = simulationRun.GetRunSpacePool().A(owner, StockRunSpace, runSpace.ParentObjectRunSpace2, token.TableRows))
            {
                return (double)demandAcceptedExpression.A(proxy, runSpace.ParentObjectRunSpace2, runSpace, null) > 0d;
            }
        }
        return runSpace != MaterialRunSpace && MaterialRunSpace != null && MaterialRunSpace.GetRunLogic().AcceptsDemandFor(token, owner);
    }

    /// <summary>
    /// Every insertion schedules an allocation pass, so a new order is tried against current stock
    /// without waiting for the next receipt.
    /// </summary>
    internal void EnqueueOrder(QueueItem<StockRequirement> item)
    {
        orderQueue.InsertItem(item, simulationRun.GetRunClock().d());
        ScheduleAllocation();
    }

    internal void DequeueOrder(QueueItem<StockRequirement> item)
    {
        orderQueue.RemoveItem(item);
    }

    /// <summary>
    /// Only clears the queue's statistics; no order is touched.
    /// </summary>
    internal void ProcessOrderQueue()
    {
        orderQueue.ClearStatistics();
    }

    /// <summary>
    /// Returns true when the remaining quantity must not be backordered. Never gives true
    /// and Always gives false. Conditional refuses when the expression is 0 or less. Probabilistic
    /// backorders when a draw from stream 0 is at or below the probability.
    /// </summary>
    internal bool EvaluateBackorderPolicy(IMaterialRequirement requirement)
    {
        bool result = false;
        // The trace strings below are built only when tracing is on and the policy evaluates an
        // expression, so untraced runs do not format names.
        TokenRunSpace token = requirement.ParentToken;
        bool trace = runSpace.TraceFlag;
        double remaining = requirement.QuantityRemaining;
        string ownerName = null;
        string materialName = null;
        string displayName = null;
        string siteName = null;
        string materialKey = null;
        string bomName = null;
        string bomGroupName = null;
        if (trace)
        {
            if (backorderPolicy == AllowBackorderPolicy.Conditional || backorderPolicy == AllowBackorderPolicy.Probabilistic)
            {
                ownerName = requirement.ParentObjectDef.HierarchicalName;
                materialName = requirement.MaterialRunSpace?.HierarchicalName ?? "<none>";
                displayName = !string.IsNullOrEmpty(requirement.MaterialDisplayName) ? requirement.MaterialDisplayName : "<unspecified>";
                siteName = requirement.SiteObjectRunSpace?.HierarchicalName ?? "<none>";
                materialKey = !string.IsNullOrEmpty(requirement.MaterialName) ? requirement.MaterialName : "<unspecified>";
                bomName = requirement.BillOfMaterialsRunSpace?.HierarchicalName ?? "<none>";
                bomGroupName = requirement.BillOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>";
            }
        }
        switch (backorderPolicy)
        {
            case AllowBackorderPolicy.Never:
                result = true;
                break;
            case AllowBackorderPolicy.Always:
                result = false;
                break;
            case AllowBackorderPolicy.Conditional:
                {
                    if (trace)
                    {
                        string message = string.Format(ResourceStrings.aru(), ownerName, remaining, materialName, displayName, siteName, materialKey, bomName, bomGroupName);
                        runSpace.traceMethod(token, ExperimentPhase.Member0, message);
                    }
                    // Evaluated for the requirement's parent object and this site.
                    // requirement.ParentToken must be non-null because its TableRows are read.
                    using (ElementRunSpaceProxy proxy = simulationRun.GetRunSpacePool().A(requirement.ParentObjectDef, StockRunSpace, runSpace.ParentObjectRunSpace2, requirement.ParentToken.TableRows))
                    {
                        // With no policy expression, the condition is 0, so Conditional refuses
                        // the backorder.
                        double condition = backorderPolicyExpression != null ? (double)backorderPolicyExpression.A(proxy, runSpace.ParentObjectRunSpace2, runSpace, null) : 0d;
                        if (trace)
                        {
                            string message = string.Format(ResourceStrings.arr(), condition > 0d ? "True" : "False", ownerName, remaining, materialName, displayName, siteName, materialKey, bomName, bomGroupName);
                            runSpace.traceMethod(token, ExperimentPhase.Member0, message);
                        }
                        result = condition <= 0d;
                    }
                    break;
                }
            case AllowBackorderPolicy.Probabilistic:
                {
                    if (trace)
                    {
                        string message = string.Format(ResourceStrings.arV(), ownerName, remaining, materialName, displayName, siteName, materialKey, bomName, bomGroupName);
                        runSpace.traceMethod(token, ExperimentPhase.Member0, message);
                    }
                    using (ElementRunSpaceProxy proxy = simulationRun.GetRunSpacePool().A(requirement.ParentObjectDef, StockRunSpace, runSpace.ParentObjectRunSpace2, requirement.ParentToken.TableRows))
                    {
                        double probability = backorderPolicyExpression != null ? (double)backorderPolicyExpression.A(proxy, runSpace.ParentObjectRunSpace2, runSpace, null) : 0d;
                        if (trace)
                        {
                            string message = string.Format(ResourceStrings.arS(), probability, ownerName, remaining, materialName, displayName, siteName, materialKey, bomName, bomGroupName);
                            runSpace.traceMethod(token, ExperimentPhase.Member0, message);
                        }
                        // An out-of-range probability is reported but still used. Above 1, no draw
                        // can exceed it, so the backorder always proceeds; at or below 0, it is
                        // always refused.
                        if (probability < 0d || probability > 1d)
                        {
                            ErrorReporter.Report(runSpace, backorderPolicyExpression, string.Format(ResourceStrings.MB(), probability));
                        }
                        // A draw from stream 0 is taken on every call, even when the probability
                        // already decides the result. For example, probability 0.3 with a draw of
                        // 0.7 refuses, and a draw of 0.2 allows the backorder.
                        double draw = simulationRun.GetRandomStreams().A(0).A(0d, 1d, simulationRun.GetRandomnessDisabled());
                        result = probability <= 0d || draw > probability;
                    }
                    break;
                }
        }
        // Marks the requirement as evaluated whatever the outcome. OrderTally and
        // CompleteRankedItem read this flag to tell immediate fills from backorder fills.
        requirement.CheckedAllowBackorderPolicy = true;
        return result;
    }

    /// <summary>
    /// Counts the requirement's remaining quantity as backordered at this level and at the parent,
    /// then runs the backorder process if one was resolved. MaterialRunSpace is reached with ?.
    /// because it may be null here.
    /// </summary>
    internal void ReleaseBackorder(IMaterialRequirement requirement)
    {
        orderTally.TallyBackorderedOrder(requirement);
        if (runSpace != MaterialRunSpace)
        {
            MaterialRunSpace?.GetRunLogic().ReleaseBackorder(requirement);
        }
        if (backorderProcess != null && backorderProcessProperty != null)
        {
            TokenRunSpace token = requirement.ParentToken;
            ObjectRunSpace parent = runSpace.ParentObjectRunSpace2;
            // The lot allocation carries the remaining quantity and uses MaterialDisplayName as
            // its lot string.
            LotAllocation allocation = simulationRun.GetLotAllocationPool().Rent(MaterialRunSpace, MaterialRunSpace?.FindConnection(StockRunSpace), token.ActiveResource?.GetTarget(), requirement.QuantityRemaining, requirement.MaterialDisplayName);
            TokenRunSpace processToken = backorderProcess.CreateToken(null, null, requirement.ParentObjectDef, runSpace.ParentLink ?? parent, token.GetEntity(), allocation, token.TableRows);
            LabelAndKind[] assignments = backorderProcessProperty.GetStateAssignments(processToken, parent);
            if (assignments != null)
            {
                backorderProcess.ApplyStateAssignments(processToken, assignments);
            }
            backorderProcess.ExecuteToken(processToken);
        }
    }

    public double BackorderByOwner(ObjectRunSpace owner)
    {
        double quantity;
        backorderByOwner.TryGetValue(owner, out quantity);
        return quantity;
    }

    /// <summary>
    /// Adds a signed backorder amount. The demand integral is closed at the old total first; then
    /// the requirement, DemandTotal, the owner's share, the overlap and the demand extremes are
    /// updated. A positive amount that lowers the position schedules a review under continuous
    /// review. The parent receives a null order, so the requirement's own QuantityBackordered is
    /// adjusted once, here.
    /// </summary>
    internal void RecordBackorder(IMaterialRequirement order, ObjectRunSpace owner, double quantity)
    {
        quantity = FloatComparer.A(quantity, 1E-08);
        double previousPosition = InventoryPosition();
        demandIntegral = DemandIntegral();
        if (order != null)
        {
            order.QuantityBackordered = FloatComparer.A(order.QuantityBackordered + quantity, 1E-08);
        }
        DemandTotal = FloatComparer.A(DemandTotal + quantity, 1E-08);
        double previousBackordered = 0d;
        double existing;
        if (backorderByOwner.TryGetValue(owner, out existing))
        {
            previousBackordered = existing;
            backorderByOwner[owner] = FloatComparer.A(existing + quantity, 1E-08);
        }
        else
        {
            backorderByOwner.Add(owner, quantity);
        }
        double reserved;
        reservedByOwner.TryGetValue(owner, out reserved);
        // Reservations are unchanged by this call, so the overlap update receives the current
        // reserved amount and the old backordered amount.
        UpdateReservedBackorderOverlap(owner, reserved, previousBackordered);
        if (FulfilledDemand > DemandTotal)
        {
            FulfilledDemand = DemandTotal;
        }
        if (FulfillmentFloor < DemandTotal)
        {
            FulfillmentFloor = DemandTotal;
        }
        demandTimestamp = calendar.d();
        cachedInventoryPosition = null;
        if (quantity > 0d && reviewPeriod == InventoryReviewPeriod.Continuous && InventoryPosition() < previousPosition)
        {
            ScheduleReview();
        }
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            MaterialRunSpace.GetRunLogic().RecordBackorder(null, owner, quantity);
        }
    }

    /// <summary>
    /// Returns the limit expression's value for the requirement's parent object and this site, or
    /// +∞ when no expression is set. A negative value is reported in display time units and still
    /// returned. requirement.ParentToken must be non-null, since the proxy is built before the
    /// expression is checked.
    /// </summary>
    internal double ResolveBackorderLimit(IMaterialRequirement requirement)
    {
        using (ElementRunSpaceProxy proxy = simulationRun.GetRunSpacePool().A(requirement.ParentObjectDef, StockRunSpace, runSpace.ParentObjectRunSpace2, requirement.ParentToken.TableRows))
        {
            if (backorderLimitExpression != null)
            {
                ExpressionValue value = backorderLimitExpression.A(proxy, runSpace.ParentObjectRunSpace2, runSpace, null);
                if ((double)value < 0d)
                {
                    TokenRunSpace token = requirement.ParentToken;
                    string format = ResourceStrings.ln();
                    double converted = simulationRun.ConvertUnits((double)value, UnitType.Time);
                    ErrorReporter.Report(token, string.Format(format, converted.ToString(), simulationRun.GetUnitLabel(UnitType.Time) + " ", backorderLimitExpression.bD()));
                }
                return (double)value;
            }
            return double.PositiveInfinity;
        }
    }

    /// <summary>
    /// Tallies the requirement's remaining quantity as allocated at each level, then runs the
    /// release process if one was resolved.
    /// </summary>
    internal void ReleaseBackorderOrder(IMaterialRequirement requirement)
    {
        orderTally.TallyAllocatedOrder(requirement);
        if (runSpace != MaterialRunSpace)
        {
            MaterialRunSpace?.GetRunLogic().ReleaseBackorderOrder(requirement);
        }
        if (releaseProcess != null && releaseProcessProperty != null)
        {
            TokenRunSpace token = requirement.ParentToken;
            ObjectRunSpace parent = runSpace.ParentObjectRunSpace2;
            LotAllocation allocation = simulationRun.GetLotAllocationPool().Rent(MaterialRunSpace, MaterialRunSpace?.FindConnection(StockRunSpace), token.ActiveResource?.GetTarget(), requirement.QuantityRemaining, requirement.MaterialDisplayName);
            TokenRunSpace processToken = releaseProcess.CreateToken(null, null, requirement.ParentObjectDef, runSpace.ParentLink ?? parent, token.GetEntity(), allocation, token.TableRows);
            LabelAndKind[] assignments = releaseProcessProperty.GetStateAssignments(processToken, parent);
            if (assignments != null)
            {
                releaseProcess.ApplyStateAssignments(processToken, assignments);
            }
            releaseProcess.ExecuteToken(processToken);
        }
    }

    /// <summary>
    /// Adds a signed amount to NetBackorders, assigning infinities directly for the same NaN reason
    /// as ReceiveStock. The state is then refreshed and the cached position cleared. A decrease
    /// schedules a review under continuous review unless it came from production. The parent
    /// receives the same amount.
    /// </summary>
    internal void AdjustNetBackorders(double amount, bool fromProduction = false)
    {
        amount = FloatComparer.A(amount, 1E-08);
        if (double.IsPositiveInfinity(amount))
        {
            NetBackorders = double.PositiveInfinity;
        }
        else if (double.IsNegativeInfinity(amount))
        {
            NetBackorders = double.NegativeInfinity;
        }
        else
        {
            NetBackorders = FloatComparer.A(NetBackorders + amount, 1E-08);
        }
        netBackorderState.SetValue(NetBackorders);
        cachedInventoryPosition = null;
        if (amount < 0d && !fromProduction && reviewPeriod == InventoryReviewPeriod.Continuous)
        {
            ScheduleReview();
        }
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            MaterialRunSpace.GetRunLogic().AdjustNetBackorders(amount, fromProduction);
        }
    }

    /// <summary>
    /// Computes OnHand + NetBackorders − DemandTotal − (BackorderQuantity − overlap) and caches it
    /// until the next change. For example, 20 + 15 − 5 − (8 − 3) = 25. The overlap is the part of
    /// each owner's reservation matched by its own backorder, and it is not subtracted twice.
    /// </summary>
    public double InventoryPosition()
    {
        if (!cachedInventoryPosition.HasValue)
        {
            double uncovered = FloatComparer.A(BackorderQuantity - reservedBackorderOverlap, 1E-08);
            cachedInventoryPosition = OnHand + NetBackorders - DemandTotal - uncovered;
        }
        return cachedInventoryPosition.Value;
    }

    /// <summary>
    /// Invalid values are reported but still stored. The parent receives the change rather than the
    /// value: previous 4 and new 7 give a delta of 3, so a parent at 10 becomes 13. With no
    /// previous value, the lifted subtraction is null and GetValueOrDefault gives a delta of 0.
    /// </summary>
    internal void SetQualifiedSpikeDemand(double value)
    {
        if (double.IsNaN(value) || double.IsPositiveInfinity(value) || value < 0d)
        {
            ErrorReporter.Report(runSpace, string.Format(ResourceStrings.lB(), MaterialRunSpace?.HierarchicalName ?? "<none>", StockRunSpace?.HierarchicalName ?? "<none>", value, "Qualified Spike Demand"));
        }
        double? previous = QualifiedSpikeDemand;
        QualifiedSpikeDemand = value;
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            double delta = (value - previous).GetValueOrDefault();
            double? parentValue = MaterialRunSpace.GetRunLogic().QualifiedSpikeDemand;
            value = FloatComparer.A((parentValue ?? 0d) + delta, 1E-08);
            MaterialRunSpace.GetRunLogic().SetQualifiedSpikeDemand(value);
        }
    }

    /// <summary>
    /// Inventory position less the qualified spike demand, or null while no spike demand has been
    /// set. For example, a position of 25 and a spike of 6 give 19.
    /// </summary>
    public double? NetFlowPosition()
    {
        double? spikeDemand = QualifiedSpikeDemand;
        if (spikeDemand.HasValue)
        {
            double position = InventoryPosition();
            spikeDemand = QualifiedSpikeDemand;
            return position - spikeDemand.Value;
        }
        return null;
    }

    /// <summary>
    /// Same check and delta propagation as SetQualifiedSpikeDemand, applied to the red zone.
    /// </summary>
    internal void SetRedZoneSize(double size)
    {
        if (double.IsNaN(size) || double.IsPositiveInfinity(size) || size < 0d)
        {
            ErrorReporter.Report(runSpace, string.Format(ResourceStrings.lB(), MaterialRunSpace?.HierarchicalName ?? "<none>", StockRunSpace?.HierarchicalName ?? "<none>", size, "Buffer Red Zone Size"));
        }
        double? previous = RedZoneSize;
        RedZoneSize = size;
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            double delta = (size - previous).GetValueOrDefault();
            double? parentSize = MaterialRunSpace.GetRunLogic().RedZoneSize;
            size = FloatComparer.A((parentSize ?? 0d) + delta, 1E-08);
            MaterialRunSpace.GetRunLogic().SetRedZoneSize(size);
        }
    }

    /// <summary>
    /// Same check and delta propagation, applied to the yellow zone.
    /// </summary>
    internal void SetYellowZoneSize(double size)
    {
        if (double.IsNaN(size) || double.IsPositiveInfinity(size) || size < 0d)
        {
            ErrorReporter.Report(runSpace, string.Format(ResourceStrings.lB(), MaterialRunSpace?.HierarchicalName ?? "<none>", StockRunSpace?.HierarchicalName ?? "<none>", size, "Buffer Yellow Zone Size"));
        }
        double? previous = YellowZoneSize;
        YellowZoneSize = size;
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            double delta = (size - previous).GetValueOrDefault();
            double? parentSize = MaterialRunSpace.GetRunLogic().YellowZoneSize;
            size = FloatComparer.A((parentSize ?? 0d) + delta, 1E-08);
            MaterialRunSpace.GetRunLogic().SetYellowZoneSize(size);
        }
    }

    /// <summary>
    /// Same check and delta propagation, applied to the green zone.
    /// </summary>
    internal void SetGreenZoneSize(double size)
    {
        if (double.IsNaN(size) || double.IsPositiveInfinity(size) || size < 0d)
        {
            ErrorReporter.Report(runSpace, string.Format(ResourceStrings.lB(), MaterialRunSpace?.HierarchicalName ?? "<none>", StockRunSpace?.HierarchicalName ?? "<none>", size, "Buffer Green Zone Size"));
        }
        double? previous = GreenZoneSize;
        GreenZoneSize = size;
        if (runSpace != MaterialRunSpace && MaterialRunSpace != null)
        {
            double delta = (size - previous).GetValueOrDefault();
            double? parentSize = MaterialRunSpace.GetRunLogic().GreenZoneSize;
            size = FloatComparer.A((parentSize ?? 0d) + delta, 1E-08);
            MaterialRunSpace.GetRunLogic().SetGreenZoneSize(size);
        }
    }

    /// <summary>
    /// Counts the order as received at every level, then flags it so that ProcessOrderAllocation
    /// adds its fills to the tally.
    /// </summary>
    internal void NotifyNewDemand(IMaterialRequirement requirement)
    {
        orderTally.TallyReceivedOrder(requirement);
        if (runSpace != MaterialRunSpace)
        {
            MaterialRunSpace?.GetRunLogic().NotifyNewDemand(requirement);
        }
        requirement.NotifiedNewDemandOrder = true;
    }

    /// <summary>
    /// Lets the tally at each level undo or settle an order that leaves before its backorder policy
    /// is evaluated.
    /// </summary>
    internal void RetractOrder(IMaterialRequirement requirement)
    {
        orderTally.RetractOrder(requirement);
        if (runSpace != MaterialRunSpace)
        {
            MaterialRunSpace?.GetRunLogic().RetractOrder(requirement);
        }
    }

    internal void AddFillAmount(IMaterialRequirement requirement, double quantity)
    {
        orderTally.AddFillAmount(requirement, quantity);
        if (runSpace != MaterialRunSpace)
        {
            MaterialRunSpace?.GetRunLogic().AddFillAmount(requirement, quantity);
        }
    }

    /// <summary>
    /// Counts a quantity delivered directly as one received order that was filled immediately, at
    /// this level and above.
    /// </summary>
    internal void TallyDirectFill(double quantity)
    {
        orderTally.TallyDirectFill(quantity);
        if (runSpace != MaterialRunSpace)
        {
            MaterialRunSpace?.GetRunLogic().TallyDirectFill(quantity);
        }
    }

    internal void SetConstraint(ConstraintScope scope, ReservationRequest entry, double quantity)
    {
        switch (scope)
        {
            case ConstraintScope.Request:
                localConstraints.RecordConsumption(entry, quantity);
                break;
            case ConstraintScope.RequestedItem:
                globalConstraints.RecordConsumption(entry, quantity);
                break;
        }
    }

    /// <summary>
    /// An unknown scope gives 0 instead of reading either ledger.
    /// </summary>
    internal double GetConstraint(ConstraintScope scope, ReservationRequest entry)
    {
        return scope switch
        {
            ConstraintScope.Request => localConstraints.AvailableFor(entry),
            ConstraintScope.RequestedItem => globalConstraints.AvailableFor(entry),
            _ => 0d,
        };
    }

    internal void ClearConstraints(ConstraintScope scope)
    {
        switch (scope)
        {
            case ConstraintScope.Request:
                localConstraints.ClearLedger();
                break;
            case ConstraintScope.RequestedItem:
                globalConstraints.ClearLedger();
                break;
        }
    }

    /// <summary>
    /// When this buffer is its own material and MaterialRunSpace.IsActive() returns true, nothing
    /// is scheduled. Otherwise the allocation item is passed to calendar.D only when it is not
    /// already linked.
    /// </summary>
    internal void ScheduleAllocation()
    {
        if (runSpace == MaterialRunSpace && MaterialRunSpace.IsActive())
        {
            return;
        }
        if (!allocationEvent.IsLinked())
        {
            calendar.D(allocationEvent);
        }
    }

    /// <summary>
    /// Returns the buffer to empty: configuration, levels, reservations, backorders and caches are
    /// cleared. Each pending production item is passed to calendar.F and handed back through
    /// GetModelRecord().A. The allocation and review items are pulled, and all LevelChanged
    /// subscribers are dropped.
    /// </summary>
    internal void Reset()
    {
        MaterialRunSpace = null;
        StockRunSpace = null;
        reviewPeriod = InventoryReviewPeriod.None;
        reviewTimer = null;
        policyBinding = PolicyBinding.Empty;
        replenishProcessProperty = null;
        replenishProcess = null;
        replenishmentContext = null;
        OnHand = 0d;
        onHandByName.Clear();
        productionRecords.Clear();
        BackorderQuantity = 0d;
        reservedByOwner.Clear();
        reservedByName.Clear();
        reservedByComponent.Clear();
        recordCountByComponent.Clear();
        netPosition = 0d;
        backorderAllowedExpression = null;
        demandAcceptedExpression = null;
        DemandTotal = 0d;
        backorderByOwner.Clear();
        reservedBackorderOverlap = 0d;
        NetBackorders = 0d;
        backorderPolicyExpression = null;
        backorderProcessProperty = null;
        backorderProcess = null;
        backorderLimitExpression = null;
        releaseProcessProperty = null;
        releaseProcess = null;
        cachedInventoryPosition = null;
        unitCostExpression = null;
        foreach (PendingProduction production in pendingProductions)
        {
            calendar.F(production.CalendarEvent);
            simulationRun.GetModelRecord().A(production.CalendarEvent);
        }
        pendingProductions.Clear();
        calendar.F(allocationEvent);
        calendar.F(reviewEvent);
        LevelChanged = null;
        localConstraints.ClearLedger();
        globalConstraints.ClearLedger();
    }

    /// <summary>
    /// Turns a model write to the on-hand state into a ReceiveStock of the difference, with an
    /// empty lot id. For example, OnHand 10 with the state set to 7 withdraws 3. Writes are refused
    /// with a report when this buffer is its own material and active, or when the value is NaN.
    /// </summary>
    private void OnOnHandStateChanged(StateRunSpace state)
    {
        if (onHandState.GetValue() != OnHand)
        {
            if (runSpace == MaterialRunSpace && MaterialRunSpace.IsActive())
            {
                ErrorReporter.Report(runSpace, string.Format(ResourceStrings.mc(), onHandState.GetHierarchicalName(), onHandState.GetValue()));
                return;
            }
            if (double.IsNaN(onHandState.GetValue()))
            {
                ErrorReporter.Report(runSpace, string.Format(ResourceStrings.mC(), onHandState.GetHierarchicalName(), onHandState.GetValue()));
                return;
            }
            ReceiveStock(null, runSpace.ParentObjectRunSpace2, onHandState.GetValue() - OnHand, string.Empty, string.Empty, string.Empty, 0, string.Empty, string.Empty, string.Empty, simulationRun.IsImmediateAllocateTried(), false);
        }
    }

    /// <summary>
    /// Returns the stored area plus OnHand times the span since the last stamp. It stores the
    /// result only when the level is infinite, so once the area is infinite it stays infinite. For
    /// example, an area of 20 with level 4 over 3 units gives 32.
    /// </summary>
    private double OnHandIntegral()
    {
        double elapsed = calendar.d() - onHandTimestamp;
        if (elapsed <= 0d || double.IsInfinity(onHandIntegral))
        {
            return onHandIntegral;
        }
        if (double.IsPositiveInfinity(OnHand))
        {
            return onHandIntegral = double.PositiveInfinity;
        }
        if (double.IsNegativeInfinity(OnHand))
        {
            return onHandIntegral = double.NegativeInfinity;
        }
        return onHandIntegral + OnHand * elapsed;
    }

    /// <summary>
    /// The item must be in pendingProductions, since FindIndex gives −1 otherwise and the indexer
    /// throws. The entry is removed before any stock moves. The owner is recorded as the parent
    /// object, with the stored names used only when the original owner was a traveling entity.
    /// </summary>
    private void OnProductionCompleted(ScheduledItem item)
    {
        int index = pendingProductions.FindIndex(production => production.CalendarEvent == item);
        PendingProduction completed = pendingProductions[index];
        pendingProductions.RemoveAt(index);
        if (runSpace.TraceFlag)
        {
            string message = string.Format(ResourceStrings.arW(),
                completed.OwnerName,
                completed.Quantity,
                MaterialRunSpace?.HierarchicalName ?? "<none>",
                !string.IsNullOrEmpty(completed.LotId) ? completed.LotId : "<unspecified>",
                StockRunSpace?.HierarchicalName ?? "<none>",
                !string.IsNullOrEmpty(completed.ComponentId) ? completed.ComponentId : "<unspecified>",
                !string.IsNullOrEmpty(completed.BomName) ? completed.BomName : "<none>",
                !string.IsNullOrEmpty(completed.BomGroupName) ? completed.BomGroupName : "<none>");
            runSpace.traceMethod(null, ExperimentPhase.Member0, message);
        }
        if (NetBackorders > 0d && completed.RecordAsOrderReceived)
        {
            AdjustNetBackorders(-1d * Math.Min(NetBackorders, completed.Quantity), true);
        }
        ReceiveStock(null, runSpace.ParentObjectRunSpace2, completed.Quantity, completed.LotId, completed.OwnerWasEntity ? completed.OwnerName : string.Empty, completed.OwnerWasEntity ? completed.OwnerDisplayName : string.Empty, completed.TaskId, completed.BomGroupName, completed.BomName, completed.ComponentId, completed.ImmediatelyTryAllocate, false);
    }

    /// <summary>
    /// The notifying counterpart of ConsumeFromRecords, walking productionRecords in the same way
    /// but calling Consume. ProcessOrderAllocation uses it before withdrawing stock.
    /// </summary>
    private void ConsumeReservations(TokenRunSpace token, ReservationRequest entry, double quantity)
    {
        if (quantity <= 0d)
        {
            return;
        }
        double consumed = 0d;
        int index = 0;
        while (index < productionRecords.Count && consumed < quantity)
        {
            if (productionRecords[index].GetEntry().Equals(entry))
            {
                consumed += productionRecords[index].Consume(quantity - consumed, token);
                if (FloatComparer.A(consumed, quantity, 1E-09, 1E-12))
                {
                    consumed = quantity;
                }
            }
            else
            {
                index++;
            }
        }
    }

    /// <summary>
    /// Passes true to Complete when the item's requirement has not yet had its backorder policy
    /// evaluated.
    /// </summary>
    private static void CompleteRankedItem(IRunSpaceContext context, QueueItem<StockRequirement> item)
    {
        item.E().Complete(!item.E().CheckedAllowBackorderPolicy);
    }

    /// <summary>
    /// Same extension as OnHandIntegral, applied to DemandTotal, but without the special handling
    /// for infinite values.
    /// </summary>
    private double DemandIntegral()
    {
        double elapsed = calendar.d() - demandTimestamp;
        if (elapsed <= 0d)
        {
            return demandIntegral;
        }
        return demandIntegral + DemandTotal * elapsed;
    }

    /// <summary>
    /// Updates the overlap by the change in min(reserved, backordered) for one owner. The caller
    /// must already have written the new value to one dictionary and must pass both old values. For
    /// example, reserved 5 and backordered 3 give a minimum of 3; adding 4 to the backorder makes
    /// it 5, so the overlap rises by 2.
    /// </summary>
    private void UpdateReservedBackorderOverlap(ObjectRunSpace owner, double previousReserved, double previousBackordered)
    {
        double reserved;
        reservedByOwner.TryGetValue(owner, out reserved);
        double backordered;
        backorderByOwner.TryGetValue(owner, out backordered);
        double previousOverlap = Math.Min(previousReserved, previousBackordered);
        double currentOverlap = Math.Min(reserved, backordered);
        reservedBackorderOverlap = FloatComparer.A(reservedBackorderOverlap + currentOverlap - previousOverlap, 1E-08);
    }

    private void OnAllocationEvent(ScheduledItem item)
    {
        AllocateQueuedOrders();
    }

    /// <summary>
    /// Repeats passes while orders wait. Each pass pulls the allocation item from the calendar and
    /// stops if the on-hand state is exactly 0 with no backorder allowed. It then walks the queue
    /// in order, numbering ranks from 1, and releases the first order whose AttemptAllocation
    /// succeeds. Every pass starts again at the head, and the loop ends when no order can be
    /// allocated.
    /// </summary>
    private void AllocateQueuedOrders()
    {
        bool trace = runSpace.TraceFlag;
        string materialName = null;
        string stockName = null;
        if (trace)
        {
            materialName = MaterialRunSpace?.HierarchicalName ?? "<none>";
            stockName = StockRunSpace?.HierarchicalName ?? "<none>";
        }
        while (orderQueue.NumberInQueue > 0)
        {
            calendar.F(allocationEvent);
            if (trace)
            {
                string message = string.Format(ResourceStrings.arT(), materialName, stockName, orderQueue.NumberInQueue);
                runSpace.traceMethod(null, ExperimentPhase.Member0, message);
            }
            if (onHandState.GetValue() == 0d && !IsBackorderAllowed())
            {
                if (trace)
                {
                    string message = string.Format(ResourceStrings.arv(), materialName, stockName);
                    runSpace.traceMethod(null, ExperimentPhase.Member0, message);
                }
                return;
            }
            QueueItem<StockRequirement> selected = null;
            int rank = 0;
            using (LinkedQueue<StockRequirement>.QueueEnumerator enumerator = orderQueue.GetItemList().Enumerate())
            {
                while (enumerator.MoveNext())
                {
                    QueueItem<StockRequirement> item = enumerator.Current;
                    item.a(++rank);
                    if (item.E().AttemptAllocation())
                    {
                        selected = item;
                        break;
                    }
                }
            }
            if (selected == null)
            {
                break;
            }
            if (trace)
            {
                string message = string.Format(ResourceStrings.arx(), selected.AssociatedObjectRunSpace.HierarchicalName, selected.f(), materialName, stockName);
                runSpace.traceMethod(null, ExperimentPhase.Member0, message);
            }
            selected.E().ReleaseStockHold();
        }
    }

    /// <summary>
    /// Turns a model write to the backorder state into an AdjustNetBackorders of the difference.
    /// Like the on-hand callback, it refuses writes when this buffer is its own active material,
    /// and it refuses NaN. A negative value raises a warning and is replaced by 0 before the
    /// difference is taken.
    /// </summary>
    private void OnBackorderStateChanged(StateRunSpace state)
    {
        if (netBackorderState.GetValue() != NetBackorders)
        {
            if (runSpace == MaterialRunSpace && MaterialRunSpace.IsActive())
            {
                ErrorReporter.Report(runSpace, string.Format(ResourceStrings.mc(), netBackorderState.GetHierarchicalName(), netBackorderState.GetValue()));
                return;
            }
            if (double.IsNaN(netBackorderState.GetValue()))
            {
                ErrorReporter.Report(runSpace, string.Format(ResourceStrings.mC(), netBackorderState.GetHierarchicalName(), netBackorderState.GetValue()));
                return;
            }
            if (netBackorderState.GetValue() < 0d)
            {
                runSpace.runtimeWarningHandler(runSpace.ParentObjectRunSpace2, new RuntimeWarning(netBackorderState.GetHierarchicalName() + "_NegativeValueAssigned"), null, string.Format(ResourceStrings.NegativeStateValueAssignedHeading(), netBackorderState.GetHierarchicalName(), netBackorderState.GetValue()), ResourceStrings.NegativeStateValueAssignedBody(), null);
                netBackorderState.SetValue(0d);
            }
            AdjustNetBackorders(netBackorderState.GetValue() - NetBackorders, false);
        }
    }

    private void OnReviewTimer(object sender, EventFiredArgs e)
    {
        ScheduleReview();
    }

    /// <summary>
    /// Uses ScheduleDeferred instead of the immediate call used for allocation, and enters the
    /// review item only when it is not already linked.
    /// </summary>
    private void ScheduleReview()
    {
        if (!reviewEvent.IsLinked())
        {
            calendar.ScheduleDeferred(reviewEvent);
        }
    }

    /// <summary>
    /// Asks the replenishment policy whether to reorder and how much. A refusal or a negative
    /// amount becomes 0. The buffer's figures may be logged, then a reorder raises NetBackorders by
    /// the amount. A positive amount never schedules a review, because AdjustNetBackorders does
    /// that only for decreases. The replenish process then runs with a lot allocation for the
    /// amount.
    /// </summary>
    private void OnReviewEvent(ScheduledItem item)
    {
        bool trace = runSpace.TraceFlag;
        string materialName = null;
        string stockName = null;
        if (trace)
        {
            materialName = MaterialRunSpace?.HierarchicalName ?? "<none>";
            stockName = StockRunSpace?.HierarchicalName ?? "<none>";
            string message = string.Format(ResourceStrings.art(), policyBinding.DisplayName(), materialName, stockName);
            runSpace.traceMethod(null, ExperimentPhase.Member0, message);
        }
        double quantity = 0d;
        bool reorder = policyBinding.ReplenishmentPolicy?.CheckPolicy(replenishmentContext, out quantity) ?? false;
        if (!reorder || quantity < 0d)
        {
            quantity = 0d;
        }
        if (trace)
        {
            string message = string.Format(ResourceStrings.arw(), quantity, policyBinding.DisplayName(), materialName, stockName);
            runSpace.traceMethod(null, ExperimentPhase.Member0, message);
        }
        if (logReplenishment)
        {
            simulationRun.LogProcessRun(calendar.e(), runSpace.ParentObjectRunSpace2, runSpace, MaterialRunSpace?.HierarchicalName, StockRunSpace?.HierarchicalName, ((ElementRunSpace)StockRunSpace)?.GetHierarchicalDisplayName(), OnHand, NetBackorders, DemandTotal, BackorderQuantity, InventoryPosition(), QualifiedSpikeDemand, NetFlowPosition(), RedZoneSize, YellowZoneSize, GreenZoneSize, quantity);
        }
        if (reorder)
        {
            AdjustNetBackorders(quantity, false);
            if (replenishProcess != null && replenishProcessProperty != null)
            {
                ObjectRunSpace parent = runSpace.ParentObjectRunSpace2;
                LotAllocation allocation = simulationRun.GetLotAllocationPool().Rent(MaterialRunSpace, (InventoryElementRunSpace2)null, MaterialRunSpace?.FindConnection(StockRunSpace), quantity, string.Empty);
                TokenRunSpace token = replenishProcess.CreateToken(null, null, runSpace.ParentLink ?? parent, parent, null, allocation, runSpace.TableRows);
                LabelAndKind[] assignments = replenishProcessProperty.GetStateAssignments(token, parent);
                if (assignments != null)
                {
                    replenishProcess.ApplyStateAssignments(token, assignments);
                }
                replenishProcess.ExecuteToken(token);
            }
        }
    }

    /// <summary>
    /// Order and quantity counters for one buffer. The fill percentages compare immediate fills
    /// with received orders and quantities.
    /// </summary>
    private sealed class OrderTally
    {
        private readonly StockBuffer owner;
        private int immediateFillCount;
        private double directFillQuantity;

        public OrderTally(StockBuffer owner)
        {
            this.owner = owner;
        }

        internal int ReceivedOrderCount { get; private set; }

        internal double ReceivedQuantity { get; private set; }

        internal int BackorderedOrderCount { get; private set; }

        internal double BackorderedQuantity { get; private set; }

        internal int AllocatedOrderCount { get; private set; }

        internal double AllocatedQuantity { get; private set; }

        /// <summary>
        /// Share of received orders counted as immediate fills, or NaN with none received. For
        /// example, 3 of 4 gives 75.
        /// </summary>
        internal double ImmediateFillPercent
        {
            get
            {
                if (ReceivedOrderCount == 0)
                {
                    return double.NaN;
                }
                return (double)immediateFillCount / ReceivedOrderCount * 100d;
            }
        }

        /// <summary>
        /// Direct fill quantity as a percentage of received quantity, or NaN when nothing was
        /// received.
        /// </summary>
        internal double BackorderFillPercent
        {
            get
            {
                if (ReceivedQuantity == 0d)
                {
                    return double.NaN;
                }
                return directFillQuantity / ReceivedQuantity * 100d;
            }
        }

        internal void ResetTally()
        {
            ReceivedOrderCount = 0;
            ReceivedQuantity = 0d;
            BackorderedOrderCount = 0;
            BackorderedQuantity = 0d;
            AllocatedOrderCount = 0;
            AllocatedQuantity = 0d;
            immediateFillCount = 0;
            directFillQuantity = 0d;
        }

        internal void TallyReceivedOrder(IMaterialRequirement requirement)
        {
            int count = ReceivedOrderCount;
            ReceivedOrderCount = count + 1;
            ReceivedQuantity = ReceivedQuantity + requirement.Quantity;
        }

        internal void TallyBackorderedOrder(IMaterialRequirement requirement)
        {
            int count = BackorderedOrderCount;
            BackorderedOrderCount = count + 1;
            BackorderedQuantity = BackorderedQuantity + requirement.QuantityRemaining;
        }

        internal void TallyAllocatedOrder(IMaterialRequirement requirement)
        {
            int count = AllocatedOrderCount;
            AllocatedOrderCount = count + 1;
            AllocatedQuantity = AllocatedQuantity + requirement.QuantityRemaining;
        }

        /// <summary>
        /// Applies only to orders not yet checked by the backorder policy. A partly allocated order
        /// counts as an immediate fill; one with nothing allocated is removed from the order count.
        /// The received quantity drops by the unallocated part: quantity 10 with 4 allocated
        /// removes 6.
        /// </summary>
        internal void RetractOrder(IMaterialRequirement requirement)
        {
            if (!requirement.CheckedAllowBackorderPolicy)
            {
                if (requirement.QuantityAllocated > 0d)
                {
                    immediateFillCount++;
                }
                else
                {
                    int count = ReceivedOrderCount;
                    ReceivedOrderCount = count - 1;
                }
                ReceivedQuantity = FloatComparer.A(ReceivedQuantity - requirement.Quantity + requirement.QuantityAllocated, 1E-08);
            }
        }

        /// <summary>
        /// Fills count as direct only while the order's backorder policy has not been evaluated.
        /// </summary>
        internal void AddFillAmount(IMaterialRequirement requirement, double quantity)
        {
            if (!requirement.CheckedAllowBackorderPolicy)
            {
                directFillQuantity += quantity;
            }
        }

        internal void TallyDirectFill(double quantity)
        {
            int count = ReceivedOrderCount;
            ReceivedOrderCount = count + 1;
            ReceivedQuantity = ReceivedQuantity + quantity;
            immediateFillCount++;
            directFillQuantity += quantity;
        }
    }

    /// <summary>
    /// Snapshot of a delayed production, matched to its calendar item when the item fires.
    /// </summary>
    private readonly record struct PendingProduction(ScheduledItem CalendarEvent, double Quantity, string BomGroupName, string BomName, string ComponentId, string LotId, bool OwnerWasEntity, string OwnerName, string OwnerDisplayName, int TaskId, bool RecordAsOrderReceived, bool ImmediatelyTryAllocate);

    /// <summary>
    /// Per-scope record of quantities taken against reservation entries, kept per entry and per
    /// component id. The covered amount per entry is the part of its consumption that its own
    /// reservation can hold.
    /// </summary>
    private sealed class ConstraintLedger
    {
        private readonly StockBuffer owner;
        private readonly Dictionary<ReservationRequest, double> consumedByEntry;
        private readonly Dictionary<string, double> consumedByName;
        private readonly Dictionary<ReservationRequest, double> coveredByEntry;
        private readonly Dictionary<string, double> coveredByName;

        public ConstraintLedger(StockBuffer owner)
        {
            this.owner = owner;
            consumedByEntry = new Dictionary<ReservationRequest, double>();
            consumedByName = new Dictionary<string, double>();
            coveredByEntry = new Dictionary<ReservationRequest, double>();
            coveredByName = new Dictionary<string, double>();
        }

        /// <summary>
        /// Adds to the consumed totals, then moves the entry's covered amount to min(consumed,
        /// reservation for the entry), applying the same change to the component total. The change
        /// can be negative if the reservation has shrunk since the last call.
        /// </summary>
        internal void RecordConsumption(ReservationRequest entry, double quantity)
        {
            string name = entry.GetComponentId();
            double consumed;
            consumedByEntry.TryGetValue(entry, out consumed);
            consumed = FloatComparer.A(consumed + quantity, 1E-08);
            consumedByEntry[entry] = consumed;
            double consumedTotal;
            consumedByName.TryGetValue(name, out consumedTotal);
            consumedTotal = FloatComparer.A(consumedTotal + quantity, 1E-08);
            consumedByName[name] = consumedTotal;
            double available = owner.OnHandByComponent(entry);
            double covered;
            coveredByEntry.TryGetValue(entry, out covered);
            double increase = FloatComparer.A(Math.Min(consumed, available) - covered, 1E-08);
            coveredByEntry[entry] = FloatComparer.A(covered + increase, 1E-08);
            double coveredTotal;
            coveredByName.TryGetValue(name, out coveredTotal);
            coveredByName[name] = FloatComparer.A(coveredTotal + increase, 1E-08);
        }

        /// <summary>
        /// Total consumed for the component less what other entries' reservations cover. For
        /// example, entry A with 3 reserved consumes 5, so 3 is covered; entry B with none reserved
        /// consumes 2. Then A gets 7 − 0 = 7 and B gets 7 − 3 = 4.
        /// </summary>
        internal double AvailableFor(ReservationRequest entry)
        {
            return ConsumedByName(entry.GetComponentId()) - (CoveredByName(entry.GetComponentId()) - CoveredByEntry(entry));
        }

        internal void ClearLedger()
        {
            consumedByEntry.Clear();
            consumedByName.Clear();
            coveredByEntry.Clear();
            coveredByName.Clear();
        }

        private double ConsumedByName(string name)
        {
            double quantity;
            consumedByName.TryGetValue(name, out quantity);
            return quantity;
        }

        private double CoveredByEntry(ReservationRequest entry)
        {
            double quantity;
            coveredByEntry.TryGetValue(entry, out quantity);
            return quantity;
        }

        private double CoveredByName(string name)
        {
            double quantity;
            coveredByName.TryGetValue(name, out quantity);
            return quantity;
        }
    }

    /// <summary>
    /// Exposes the buffer's position and buffer-zone figures to the replenishment policy. Unset
    /// values read as NaN, and writes go through the validating setters, which also update the
    /// parent.
    /// </summary>
    private sealed class ReplenishmentContext : ExecutionContextBase, GalteZa.Extensions.IReplenishmentPolicyContext, GalteZa.IExecutionContext
    {
        private readonly StockBuffer buffer;

        public ReplenishmentContext(ElementRunSpace runSpace, StockBuffer buffer) : base((IRunSpaceContext)runSpace, runSpace.ParentObjectRunSpace2, (ObjectInstance)runSpace.Definition, (ITraceSink)runSpace)
        {
            this.buffer = buffer;
        }

        /// <summary>
        /// A copy made for a candidate keeps the same buffer when the source is a
        /// ReplenishmentContext, and has none otherwise.
        /// </summary>
        public ReplenishmentContext(ExecutionContextBase context, ObjectRunSpace candidate) : base(context, candidate)
        {
            buffer = (context as ReplenishmentContext)?.buffer;
        }

        /// <summary>
        /// Keeps derived contexts of this type so they still reach the buffer.
        /// </summary>
        protected override ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase context, ObjectRunSpace candidate)
        {
            return new ReplenishmentContext(context, candidate);
        }

        public double CurrentInventoryPosition
        {
            get
            {
                return buffer.InventoryPosition();
            }
        }

        public double CurrentQualifiedSpikeDemand
        {
            get
            {
                return buffer.QualifiedSpikeDemand.GetValueOrDefault(double.NaN);
            }
            set
            {
                buffer.SetQualifiedSpikeDemand(value);
            }
        }

        public double CurrentNetFlowPosition
        {
            get
            {
                return buffer.NetFlowPosition().GetValueOrDefault(double.NaN);
            }
        }

        public double CurrentRedZoneSize
        {
            get
            {
                return buffer.RedZoneSize.GetValueOrDefault(double.NaN);
            }
            set
            {
                buffer.SetRedZoneSize(value);
            }
        }

        public double CurrentYellowZoneSize
        {
            get
            {
                return buffer.YellowZoneSize.GetValueOrDefault(double.NaN);
            }
            set
            {
                buffer.SetYellowZoneSize(value);
            }
        }

        public double CurrentGreenZoneSize
        {
            get
            {
                return buffer.GreenZoneSize.GetValueOrDefault(double.NaN);
            }
            set
            {
                buffer.SetGreenZoneSize(value);
            }
        }
    }

    /// <summary>
    /// Tracks stockouts, meaning periods with OnHand at or below zero, from the moment of
    /// ResetCycle: how many occurred, and the time spent in them.
    /// </summary>
    private sealed class FillCycleTracker
    {
        private readonly StockBuffer owner;
        private readonly CalendarCore calendar;
        private int stockedOut;
        private int cycleCount;
        private double lastChangeTime;
        private double lastCountedTime;
        private double accumulatedOutTime;
        private double startTime;

        public FillCycleTracker(StockBuffer owner, CalendarCore calendar)
        {
            this.owner = owner;
            this.calendar = calendar;
        }

        /// <summary>
        /// Adds an open stockout that has lasted past its start to the completed count, so a
        /// current stockout is counted before it ends.
        /// </summary>
        internal int CycleCount
        {
            get
            {
                int count = cycleCount;
                int open;
                if (stockedOut == 1 && Now > lastChangeTime)
                {
                    open = 1;
                }
                else
                {
                    open = 0;
                }
                return count + open;
            }
        }

        internal double AverageCycleTime
        {
            get
            {
                int count = CycleCount;
                if (count == 0)
                {
                    return double.NaN;
                }
                return CycleIntegral / count;
            }
        }

        /// <summary>
        /// Equals the accumulated stockout time, obtained by multiplying the rate back by the
        /// elapsed span.
        /// </summary>
        internal double CycleIntegral
        {
            get
            {
                return (Now - startTime) * (CycleRate / 100d);
            }
        }

        /// <summary>
        /// Stockout time as a percentage of the span since ResetCycle, or 0 with no span. For
        /// example, 2.5 out of 10 gives 25.
        /// </summary>
        internal double CycleRate
        {
            get
            {
                double elapsed = Now - startTime;
                if (elapsed <= 0d)
                {
                    return 0d;
                }
                return AccumulatedOutTime() / elapsed * 100d;
            }
        }

        private double Now
        {
            get
            {
                return calendar.d();
            }
        }

        /// <summary>
        /// Starts in a stockout if OnHand is at or below zero. lastCountedTime is NaN, so its
        /// equality check fails until a cycle has been counted.
        /// </summary>
        internal void ResetCycle()
        {
            double now = Now;
            stockedOut = owner.OnHand <= 0d ? 1 : 0;
            accumulatedOutTime = 0d;
            lastChangeTime = now;
            lastCountedTime = double.NaN;
            cycleCount = 0;
            startTime = now;
        }

        /// <summary>
        /// Acts only when OnHand crosses zero, adding the time spent since the last change. Leaving
        /// a stockout that lasted counts a cycle and stamps the time. Zero-length changes at that
        /// same instant undo or redo that count. For example, a stockout ends at 5 and stock drops
        /// again at 5: the count falls back, and the next end at 8 counts the two touching
        /// stockouts as one.
        /// </summary>
        internal void UpdateCycle()
        {
            double now = Now;
            double onHand = owner.OnHand;
            if ((stockedOut == 0 && onHand <= 0d) || (stockedOut == 1 && onHand > 0d))
            {
                accumulatedOutTime = AccumulatedOutTime();
                if (now > lastChangeTime)
                {
                    if (stockedOut == 1)
                    {
                        lastCountedTime = now;
                        cycleCount++;
                    }
                }
                else if (now == lastCountedTime)
                {
                    if (stockedOut == 1)
                    {
                        cycleCount++;
                    }
                    else
                    {
                        cycleCount--;
                    }
                }
                stockedOut = onHand <= 0d ? 1 : 0;
                lastChangeTime = now;
            }
        }

        /// <summary>
        /// Adds the span since the last change only while in a stockout, because stockedOut is 1 or
        /// 0.
        /// </summary>
        private double AccumulatedOutTime()
        {
            double elapsed = Now - lastChangeTime;
            return accumulatedOutTime + (elapsed <= 0d ? 0d : (double)stockedOut * elapsed);
        }
    }
}
