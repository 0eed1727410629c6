/*
 * Tracks one demand for stock against a StockBuffer during a simulation run, from Initialize
 * through allocation, consumption, backordering and completion. Initialize binds the buffer, the
 * holder and component requirements and the lot, builds the reservation key, and tells the buffer
 * about the new demand when demand may be placed. TryAllocate caches a projected allocation in
 * StockAvailabilityCheckResult and CanComplete. ConsumeStock then takes the smaller of the
 * projected and available-to-promise quantities, and either completes the requirement or queues
 * it. Queuing schedules an immediate check of the backorder policy. Backordering records
 * quantities on the buffer and may schedule a timeout. Reset returns the object to an idle,
 * completed state so it can be reused.
 */
#region Using directives
using System;
using Dorvetec.Engine.Materials.Inventory;
using Logs;
using AgentStatistics;
using AgentModel;
using AddInRegistry;
using AddInContexts;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Tokens;
using App.Diagnostics;
using App.Collections;
using App.Support2;
using BomGroupAllocation = Allocation.AllocationBatch;
#endregion Using directives

namespace App.FunctionBases
{
    #region Main Class
    //
    //  StockRequirement
    //
    //  This class represents a Demanded Stock Item
    ///
    internal sealed class StockRequirement : IMaterialRequirement, ITokenContext
    {
        #region Fields

        /// <summary>
        /// Buffer that receives demand notices, queue entries, allocations and backorder records;
        /// null after Reset, so buffer-dependent members must not run on a reset object.
        /// </summary>
        private StockBuffer m_stockData;
        private double m_Quantity;
        private bool m_notifiedNewDemandOrder;
        private bool m_checkedAllowBackorderPolicy;
        /// <summary>
        /// Compared with QuantityRemaining when the multiplier changes while backordered;
        /// Initialize zeroes it.
        /// </summary>
        private double m_QuantityBackordered;
        /// <summary>
        /// Created once with this requirement as owner and kept across Initialize and Reset cycles;
        /// the same instance is exposed as PendingStockReservation.
        /// </summary>
        private readonly StockAllocator m_projectedStockAllocation;
        /// <summary>
        /// Null means no availability check has run yet; TryAllocate only allocates while this is
        /// null and otherwise returns the cached value.
        /// </summary>
        private bool? m_stockAvailabilityCheckResult;
        /// <summary>
        /// True when the projected allocation covered the whole QuantityRemaining; ConsumeStock
        /// copies it into IsCompleted.
        /// </summary>
        private bool m_canComplete;
        /// <summary>
        /// Backing delegate of the Completed event, raised when IsCompleted turns true.
        /// </summary>
        private EventHandler m_stockChanged;
        private int m_repeatGroupRowIndex;
        private int m_listIndex;
        private readonly SimulationRun m_run;
        private readonly AllocationBatch m_batch;
        /// <summary>
        /// Cached so the Holder and Component setters add and remove the same delegate instances.
        /// </summary>
        private readonly EventHandler m_onHolderMinimumChanged;
        private readonly EventHandler m_onHolderMaximumChanged;
        private readonly EventHandler m_onComponentMinimumChanged;
        private readonly EventHandler m_onComponentMaximumChanged;
        /// <summary>
        /// Rented once from the run clock's pool and kept inactive until RegisterInQueue schedules
        /// it; fires OnQueueCheckDue.
        /// </summary>
        private readonly ScheduledItem m_queueCheckItem;
        /// <summary>
        /// Scheduled when the requirement becomes backordered with a finite limit; fires
        /// OnBackorderCheckDue.
        /// </summary>
        private readonly ScheduledItem m_backorderCheckItem;
        private QuantityRangeRequirement m_holder;
        private ComponentRequirement m_component;
        private ReservationRequest m_stockKey;
        /// <summary>
        /// Usage-log interval opened when the requirement becomes active and closed when it
        /// completes; null when no usage log is kept.
        /// </summary>
        private ConstraintRecord m_availabilityInterval;
        private bool m_allocationFlag;
        private ObjectReferenceProperty m_stateAssignments;
        private ProcessFlow m_process;
        /// <summary>
        /// Non-null only while this requirement sits in the buffer's order queue; RegisterInQueue
        /// uses it to avoid queuing twice.
        /// </summary>
        private QueueItem<StockRequirement> m_queueItem;
        private double m_QuantityAllocated;
        /// <summary>
        /// Scales QuantityRemaining; 1.0 after Initialize and Reset.
        /// </summary>
        private double m_QuantityRemainingMultiplier;
        private bool m_isBackordered;
        private string m_lotID = string.Empty;
        /// <summary>
        /// Starts true so a new or reset object counts as idle; setting it false in Initialize
        /// attaches the token entity.
        /// </summary>
        private bool m_isCompleted = true;

        #endregion Fields

        #region StockRequirement Constructor

        /// <summary>
        /// Both scheduled items are bound to this instance's handlers here, then only cancelled or
        /// rescheduled, never re-rented.
        /// </summary>
        public StockRequirement(SimulationRun run, AllocationBatch batch)
        {
            m_run = run;
            m_batch = batch;
            m_projectedStockAllocation = new StockAllocator(this);

            m_onHolderMinimumChanged = new EventHandler(OnHolderMinimumChanged);
            m_onHolderMaximumChanged = new EventHandler(OnHolderMaximumChanged);
            m_onComponentMinimumChanged = new EventHandler(OnComponentMinimumChanged);
            m_onComponentMaximumChanged = new EventHandler(OnComponentMaximumChanged);

            m_queueCheckItem = run.GetRunClock().GetItemPool().Rent();
            m_queueCheckItem.IsActive(false);
            m_queueCheckItem.Handler(new BreakpointHandler(OnQueueCheckDue));
            m_backorderCheckItem = run.GetRunClock().GetItemPool().Rent();
            m_backorderCheckItem.IsActive(false);
            m_backorderCheckItem.Handler(new BreakpointHandler(OnBackorderCheckDue));
        }

        #endregion StockRequirement Constructor

        #region Operations

        /// <summary>
        /// Prepares a pooled instance for a new demand. The holder, component and lot are assigned
        /// before the reservation key and before IsCompleted turns false, because both read values
        /// derived from them.
        /// </summary>
        internal void Initialize(StockBuffer inventoryData, QuantityRangeRequirement holder, ComponentRequirement component,
            string lotID, double quantity, bool allocationFlag, ObjectReferenceProperty stateAssignments,
            ProcessFlow process, int repeatGroupRowIndex)
        {
            SetStockData(inventoryData);
            Holder = holder;
            Component = component;
            LotID = lotID;
            Quantity = quantity;
            m_QuantityAllocated = 0.0;
            m_QuantityRemainingMultiplier = 1.0;
            QuantityBackordered = 0.0;
            m_allocationFlag = allocationFlag;
            m_stateAssignments = stateAssignments;
            m_process = process;
            RepeatGroupRowIndex = repeatGroupRowIndex;
            // Turning IsCompleted false attaches the token entity and, with a usage log, opens the
            // availability interval, whose description uses the holder, component and lot set
            // above.
            IsCompleted = false;
            NotifiedNewDemandOrder = false;
            CheckedAllowBackorderPolicy = false;
            // Built after Holder, Component and LotID, since ComponentItem, LotItem and
            // ComponentID come from them.
            m_stockKey = new ReservationRequest(OwnerObjectRunSpace, GetStockData(), ComponentItem, LotItem, ComponentID, LotID);

            // The buffer is notified unless a reservation already exists and the run treats stock
            // as constraint demand; nothing is placed when CanPlaceDemand refuses.
            if (CanPlaceDemand())
            {
                if (!StockReservationExists() || !m_run.IsStockConstraintDemand())
                    GetStockData().NotifyNewDemand(this);
            }
        }

        public StockBuffer GetStockData()
        {
            return m_stockData;
        }

        private void SetStockData(StockBuffer value)
        {
            m_stockData = value;
        }

        /// <summary>
        /// Repeated calls while already queued do nothing, because m_queueItem is only created once
        /// until completion or Reset clears it.
        /// </summary>
        internal void RegisterInQueue()
        {
            if (IsCompleted)
                return;

            if (TokenRunSpace.TraceFlag)
                TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0,
                    FormatTrace(ResourceStrings.StockRequirementQueuedTrace()));

            if (m_queueItem == null)
            {
                m_queueItem = m_run.FlowSet.Add(this);
                GetStockData().EnqueueOrder(m_queueItem);
                // Cancels before scheduling so the queue check is pending at most once; it runs
                // OnQueueCheckDue at the current time.
                m_run.GetRunClock().Cancel(m_queueCheckItem);
                m_run.GetRunClock().ScheduleImmediate(m_queueCheckItem);
            }
        }

        /// <summary>
        /// Returns true for completed requirements so they never block a batch.
        /// </summary>
        internal bool TryAllocate(AllowPartialAllocationType allowPartial)
        {
            if (IsCompleted)
                return true;

            if (!StockAvailabilityCheckResult.HasValue)
            {
                // With a group allocation for this row, the group allocates and nothing is set
                // here, so the result is whatever StockAvailabilityCheckResult holds afterwards,
                // or false if it is still null.
                BomGroupAllocation groupAllocation = m_batch.GetGroupAllocation(RepeatGroupRowIndex);
                if (groupAllocation != null)
                {
                    groupAllocation.Allocate(allowPartial);
                }
                else
                {
                    double allocated = ProjectedStockAllocation.Allocate(AllocationRestrictionType.Unrestricted,
                        allowPartial, QuantityRemaining);
                    // Example: QuantityRemaining 10 and allocated 6 give result true, CanComplete
                    // false; allocated 10 gives both true; allocated 0 gives both false.
                    // CanComplete uses exact equality.
                    StockAvailabilityCheckResult = allocated > 0.0;
                    CanComplete = allocated == QuantityRemaining;
                }
            }
            return StockAvailabilityCheckResult.GetValueOrDefault();
        }

        /// <summary>
        /// Returns true only when this call or its allocation callback completed the requirement;
        /// returns false at once if it was already completed.
        /// </summary>
        internal bool ConsumeStock()
        {
            if (IsCompleted)
                return false;

            if (StockAvailabilityCheckResult.GetValueOrDefault())
            {
                double available = GetStockData().AvailableToPromise(TokenRunSpace, m_stockKey);
                // Snaps availability to the remaining quantity when they differ only by tolerance,
                // so rounding noise neither triggers the warning nor leaves a tiny remainder.
                if (FloatComparer.AreEqual(available, QuantityRemaining, 1e-09, 1e-12))
                    available = QuantityRemaining;

                double projected = ProjectedStockAllocation.GetAllocatedQuantity();
                // Example: projected 8 and available 5 give 5 and raise the warning; projected 8
                // and available 12 give 8 with no warning.
                double quantity = Math.Min(projected, available);
                if (quantity != projected)
                {
                    TokenRunSpace.runtimeWarningHandler(TokenRunSpace.ParentObjectRunSpace2,
                        new RuntimeWarning("StockConsumptionRequirement_ProjectedStockAllocationNotAvailable"),
                        TokenRunSpace, ResourceStrings.ProjectedStockAllocationUnavailableHeading(),
                        string.Format(ResourceStrings.ProjectedStockAllocationUnavailableBody(),
                            OwnerObjectRunSpace.HierarchicalName, projected,
                            SourceItem?.HierarchicalName ?? "<none>",
                            !string.IsNullOrEmpty(LotID) ? LotID : "<unspecified>",
                            StockLocation?.HierarchicalName ?? "<none>",
                            !string.IsNullOrEmpty(ComponentID) ? ComponentID : "<unspecified>",
                            LotItem?.HierarchicalName ?? "<none>",
                            ComponentItem?.HierarchicalName ?? "<none>",
                            quantity),
                        null);
                }

                // Completion follows CanComplete from TryAllocate, not the amount just consumed,
                // so a shortfall reported above still completes when CanComplete was true.
                IsCompleted = CanComplete;
                if (quantity > 0.0)
                {
                    SetQuantityAllocated(QuantityAllocated + quantity);
                    GetStockData().ProcessOrderAllocation(this, quantity, m_allocationFlag, m_process,
                        m_stateAssignments?.GetStateAssignments(TokenRunSpace, TokenRunSpace.ParentObjectRunSpace2));
                    // IsCompleted was just set to CanComplete, so this holds only if
                    // ProcessOrderAllocation turned the requirement completed itself; the cleanup
                    // below is then skipped.
                    if (IsCompleted && !CanComplete)
                        return true;
                }
            }

            if (IsCompleted)
            {
                // A queued requirement is removed from the buffer queue, unless the batch is
                // dirty; an unqueued one instead lets the buffer process its queue.
                if (m_queueItem != null)
                {
                    if (!m_batch.IsDirty())
                        GetStockData().DequeueOrder(m_queueItem);
                }
                else
                    GetStockData().ProcessOrderQueue();
                m_queueItem = null;
                IsBackordered = false;
                // Only a demand the buffer was told about is retracted.
                if (NotifiedNewDemandOrder)
                    GetStockData().RetractOrder(this);
                m_batch.MarkFulfilled();
            }
            else
                RegisterInQueue();

            return IsCompleted;
        }

        /// <summary>
        /// When the batch allows partial allocation, every allocation in the batch must succeed
        /// without partial allocation; otherwise the batch checks are reset and only this
        /// requirement is tried, allowing conditional partial allocation.
        /// </summary>
        internal bool AttemptAllocation()
        {
            if (IsCompleted)
                return false;

            if (m_batch.AllowPartial())
                return m_batch.AllAllocationsSucceed(AllowPartialAllocationType.Never);

            m_batch.ResetChecks();
            return TryAllocate(AllowPartialAllocationType.Conditional);
        }

        internal void ReleaseStockHold()
        {
            // The batch decides completion; false is passed through unchanged.
            m_batch.TryComplete(false);
        }

        /// <summary>
        /// Ends the requirement whatever its allocation. IsCompleted is set first, which detaches
        /// the entity, closes the interval and raises Completed, before queue and backorder
        /// cleanup.
        /// </summary>
        internal void Complete(bool releaseBackorder = false)
        {
            if (IsCompleted)
                return;

            if (TokenRunSpace.TraceFlag)
                TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0,
                    FormatTrace(ResourceStrings.StockRequirementCompletedTrace()));

            IsCompleted = true;
            if (m_queueItem != null)
            {
                // The queue entry stays in place while the owner's size binding is pending; the
                // reference is dropped either way below.
                if (!m_batch.ParentObjectRunSpace().IsSizeBindingPending())
                    GetStockData().DequeueOrder(m_queueItem);
            }
            else
                GetStockData().ProcessOrderQueue();
            m_queueItem = null;

            if (NotifiedNewDemandOrder)
            {
                // Clearing the backorder first removes the recorded backorder quantity and cancels
                // the timeout before the buffer releases the order.
                IsBackordered = false;
                if (releaseBackorder)
                    GetStockData().ReleaseBackorder(this);
                else
                    GetStockData().ReleaseBackorderOrder(this);
            }

            // Any allocated quantity counts as fulfilled. Example: 3 of 10 allocated marks the
            // batch fulfilled, and 0 allocated marks it failed.
            if (QuantityAllocated > 0.0)
            {
                m_batch.MarkFulfilled();
                return;
            }
            m_batch.MarkFailed();
        }

        internal void CompleteWithPolicy()
        {
            // The backorder itself is released when the backorder policy was never checked;
            // otherwise only the backorder order is released.
            Complete(!CheckedAllowBackorderPolicy);
        }

        /// <summary>
        /// The backing field is set directly, so returning to the completed state raises no
        /// Completed event, detaches nothing and closes no interval. Holder and Component go
        /// through their setters so their change handlers are unsubscribed.
        /// </summary>
        internal void Reset()
        {
            SetStockData(null);
            Holder = null;
            Component = null;
            m_stockKey = default(ReservationRequest);
            m_availabilityInterval = null;
            m_allocationFlag = false;
            m_stateAssignments = null;
            m_process = null;
            m_queueItem = null;
            m_QuantityAllocated = 0.0;
            m_QuantityRemainingMultiplier = 1.0;
            m_isBackordered = false;
            m_isCompleted = true;
            // Both pooled items are cancelled so a stale check cannot fire into the next use of
            // this object.
            m_run.GetRunClock().Cancel(m_queueCheckItem);
            m_run.GetRunClock().Cancel(m_backorderCheckItem);
        }

        #endregion Operations

        #region Public Interface

        //
        ///
        //  Public Interface
        ///
        //
        public TokenRunSpace TokenRunSpace
        {
            // The token and the owning object both come from the batch, not from fields of this
            // class.
            get { return m_batch.Tracer(); }
        }
        public ObjectRunSpace OwnerObjectRunSpace
        {
            get { return m_batch.ParentObjectRunSpace(); }
        }
        public Dorvetec.DorvetecEnums.ConstraintScope ConstraintScope
        {
            // Always the enum's default value.
            get { return default(Dorvetec.DorvetecEnums.ConstraintScope); }
        }

        public InventoryElementRunSpace SourceItem => GetStockData().MaterialRunSpace;

        public InventoryElementRunSpace b() => SourceItem;

        public BreakpointRunSpace StockLocation => GetStockData().StockRunSpace;

        /// <summary>
        /// Null when no holder is bound.
        /// </summary>
        public BillOfMaterialsGroupRunSpace ComponentItem => Holder?.GetBomGroupRunSpace();

        public BillOfMaterialsRunSpace LotItem => Component?.GetComponent();

        /// <summary>
        /// Empty rather than null without a component, which traces show as "&lt;unspecified&gt;".
        /// </summary>
        public string ComponentID => Component?.GetComponentName() ?? string.Empty;

        public string LotID
        {
            get
            {
                return m_lotID;
            }
            private set { m_lotID = value; }
        }

        public QuantityRangeRequirement Holder
        {
            get { return m_holder; }
            private set
            {
                // The reference check keeps a repeated assignment from dropping and re-adding
                // handlers; handlers move from the old holder to the new one, and null is allowed
                // on either side.
                if (!ReferenceEquals(value, m_holder))
                {
                    m_holder?.RemoveMinimumChanged(m_onHolderMinimumChanged);
                    m_holder?.RemoveMaximumChanged(m_onHolderMaximumChanged);
                    m_holder = value;
                    m_holder?.AddMinimumChanged(m_onHolderMinimumChanged);
                    m_holder?.AddMaximumChanged(m_onHolderMaximumChanged);
                }
            }
        }

        public ComponentRequirement Component
        {
            get { return m_component; }
            private set
            {
                if (!ReferenceEquals(value, m_component))
                {
                    m_component?.RemoveMinimumChanged(m_onComponentMinimumChanged);
                    m_component?.RemoveMaximumChanged(m_onComponentMaximumChanged);
                    m_component = value;
                    m_component?.AddMinimumChanged(m_onComponentMinimumChanged);
                    m_component?.AddMaximumChanged(m_onComponentMaximumChanged);
                }
            }
        }

        public ReservationRequest StockKey
        {
            get { return m_stockKey; }
        }

        public bool StockReservationExists()
        {
            // A reservation exists when the buffer counts at least one entry for this
            // requirement's key.
            return GetStockData().CountByComponent(m_stockKey) > 0;
        }

        public double Quantity
        {
            get { return m_Quantity; }
            private set { m_Quantity = value; }
        }

        public double C() => Quantity;

        public double QuantityAllocated
        {
            get { return m_QuantityAllocated; }
        }

        private void SetQuantityAllocated(double value)
        {
            double oldValue = m_QuantityAllocated;
            m_QuantityAllocated = value;
            // The event fires only for changes beyond tolerance, with the old and new values.
            if (!FloatComparer.AreEqual(m_QuantityAllocated, oldValue, 1e-09, 1e-12))
                QuantityAllocatedChanged?.Invoke(this, new QuantityChangedEventArgs(oldValue, m_QuantityAllocated));
        }

        public event EventHandler<QuantityChangedEventArgs> QuantityAllocatedChanged;

        public double QuantityRemaining
        {
            get
            {
                // Example: Quantity 10, allocated 4 and multiplier 0.5 give (10 − 4) × 0.5 = 3. An
                // infinite allocated quantity gives 0.
                return (double.IsInfinity(QuantityAllocated)
                    ? 0.0 : FloatComparer.Round(Quantity - QuantityAllocated, 1e-08)) * QuantityRemainingMultiplier;
            }
        }

        public double QuantityRemainingMultiplier
        {
            get { return m_QuantityRemainingMultiplier; }

            set
            {
                m_QuantityRemainingMultiplier = value;

                // While backordered, the buffer is told the difference. Example: remaining 3 and
                // QuantityBackordered 5 record −2.
                if (IsBackordered && !FloatComparer.AreEqual(QuantityRemaining, QuantityBackordered, 1e-09, 1e-12))
                    GetStockData().RecordBackorder(this, OwnerObjectRunSpace, 
                            QuantityRemaining - QuantityBackordered);
            }
        }

        public bool NotifiedNewDemandOrder
        {
            get { return m_notifiedNewDemandOrder; }
            set { m_notifiedNewDemandOrder = value; }
        }

        public bool CheckedAllowBackorderPolicy
        {
            get { return m_checkedAllowBackorderPolicy; }
            set { m_checkedAllowBackorderPolicy = value; }
        }

        public bool IsBackordered
        {
            get { return m_isBackordered; }
            set
            {
                // Leaving the backorder withdraws the current remaining quantity, if positive, and
                // cancels the timeout. Entering it records the remaining quantity and schedules
                // the timeout from the buffer's limit.
                if (value != m_isBackordered)
                {
                    if (m_isBackordered)
                    {
                        if (QuantityRemaining > 0)
                        {
                            if (TokenRunSpace.TraceFlag)
                                TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0,
                                    FormatTrace(ResourceStrings.StockRequirementBackorderClearedTrace()));
                            GetStockData().RecordBackorder(this, OwnerObjectRunSpace, -QuantityRemaining);
                        }
                        m_run.GetRunClock().Cancel(m_backorderCheckItem);
                    }
                    m_isBackordered = value;
                    if (m_isBackordered)
                    {
                        if (TokenRunSpace.TraceFlag)
                            TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0,
                                FormatTrace(ResourceStrings.StockRequirementBackorderedTrace()));
                        GetStockData().RecordBackorder(this, OwnerObjectRunSpace, QuantityRemaining);
                        double stockChangedInterval = GetStockData().ResolveBackorderLimit(this);
                        // An infinite limit schedules no timeout. A positive limit schedules it at
                        // the current time plus the limit, for example at time 100 with limit 5 at
                        // 105. A zero limit fires it immediately.
                        if (!double.IsPositiveInfinity(stockChangedInterval))
                        {
                            if (stockChangedInterval > (double.Epsilon))
                            {
                                m_backorderCheckItem.DueTime(
                                    m_run.GetRunClock().GetCurrentTime() + stockChangedInterval);
                                m_run.GetRunClock().Schedule(m_backorderCheckItem);
                            }
                            else
                                m_run.GetRunClock().ScheduleImmediate(m_backorderCheckItem);
                        }
                    }
                }
            }
        }

        public double QuantityBackordered
        {
            get { return m_QuantityBackordered; }
            set { m_QuantityBackordered = value; }
        }

        public StockAllocator ProjectedStockAllocation
        {
            get { return m_projectedStockAllocation; }
        }

        public bool? StockAvailabilityCheckResult
        {
            get { return m_stockAvailabilityCheckResult; }
            set { m_stockAvailabilityCheckResult = value; }
        }

        public bool CanComplete
        {
            get { return m_canComplete; }
            set { m_canComplete = value; }
        }

        public bool IsCompleted
        {
            get { return m_isCompleted; }
            private set
            {
                if (value != m_isCompleted)
                {
                    m_isCompleted = value;

                    // Completion detaches the token entity, closes and forgets the interval, then
                    // raises Completed.
                    if (m_isCompleted)
                    {
                        TokenRunSpace.GetEntity()?.Detach();
                        m_run.CloseInterval(m_availabilityInterval);
                        m_availabilityInterval = null;

                        m_stockChanged?.Invoke(this, EventArgs.Empty);
                    }
                    if (!m_isCompleted)
                    {
                        TokenRunSpace.GetEntity()?.Attach();
                        if (m_run.HasUsageLog())
                        {
                            // Joins the names that are present. Example: group G, bill B,
                            // component C, material M, lot L and location S give "G/B/C/M.L@S";
                            // missing parts are simply left out.
                            string description = $"{(ComponentItem == null ? string.Empty : $"{ComponentItem.GetHierarchicalDisplayName()}/")}"
                                + $"{(LotItem == null ? string.Empty : $"{LotItem.GetHierarchicalDisplayName()}/")}"
                                + $"{(string.IsNullOrWhiteSpace(ComponentID) ? string.Empty : $"{ComponentID}/")}"
                                + $"{SourceItem?.GetHierarchicalDisplayName() ?? string.Empty}"
                                + $"{(string.IsNullOrWhiteSpace(LotID) ? string.Empty : $".{LotID}")}"
                                + $"{(StockLocation == null ? string.Empty : $"@{((ElementRunSpace)StockLocation).GetHierarchicalDisplayName()}")}";

                            m_availabilityInterval = m_run.OpenInterval(OwnerObjectRunSpace,
                                TokenRunSpace.GetEntity()?.GetAnimationId() ?? 0, "Material Availability", SourceItem?.HierarchicalName ?? string.Empty, 
                                description, SourceItem?.GetDisplayTitle() ?? string.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribers are stored in m_stockChanged and called when IsCompleted becomes true.
        /// </summary>
        public event EventHandler Completed
        {
            add { m_stockChanged += value; }
            remove { m_stockChanged -= value; }
        }
        public int RepeatGroupRowIndex
        {
            get { return m_repeatGroupRowIndex; }
            private set { m_repeatGroupRowIndex = value; }
        }
        /// <summary>
        /// Stored only here; this class never reads it.
        /// </summary>
        public int ListIndex
        {
            get
            {
                return m_listIndex;
            }
            set
            {
                m_listIndex = value;
            }
        }

        TokenRunSpace ITokenContext.TokenRunSpace
        {
            get { return TokenRunSpace; }
        }

        ObjectRunSpace ITokenContext.AssociatedObjectRunSpace
        {
            get { return OwnerObjectRunSpace; }
        }

        // The material requirement's view of this demand, under the names IMaterialRequirement gives.
        TokenRunSpace IMaterialRequirement.ParentToken
        {
            get { return TokenRunSpace; }
        }

        ObjectRunSpace IMaterialRequirement.ParentObjectDef
        {
            get { return OwnerObjectRunSpace; }
        }

        InventoryElementRunSpace IMaterialRequirement.MaterialRunSpace
        {
            get { return SourceItem; }
        }

        BreakpointRunSpace IMaterialRequirement.SiteObjectRunSpace
        {
            get { return StockLocation; }
        }

        BillOfMaterialsGroupRunSpace IMaterialRequirement.BillOfMaterialsGroupRunSpace
        {
            get { return ComponentItem; }
        }

        BillOfMaterialsRunSpace IMaterialRequirement.BillOfMaterialsRunSpace
        {
            get { return LotItem; }
        }

        /// <summary>
        /// The component name; the traces show it where MaterialAvailabilityConstraint shows its
        /// ComponentID.
        /// </summary>
        string IMaterialRequirement.MaterialName
        {
            get { return ComponentID; }
        }

        /// <summary>
        /// The lot name; the traces show it where MaterialAvailabilityConstraint shows its LotID.
        /// </summary>
        string IMaterialRequirement.MaterialDisplayName
        {
            get { return LotID; }
        }

        QuantityRangeRequirement IMaterialRequirement.AlternativeBOM
        {
            get { return Holder; }
        }

        ComponentRequirement IMaterialRequirement.BOMComponent
        {
            get { return Component; }
        }

        /// <summary>
        /// The same allocator that ProjectedStockAllocation returns.
        /// </summary>
        StockAllocator IMaterialRequirement.PendingStockReservation
        {
            get { return m_projectedStockAllocation; }
        }
        #endregion Public Interface

        #region Private Helpers

        private string FormatTrace(string format)
        {
            return string.Format(format,
                OwnerObjectRunSpace.HierarchicalName, QuantityRemaining,
                SourceItem?.HierarchicalName ?? "<none>",
                !string.IsNullOrEmpty(LotID) ? LotID : "<unspecified>",
                StockLocation?.HierarchicalName ?? "<none>",
                !string.IsNullOrEmpty(ComponentID) ? ComponentID : "<unspecified>",
                LotItem?.HierarchicalName ?? "<none>",
                ComponentItem?.HierarchicalName ?? "<none>");
        }

        /// <summary>
        /// An existing reservation allows demand outright. Otherwise the holder must be satisfied,
        /// or absent, and the component must be absent or able to allocate for this lot and group.
        /// </summary>
        private bool CanPlaceDemand()
        {
            return StockReservationExists()
                || ((Holder?.IsSatisfied(TokenRunSpace, OwnerObjectRunSpace) ?? true)
                    && (Component == null
                        || Component.CanAllocate(TokenRunSpace, OwnerObjectRunSpace, LotID, ComponentItem)));
        }

        /// <summary>
        /// A minimum change may newly allow demand, so demand is rechecked.
        /// </summary>
        private void OnHolderMinimumChanged(object sender, EventArgs e)
        {
            if (IsCompleted)
                return;
            RecheckDemand();
        }

        /// <summary>
        /// A maximum change clears the backorder, withdrawing its recorded quantity and the
        /// timeout.
        /// </summary>
        private void OnHolderMaximumChanged(object sender, EventArgs e)
        {
            if (IsCompleted)
                return;
            IsBackordered = false;
        }

        private void OnComponentMinimumChanged(object sender, EventArgs e)
        {
            if (IsCompleted)
                return;
            RecheckDemand();
        }

        private void OnComponentMaximumChanged(object sender, EventArgs e)
        {
            if (IsCompleted)
                return;
            IsBackordered = false;
        }

        /// <summary>
        /// If the buffer's backorder policy rejects waiting, the requirement completes and releases
        /// its backorder. Otherwise it becomes backordered exactly when the buffer was told of the
        /// demand.
        /// </summary>
        private void OnQueueCheckDue(ScheduledItem item)
        {
            if (IsCompleted)
                return;

            if (!GetStockData().EvaluateBackorderPolicy(this))
            {
                Complete(true);
                return;
            }
            IsBackordered = NotifiedNewDemandOrder;
        }

        /// <summary>
        /// The buffer is notified only once per demand. A requirement whose policy was already
        /// checked but is not backordered becomes backordered, and the buffer schedules an
        /// allocation pass.
        /// </summary>
        private void RecheckDemand()
        {
            if (CanPlaceDemand())
            {
                if (!NotifiedNewDemandOrder)
                {
                    if (!StockReservationExists() || !m_run.IsStockConstraintDemand())
                        GetStockData().NotifyNewDemand(this);
                }
                if (CheckedAllowBackorderPolicy && !IsBackordered)
                {
                    IsBackordered = true;
                    GetStockData().ScheduleAllocation();
                }
            }
        }

        /// <summary>
        /// On timeout the queue entry is removed from its parent queue state; an unqueued
        /// requirement is left as it is.
        /// </summary>
        private void OnBackorderCheckDue(ScheduledItem item)
        {
            if (IsCompleted)
                return;

            if (TokenRunSpace.TraceFlag)
                TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0,
                    FormatTrace(ResourceStrings.StockRequirementBackorderTimeoutTrace()));

            m_queueItem?.RemoveFromParentQueueState(true);
        }

        #endregion Private Helpers
    }
    #endregion Main Class
}
