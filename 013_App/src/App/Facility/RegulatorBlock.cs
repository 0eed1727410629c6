/*
 * Runs a flow regulator in the simulation. Traveling entities queue flow-transfer requests, and
 * the block picks one current request. It builds output branches with fresh output entities, then
 * meters inflow through donor links and outflow through receiver links. Limits come from a maximum
 * rate, a yield factor, an enable flag and a suspension count. Requests arrive through the public
 * Request methods and are batched by a scheduled finish-transfer event, after which
 * StartNextRequest builds branches and calls Reevaluate and AllocateInflow. Callbacks from donor
 * links (OnAllocation*) and receiver links (OnFlowSource*) feed back into Reevaluate, which caches
 * two rates and pushes new constraints both ways. State-change handlers react to edits of the
 * state slots, pooled scheduled items defer work within the current time, and Clear resets all
 * shared state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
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
using App.FunctionBases;
using App.Model;
using App.ResourceLocations;
using App.Storage;
using App.Support;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using Resources;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace App.Facility
{
    internal class RegulatorBlock : ElementRunSpace
    {
        /// <summary>
        /// Each constant gives a readable name to an enum value cast from an integer. Switches and
        /// comparisons in the class use these names and never the raw numbers, so every unit,
        /// strategy and rule check goes through this list.
        /// </summary>
        private const TransferToType TransferToLink = (TransferToType)5;
        private const TransferToType TransferToContainer = (TransferToType)6;
        private const FlowRateUnitType VolumeFlowRateUnit = (FlowRateUnitType)8;
        private const FlowRateUnitType WeightFlowRateUnit = (FlowRateUnitType)9;
        private const RegulatorInputFlowStrategy SingleInputStrategy = (RegulatorInputFlowStrategy)0;
        private const RegulatorInputFlowStrategy MergeInputsStrategy = (RegulatorInputFlowStrategy)1;
        private const RegulatorMergeMatchingRule MatchAnyEntity = (RegulatorMergeMatchingRule)0;
        private const RegulatorMergeMatchingRule MatchSameEntityType = (RegulatorMergeMatchingRule)1;
        private const RegulatorMergeAllocationRule ProportionalToDemand = (RegulatorMergeAllocationRule)0;
        private const RegulatorMergeAllocationRule InQueueOrder = (RegulatorMergeAllocationRule)1;
        private const RegulatorMergeAllocationRule ByMergeProportion = (RegulatorMergeAllocationRule)2;
        private const NodeOutputFlowStrategy DefaultOutputStrategy = (NodeOutputFlowStrategy)0;
        private const NodeOutputFlowStrategy SplitOutputStrategy = (NodeOutputFlowStrategy)1;
        private const NodeSplitAllocationRule SplitEqually = (NodeSplitAllocationRule)0;
        private const NodeSplitAllocationRule SplitByLargestWeight = (NodeSplitAllocationRule)1;
        private const NodeSplitAllocationRule SplitProportionally = (NodeSplitAllocationRule)2;
        private const NodeSplitAllocationRule SplitProportionallyWithRedistribution = (NodeSplitAllocationRule)3;
        private const UnitType VolumeUnitType = (UnitType)6;
        private const UnitType WeightUnitType = (UnitType)7;
        private const StatisticFlag FlagNone = (StatisticFlag)0;
        private const StatisticFlag FlagSignificant = (StatisticFlag)1;

        /// <summary>
        /// Cached static delegate, so registering and unregistering on the current entity always
        /// uses the same delegate instance; the owner argument carries this block back into the
        /// static method.
        /// </summary>
        private static readonly Action<object, Agent2> EntityDestroyedCallback = OnEntityDestroyedCallback;

        private RegulatorElement2 regulatorElement;
        /// <summary>
        /// Raised while ReleaseAllFlows and OnStopCheck run, so OnFlowSourceRemoved, which may be
        /// reached during those releases, does not rebuild branches midway.
        /// </summary>
        private bool isReleasingFlows;
        private ScheduledItem starvationItem;
        private ScheduledItem branchRefreshItem;
        /// <summary>
        /// Non-null only inside TrySwitchOutput, so that any output entity chosen while flow
        /// sources are committed and released is this chosen candidate.
        /// </summary>
        private TravelingEntity pendingOutputEntity;
        /// <summary>
        /// Set while TrySwitchOutput runs, so allocation callbacks raised during it do not schedule
        /// another merge check.
        /// </summary>
        private bool isCheckingMerge;
        private ScheduledItem mergeCheckItem;
        private readonly Action<TravelingEntity> entityChangedHandler;
        /// <summary>
        /// The request whose entity is flowing now; always change it through SetCurrentRequest so
        /// the destroy callback moves with it.
        /// </summary>
        private FlowTransfer2 currentRequest;
        /// <summary>
        /// Queue head recorded when the first request of a batch arrives; FinishPendingTransfers
        /// compares it with the head after insertion to learn whether ranking put a new request in
        /// front.
        /// </summary>
        private QueueItem<FlowTransfer2> batchHeadItem;
        private bool hasPendingBatch;
        private ScheduledItem finishTransferItem;
        private RegulatorInputFlowStrategy inputFlowStrategy;
        private RegulatorMergeMatchingRule mergeMatchingRule;
        private RegulatorMergeAllocationRule mergeAllocationRule;
        /// <summary>
        /// Re-entrancy guard for AllocateInflow: a nested call only sets allocationRequested, and
        /// the outer loop then runs another pass.
        /// </summary>
        private bool isAllocating;
        private bool allocationRequested;
        /// <summary>
        /// Lazily computed by UsesLinkWeights; null means recompute. RefreshMergeProportions and
        /// Clear reset it.
        /// </summary>
        private bool? usesLinkWeights;
        private ScheduledItem outflowUpdateItem;
        private FlowRateUnitType flowRateUnit;
        /// <summary>
        /// Null reads as unconstrained through MergeConstraint; AllocateInflow sets it to infinity
        /// in merge mode, and AllocateByMergeProportion may lower it.
        /// </summary>
        private double? mergeConstraint;
        /// <summary>
        /// Both caches are written only by Reevaluate. currentFlowRate holds the total request rate
        /// and availableFlow the outflow capacity; null reads as 0 through the properties and
        /// always counts as changed.
        /// </summary>
        private double? currentFlowRate;
        private double? availableFlow;
        /// <summary>
        /// True while a stop check is pending; SetStopped(false) clears it so a pending check does
        /// nothing.
        /// </summary>
        private bool stopCheckScheduled;
        private bool isStopping;
        private readonly BreakpointHandler stopCheckHandler;
        /// <summary>
        /// Local copy of OutputYieldFactor; it changes only in OnOutputYieldFactorChanged when the
        /// state value differs.
        /// </summary>
        private double outputYieldFactor;
        private TravelingEntity desiredOutputEntity;
        /// <summary>
        /// Effective rate limit: the MaxFlowRate state value while enabled and not suspended,
        /// otherwise 0.
        /// </summary>
        private double maxFlowRate;
        /// <summary>
        /// Last seen enable value, so OnEnabledChanged acts only on real transitions.
        /// </summary>
        private bool wasEnabled;
        private int suspensionCount;
        /// <summary>
        /// Summed inflow rates of all allocations, cached for one simulation time through
        /// upstreamCacheTime.
        /// </summary>
        private double upstreamVolume;
        private double upstreamWeight;
        /// <summary>
        /// Totals captured at the last statistics reset; the Delta properties report growth since
        /// then.
        /// </summary>
        private double inflowBaseline;
        private double outflowBaseline;
        private double inflowVolumeBaseline;
        private double outflowVolumeBaseline;

        /// <summary>
        /// Held while OnStarvationUpdate runs; a starvation update requested meanwhile is scheduled
        /// at late priority.
        /// </summary>
        private readonly UpdateLock starvationLock = new UpdateLock(null);
        private List<FlowTransfer2> pendingRequests = new List<FlowTransfer2>();
        /// <summary>
        /// Held while EstablishBranches places destinations; OnFlowSourceChanged skips its
        /// starvation path while it is held.
        /// </summary>
        private UpdateLock outflowLock = new UpdateLock(null);
        /// <summary>
        /// One entry per donor link feeding inflow, kept by OnAllocationAdded and
        /// OnAllocationRemoved.
        /// </summary>
        private readonly List<PendingAllocation> allocations = new List<PendingAllocation>();
        private readonly List<OutputBranch> branches = new List<OutputBranch>();
        /// <summary>
        /// Receiver links carrying outflow; a non-zero count means outflow is active.
        /// </summary>
        private List<ReceiverLink> flowSources = new List<ReceiverLink>();
        /// <summary>
        /// -1 marks no cached time, so the first UpdateUpstreamRates at a non-negative time
        /// recomputes.
        /// </summary>
        private double upstreamCacheTime = -1d;

        /// <summary>
        /// Typed views over StateRunSpaces by fixed index; indexes 0 to 8 must match the order of
        /// this element's state slots, or the casts fail.
        /// </summary>
        public QueueState<FlowTransfer2> InputQueue
        {
            get { return (QueueState<FlowTransfer2>)StateRunSpaces[0]; }
        }

        public DoubleState MaxFlowRate
        {
            get { return (DoubleState)StateRunSpaces[1]; }
        }

        public DoubleState OutputYieldFactor
        {
            get { return (DoubleState)StateRunSpaces[2]; }
        }

        public BooleanStateVariable IsEnabled
        {
            get { return (BooleanStateVariable)StateRunSpaces[3]; }
        }

        public AccumulatedValue InflowTotal
        {
            get { return (AccumulatedValue)StateRunSpaces[4]; }
        }

        public AccumulatedValue OutflowTotal
        {
            get { return (AccumulatedValue)StateRunSpaces[5]; }
        }

        public AccumulatedValue InflowVolume
        {
            get { return (AccumulatedValue)StateRunSpaces[6]; }
        }

        public AccumulatedValue OutflowVolume
        {
            get { return (AccumulatedValue)StateRunSpaces[7]; }
        }

        public DelayState YieldExpression
        {
            get { return (DelayState)StateRunSpaces[8]; }
        }

        /// <summary>
        /// Wires state-change handlers for rate, yield, desired output entity and enable flag, and
        /// the queue insert and remove events. Handler delegates are stored so the same instance is
        /// added and later removed.
        /// </summary>
        public RegulatorBlock(ObjectRunSpace parent, SimulationRun run, RegulatorElement2 element) : base(parent, run, element)
        {
            regulatorElement = Definition as RegulatorElement2;
            stopCheckHandler = new BreakpointHandler(OnStopCheck);
            entityChangedHandler = new Action<TravelingEntity>(OnEntityChanged);
            MaxFlowRate.SubscribeStateChange(new ContextAction(OnMaxFlowRateChanged), default(StateRunSpace.ArrayIndex?));
            OutputYieldFactor.SubscribeStateChange(new ContextAction(OnOutputYieldFactorChanged), default(StateRunSpace.ArrayIndex?));
            YieldExpression.SubscribeStateChange(new ContextAction(OnDesiredOutputEntityChanged), default(StateRunSpace.ArrayIndex?));
            IsEnabled.SubscribeStateChange(new ContextAction(OnEnabledChanged), default(StateRunSpace.ArrayIndex?));
            InputQueue.QueueItemInserted += OnQueueItemInserted;
            InputQueue.QueueItemRemoved += OnQueueItemRemoved;
        }

        /// <summary>
        /// Traces the allocation when tracing is on, then builds a donor link that ties the
        /// request's entity to this block; AttachDonor stores it on the request.
        /// </summary>
        private DonorLink CreateDonorLink(FlowTransfer2 request)
        {
            if (GetRunSpaceContext().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceRegulatorAllocation, HierarchicalName, request.GetEntity().HierarchicalName);
                GetRunSpaceContext().traceMethod(request.GetToken(), ExperimentPhase.Member0, message);
            }
            return new DonorLink(request.GetEntity(), this, request);
        }

        /// <summary>
        /// Iterates a copy, so callbacks that change flowSources during a commit cannot break the
        /// enumeration.
        /// </summary>
        private void CommitFlowSources()
        {
            foreach (ReceiverLink flowSource in flowSources.ToArray())
            {
                flowSource.CommitTransfer();
            }
        }

        /// <summary>
        /// Copy taken first because allocations may change while donors release. Release is called
        /// with false on every donor.
        /// </summary>
        private void ReleaseAllocations()
        {
            PendingAllocation[] pending = allocations.ToArray();
            for (int i = 0; i < pending.Length; i++)
            {
                pending[i].Allocation.Release(false);
            }
        }

        /// <summary>
        /// Commits outflow before releasing inflow donors. It then sets every queued entity back to
        /// waiting and clears its donor link, so all requests start again unallocated.
        /// </summary>
        private void ReleaseAllFlows()
        {
            isReleasingFlows = true;
            CommitFlowSources();
            ReleaseAllocations();
            using (LinkedQueue<FlowTransfer2>.QueueEnumerator enumerator = InputQueue.GetItemList().Enumerate())
            {
                while (enumerator.MoveNext())
                {
                    QueueItem<FlowTransfer2> item = enumerator.Current;
                    item.GetItem().GetEntity().SetLocationState(EntityLocationTransitionState.WaitingToFlowThroughRegulator);
                    item.GetItem().SetDonorLink(null);
                }
            }
            isReleasingFlows = false;
        }

        /// <summary>
        /// Does nothing for a request with no donor link. Entities already on the population free
        /// list keep their location state.
        /// </summary>
        private void DetachRequest(FlowTransfer2 request)
        {
            if (request.GetDonorLink() != null)
            {
                request.GetDonorLink().Release(false);
                if (!request.GetEntity().IsAgentPopulationMemberOnFreeList)
                {
                    request.GetEntity().SetLocationState(EntityLocationTransitionState.WaitingToFlowThroughRegulator);
                }
                request.SetDonorLink(null);
            }
        }

        /// <summary>
        /// Returns a matching neighbour already in the container queue if there is one. Otherwise
        /// it creates a new instance from the template's definition at the source's facility and
        /// location, marks it as regulator output and flow piece, and copies data, nodes and
        /// priority from the source. Its quantities are zeroed and it is made unreportable.
        /// </summary>
        private TravelingEntity CreateOutputEntity(FlowTransfer2 request, TravelingEntity template, double? minimumSize, bool inTransfer)
        {
            TravelingEntity queued = FindQueuedOutputEntity(request, template);
            if (queued != null)
            {
                return queued;
            }
            TravelingEntity source = request.GetEntity();
            TravelingEntity output = ((Agent2)template).GetHierarchicalDisplayName().CreateInstance(null, source.CurrentFacilityRunSpace, source.Location, source.TableRows, ObjectCreationReason.RegulatorElement) as TravelingEntity;
            output.SetRegulatorOutput(true);
            output.SetFlowPiece(true);
            output.CopyFrom(source);
            // A source on a link whose value from GetHierarchicalNameWithDisplay is 0 but has a
            // positive maximum size passes that maximum to the output.
            if (source.CurrentLink() != null && ((ObjectRunSpace)source).GetHierarchicalNameWithDisplay().GetValue() == 0d && ((ObjectRunSpace)source).GetMaximumSize() > 0d)
            {
                ((ObjectRunSpace)output).GetHierarchicalNameWithDisplay().SetValue(((ObjectRunSpace)source).GetMaximumSize());
            }
            output.OutgoingNode = source.OutgoingNode;
            output.DestinationNode = source.DestinationNode;
            output.SetPriority(source.GetPriority());
            // A non-positive minimum becomes 1, so bounds are at least 0 to 1; for example
            // minimumSize 0 gives SetBounds(0, 1, 1) and minimumSize 4 gives SetBounds(0, 4, 1).
            if (minimumSize.HasValue)
            {
                double size = minimumSize.Value;
                if (size <= 0d)
                {
                    size = 1d;
                }
                ((ObjectRunSpace)output).GetHierarchicalNameWithDisplay().SetBounds(0d, size, 1d);
            }
            // For a link in transfer, the output starts at its definition's default size.
            if (inTransfer)
            {
                ((ObjectRunSpace)output).GetHierarchicalNameWithDisplay().SetValue((output.Definition as VolumetricEntityElement).GetDefaultSize());
            }
            output.GetRunSpaceOwner().SetQuantities(0d, 0d);
            ((Agent2)output).IsReportable().SetValue(0d);
            return output;
        }

        /// <summary>
        /// Only container transfers can reuse an entity. The entity before the request's entity in
        /// the content queue is tried first, then the one after; null when neither matches.
        /// </summary>
        private TravelingEntity FindQueuedOutputEntity(FlowTransfer2 request, TravelingEntity template)
        {
            if (request.GetTransferType() == TransferToContainer)
            {
                ContainerRunSpace container = request.GetAssociatedObject() as ContainerRunSpace;
                if (container != null)
                {
                    Tuple<TravelingEntity, TravelingEntity> adjacent = container.ContentQueue().GetAdjacentItems(request.GetToken(), (ObjectRunSpace)request.GetEntity());
                    if (IsMatchingEntity(adjacent.Item1, template))
                    {
                        return adjacent.Item1;
                    }
                    if (IsMatchingEntity(adjacent.Item2, template))
                    {
                        return adjacent.Item2;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A match needs the same definition; the destination node must also match unless the
        /// template has none.
        /// </summary>
        private bool IsMatchingEntity(TravelingEntity candidate, TravelingEntity template)
        {
            return candidate != null && (object)candidate.Definition == (object)template.Definition && (template.DestinationNode == null || (object)candidate.DestinationNode == (object)template.DestinationNode);
        }

        /// <summary>
        /// Pooled item created on first use and kept for reuse; Clear only cancels it.
        /// </summary>
        private ScheduledItem StarvationItem
        {
            get
            {
                if (starvationItem == null)
                {
                    starvationItem = GetTimeSource().GetItemPool().Acquire();
                    starvationItem.IsActive(false);
                    starvationItem.Handler(new BreakpointHandler(OnStarvationUpdate));
                }
                return starvationItem;
            }
        }

        /// <summary>
        /// Due at the current time; a call while the item is already linked does nothing, so many
        /// requests collapse into one update.
        /// </summary>
        private void ScheduleStarvationUpdate()
        {
            if (!StarvationItem.IsLinked())
            {
                StarvationItem.DueTime(GetTimeSource().CurrentTime());
                if (starvationLock.IsLocked())
                {
                    GetTimeSource().ScheduleWithPriority(StarvationItem, CalendarCore.EventPriority.Late);
                    return;
                }
                GetTimeSource().Schedule(StarvationItem);
            }
        }

        private ScheduledItem BranchRefreshItem
        {
            get
            {
                if (branchRefreshItem == null)
                {
                    branchRefreshItem = GetTimeSource().GetItemPool().Acquire();
                    branchRefreshItem.IsActive(false);
                    branchRefreshItem.Handler(new BreakpointHandler(OnBranchRefresh));
                }
                return branchRefreshItem;
            }
        }

        /// <summary>
        /// Also skips when the item's due time already equals the current time. After a refresh
        /// fires at time t, further calls at t do nothing, so at most one refresh runs per time
        /// value.
        /// </summary>
        private void ScheduleBranchRefresh()
        {
            if (!BranchRefreshItem.IsLinked() && GetTimeSource().CurrentTime() != BranchRefreshItem.DueTime())
            {
                BranchRefreshItem.DueTime(GetTimeSource().CurrentTime());
                GetTimeSource().Schedule(BranchRefreshItem);
            }
        }

        private bool ShouldSwitchOutput
        {
            get { return EvaluateOutputSwitch().Item1; }
        }

        /// <summary>
        /// Proposes a switch when the best merge candidate's definition differs from that of the
        /// first branch with a destination. The candidate is returned with true; no current
        /// request, no branches or no candidate gives false.
        /// </summary>
        private Tuple<bool, TravelingEntity> EvaluateOutputSwitch()
        {
            if (currentRequest != null && branches.Count > 0)
            {
                TravelingEntity candidate = SelectOutputEntity(currentRequest, false);
                if (candidate == null)
                {
                    return Tuple.Create<bool, TravelingEntity>(false, null);
                }
                OutputBranch branch = branches.FirstOrDefault(b => b.GetDestination() != null);
                if (branch != null && (object)candidate.Definition != (object)branch.GetDestination().Definition)
                {
                    return Tuple.Create<bool, TravelingEntity>(true, candidate);
                }
            }
            return Tuple.Create<bool, TravelingEntity>(false, null);
        }

        /// <summary>
        /// Refuses while disabled or suspended. When a switch is due, the candidate is parked in
        /// pendingOutputEntity while outflow is committed and released, then cleared.
        /// </summary>
        private bool TrySwitchOutput()
        {
            if (!IsEnabled.Value || suspensionCount > 0)
            {
                return false;
            }
            isCheckingMerge = true;
            Tuple<bool, TravelingEntity> decision = EvaluateOutputSwitch();
            if (decision.Item1)
            {
                pendingOutputEntity = decision.Item2;
                CommitFlowSources();
                ReleaseFlowSources();
                isCheckingMerge = false;
                pendingOutputEntity = null;
                return true;
            }
            isCheckingMerge = false;
            return false;
        }

        /// <summary>
        /// Taken from the model record pool; its due time is set once at creation and not updated
        /// when it is rescheduled.
        /// </summary>
        private ScheduledItem MergeCheckItem
        {
            get
            {
                if (mergeCheckItem == null)
                {
                    mergeCheckItem = GetRunSpaceContext().GetModelRecord().Acquire();
                    mergeCheckItem.IsActive(false);
                    mergeCheckItem.Handler(new BreakpointHandler(OnMergeCheck));
                    mergeCheckItem.DueTime(GetTimeSource().CurrentTime());
                }
                return mergeCheckItem;
            }
        }

        private void OnMergeCheck(ScheduledItem item)
        {
            TrySwitchOutput();
        }

        private void ScheduleMergeCheck()
        {
            if (!MergeCheckItem.IsLinked())
            {
                GetTimeSource().Schedule(MergeCheckItem);
            }
        }

        /// <summary>
        /// Used only in merge mode, and needs a current request. The request must share transfer
        /// type, target (except for link transfers), and destination node. Under the same-type rule
        /// it also needs the same definition. The current request is compatible with itself.
        /// </summary>
        private bool IsMergeCompatible(FlowTransfer2 request)
        {
            if (inputFlowStrategy == MergeInputsStrategy)
            {
                if (currentRequest == null)
                {
                    return false;
                }
                if (currentRequest.GetTransferType() != request.GetTransferType())
                {
                    return false;
                }
                if (currentRequest.GetTransferType() != TransferToLink && currentRequest.GetAssociatedObject() != request.GetAssociatedObject())
                {
                    return false;
                }
                if ((object)currentRequest.GetEntity().DestinationNode != (object)request.GetEntity().DestinationNode)
                {
                    return false;
                }
                if (mergeMatchingRule == MatchSameEntityType && (object)currentRequest.GetEntity().Definition != (object)request.GetEntity().Definition)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins only when the current request already holds a donor link, so merging never starts
        /// flow on its own.
        /// </summary>
        private bool TryJoinMerge(FlowTransfer2 request)
        {
            if (IsMergeCompatible(request) && currentRequest.GetDonorLink() != null)
            {
                AttachDonor(request);
                return true;
            }
            return false;
        }

        private void AttachDonor(FlowTransfer2 request)
        {
            request.SetDonorLink(CreateDonorLink(request));
        }

        /// <summary>
        /// Skips the queue head and returns true when any later request joined.
        /// </summary>
        private bool JoinCompatibleRequests()
        {
            bool joined = false;
            if (inputFlowStrategy == MergeInputsStrategy)
            {
                foreach (FlowTransfer2 request in WaitingRequestsAfterFirst)
                {
                    if (TryJoinMerge(request))
                    {
                        joined = true;
                    }
                }
            }
            return joined;
        }

        /// <summary>
        /// Lazy sequence; each enumeration reads the queue afresh.
        /// </summary>
        private IEnumerable<FlowTransfer2> WaitingRequestsAfterFirst
        {
            get { return InputQueue.GetItemList().Skip(1).Select(item => item.GetItem()); }
        }

        /// <summary>
        /// Precedence: a parked switch candidate, then the desired output entity, then a vote by
        /// definition over merge-compatible queued requests weighted by their rates. Example: A
        /// (definition X, rate 2), B (Y, 3), C (X, 2) give X weight 4 and Y weight 3, so A is
        /// returned. Ties at equal positive weight go to the earlier queue position. All-zero
        /// weights return null.
        /// </summary>
        private TravelingEntity SelectOutputEntity(FlowTransfer2 request, bool useRequestRate = false)
        {
            if (pendingOutputEntity != null)
            {
                return pendingOutputEntity;
            }
            if (desiredOutputEntity != null)
            {
                return desiredOutputEntity;
            }
            Dictionary<VolumetricEntityElement, MergeCandidate> candidates = null;
            int order = 0;
            TravelingEntity selected;
            using (LinkedQueue<FlowTransfer2>.QueueEnumerator enumerator = InputQueue.GetItemList().Enumerate())
            {
                while (enumerator.MoveNext())
                {
                    QueueItem<FlowTransfer2> item = enumerator.Current;
                    if (IsMergeCompatible(item.GetItem()))
                    {
                        double rate = 0d;
                        if (item.GetItem().GetDonorLink() != null)
                        {
                            if (useRequestRate)
                            {
                                rate = GetRequestRate(item.GetItem());
                            }
                            else
                            {
                                rate = GetDonorRate(item.GetItem().GetDonorLink());
                            }
                        }
                        if (candidates == null)
                        {
                            candidates = new Dictionary<VolumetricEntityElement, MergeCandidate>();
                        }
                        VolumetricEntityElement definition = item.GetItem().GetEntity().Definition as VolumetricEntityElement;
                        MergeCandidate candidate;
                        if (!candidates.TryGetValue(definition, out candidate))
                        {
                            candidate = new MergeCandidate(0d, item.GetItem().GetEntity(), order);
                        }
                        // The first entity and position of each definition are kept; only the
                        // weight grows. The order counter counts every queued item, compatible or
                        // not.
                        candidates[definition] = new MergeCandidate(candidate.Weight + rate, candidate.Candidate, candidate.Order);
                    }
                    order++;
                }
            }
            selected = null;
            if (candidates != null)
            {
                double bestWeight = 0d;
                int bestOrder = int.MaxValue;
                foreach (KeyValuePair<VolumetricEntityElement, MergeCandidate> entry in candidates)
                {
                    double weight = entry.Value.Weight;
                    if (weight > bestWeight || weight > 0d && weight == bestWeight && entry.Value.Order < bestOrder)
                    {
                        bestWeight = weight;
                        bestOrder = entry.Value.Order;
                        selected = entry.Value.Candidate;
                    }
                }
            }
            return selected;
        }

        /// <summary>
        /// Listens to each queued entity's state changes until it leaves the queue.
        /// </summary>
        private void OnQueueItemInserted(object sender, ArrivalEventArgs e)
        {
            (e.Station() as QueueItem<FlowTransfer2>).GetItem().GetEntity().AddStateChangedHandler(entityChangedHandler);
        }

        /// <summary>
        /// Stops listening. If the removed request was the last of the pending batch, the batch is
        /// dropped and its finish event cancelled.
        /// </summary>
        private void OnQueueItemRemoved(object sender, DepartureEventArgs e)
        {
            QueueItem<FlowTransfer2> item = e.Station() as QueueItem<FlowTransfer2>;
            item.GetItem().GetEntity().RemoveStateChangedHandler(entityChangedHandler);
            if (pendingRequests.Remove(item.GetItem()) && pendingRequests.Count == 0)
            {
                hasPendingBatch = false;
                batchHeadItem = null;
                if (FinishTransferItem.IsLinked())
                {
                    GetTimeSource().Cancel(FinishTransferItem);
                }
            }
        }

        /// <summary>
        /// Merge mode: a change to the current entity restarts the flow; another queued entity
        /// joins the merge when still compatible, otherwise it loses its donor link. Single-input
        /// mode reacts only to the current entity.
        /// </summary>
        private void OnEntityChanged(TravelingEntity entity)
        {
            if (inputFlowStrategy == MergeInputsStrategy && currentRequest != null)
            {
                if ((object)currentRequest.GetEntity() == (object)entity)
                {
                    ReleaseAllFlows();
                    StartNextRequest(null);
                    return;
                }
                FlowTransfer2 request = InputQueue.GetItemList().Select(item => item.GetItem()).FirstOrDefault(r => (object)r.GetEntity() == (object)entity);
                if (request != null)
                {
                    if (IsMergeCompatible(request))
                    {
                        if (TryJoinMerge(request))
                        {
                            Reevaluate(ReevaluationFlags.RecomputeAll);
                            AllocateInflow();
                        }
                    }
                    else
                    {
                        DetachRequest(request);
                    }
                }
            }
            else if (inputFlowStrategy == SingleInputStrategy && currentRequest != null && (object)currentRequest.GetEntity() == (object)entity)
            {
                ReleaseAllFlows();
                StartNextRequest(null);
            }
        }

        /// <summary>
        /// Moves the destroy callback from the old current entity to the new one; null detaches it.
        /// </summary>
        private void SetCurrentRequest(FlowTransfer2 request)
        {
            if (currentRequest != null && currentRequest.GetEntity() != null)
            {
                ((Agent2)currentRequest.GetEntity()).UnregisterCallback(this);
            }
            currentRequest = request;
            if (currentRequest != null && currentRequest.GetEntity() != null)
            {
                currentRequest.GetEntity().RegisterCallback(this, EntityDestroyedCallback);
            }
        }

        private static void OnEntityDestroyedCallback(object owner, Agent2 agent)
        {
            (owner as RegulatorBlock).OnCurrentEntityDestroyed(agent);
        }

        /// <summary>
        /// Restarts only when the destroyed entity is the current one and no outflow remains.
        /// </summary>
        private void OnCurrentEntityDestroyed(Agent2 agent)
        {
            if (currentRequest != null && (object)currentRequest.GetEntity() == (object)agent && flowSources.Count == 0)
            {
                ReleaseAllFlows();
                SetCurrentRequest(null);
                StartNextRequest(null);
            }
        }

        /// <summary>
        /// Default criteria, default output strategy and equal split; the variants below override
        /// some of these.
        /// </summary>
        public void RequestTransfer(TokenRunSpace token, TravelingEntity entity, TransferToType transferType, object target)
        {
            EnqueueTransfer(token, entity, transferType, target, LinkSelector.SelectionCriteria.Default, DefaultOutputStrategy, SplitEqually, null);
        }

        /// <summary>
        /// Passes a node input and no target object.
        /// </summary>
        public void RequestTransferWithContext(TokenRunSpace token, TravelingEntity entity, TransferToType transferType, NodeInput nodeInput)
        {
            EnqueueTransfer(token, entity, transferType, null, LinkSelector.SelectionCriteria.Default, DefaultOutputStrategy, SplitEqually, nodeInput);
        }

        public void RequestTransferWithRules(TokenRunSpace token, TravelingEntity entity, TransferToType transferType, object target, NodeOutputFlowStrategy outputStrategy, NodeSplitAllocationRule splitRule)
        {
            EnqueueTransfer(token, entity, transferType, target, LinkSelector.SelectionCriteria.Default, outputStrategy, splitRule, null);
        }

        public void RequestTransferWithOption(TokenRunSpace token, TravelingEntity entity, TransferToType transferType, object target, LinkSelector.SelectionCriteria criteria, NodeOutputFlowStrategy outputStrategy, NodeSplitAllocationRule splitRule)
        {
            EnqueueTransfer(token, entity, transferType, target, criteria, outputStrategy, splitRule, null);
        }

        /// <summary>
        /// Takes a request from the pool and marks the entity waiting. The first request of a batch
        /// records the current queue head before insertion. An enabled block with a dynamic routing
        /// policy picks the target now. The item is inserted stamped with the current time, and one
        /// finish event per batch is scheduled, so requests arriving at one time are settled
        /// together.
        /// </summary>
        private void EnqueueTransfer(TokenRunSpace token, TravelingEntity entity, TransferToType transferType, object target, LinkSelector.SelectionCriteria criteria, NodeOutputFlowStrategy outputStrategy, NodeSplitAllocationRule splitRule, NodeInput nodeInput)
        {
            FlowTransfer2 request;
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceFlowRequestReceived, entity.HierarchicalName, transferType, HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            request = GetRunSpaceContext().GetFlowTransferPool().Acquire(token, entity, transferType, target, criteria, outputStrategy, splitRule, nodeInput);
            entity.SetLocationState(EntityLocationTransitionState.WaitingToFlowThroughRegulator);
            pendingRequests.Add(request);
            if (!hasPendingBatch)
            {
                hasPendingBatch = true;
                batchHeadItem = InputQueue.GetItemList().First();
            }
            if (IsEnabled.Value && request.GetRoutingPolicy() != null && request.GetRoutingPolicy().IsDynamic())
            {
                request.SetAssociatedObject(request.GetRoutingPolicy().SelectTarget());
            }
            InputQueue.InsertItem(GetRunSpaceContext().ObservationSet.CreateQueueItem(request), GetTimeSource().CurrentTime());
            if (!FinishTransferItem.IsLinked())
            {
                GetTimeSource().Schedule(FinishTransferItem);
            }
        }

        /// <summary>
        /// Settles the batch. When the head did not change, every batched request tries to join the
        /// merge. When a new request became head, it is left out of that loop. If the new head
        /// cannot join the current merge, all flows are released; StartNextRequest then runs and
        /// true is returned. False means the head was unchanged.
        /// </summary>
        private bool FinishPendingTransfers(TravelingEntity outputEntity = null)
        {
            if (pendingRequests.Count == 0)
            {
                return false;
            }
            List<FlowTransfer2> finished = new List<FlowTransfer2>(pendingRequests);
            pendingRequests.Clear();
            QueueItem<FlowTransfer2> previousHead = batchHeadItem;
            batchHeadItem = null;
            hasPendingBatch = false;
            QueueItem<FlowTransfer2> head = InputQueue.GetItemList().First();
            bool joined;
            if (GetRunSpaceContext().TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceFlowRequestsFinished, HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                GetRunSpaceContext().traceMethod(head.GetItem().GetToken(), ExperimentPhase.Member0, message);
            }
            joined = false;
            foreach (FlowTransfer2 request in finished)
            {
                if ((object)head == (object)previousHead || (object)head.GetItem() != (object)request)
                {
                    if (TryJoinMerge(request))
                    {
                        joined = true;
                    }
                }
            }
            if (joined)
            {
                Reevaluate(ReevaluationFlags.RecomputeAll);
                AllocateInflow();
            }
            if ((object)head != (object)previousHead)
            {
                if (!TryJoinMerge(head.GetItem()))
                {
                    ReleaseAllFlows();
                }
                StartNextRequest(outputEntity);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pooled item created on first use; EnqueueTransfer schedules it once per batch.
        /// </summary>
        private ScheduledItem FinishTransferItem
        {
            get
            {
                if (finishTransferItem == null)
                {
                    finishTransferItem = GetRunSpaceContext().GetModelRecord().Acquire();
                    finishTransferItem.IsActive(false);
                    finishTransferItem.Handler(new BreakpointHandler(OnFinishTransfer));
                }
                return finishTransferItem;
            }
        }

        /// <summary>
        /// Runs the batch inside an optional profiling scope that is always disposed.
        /// </summary>
        private void OnFinishTransfer(ScheduledItem item)
        {
            PerformanceMonitor.ProfilerScope? scope = GetRunSpaceContext().GetProfileTimer()?.BeginScope(HierarchicalName + " (FinishTransferThroughRegulator Event)", Definition);
            try
            {
                FinishPendingTransfers(null);
            }
            finally
            {
                if (scope.HasValue)
                {
                    scope.GetValueOrDefault().Dispose();
                }
            }
        }

        /// <summary>
        /// Public entry that starts the queue head only when nothing is current.
        /// </summary>
        public void EnsureCurrentInput()
        {
            if (currentRequest == null)
            {
                StartNextRequest(null);
            }
        }

        /// <summary>
        /// Always gives the current request a fresh donor link, then joins compatible waiting
        /// requests. Inflow is reallocated and outflow redistributed when any joined or the rate
        /// limit is infinite.
        /// </summary>
        private bool RefreshMerge()
        {
            bool joined = false;
            AttachDonor(currentRequest);
            if (JoinCompatibleRequests())
            {
                joined = true;
            }
            if (joined || double.IsInfinity(maxFlowRate))
            {
                AllocateInflow();
                Reevaluate(ReevaluationFlags.RecomputeFlows);
            }
            return joined;
        }

        private bool IsOutflowLocked
        {
            get { return outflowLock.IsLocked(); }
        }

        /// <summary>
        /// A pending batch is settled first; if that started a request, nothing more happens. With
        /// a non-empty queue the head becomes current. A head already holding a donor is
        /// reallocated and checked for an output switch. Otherwise, if its entity is alive, all
        /// flows are released, cached rates reset and branches rebuilt. Then the merge is
        /// refreshed, branches established and rates recomputed. An empty queue leaves the current
        /// request unchanged.
        /// </summary>
        private void StartNextRequest(TravelingEntity outputEntity = null)
        {
            if (FinishTransferItem.IsLinked())
            {
                GetTimeSource().Cancel(FinishTransferItem);
                if (FinishPendingTransfers(outputEntity))
                {
                    return;
                }
            }
            if (InputQueue.GetItemList().Count() > 0)
            {
                QueueItem<FlowTransfer2> head = InputQueue.GetItemList().First();
                if (GetRunSpaceContext().TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceNextFlowRequest, HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                    GetRunSpaceContext().traceMethod(head.GetItem().GetToken(), ExperimentPhase.Member0, message);
                }
                SetCurrentRequest(head.GetItem());
                if (currentRequest.GetDonorLink() != null)
                {
                    if (GetRunSpaceContext().TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.TraceFlowRequestAllocated, HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                        GetRunSpaceContext().traceMethod(head.GetItem().GetToken(), ExperimentPhase.Member0, message);
                    }
                    AllocateInflow();
                    // In merge-any mode a switch restarts the whole request when it targets a link
                    // chosen by largest weight; otherwise only outflow is committed and the method
                    // returns.
                    if (inputFlowStrategy == MergeInputsStrategy && mergeMatchingRule == MatchAnyEntity && ShouldSwitchOutput)
                    {
                        if (currentRequest.GetAssociatedObject() is LinkRuntime && currentRequest.GetFlowPolicy().Rule == LinkSelector.SelectionRule.LargestLinkWeight)
                        {
                            if (GetRunSpaceContext().TraceFlag)
                            {
                                string message = string.Format(ResourceStrings.TraceOutputSwitchRestart, HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                                GetRunSpaceContext().traceMethod(head.GetItem().GetToken(), ExperimentPhase.Member0, message);
                            }
                            ReleaseAllFlows();
                            StartNextRequest(null);
                            return;
                        }
                        if (GetRunSpaceContext().TraceFlag)
                        {
                            string message = string.Format(ResourceStrings.TraceOutputSwitch, HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                            GetRunSpaceContext().traceMethod(head.GetItem().GetToken(), ExperimentPhase.Member0, message);
                        }
                        CommitFlowSources();
                        return;
                    }
                }
                else if (!currentRequest.GetEntity().IsDestroyed())
                {
                    LinkWeight[] weightedLinks;
                    if (GetRunSpaceContext().TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.TraceOutflowStarting, HierarchicalName, head.GetItem().GetEntity().HierarchicalName);
                        GetRunSpaceContext().traceMethod(head.GetItem().GetToken(), ExperimentPhase.Member0, message);
                    }
                    ReleaseAllFlows();
                    ClearBranches();
                    mergeConstraint = null;
                    currentFlowRate = null;
                    availableFlow = null;
                    // A LinkWeight array yields one branch per link; a single link yields weight
                    // 1; any other target yields one branch without a link and with weight NaN.
                    weightedLinks = currentRequest.GetAssociatedObject() as LinkWeight[];
                    if (weightedLinks == null)
                    {
                        LinkRuntime link = currentRequest.GetAssociatedObject() as LinkRuntime;
                        if (link != null)
                        {
                            branches.Add(new OutputBranch(link, 1d, this));
                        }
                        else
                        {
                            branches.Add(new OutputBranch(this));
                        }
                    }
                    else
                    {
                        foreach (LinkWeight linkWeight in weightedLinks)
                        {
                            // Under the proportional split, links with weight 0 or less get no
                            // branch.
                            if (!(currentRequest.GetSplitAllocationRule() == SplitProportionally && linkWeight.Weight <= 0d))
                            {
                                OutputBranch branch = new OutputBranch(linkWeight.Link, linkWeight.Weight, this);
                                branches.Add(branch);
                            }
                        }
                    }
                    // Cleared so RefreshMerge attaches a fresh donor to the new current request.
                    currentRequest.SetDonorLink(null);
                    RefreshMerge();
                    EstablishBranches(branches, outputEntity, true, head?.GetItem()?.GetToken());
                    Reevaluate(ReevaluationFlags.RecomputeAll);
                    AllocateInflow();
                }
            }
        }

        /// <summary>
        /// Removal callback given to queue ranking in Initialize. An error is reported if it runs
        /// during allocation, but removal still goes on. Whether the request was active is decided
        /// before its donor is detached, because IsMergeCompatible reads the current request. The
        /// entity is destroyed, the request recycled, and an active request causes a restart.
        /// </summary>
        private void RemoveQueuedRequest(IRunSpaceContext context, QueueItem<FlowTransfer2> item)
        {
            FlowTransfer2 request = item.GetItem();
            if (isAllocating)
            {
                ErrorReporter.Report(context, string.Format(ResourceStrings.ErrorRemoveDuringAllocation, HierarchicalName));
            }
            item.RemoveFromParentQueueState(false);
            bool wasActive = false;
            if ((object)request == (object)currentRequest || IsMergeCompatible(request))
            {
                wasActive = true;
            }
            DetachRequest(request);
            request.GetEntity().SetLocationState(EntityLocationTransitionState.None);
            ((Agent2)request.GetEntity()).GetHierarchicalDisplayName().Destroy((Agent2)request.GetEntity(), null, true);
            pendingRequests.Remove(request);
            request.Recycle();
            if (wasActive)
            {
                SetCurrentRequest(null);
                StartNextRequest(null);
            }
        }

        /// <summary>
        /// Records the donor. Merge proportions are refreshed under that rule. Rates are recomputed
        /// only while outflow exists. In merge-any mode a merge check is queued unless one is
        /// already running.
        /// </summary>
        internal void OnAllocationAdded(FlowTransfer2 request, DonorLink allocation)
        {
            allocations.Add(new PendingAllocation(request, allocation));
            if (inputFlowStrategy == MergeInputsStrategy && mergeAllocationRule == ByMergeProportion)
            {
                RefreshMergeProportions();
            }
            if (flowSources.Count > 0)
            {
                Reevaluate(ReevaluationFlags.RecomputeAll);
            }
            if (inputFlowStrategy == MergeInputsStrategy && mergeMatchingRule == MatchAnyEntity && !isCheckingMerge)
            {
                ScheduleMergeCheck();
            }
        }

        /// <summary>
        /// Removes every entry for this donor, and clears the current request if it held this
        /// donor. With no donors left and no stop in progress, outflow is committed and released.
        /// If Reevaluate saw no rate change under the proportion rule, proportions are still
        /// refreshed and inflow reallocated.
        /// </summary>
        internal void OnAllocationRemoved(DonorLink allocation)
        {
            allocations.RemoveAll(pending => (object)pending.Allocation == (object)allocation);
            if (currentRequest != null && (object)currentRequest.GetDonorLink() == (object)allocation)
            {
                currentRequest.SetDonorLink(null);
                SetCurrentRequest(null);
            }
            if (allocations.Count == 0 && !isStopping)
            {
                CommitFlowSources();
                ReleaseFlowSources();
            }
            if (!Reevaluate(ReevaluationFlags.RecomputeAll) && inputFlowStrategy == MergeInputsStrategy && mergeAllocationRule == ByMergeProportion)
            {
                RefreshMergeProportions();
                AllocateInflow();
                UpdateFlowTotals();
            }
        }

        /// <summary>
        /// A donor's rate changed: queue a branch refresh, let waiting destinations onto links,
        /// redistribute outflow, reallocate inflow, and queue a merge check in merge-any mode.
        /// </summary>
        internal void OnAllocationChanged(DonorLink allocation)
        {
            ScheduleBranchRefresh();
            AdmitWaitingEntities();
            Reevaluate(ReevaluationFlags.RecomputeFlows);
            AllocateInflow();
            if (inputFlowStrategy == MergeInputsStrategy && mergeMatchingRule == MatchAnyEntity && !isCheckingMerge)
            {
                ScheduleMergeCheck();
            }
        }

        /// <summary>
        /// Reads the donor's current rate for the configured unit; any other unit gives 0.
        /// </summary>
        private double GetDonorRate(DonorLink donor)
        {
            double rate = 0d;
            switch (flowRateUnit)
            {
                case VolumeFlowRateUnit:
                    rate = donor.GetCurrentWeightRate();
                    break;
                case WeightFlowRateUnit:
                    rate = donor.GetCurrentVolumeRate();
                    break;
            }
            return rate;
        }

        /// <summary>
        /// Starts from the donor's starving amount for the unit. An entity with zero quantity that
        /// is on the network, alive and not a regulator output instead demands its whole current
        /// volume or weight. Example: starving volume 5 and current volume 12 on such an entity
        /// gives 12.
        /// </summary>
        private double GetRequestRate(FlowTransfer2 request)
        {
            double rate = 0d;
            DonorLink donor = request.GetDonorLink();
            if (donor != null)
            {
                switch (flowRateUnit)
                {
                    case VolumeFlowRateUnit:
                        rate = donor.GetEffectiveStarvingVolume();
                        break;
                    case WeightFlowRateUnit:
                        rate = donor.GetEffectiveStarvingWeight();
                        break;
                }
            }
            TravelingEntity entity = request.GetEntity();
            if (entity.GetRunSpaceOwner().GetQuantity() == 0d && entity.IsOnNetwork() && !entity.IsDestroyed() && !entity.IsRegulatorOutput())
            {
                switch (flowRateUnit)
                {
                    case VolumeFlowRateUnit:
                        rate = entity.GetCurrentVolume();
                        break;
                    case WeightFlowRateUnit:
                        rate = entity.GetCurrentWeight();
                        break;
                }
            }
            return rate;
        }

        /// <summary>
        /// Units other than the two flow-rate units set no constraint.
        /// </summary>
        private void SetDonorConstraint(DonorLink donor, double rate)
        {
            switch (flowRateUnit)
            {
                case VolumeFlowRateUnit:
                    ((FlowConstraint)donor).SetConstrainingVolumeFlow(rate);
                    return;
                case WeightFlowRateUnit:
                    donor.SetConstrainingWeightFlow(rate);
                    return;
            }
        }

        /// <summary>
        /// The requesting entity when exactly one donor feeds inflow, otherwise null.
        /// </summary>
        public TravelingEntity SoleAllocatedEntity
        {
            get
            {
                if (allocations != null && allocations.Count == 1)
                {
                    return allocations[0].Request.GetEntity();
                }
                return null;
            }
        }

        /// <summary>
        /// Only when the rate limit is positive; each branch whose destination waits to enter its
        /// link asks that link to admit the next entity.
        /// </summary>
        private void AdmitWaitingEntities()
        {
            foreach (OutputBranch branch in branches)
            {
                if (branch.GetDestination() != null && branch.GetDestination().LocationState() == EntityLocationTransitionState.WaitingToTransferToLink && branch.GetLink() != null && maxFlowRate > 0d)
                {
                    branch.GetLink().TryAdmitNextEntity();
                }
            }
        }

        /// <summary>
        /// No-op without donors. Merge mode resets the merge constraint to infinity and applies the
        /// allocation rule. Single-input mode gives the first donor the whole available flow and
        /// zeroes regulator-output entities that have no donor. Every 50th pass after the first
        /// checks for an interrupt, since a pass can trigger another.
        /// </summary>
        private void AllocateInflow()
        {
            if (allocations.Count > 0)
            {
                if (isAllocating)
                {
                    allocationRequested = true;
                    return;
                }
                int pass = 0;
                do
                {
                    if (pass > 0 && pass % 50 == 0)
                    {
                        GetTimeSource().CheckInterrupt();
                    }
                    isAllocating = true;
                    allocationRequested = false;
                    if (inputFlowStrategy == MergeInputsStrategy)
                    {
                        mergeConstraint = double.PositiveInfinity;
                        switch (mergeAllocationRule)
                        {
                            case InQueueOrder:
                                AllocateInQueueOrder();
                                break;
                            case ProportionalToDemand:
                                AllocateProportionally();
                                break;
                            case ByMergeProportion:
                                AllocateByMergeProportion();
                                break;
                        }
                    }
                    else
                    {
                        SetDonorConstraint(allocations[0].Allocation, AvailableFlow);
                        using (LinkedQueue<FlowTransfer2>.QueueEnumerator enumerator = InputQueue.GetItemList().Enumerate())
                        {
                            while (enumerator.MoveNext())
                            {
                                QueueItem<FlowTransfer2> item = enumerator.Current;
                                if (item.GetItem().GetDonorLink() == null && item.GetItem().GetEntity() != null && item.GetItem().GetEntity().IsRegulatorOutput())
                                {
                                    item.GetItem().GetEntity().SetOutflowRate(0d);
                                    item.GetItem().GetEntity().AssignDonorLink(null);
                                }
                            }
                        }
                    }
                    isAllocating = false;
                    pass++;
                } while (allocationRequested);
            }
        }

        /// <summary>
        /// Serves donors in queue order from the available flow. Example: available 10 and demands
        /// 6, 7, 4 give constraints 10 (6 fits), 4 (only 4 left) and 0. A donor whose demand fits
        /// gets the whole available flow as its constraint, not its demand.
        /// </summary>
        private void AllocateInQueueOrder()
        {
            double remaining = AvailableFlow;
            using (LinkedQueue<FlowTransfer2>.QueueEnumerator enumerator = InputQueue.GetItemList().Enumerate())
            {
                while (enumerator.MoveNext())
                {
                    QueueItem<FlowTransfer2> item = enumerator.Current;
                    DonorLink donor = item.GetItem().GetDonorLink();
                    if (donor != null)
                    {
                        double demand = GetRequestRate(item.GetItem());
                        double granted = Math.Min(demand, remaining);
                        if (granted < demand)
                        {
                            SetDonorConstraint(donor, granted);
                        }
                        else
                        {
                            SetDonorConstraint(donor, AvailableFlow);
                        }
                        remaining = Math.Max(0d, remaining - granted);
                    }
                }
            }
        }

        /// <summary>
        /// Shares follow demand. Example: available 10, demands 4 and 16 give shares 0.2 and 0.8
        /// and constraints 2 and 8. Demands 2 and 2 give 5 each, which covers both, so each gets
        /// 10. Infinite demands split the flow equally among themselves and finite ones get 0. Zero
        /// total demand leaves every share at 0.
        /// </summary>
        private void AllocateProportionally()
        {
            double[] demands = new double[allocations.Count];
            double totalDemand = 0d;
            double[] shares = new double[allocations.Count];
            for (int i = 0; i < allocations.Count; i++)
            {
                demands[i] = GetRequestRate(allocations[i].Request);
                totalDemand += demands[i];
            }
            if (totalDemand > 0d)
            {
                if (double.IsInfinity(totalDemand))
                {
                    double infiniteCount = 0d;
                    for (int i = 0; i < allocations.Count; i++)
                    {
                        if (double.IsInfinity(demands[i]))
                        {
                            infiniteCount++;
                        }
                    }
                    for (int i = 0; i < allocations.Count; i++)
                    {
                        if (double.IsInfinity(demands[i]))
                        {
                            shares[i] = 1d / infiniteCount;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < allocations.Count; i++)
                    {
                        shares[i] = demands[i] / totalDemand;
                    }
                }
            }
            for (int i = 0; i < allocations.Count; i++)
            {
                double granted = shares[i] == 0d ? 0d : AvailableFlow * shares[i];
                if (granted < demands[i])
                {
                    SetDonorConstraint(allocations[i].Allocation, granted);
                }
                else
                {
                    SetDonorConstraint(allocations[i].Allocation, AvailableFlow);
                }
            }
        }

        /// <summary>
        /// Shares come from merge proportions stored in each request's volume rate. The scale
        /// starts at the available flow and shrinks whenever a share would exceed its demand.
        /// Example: available 10, equal proportions, demands 3 and 8: 5 &gt; 3 lowers the scale to
        /// 6, so grants are 3 (full constraint 10) and 3 (constraint 3). A scale below the
        /// available flow becomes the merge constraint, and outflow and stop state are updated.
        /// </summary>
        private void AllocateByMergeProportion()
        {
            double totalProportion = 0d;
            double[] demands = new double[allocations.Count];
            double[] shares = new double[allocations.Count];
            double scale = 0d;
            for (int i = 0; i < allocations.Count; i++)
            {
                demands[i] = GetRequestRate(allocations[i].Request);
                totalProportion += allocations[i].Request.GetVolumeRate();
            }
            if (totalProportion > 0d)
            {
                scale = AvailableFlow;
                for (int i = 0; i < allocations.Count; i++)
                {
                    shares[i] = allocations[i].Request.GetVolumeRate() / totalProportion;
                    if (scale * shares[i] > demands[i])
                    {
                        scale = demands[i] / shares[i];
                    }
                }
            }
            for (int i = 0; i < allocations.Count; i++)
            {
                double granted = shares[i] == 0d ? 0d : scale * shares[i];
                if (granted < demands[i])
                {
                    SetDonorConstraint(allocations[i].Allocation, granted);
                }
                else
                {
                    SetDonorConstraint(allocations[i].Allocation, AvailableFlow);
                }
            }
            if (scale < AvailableFlow)
            {
                mergeConstraint = scale;
                Reevaluate(ReevaluationFlags.RecomputeFlows);
                UpdateStopState();
            }
        }

        /// <summary>
        /// Evaluates the input flow control expression through a pooled proxy for the entity,
        /// disposed by the using block. NaN or infinite values are reported and give 0; negatives
        /// become 0.
        /// </summary>
        private double EvaluateMergeProportion(FlowTransfer2 request)
        {
            using (ElementRunSpaceProxy proxy = GetRunSpaceContext().GetRunSpacePool().AcquireProxy((ObjectRunSpace)request.GetEntity(), (ElementRunSpace)ParentObjectRunSpace2, ParentObjectRunSpace2, null))
            {
                double proportion = (double)regulatorElement.InputFlowControlProperty().Evaluate(proxy, ParentObjectRunSpace2);
                if (double.IsNaN(proportion) || double.IsInfinity(proportion))
                {
                    ErrorReporter.Report(this, string.Format(ResourceStrings.ErrorInvalidMergeProportion, proportion, regulatorElement.InputFlowControlProperty().GetExpressionText()));
                    return 0d;
                }
                if (proportion < 0d)
                {
                    proportion = 0d;
                }
                return proportion;
            }
        }

        /// <summary>
        /// Also drops the link-weight cache. Returns true when any request's stored proportion
        /// changed.
        /// </summary>
        private bool RefreshMergeProportions()
        {
            usesLinkWeights = null;
            bool changed = false;
            using (LinkedQueue<FlowTransfer2>.QueueEnumerator enumerator = InputQueue.GetItemList().Enumerate())
            {
                while (enumerator.MoveNext())
                {
                    FlowTransfer2 request = enumerator.Current.GetItem();
                    double proportion = EvaluateMergeProportion(request);
                    if (proportion != request.GetVolumeRate())
                    {
                        request.SetVolumeRate(proportion);
                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// True only when the parent is a transfer node with inbound links, the merge rule is by
        /// proportion, and every inbound link that no queued entity is on or came from has a travel
        /// delay of 0 or less. Any exception other than cancellation is traced and leaves NaN,
        /// which counts as false for such a link. The result stays cached until reset.
        /// </summary>
        public bool UsesLinkWeights
        {
            get
            {
                if (!usesLinkWeights.HasValue)
                {
                    TransferNode node = ParentObjectRunSpace2 as TransferNode;
                    if (node != null && node.GetHierarchicalNameWithDisplay() != null && node.GetHierarchicalNameWithDisplay().InboundLinks().Count > 0 && inputFlowStrategy == MergeInputsStrategy && mergeAllocationRule == ByMergeProportion)
                    {
                        usesLinkWeights = true;
                        using (ReadOnlyList<LinkRuntime>.ItemEnumerator links = node.GetHierarchicalNameWithDisplay().InboundLinks().Enumerate())
                        {
                            while (links.MoveNext())
                            {
                                LinkRuntime link = links.Current;
                                bool isInputLink = false;
                                double weight;
                                using (LinkedQueue<FlowTransfer2>.QueueEnumerator enumerator = InputQueue.GetItemList().Enumerate())
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        QueueItem<FlowTransfer2> item = enumerator.Current;
                                        if ((object)item.GetItem().GetEntity().CurrentLink() == (object)link || (object)item.GetItem().GetEntity().PreviousLink() == (object)link)
                                        {
                                            isInputLink = true;
                                            break;
                                        }
                                    }
                                }
                                weight = double.NaN;
                                try
                                {
                                    weight = link.GetTravelDelay(null, true);
                                }
                                catch (Exception ex) when (!(ex is OperationCanceledException))
                                {
                                    Trace.TraceError("Exception getting link selection weight. Message: " + ex.Message);
                                }
                                if (!isInputLink && (double.IsNaN(weight) || weight > 0d))
                                {
                                    usesLinkWeights = false;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        usesLinkWeights = false;
                    }
                }
                return usesLinkWeights.Value;
            }
        }

        public int BranchCount
        {
            get { return branches.Count; }
        }

        /// <summary>
        /// Index into the branch list; an out-of-range index throws as the list indexer does.
        /// </summary>
        public TravelingEntity GetBranchEntity(int index)
        {
            return branches[index].GetDestination();
        }

        /// <summary>
        /// While OnStopCheck iterates branches, the list is left intact. Otherwise each branch
        /// drops its destination and receiver before the list is emptied.
        /// </summary>
        private void ClearBranches()
        {
            if (isStopping)
            {
                return;
            }
            foreach (OutputBranch branch in branches)
            {
                branch.Reset();
            }
            branches.Clear();
        }

        /// <summary>
        /// With an unlimited rate the new sink is the only bound, so outflow and inflow are
        /// recomputed at once.
        /// </summary>
        internal void OnFlowSourceAdded(ReceiverLink flowSource)
        {
            flowSources.Add(flowSource);
            if (double.IsInfinity(maxFlowRate))
            {
                DistributeOutflow();
                AllocateInflow();
            }
        }

        /// <summary>
        /// Resets branches whose destination is gone or off the network. They are collected for
        /// re-establishing only when the removed source had no constraint. Requests that can no
        /// longer proceed are removed from a copy of the queue. Branches are cleared when no
        /// outflow remains and there is no inflow or no current request. Otherwise detached
        /// branches are rebuilt unless flows are being released, and rates recomputed.
        /// </summary>
        internal void OnFlowSourceRemoved(ReceiverLink flowSource)
        {
            flowSources.Remove(flowSource);
            List<OutputBranch> detached = new List<OutputBranch>(branches.Count);
            foreach (OutputBranch branch in branches)
            {
                if (branch.GetDestination() == null || branch.GetDestination() != null && !branch.GetDestination().IsOnNetwork())
                {
                    branch.Reset();
                    if (!flowSource.HasConstraint())
                    {
                        detached.Add(branch);
                    }
                }
            }
            foreach (QueueItem<FlowTransfer2> item in InputQueue.GetItemList().Where(i => !i.GetItem().CanProceed()).ToArray())
            {
                RemoveQueuedRequest(null, item);
            }
            if (flowSources.Count == 0 && (allocations.Count == 0 || currentRequest == null))
            {
                ClearBranches();
            }
            else if (allocations.Count > 0 && currentRequest != null && currentRequest.CanProceed() && !isReleasingFlows)
            {
                EstablishBranches(detached, null, false, currentRequest?.GetToken());
            }
            Reevaluate(ReevaluationFlags.RecomputeAll);
        }

        private void ReleaseFlowSources()
        {
            foreach (ReceiverLink flowSource in flowSources.ToArray())
            {
                flowSource.Release(false);
            }
        }

        /// <summary>
        /// This is true only when more than one source exists and none of its traveling entities
        /// (its effective flows) is on a link.
        /// </summary>
        private bool HasMultipleFreeSources()
        {
            // A source whose effective flow is null counts as not on a link.
            if (flowSources.Count > 1)
            {
                foreach (ReceiverLink flowSource in flowSources)
                {
                    if (flowSource.GetEffectiveVolumeFlow()?.IsOnLink() ?? false)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always queues a branch refresh. When this source's flow entity is on a link, branches
        /// are recomputed; outflow is distributed now, or deferred to the late event when several
        /// free sources exist or an update is already pending at yield 1. Otherwise, outside
        /// establishment, a starvation update is queued. The non-short-circuit | evaluates both
        /// tests.
        /// </summary>
        internal void OnFlowSourceChanged(ReceiverLink flowSource)
        {
            ScheduleBranchRefresh();
            if (flowSource.GetEffectiveVolumeFlow() != null && flowSource.GetEffectiveVolumeFlow().CurrentLink() != null)
            {
                Reevaluate(ReevaluationFlags.RecomputeBranches);
                bool updatePending = (outflowUpdateItem?.IsLinked() ?? false) && outputYieldFactor == 1d;
                if (HasMultipleFreeSources() | updatePending)
                {
                    ScheduleOutflowUpdate();
                    return;
                }
                DistributeOutflow();
                return;
            }
            if (!IsOutflowLocked)
            {
                Reevaluate(ReevaluationFlags.RecomputeBranches);
                ScheduleStarvationUpdate();
            }
        }

        /// <summary>
        /// For a pipe-flow link, the link's rate for the destination is used when the destination
        /// is on that link or the rate is finite. Otherwise the receiver's effective flow in the
        /// configured unit is used; a branch without a receiver gives 0.
        /// </summary>
        private double GetBranchCapacity(OutputBranch branch)
        {
            if (branch.GetLink()?.FlowConstraint() == LinkFlowConstraintMode.PipeFlow)
            {
                double rate = branch.GetLink().GetFlowRate(branch.GetDestination(), branch.Owner.FlowRateUnit);
                if ((object)branch.GetDestination().CurrentLink() == (object)branch.GetLink() || !double.IsInfinity(rate))
                {
                    return rate;
                }
            }
            if (branch.GetFlowLink() != null)
            {
                double capacity = 0d;
                switch (branch.Owner.FlowRateUnit)
                {
                    case VolumeFlowRateUnit:
                        capacity = ((FlowConstraint)branch.GetFlowLink()).GetEffectiveVolumeFlow();
                        break;
                    case WeightFlowRateUnit:
                        capacity = ((FlowConstraint)branch.GetFlowLink()).GetEffectiveWeightFlow();
                        break;
                }
                return capacity;
            }
            return 0d;
        }

        /// <summary>
        /// Needs a receiver link; units other than the two flow-rate units give 0.
        /// </summary>
        private double GetBranchStarvingRate(OutputBranch branch)
        {
            double rate = 0d;
            switch (branch.Owner.FlowRateUnit)
            {
                case VolumeFlowRateUnit:
                    rate = branch.GetFlowLink().GetEffectiveStarvingVolume();
                    break;
                case WeightFlowRateUnit:
                    rate = branch.GetFlowLink().GetEffectiveStarvingWeight();
                    break;
            }
            return rate;
        }

        /// <summary>
        /// A pipe-flow link also gets the rate; the receiver's starving flow is set in the
        /// configured unit.
        /// </summary>
        private void SetBranchRate(OutputBranch branch, double rate)
        {
            if (branch.GetLink() != null && branch.GetLink().FlowConstraint() == LinkFlowConstraintMode.PipeFlow)
            {
                branch.GetLink().SetFlowRate(branch.GetDestination(), branch.Owner.FlowRateUnit, rate);
            }
            switch (branch.Owner.FlowRateUnit)
            {
                case VolumeFlowRateUnit:
                    branch.GetFlowLink().SetStarvingVolumeFlow(rate);
                    return;
                case WeightFlowRateUnit:
                    branch.GetFlowLink().SetStarvingWeightFlow(rate);
                    return;
            }
        }

        /// <summary>
        /// Writes only when the rate is at least 1e-6 below capacity or at least 1e-6 above the
        /// current starving rate. Example: capacity 5 and current 5 with rate 5 skips, rate 4
        /// writes; capacity 5 and current 3 with rate 5 writes.
        /// </summary>
        private void UpdateBranchRate(OutputBranch branch, double rate)
        {
            double capacity = GetBranchCapacity(branch);
            double current = GetBranchStarvingRate(branch);
            if (capacity - rate >= 1e-06 || rate - current >= 1e-06)
            {
                SetBranchRate(branch, rate);
            }
        }

        /// <summary>
        /// Pooled item with due time set once at creation; ScheduleOutflowUpdate queues it at late
        /// priority.
        /// </summary>
        private ScheduledItem OutflowUpdateItem
        {
            get
            {
                if (outflowUpdateItem == null)
                {
                    outflowUpdateItem = GetRunSpaceContext().GetModelRecord().Acquire();
                    outflowUpdateItem.IsActive(false);
                    outflowUpdateItem.Handler(new BreakpointHandler(OnOutflowUpdate));
                    outflowUpdateItem.DueTime(GetTimeSource().CurrentTime());
                }
                return outflowUpdateItem;
            }
        }

        private void OnOutflowUpdate(ScheduledItem item)
        {
            DistributeOutflow();
        }

        private void ScheduleOutflowUpdate()
        {
            if (outflowUpdateItem?.IsLinked() ?? false)
            {
                return;
            }
            GetTimeSource().ScheduleOnce(OutflowUpdateItem, CalendarCore.EventPriority.Late);
        }

        /// <summary>
        /// Needs outflow and a current request. The total is the current flow rate times the yield.
        /// Link transfers with a split strategy use the split rule, and an unknown rule does
        /// nothing. Otherwise only a single branch with a receiver gets the total.
        /// </summary>
        private void DistributeOutflow()
        {
            if (flowSources.Count > 0 && currentRequest != null)
            {
                if (currentRequest.GetTransferType() == TransferToLink && currentRequest.GetOutputFlowStrategy() == SplitOutputStrategy)
                {
                    switch (currentRequest.GetSplitAllocationRule())
                    {
                        case SplitEqually:
                            SplitEvenly(CurrentFlowRate * outputYieldFactor);
                            return;
                        case SplitByLargestWeight:
                            SplitByPriority(CurrentFlowRate * outputYieldFactor);
                            return;
                        case SplitProportionally:
                            SplitByWeight(CurrentFlowRate * outputYieldFactor);
                            return;
                        case SplitProportionallyWithRedistribution:
                            SplitByWeightWithRedistribution(CurrentFlowRate * outputYieldFactor);
                            return;
                        default:
                            return;
                    }
                }
                if (branches != null && branches.Count == 1 && branches[0].GetFlowLink() != null)
                {
                    SetBranchRate(branches[0], CurrentFlowRate * outputYieldFactor);
                }
            }
        }

        /// <summary>
        /// Splits equally among branches with receivers, capping each at capacity and spreading the
        /// remainder over the rest. Example: total 9, capacities 2, 5, 10. Round one's share is 3,
        /// so the first branch saturates at 2 and the others take 3, leaving 1. Round two gives 0.5
        /// each, for rates 2, 3.5 and 3.5. The share is fixed at the start of each round. A round
        /// with no saturation ends the loop.
        /// </summary>
        private void SplitEvenly(double totalRate)
        {
            if (branches != null)
            {
                if (branches.Count == 1 && branches[0].GetFlowLink() != null)
                {
                    SetBranchRate(branches[0], totalRate);
                    return;
                }
                OutputBranch[] active = branches.Where(b => b.GetFlowLink() != null).ToArray();
                double remaining = totalRate;
                int openCount = active.Length;
                double[] rates = new double[active.Length];
                bool[] saturated = new bool[active.Length];
                while (remaining > 0d && openCount > 0)
                {
                    double share = remaining / openCount;
                    bool settled = true;
                    for (int i = 0; i < active.Length; i++)
                    {
                        if (!saturated[i])
                        {
                            double capacity = GetBranchCapacity(active[i]);
                            if (rates[i] + share > capacity)
                            {
                                remaining = Subtract(remaining, capacity - rates[i]);
                                rates[i] = capacity;
                                saturated[i] = true;
                                settled = false;
                                openCount--;
                            }
                            else
                            {
                                remaining = Subtract(remaining, share);
                                rates[i] += share;
                            }
                        }
                    }
                    if (settled)
                    {
                        remaining = 0d;
                    }
                }
                // Rates are written inside one grouped scope across all receivers.
                using (BeginBranchScopes(active))
                {
                    for (int i = 0; i < active.Length; i++)
                    {
                        UpdateBranchRate(active[i], rates[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Fills branches in descending link weight up to capacity. Example: total 6, weights 3, 2,
        /// 1, capacity 4 each give 4, 2 and 0. Regulator-output destinations that get no turn are
        /// held for a destroy check; those that get a turn are released. No grouped scope is used
        /// here.
        /// </summary>
        private void SplitByPriority(double totalRate)
        {
            if (branches != null)
            {
                if (branches.Count == 1 && branches[0].GetFlowLink() != null)
                {
                    SetBranchRate(branches[0], totalRate);
                    return;
                }
                OutputBranch[] ordered = branches.Where(b => b.GetFlowLink() != null).OrderByDescending(b => b.GetLinkWeight()).ToArray();
                double remaining = totalRate;
                double[] rates = new double[ordered.Length];
                for (int i = 0; i < ordered.Length; i++)
                {
                    if (remaining > 0d)
                    {
                        double capacity = GetBranchCapacity(ordered[i]);
                        rates[i] = Math.Min(remaining, capacity);
                        remaining = Subtract(remaining, rates[i]);
                        if (ordered[i].GetDestination() != null && ordered[i].GetDestination().IsRegulatorOutput())
                        {
                            ordered[i].SetDestinationHold(false);
                        }
                    }
                    else if (ordered[i].GetDestination() != null && ordered[i].GetDestination().IsRegulatorOutput())
                    {
                        ordered[i].SetDestinationHold(true);
                    }
                }
                for (int i = 0; i < ordered.Length; i++)
                {
                    UpdateBranchRate(ordered[i], rates[i]);
                }
            }
        }

        /// <summary>
        /// A single branch gets everything when its weight is positive, else 0. Otherwise rates
        /// follow weight fractions, and the scale shrinks so no branch exceeds capacity. Example:
        /// total 10, equal weights, capacities 3 and 8: 5 &gt; 3 lowers the scale to 6, so rates
        /// are 3 and 3.
        /// </summary>
        private void SplitByWeight(double totalRate)
        {
            if (branches != null)
            {
                if (branches.Count == 1 && branches[0].GetFlowLink() != null)
                {
                    SetBranchRate(branches[0], totalRate * (branches[0].GetLinkWeight() > 0d ? 1 : 0));
                    return;
                }
                OutputBranch[] active = branches.Where(b => b.GetFlowLink() != null).ToArray();
                double totalWeight = 0d;
                double[] fractions;
                double scale;
                double?[] limits;
                for (int i = 0; i < active.Length; i++)
                {
                    totalWeight += active[i].GetLinkWeight();
                }
                fractions = new double[active.Length];
                scale = 0d;
                limits = new double?[active.Length];
                if (totalWeight > 0d)
                {
                    for (int i = 0; i < active.Length; i++)
                    {
                        fractions[i] = active[i].GetLinkWeight() / totalWeight;
                    }
                    scale = totalRate;
                    for (int i = 0; i < active.Length; i++)
                    {
                        double capacity = GetBranchCapacity(active[i]);
                        if (scale * fractions[i] > capacity)
                        {
                            scale = capacity / fractions[i];
                            // Only the branch that last lowered the scale keeps a pinned limit;
                            // earlier pins are cleared.
                            Array.Clear(limits, 0, limits.Length);
                            limits[i] = capacity;
                        }
                    }
                }
                using (BeginBranchScopes(active))
                {
                    for (int i = 0; i < active.Length; i++)
                    {
                        // Zero-weight branches are set to 0 directly, without the tolerance check.
                        if (fractions[i] == 0d)
                        {
                            SetBranchRate(active[i], 0d);
                        }
                        else
                        {
                            double rate = scale * fractions[i];
                            if (limits[i].HasValue)
                            {
                                rate = limits[i].Value;
                            }
                            UpdateBranchRate(active[i], rate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Weighted splitting that passes capped surplus to open branches by weight; equal shares
        /// apply when all open weights are 0. Example: total 10, weights 3 and 1, capacities 4 and
        /// 100. Round one offers 7.5 and 2.5, so the first caps at 4 and 3.5 remains. Round two
        /// gives that to the second, for rates 4 and 6.
        /// </summary>
        private void SplitByWeightWithRedistribution(double totalRate)
        {
            if (branches != null)
            {
                if (branches.Count == 1 && branches[0].GetFlowLink() != null)
                {
                    SetBranchRate(branches[0], totalRate);
                    return;
                }
                OutputBranch[] active = branches.Where(b => b.GetFlowLink() != null).ToArray();
                double remaining = totalRate;
                int openCount = active.Length;
                double[] rates = new double[active.Length];
                bool[] saturated = new bool[active.Length];
                while (remaining > 0d && openCount > 0)
                {
                    double openWeight = 0d;
                    double[] shares;
                    bool settled;
                    for (int i = 0; i < active.Length; i++)
                    {
                        if (!saturated[i])
                        {
                            openWeight += active[i].GetLinkWeight();
                        }
                    }
                    shares = new double[active.Length];
                    if (openWeight > 0d)
                    {
                        for (int i = 0; i < active.Length; i++)
                        {
                            if (!saturated[i])
                            {
                                shares[i] = remaining * (active[i].GetLinkWeight() / openWeight);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < active.Length; i++)
                        {
                            if (!saturated[i])
                            {
                                shares[i] = remaining / openCount;
                            }
                        }
                    }
                    settled = true;
                    for (int i = 0; i < active.Length; i++)
                    {
                        if (!saturated[i])
                        {
                            double capacity = GetBranchCapacity(active[i]);
                            if (rates[i] + shares[i] > capacity)
                            {
                                remaining = Subtract(remaining, capacity - rates[i]);
                                rates[i] = capacity;
                                saturated[i] = true;
                                settled = false;
                                openCount--;
                            }
                            else
                            {
                                remaining = Subtract(remaining, shares[i]);
                                rates[i] += shares[i];
                            }
                            // Open regulator-output destinations with a zero share this round are
                            // held; saturated branches keep the hold they had.
                            if (active[i].GetDestination() != null && active[i].GetDestination().IsRegulatorOutput())
                            {
                                active[i].SetDestinationHold(shares[i] == 0d);
                            }
                        }
                    }
                    if (settled)
                    {
                        remaining = 0d;
                    }
                }
                using (BeginBranchScopes(active))
                {
                    for (int i = 0; i < active.Length; i++)
                    {
                        UpdateBranchRate(active[i], rates[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a scope on each receiver and returns them as one disposable, so all scopes close
        /// together.
        /// </summary>
        private IDisposable BeginBranchScopes(IEnumerable<OutputBranch> scopeBranches)
        {
            return new DisposableGroup(scopeBranches.Select<OutputBranch, IDisposable>(b => ((FlowConstraint)b.GetFlowLink()).BeginScope()).ToArray());
        }

        /// <summary>
        /// Refuses without a current request, or when merge constraint, enable flag, rate limit or
        /// yield blocks flow, or while suspended; the trace names the first failing reason.
        /// Container transfers may re-pick their destination and report an entity already in it.
        /// The first pass gives each branch a new receiver and output entity. The second pass,
        /// under the outflow lock, moves each output into its container or onto its link. Returns
        /// true once established.
        /// </summary>
        private bool EstablishBranches(List<OutputBranch> requestedBranches, TravelingEntity outputEntity, bool useRequestRate = false, TokenRunSpace token = null)
        {
            OutputBranch[] targets;
            if (currentRequest == null || MergeConstraint == 0d || !IsEnabled.Value || MaxFlowRate.GetValue() == 0d || OutputYieldFactor.GetValue() == 0d || suspensionCount > 0)
            {
                if (GetRunSpaceContext().TraceFlag)
                {
                    string format = ResourceStrings.TraceOutflowBlocked;
                    string message = string.Empty;
                    if (currentRequest == null)
                    {
                        message = string.Format(format, HierarchicalName, "Current Flow Request", "Nothing");
                    }
                    else if (MergeConstraint == 0d)
                    {
                        message = string.Format(format, HierarchicalName, "Current Merge Contraint", "0");
                    }
                    else if (!IsEnabled.Value)
                    {
                        message = string.Format(format, HierarchicalName, "Enabled", "False");
                    }
                    else if (MaxFlowRate.GetValue() == 0d)
                    {
                        message = string.Format(format, HierarchicalName, "Current Maximum Flow Rate", "0");
                    }
                    else if (OutputYieldFactor.GetValue() == 0d)
                    {
                        message = string.Format(format, HierarchicalName, "Current Output Yield Factor", "0");
                    }
                    else if (suspensionCount > 0)
                    {
                        message = string.Format(format, HierarchicalName, "Number of Flow Suspensions", suspensionCount);
                    }
                    GetRunSpaceContext().traceMethod(token, ExperimentPhase.Member0, message);
                }
                return false;
            }
            if (currentRequest.GetTransferType() == TransferToContainer)
            {
                if (currentRequest.GetRoutingPolicy() != null)
                {
                    currentRequest.SetAssociatedObject(currentRequest.GetRoutingPolicy().SelectDestination());
                }
                if ((object)currentRequest.GetEntity().CurrentStation() == currentRequest.GetAssociatedObject())
                {
                    ErrorReporter.Report(this, string.Format(ResourceStrings.ErrorEntityAlreadyInStation, currentRequest.GetEntity().HierarchicalName, currentRequest.GetEntity().CurrentStation().HierarchicalName, HierarchicalName));
                }
            }
            targets = requestedBranches.ToArray();
            foreach (OutputBranch branch in targets)
            {
                branch.SetFlowLink(new ReceiverLink(this, null));
                double? minimumSize = null;
                if (currentRequest.GetTransferType() == TransferToLink)
                {
                    if (branch.GetLink() != null)
                    {
                        minimumSize = ((ObjectRunSpace)branch.GetLink()).GetMinimumSize();
                    }
                    else
                    {
                        minimumSize = ((ObjectRunSpace)(currentRequest.GetAssociatedObject() as LinkRuntime)).GetMinimumSize();
                    }
                }
                // Template precedence: explicit entity, merge vote, then the request's own entity.
                TravelingEntity template = outputEntity ?? SelectOutputEntity(currentRequest, useRequestRate) ?? currentRequest.GetEntity();
                branch.SetDestination(CreateOutputEntity(currentRequest, template, minimumSize, branch.GetLink() != null && branch.GetLink().IsInTransfer()));
                // An output already in a station is blocked and not entered into the container
                // again.
                if (currentRequest.GetTransferType() == TransferToContainer && branch.GetDestination().CurrentStation() != null)
                {
                    branch.SetBlocked(true);
                }
                else
                {
                    branch.SetBlocked(false);
                }
            }
            using (outflowLock.Enter())
            {
                foreach (OutputBranch branch in targets)
                {
                    LinkRuntime link;
                    TransferToType transferType = currentRequest.GetTransferType();
                    if (transferType != TransferToLink)
                    {
                        if (transferType == TransferToContainer && !branch.IsBlocked())
                        {
                            (currentRequest.GetAssociatedObject() as ContainerRunSpace).Enter(branch.GetDestination(), currentRequest.GetToken());
                        }
                    }
                    else
                    {
                        link = branch.GetLink() != null ? branch.GetLink() : currentRequest.GetAssociatedObject() as LinkRuntime;
                        if (link.IsInTransfer())
                        {
                            // A link in transfer takes the output at once: it is placed heading to
                            // the end opposite its outgoing node, turned around and given infinite
                            // speed, and that node accepts it.
                            TransferNode node = (object)branch.GetDestination().OutgoingNode == (object)branch.GetLink().StartNode() ? branch.GetLink().EndNode() : branch.GetLink().StartNode();
                            branch.GetDestination().PlaceOnLink(branch.GetLink(), node);
                            branch.GetDestination().SetTurnedAround(true);
                            branch.GetDestination().SetSpeed(double.PositiveInfinity);
                            node.AcceptEntity(branch.GetDestination(), currentRequest.GetToken());
                        }
                        else
                        {
                            link.BeginTransfer(branch.GetDestination(), currentRequest.GetToken());
                            if (!branch.GetFlowLink().HasDonorFlow())
                            {
                                ((FlowConstraint)branch.GetFlowLink()).ClearConstrainingVolumeFlow();
                            }
                        }
                    }
                    if (!branch.IsBlocked() && branch.GetDestination() != null)
                    {
                        branch.GetDestination().SetReadyToTransfer(true);
                    }
                }
            }
            return true;
        }

        public FlowRateUnitType FlowRateUnit
        {
            get { return flowRateUnit; }
        }

        /// <summary>
        /// Compares the total request rate and the outflow capacity with their cached values; unset
        /// caches always count as changed. On change it stores both, updates totals, then
        /// reallocates inflow for bit 1 and redistributes outflow for bit 2. Callers use the false
        /// result to run fallbacks.
        /// </summary>
        private bool Reevaluate(ReevaluationFlags flags = ReevaluationFlags.RecomputeAll)
        {
            double requestRate = GetTotalRequestRate();
            double flowRate = ComputeCurrentFlowRate();
            bool changed = !(requestRate == currentFlowRate && flowRate == availableFlow);
            if (changed)
            {
                currentFlowRate = requestRate;
                availableFlow = flowRate;
                UpdateFlowTotals();
                if ((flags & ReevaluationFlags.RecomputeBranches) == ReevaluationFlags.RecomputeBranches)
                {
                    AllocateInflow();
                }
                if ((flags & ReevaluationFlags.RecomputeFlows) == ReevaluationFlags.RecomputeFlows)
                {
                    DistributeOutflow();
                }
            }
            return changed;
        }

        /// <summary>
        /// Inflow accumulators get the volume and weight rates; outflow ones get them scaled by the
        /// yield.
        /// </summary>
        private void UpdateFlowTotals()
        {
            double volumeRate = ComputeVolumeRate();
            double weightRate = ComputeWeightRate();
            InflowTotal.SetRate(volumeRate);
            InflowVolume.SetRate(weightRate);
            OutflowTotal.SetRate(volumeRate * outputYieldFactor);
            OutflowVolume.SetRate(weightRate * outputYieldFactor);
        }

        private TravelingEntity FirstDestination()
        {
            foreach (OutputBranch branch in branches)
            {
                if (branch.GetDestination() != null)
                {
                    return branch.GetDestination();
                }
            }
            return null;
        }

        /// <summary>
        /// The smaller of request rate and capacity; in weight units it is divided by the first
        /// destination's density, 1 when none. Example: weight rate 20 and density 4 give 5.
        /// </summary>
        private double ComputeVolumeRate()
        {
            double rate = Math.Min(CurrentFlowRate, AvailableFlow);
            if (flowRateUnit == WeightFlowRateUnit)
            {
                TravelingEntity entity = FirstDestination();
                double density = entity != null ? entity.GetDensity() : 1d;
                rate /= density;
            }
            return rate;
        }

        /// <summary>
        /// In volume units the rate is multiplied by the first destination's density, 1 when none.
        /// </summary>
        private double ComputeWeightRate()
        {
            double rate = Math.Min(CurrentFlowRate, AvailableFlow);
            if (flowRateUnit == VolumeFlowRateUnit)
            {
                TravelingEntity entity = FirstDestination();
                double density = entity != null ? entity.GetDensity() : 1d;
                rate *= density;
            }
            return rate;
        }

        /// <summary>
        /// Sum of request rates, capped by the merge constraint and the rate limit. Example:
        /// demands 3 and 4 with limit 5 give 5.
        /// </summary>
        internal double GetTotalRequestRate()
        {
            double total = 0d;
            foreach (PendingAllocation allocation in allocations)
            {
                total += GetRequestRate(allocation.Request);
            }
            total = Math.Min(total, MergeConstraint);
            return Math.Min(total, maxFlowRate);
        }

        /// <summary>
        /// The proportional split is bound by its tightest branch, the minimum of capacity over
        /// weight fraction. Example: weights 1 and 3 with capacities 2 and 9 give 8 and 12, so 8.
        /// Otherwise capacities add up; under redistribution a receiverless branch on a link in
        /// transfer adds infinity. Dividing by the yield gives the inflow equivalent, infinite at
        /// yield 0, capped by the rate limit.
        /// </summary>
        internal double ComputeCurrentFlowRate()
        {
            double rate = 0d;
            if (flowSources.Count > 0 && currentRequest != null && currentRequest.GetTransferType() == TransferToLink && currentRequest.GetOutputFlowStrategy() == SplitOutputStrategy && currentRequest.GetSplitAllocationRule() == SplitProportionally)
            {
                IEnumerable<OutputBranch> active = branches.Where(b => b.GetFlowLink() != null);
                if (active.Any())
                {
                    double totalWeight = active.Sum(b => b.GetLinkWeight());
                    rate = active.Min(b => 1d / (b.GetLinkWeight() / totalWeight) * GetBranchCapacity(b));
                }
            }
            else
            {
                foreach (OutputBranch branch in branches)
                {
                    if (branch.GetFlowLink() != null)
                    {
                        rate += GetBranchCapacity(branch);
                    }
                    else if (branch.GetFlowLink() == null && currentRequest != null && currentRequest.GetOutputFlowStrategy() == SplitOutputStrategy && currentRequest.GetSplitAllocationRule() == SplitProportionallyWithRedistribution)
                    {
                        if (branch.GetLink()?.IsInTransfer() ?? false)
                        {
                            rate += double.PositiveInfinity;
                        }
                    }
                }
            }
            rate = outputYieldFactor > 0d ? rate / outputYieldFactor : double.PositiveInfinity;
            return Math.Min(rate, maxFlowRate);
        }

        /// <summary>
        /// Null reads as no limit.
        /// </summary>
        private double MergeConstraint
        {
            get
            {
                if (!mergeConstraint.HasValue)
                {
                    return double.PositiveInfinity;
                }
                return mergeConstraint.Value;
            }
        }

        public double CurrentFlowRate
        {
            get
            {
                if (!currentFlowRate.HasValue)
                {
                    return 0d;
                }
                return currentFlowRate.Value;
            }
        }

        /// <summary>
        /// Needs both donors and a cached rate.
        /// </summary>
        public bool HasCurrentFlowRate
        {
            get { return allocations.Count > 0 && currentFlowRate.HasValue; }
        }

        public double AvailableFlow
        {
            get
            {
                if (!availableFlow.HasValue)
                {
                    return 0d;
                }
                return availableFlow.Value;
            }
        }

        /// <summary>
        /// Needs both receivers and a cached capacity.
        /// </summary>
        public bool HasAvailableFlow
        {
            get { return flowSources.Count > 0 && availableFlow.HasValue; }
        }

        /// <summary>
        /// Same blocking test as EstablishBranches except the current-request check.
        /// </summary>
        private void UpdateStopState()
        {
            bool stopped = MergeConstraint == 0d || !IsEnabled.Value || MaxFlowRate.GetValue() == 0d || OutputYieldFactor.GetValue() == 0d || suspensionCount > 0;
            SetStopped(stopped);
        }

        /// <summary>
        /// Entering the stopped state schedules one late end-of-step check; leaving it clears the
        /// flag so that check does nothing.
        /// </summary>
        private void SetStopped(bool stopped)
        {
            if (stopped && !stopCheckScheduled)
            {
                ScheduledItem item = GetTimeSource().GetItemPool().Acquire();
                item.State(this);
                item.Handler(stopCheckHandler);
                GetTimeSource().ScheduleAtEnd(item, CalendarCore.EventPriority.Late);
            }
            stopCheckScheduled = stopped;
        }

        /// <summary>
        /// Re-tests the blocking conditions. If they still hold, branches on links in transfer
        /// commit and release their receivers, with both flags set so branch lists and rebuilds are
        /// left alone.
        /// </summary>
        private void OnStopCheck(ScheduledItem item)
        {
            if (stopCheckScheduled)
            {
                if (MergeConstraint == 0d || !IsEnabled.Value || MaxFlowRate.GetValue() == 0d || OutputYieldFactor.GetValue() == 0d || suspensionCount > 0)
                {
                    isReleasingFlows = true;
                    isStopping = true;
                    foreach (OutputBranch branch in branches)
                    {
                        if (branch.GetFlowLink() != null && branch.GetLink() != null && branch.GetLink().IsInTransfer())
                        {
                            branch.GetFlowLink().CommitTransfer();
                            branch.GetFlowLink()?.Release(false);
                        }
                    }
                    isStopping = false;
                    isReleasingFlows = false;
                }
                stopCheckScheduled = false;
            }
        }

        /// <summary>
        /// Only when nothing blocks flow: branches without a destination are re-established and
        /// rates recomputed.
        /// </summary>
        private void RestoreBranches()
        {
            if (MergeConstraint > 0d && IsEnabled.Value && MaxFlowRate.GetValue() > 0d && OutputYieldFactor.GetValue() > 0d && suspensionCount == 0)
            {
                List<OutputBranch> unassigned = new List<OutputBranch>(branches.Count);
                foreach (OutputBranch branch in branches)
                {
                    if (branch.GetDestination() == null)
                    {
                        unassigned.Add(branch);
                    }
                }
                EstablishBranches(unassigned, null, false, null);
                Reevaluate(ReevaluationFlags.RecomputeAll);
            }
        }

        /// <summary>
        /// An invalid value is reported but still applied. An unchanged value returns early. When
        /// Reevaluate sees no change, totals and outflow are still updated, since the yield scales
        /// both.
        /// </summary>
        private void OnOutputYieldFactorChanged(StateRunSpace state)
        {
            if (double.IsNaN(OutputYieldFactor.GetValue()) || OutputYieldFactor.GetValue() < 0d || double.IsInfinity(OutputYieldFactor.GetValue()))
            {
                ErrorReporter.Report(this, string.Format(ResourceStrings.ErrorInvalidOutputYieldFactor, OutputYieldFactor.GetValue(), HierarchicalName + ".CurrentOutputYieldFactor"));
            }
            if (OutputYieldFactor.GetValue() == outputYieldFactor)
            {
                return;
            }
            outputYieldFactor = OutputYieldFactor.GetValue();
            RestoreBranches();
            if (!Reevaluate(ReevaluationFlags.RecomputeAll))
            {
                UpdateFlowTotals();
                DistributeOutflow();
            }
            UpdateStopState();
        }

        /// <summary>
        /// Resolves the chosen element and uses its default instance. Only a real change stores it
        /// and restarts the flow.
        /// </summary>
        private void OnDesiredOutputEntityChanged(StateRunSpace state)
        {
            TravelingEntity selected = YieldExpression.ExpressionValue.GetElement() as TravelingEntity;
            TravelingEntity output = selected != null ? ((Agent2)selected).GetHierarchicalDisplayName().GetDefault() as TravelingEntity : null;
            if ((object)output == (object)desiredOutputEntity)
            {
                return;
            }
            desiredOutputEntity = output;
            ReleaseAllFlows();
            StartNextRequest(null);
        }

        /// <summary>
        /// Negative or NaN values are reported. The state value is compared with the effective
        /// rate, so while disabled a new value of 0 returns early. The effective rate is 0 while
        /// disabled or suspended.
        /// </summary>
        private void OnMaxFlowRateChanged(StateRunSpace state)
        {
            if (double.IsNaN(MaxFlowRate.GetValue()) || MaxFlowRate.GetValue() < 0d)
            {
                ErrorReporter.Report(this, string.Format(ResourceStrings.ErrorInvalidMaxFlowRate, GetRunSpaceContext().ConvertUnits(MaxFlowRate.GetValue(), (UnitType)flowRateUnit).ToString(), GetRunSpaceContext().GetUnitLabel((UnitType)flowRateUnit), HierarchicalName + ".CurrentMaximumFlowRate"));
            }
            if (MaxFlowRate.GetValue() == maxFlowRate)
            {
                return;
            }
            maxFlowRate = IsEnabled.Value && suspensionCount == 0 ? MaxFlowRate.GetValue() : 0d;
            RestoreBranches();
            Reevaluate(ReevaluationFlags.RecomputeAll);
            AdmitWaitingEntities();
            UpdateStopState();
        }

        /// <summary>
        /// Disabling zeroes the effective rate. Enabling re-ranks the queue and refreshes
        /// proportions. It then re-picks split links and single links for link transfers, and
        /// re-picks dynamic routing targets. It restarts when ranking changed or anything the
        /// current request uses changed; otherwise it restores branches. The stop state and last
        /// value are always updated.
        /// </summary>
        private void OnEnabledChanged(StateRunSpace state)
        {
            if (!IsEnabled.Value && wasEnabled)
            {
                maxFlowRate = 0d;
                Reevaluate(ReevaluationFlags.RecomputeAll);
            }
            else if (IsEnabled.Value && !wasEnabled)
            {
                bool restart = InputQueue.UpdateRanking();
                if (inputFlowStrategy == MergeInputsStrategy && mergeAllocationRule == ByMergeProportion && RefreshMergeProportions())
                {
                    restart = true;
                }
                using (LinkedQueue<FlowTransfer2>.QueueEnumerator enumerator = InputQueue.GetItemList().Enumerate())
                {
                    while (enumerator.MoveNext())
                    {
                        FlowTransfer2 request = enumerator.Current.GetItem();
                        if (request.GetTransferType() == TransferToLink)
                        {
                            LinkWeight[] previousLinks = request.GetAssociatedObject() as LinkWeight[];
                            if (previousLinks != null)
                            {
                                LinkWeight[] links = LinkSelector.SplitAllocations(request.GetEntity(), request.GetEntity().OutgoingNode, request.GetEntity().DestinationNode, request.GetSplitAllocationRule());
                                // Element-by-element comparison with default equality; a null new
                                // selection also counts as a change.
                                if (links == null || !((ReadOnlySpan<LinkWeight>)links).SequenceEqual(previousLinks))
                                {
                                    request.SetAssociatedObject(links);
                                    if ((object)request == (object)currentRequest)
                                    {
                                        restart = true;
                                    }
                                }
                            }
                            else
                            {
                                LinkRuntime previousLink = request.GetAssociatedObject() as LinkRuntime;
                                LinkRuntime link = LinkSelector.SelectLink(request.GetEntity(), request.GetEntity().OutgoingNode, request.GetFlowPolicy());
                                if ((object)link != (object)previousLink)
                                {
                                    request.SetAssociatedObject(link);
                                    if ((object)request == (object)currentRequest)
                                    {
                                        restart = true;
                                    }
                                }
                            }
                        }
                    }
                }
                using (LinkedQueue<FlowTransfer2>.QueueEnumerator enumerator = InputQueue.GetItemList().Enumerate())
                {
                    while (enumerator.MoveNext())
                    {
                        FlowTransfer2 request = enumerator.Current.GetItem();
                        if (request.GetRoutingPolicy() != null && request.GetRoutingPolicy().IsDynamic())
                        {
                            object previousTarget = request.GetAssociatedObject();
                            request.SetAssociatedObject(request.GetRoutingPolicy().SelectTarget());
                            if ((object)request == (object)currentRequest && request.GetAssociatedObject() != previousTarget)
                            {
                                restart = true;
                            }
                        }
                    }
                }
                maxFlowRate = suspensionCount == 0 ? MaxFlowRate.GetValue() : 0d;
                if (restart)
                {
                    ReleaseAllFlows();
                    StartNextRequest(null);
                }
                else
                {
                    RestoreBranches();
                    Reevaluate(ReevaluationFlags.RecomputeAll);
                    AdmitWaitingEntities();
                }
            }
            UpdateStopState();
            wasEnabled = IsEnabled.Value;
        }

        public int SuspensionCount
        {
            get { return suspensionCount; }
        }

        /// <summary>
        /// Only the first suspension zeroes the effective rate and stops flow.
        /// </summary>
        public void IncrementSuspensions()
        {
            suspensionCount++;
            if (suspensionCount == 1)
            {
                maxFlowRate = 0d;
                Reevaluate(ReevaluationFlags.RecomputeAll);
                UpdateStopState();
            }
        }

        /// <summary>
        /// The count never goes below 0; only reaching 0 restores the rate from the enable flag and
        /// rebuilds branches.
        /// </summary>
        public void DecrementSuspensions()
        {
            suspensionCount = Math.Max(0, suspensionCount - 1);
            if (suspensionCount == 0)
            {
                maxFlowRate = IsEnabled.Value ? MaxFlowRate.GetValue() : 0d;
                RestoreBranches();
                Reevaluate(ReevaluationFlags.RecomputeAll);
                AdmitWaitingEntities();
            }
        }

        /// <summary>
        /// Applies only to link transfers with more than one receiver. Equal split divides by the
        /// number of branches with receivers. Largest weight gives everything to the top-weight
        /// unlimited branch and 0 to others. Proportional rules use weight fractions, e.g. total 10
        /// with weights 1 and 4 gives 8 for the weight-4 branch. Other cases get the whole total.
        /// </summary>
        private double ShareFor(TravelingEntity entity, double total)
        {
            if (currentRequest != null && currentRequest.GetTransferType() == TransferToLink && flowSources.Count > 1)
            {
                IEnumerable<OutputBranch> unlimited = branches.Where(b => b.GetFlowLink() != null && double.IsInfinity(GetBranchCapacity(b)));
                OutputBranch match;
                switch (currentRequest.GetSplitAllocationRule())
                {
                    case SplitEqually:
                        match = branches.FirstOrDefault(b => (object)b.GetDestination() == (object)entity);
                        if (match != null)
                        {
                            return total / branches.Count(b => b.GetFlowLink() != null);
                        }
                        break;
                    case SplitByLargestWeight:
                        match = unlimited.OrderByDescending(b => b.GetLinkWeight()).FirstOrDefault();
                        if (match != null && (object)match.GetDestination() == (object)entity)
                        {
                            return total;
                        }
                        return 0d;
                    case SplitProportionally:
                    case SplitProportionallyWithRedistribution:
                        {
                            double totalWeight = branches.Where(b => b.GetFlowLink() != null).Sum(b => b.GetLinkWeight());
                            match = branches.FirstOrDefault(b => (object)b.GetDestination() == (object)entity);
                            if (match != null)
                            {
                                return total * (match.GetLinkWeight() / totalWeight);
                            }
                            break;
                        }
                }
            }
            return total;
        }

        /// <summary>
        /// Recomputed at most once per simulation time.
        /// </summary>
        private void UpdateUpstreamRates()
        {
            if (GetTimeSource().CurrentTime() != upstreamCacheTime)
            {
                upstreamCacheTime = GetTimeSource().CurrentTime();
                upstreamVolume = 0d;
                foreach (PendingAllocation allocation in allocations)
                {
                    upstreamVolume += allocation.Request.GetEntity().GetInflowVolumeRate();
                }
                upstreamWeight = 0d;
                foreach (PendingAllocation allocation in allocations)
                {
                    upstreamWeight += allocation.Request.GetEntity().GetInflowWeightRate();
                }
            }
        }

        /// <summary>
        /// The entity's share of upstream inflow, scaled by the yield.
        /// </summary>
        internal double GetUpstreamFlowFor(TravelingEntity entity)
        {
            UpdateUpstreamRates();
            return ShareFor(entity, upstreamVolume) * outputYieldFactor;
        }

        internal double GetUpstreamPeakFor(TravelingEntity entity)
        {
            UpdateUpstreamRates();
            return ShareFor(entity, upstreamWeight) * outputYieldFactor;
        }

        /// <summary>
        /// Infinity minus infinity gives 0 instead of NaN, so capped water-filling with infinite
        /// values ends cleanly.
        /// </summary>
        private double Subtract(double value, double amount)
        {
            if (double.IsPositiveInfinity(value) && double.IsPositiveInfinity(amount))
            {
                return 0d;
            }
            return value - amount;
        }

        /// <summary>
        /// Water-fills the total across items in ascending constraint order. Example: total 10,
        /// constraints 2, 5, 8. The first step grants 6 at 2 each, giving residuals 0, 3, 6; the
        /// second grants the remaining 4 at 2 each, giving 0, 1, 4. Final grants are 2, 4 and 4.
        /// The total is first capped at the sum of constraints.
        /// </summary>
        private void Distribute<T>(IEnumerable<T> items, double total, Func<T, double> constraintSelector, Action<T, double> apply)
        {
            double remaining = items.Sum(constraintSelector);
            remaining = Math.Min(remaining, total);
            WeightedItem<T, double>[] ordered = items.Select(item => new WeightedItem<T, double>(item, constraintSelector(item))).OrderBy(w => w.OriginalConstraint).ToArray();
            double[] residuals = ordered.Select(w => w.OriginalConstraint).ToArray();
            for (int i = 0; i < ordered.Length; i++)
            {
                int openCount = residuals.Count(r => r > 0d);
                if (openCount > 0)
                {
                    double grant = Math.Min(residuals[i] * openCount, remaining);
                    remaining = Subtract(remaining, grant);
                    double share = grant / openCount;
                    for (int j = 0; j < ordered.Length; j++)
                    {
                        residuals[j] = Math.Max(0d, Subtract(residuals[j], share));
                    }
                }
            }
            for (int i = 0; i < ordered.Length; i++)
            {
                WeightedItem<T, double> entry = ordered[i];
                double residual = residuals[i];
                double granted = Subtract(entry.OriginalConstraint, residual);
                apply(entry.Item, granted);
            }
        }

        /// <summary>
        /// Turns a requested output amount into input by dividing by the yield, e.g. volume 6 with
        /// yield 2 gives budget 3. It then draws from each donor's entity by its upstream rate and
        /// adds the moved amounts to all four accumulators. Only the configured unit fills its
        /// output. Returns true when anything moved.
        /// </summary>
        internal bool CalculateAllocationOutputs(double volume, double weight, out double volumeOut, out double weightOut)
        {
            volumeOut = 0d;
            weightOut = 0d;
            if (allocations.Count > 0)
            {
                double totalInflow = 0d;
                double totalOutflow = 0d;
                double inflowDelta = 0d;
                double outflowDelta = 0d;
                double budget = 0d;
                switch (flowRateUnit)
                {
                    case VolumeFlowRateUnit:
                        budget = volume / outputYieldFactor;
                        break;
                    case WeightFlowRateUnit:
                        budget = weight / outputYieldFactor;
                        break;
                }
                Distribute(allocations, budget, GetUpstreamRate, (allocation, rate) =>
                {
                    double movedVolume = 0d;
                    double movedWeight = 0d;
                    TravelingEntity destination = FirstDestination();
                    double density = destination != null ? destination.GetDensity() : 1d;
                    switch (flowRateUnit)
                    {
                        case VolumeFlowRateUnit:
                            allocation.Request.GetEntity().TransferVolume(rate, out movedVolume);
                            totalInflow += movedVolume;
                            movedWeight = movedVolume * density;
                            break;
                        case WeightFlowRateUnit:
                            allocation.Request.GetEntity().TransferWeight(rate, out movedWeight);
                            totalOutflow += movedWeight;
                            movedVolume = movedWeight / density;
                            break;
                    }
                    inflowDelta += movedVolume;
                    outflowDelta += movedWeight;
                });
                volumeOut = totalInflow * outputYieldFactor;
                weightOut = totalOutflow * outputYieldFactor;
                if (inflowDelta > 0d || outflowDelta > 0d)
                {
                    AccumulatedValue inflowTotal = InflowTotal;
                    inflowTotal.SetTotal(inflowTotal.GetTotal() + inflowDelta);
                    AccumulatedValue inflowVolume = InflowVolume;
                    inflowVolume.SetTotal(inflowVolume.GetTotal() + outflowDelta);
                    AccumulatedValue outflowTotal = OutflowTotal;
                    outflowTotal.SetTotal(outflowTotal.GetTotal() + inflowDelta * outputYieldFactor);
                    AccumulatedValue outflowVolume = OutflowVolume;
                    outflowVolume.SetTotal(outflowVolume.GetTotal() + outflowDelta * outputYieldFactor);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Totals since the last statistics reset.
        /// </summary>
        public double InflowDelta
        {
            get { return InflowTotal.GetTotal() - inflowBaseline; }
        }

        public double OutflowDelta
        {
            get { return OutflowTotal.GetTotal() - outflowBaseline; }
        }

        public double InflowVolumeDelta
        {
            get { return InflowVolume.GetTotal() - inflowVolumeBaseline; }
        }

        public double OutflowVolumeDelta
        {
            get { return OutflowVolume.GetTotal() - outflowVolumeBaseline; }
        }

        /// <summary>
        /// Outflow counts as significant when positive; inflow when it differs from outflow.
        /// </summary>
        public override void GetReportedStatistics(IStatisticsArchive archive)
        {
            if (IsReportable())
            {
                archive.ReportStatistic(QueueStatisticNames.TotalVolumeOut, StatisticGroup.FlowRegulator, StatisticSubject.Flow, this, OutflowDelta, (string)null, OutflowDelta > 0d ? FlagSignificant : FlagNone, VolumeUnitType);
                archive.ReportStatistic(QueueStatisticNames.TotalWeightOut, StatisticGroup.FlowRegulator, StatisticSubject.Flow, this, OutflowVolumeDelta, (string)null, OutflowVolumeDelta > 0d ? FlagSignificant : FlagNone, WeightUnitType);
                archive.ReportStatistic(QueueStatisticNames.TotalVolumeIn, StatisticGroup.FlowRegulator, StatisticSubject.Flow, this, InflowDelta, (string)null, InflowDelta == OutflowDelta ? FlagNone : FlagSignificant, VolumeUnitType);
                archive.ReportStatistic(QueueStatisticNames.TotalWeightIn, StatisticGroup.FlowRegulator, StatisticSubject.Flow, this, InflowVolumeDelta, (string)null, InflowVolumeDelta == OutflowVolumeDelta ? FlagNone : FlagSignificant, WeightUnitType);
                base.GetReportedStatistics(archive);
            }
        }

        /// <summary>
        /// State setup reads the element's properties: queue ranking with the removal callback,
        /// units, merge rules, then state values. Statistics reset records baselines instead of
        /// zeroing totals.
        /// </summary>
        public override void Initialize(bool initializeState, bool resetStatistics)
        {
            base.Initialize(initializeState, resetStatistics);
            if (initializeState)
            {
                InputQueue.SetRanking((QueueRanking)regulatorElement.FlowRateRankingProperty().GetEnumValue(this, ParentObjectRunSpace2), regulatorElement.FlowRequestQueueProperty(), new Action<IRunSpaceContext, QueueItem<FlowTransfer2>>(RemoveQueuedRequest));
                flowRateUnit = (FlowRateUnitType)regulatorElement.UnitTypeProperty().GetEnumValue(this, ParentObjectRunSpace2);
                inputFlowStrategy = (RegulatorInputFlowStrategy)regulatorElement.FlowMergeRuleProperty().GetEnumValue(this, ParentObjectRunSpace2);
                mergeMatchingRule = (RegulatorMergeMatchingRule)regulatorElement.FlowMergeAllocationProperty().GetEnumValue(this, ParentObjectRunSpace2);
                mergeAllocationRule = (RegulatorMergeAllocationRule)regulatorElement.FlowMergeProportionProperty().GetEnumValue(this, ParentObjectRunSpace2);
                MaxFlowRate.SetValue((double)regulatorElement.MaxFlowRateProperty().Evaluate(this, ParentObjectRunSpace2));
                OutputYieldFactor.SetValue((double)regulatorElement.OutputYieldFactorProperty().Evaluate(this, ParentObjectRunSpace2));
                YieldExpression.ExpressionValue = (ExpressionValue)(ElementRunSpace)ElementResolver.ResolveSpecificElement<TravelingEntity>(this, (PropertyInstance)regulatorElement.DesiredOutputEntityProperty(), true, false);
                IsEnabled.Value = (double)regulatorElement.EnabledProperty().Evaluate(this, ParentObjectRunSpace2) > 0d;
            }
            if (resetStatistics)
            {
                inflowBaseline = InflowTotal.GetTotal();
                outflowBaseline = OutflowTotal.GetTotal();
                inflowVolumeBaseline = InflowVolume.GetTotal();
                outflowVolumeBaseline = OutflowVolume.GetTotal();
            }
        }

        /// <summary>
        /// Flows are released only for the two listed result kinds. The merge check item goes back
        /// to its pool; the other items are cancelled and kept. All caches, flags, lists and
        /// counters are reset before the base clear.
        /// </summary>
        public override void Clear(ResultKind kind)
        {
            if (kind == ResultKind.Member1 || kind == ResultKind.Member2)
            {
                ReleaseAllFlows();
            }
            if (mergeCheckItem != null)
            {
                GetTimeSource().Cancel(mergeCheckItem);
                GetRunSpaceContext().GetModelRecord().Release(mergeCheckItem);
                mergeCheckItem = null;
            }
            upstreamCacheTime = -1d;
            upstreamVolume = 0d;
            upstreamWeight = 0d;
            desiredOutputEntity = null;
            usesLinkWeights = null;
            isCheckingMerge = false;
            allocationRequested = false;
            isAllocating = false;
            wasEnabled = false;
            stopCheckScheduled = false;
            isReleasingFlows = false;
            isStopping = false;
            if (starvationItem != null)
            {
                GetTimeSource().Cancel(starvationItem);
            }
            if (branchRefreshItem != null)
            {
                GetTimeSource().Cancel(branchRefreshItem);
            }
            if (outflowUpdateItem != null)
            {
                GetTimeSource().Cancel(outflowUpdateItem);
            }
            if (finishTransferItem != null)
            {
                GetTimeSource().Cancel(finishTransferItem);
            }
            currentFlowRate = null;
            mergeConstraint = null;
            availableFlow = null;
            currentRequest = null;
            maxFlowRate = 0d;
            suspensionCount = 0;
            pendingOutputEntity = null;
            outputYieldFactor = 0d;
            branches.Clear();
            allocations.Clear();
            flowSources.Clear();
            pendingRequests.Clear();
            batchHeadItem = null;
            hasPendingBatch = false;
            base.Clear(kind);
        }

        /// <summary>
        /// Runs under the starvation lock inside an optional profiling scope.
        /// </summary>
        private void OnStarvationUpdate(ScheduledItem item)
        {
            PerformanceMonitor.ProfilerScope? scope = GetRunSpaceContext().GetProfileTimer()?.BeginScope(HierarchicalName + " (AllocatedOutboundStarvationsAndUpdateCurrentFlowRateItem Event)", Definition);
            try
            {
                using (starvationLock.Enter())
                {
                    Reevaluate(ReevaluationFlags.RecomputeBranches);
                    DistributeOutflow();
                }
            }
            finally
            {
                if (scope.HasValue)
                {
                    scope.GetValueOrDefault().Dispose();
                }
            }
        }

        private void OnBranchRefresh(ScheduledItem item)
        {
            RestoreBranches();
        }

        /// <summary>
        /// Constraint selector for Distribute: the entity's upstream rate in the configured unit, 0
        /// for other units.
        /// </summary>
        private double GetUpstreamRate(PendingAllocation allocation)
        {
            switch (flowRateUnit)
            {
                case VolumeFlowRateUnit:
                    return allocation.Request.GetEntity().GetInflowVolumeRate();
                case WeightFlowRateUnit:
                    return allocation.Request.GetEntity().GetInflowWeightRate();
                default:
                    return 0d;
            }
        }

        /// <summary>
        /// Immutable vote entry; SelectOutputEntity replaces it with a summed weight while keeping
        /// the first candidate and position.
        /// </summary>
        private struct MergeCandidate
        {
            public readonly double Weight;
            public readonly TravelingEntity Candidate;
            public readonly int Order;

            public MergeCandidate(double weight, TravelingEntity candidate, int order)
            {
                Weight = weight;
                Candidate = candidate;
                Order = order;
            }
        }

        /// <summary>
        /// Pairs a request with its donor; removal matches on the donor reference.
        /// </summary>
        private struct PendingAllocation
        {
            public readonly FlowTransfer2 Request;
            public readonly DonorLink Allocation;

            public PendingAllocation(FlowTransfer2 request, DonorLink allocation)
            {
                Request = request;
                Allocation = allocation;
            }
        }

        /// <summary>
        /// One output path: an optional link and weight, the output entity, its receiver link, a
        /// blocked flag and a destroy hold.
        /// </summary>
        private class OutputBranch
        {
            private static readonly Action<object, Agent2> DestinationDestroyedCallback = OnDestinationDestroyed;

            public readonly RegulatorBlock Owner;
            private readonly LinkRuntime link;
            private readonly double linkWeight;
            private TravelingEntity destination;
            private bool isBlocked;
            private ReceiverLink flowLink;
            private readonly BreakpointHandler speedAlignHandler;
            private bool destinationHold;
            private readonly BreakpointHandler destroyCheckHandler;

            /// <summary>
            /// No link, weight NaN.
            /// </summary>
            public OutputBranch(RegulatorBlock owner) : this(null, double.NaN, owner)
            {
            }

            public OutputBranch(LinkRuntime link, double linkWeight, RegulatorBlock owner)
            {
                Owner = owner;
                this.link = link;
                this.linkWeight = linkWeight;
                speedAlignHandler = new BreakpointHandler(OnAlignSpeed);
                destroyCheckHandler = new BreakpointHandler(OnDestroyCheck);
            }

            public LinkRuntime GetLink()
            {
                return link;
            }

            public double GetLinkWeight()
            {
                return linkWeight;
            }

            public TravelingEntity GetDestination()
            {
                return destination;
            }

            /// <summary>
            /// Moves the destroy callback to the new entity and describes it to the receiver if one
            /// exists. A link in transfer schedules an immediate speed alignment; any other link
            /// holds the output for a destroy check.
            /// </summary>
            public void SetDestination(TravelingEntity entity)
            {
                if (destination != null)
                {
                    ((Agent2)destination).UnregisterCallback(this);
                }
                destination = entity;
                if (destination != null)
                {
                    if (GetFlowLink() != null)
                    {
                        GetFlowLink().DescribeEntity(destination);
                    }
                    if (link != null)
                    {
                        if (link.IsInTransfer())
                        {
                            destination.GetTimeSource().ScheduleCallback(destination, speedAlignHandler, CalendarCore.EventPriority.Immediate);
                        }
                        else
                        {
                            SetDestinationHold(true);
                        }
                    }
                    destination.RegisterCallback(this, DestinationDestroyedCallback);
                }
            }

            private static void OnDestinationDestroyed(object owner, Agent2 agent)
            {
                (owner as OutputBranch).SetDestination(null);
            }

            public bool IsBlocked()
            {
                return isBlocked;
            }

            public void SetBlocked(bool blocked)
            {
                isBlocked = blocked;
            }

            public ReceiverLink GetFlowLink()
            {
                return flowLink;
            }

            public void SetFlowLink(ReceiverLink receiver)
            {
                flowLink = receiver;
            }

            /// <summary>
            /// Acts only when the scheduled entity is still this branch's live output, so a stale
            /// callback does nothing.
            /// </summary>
            private void OnAlignSpeed(ScheduledItem item)
            {
                TravelingEntity entity = item.State() as TravelingEntity;
                if (entity != null && (object)destination == (object)entity && destination.IsRegulatorOutput() && !destination.IsDestroyPending())
                {
                    destination.SetSpeed(destination.GetDesiredSpeed());
                }
            }

            /// <summary>
            /// Schedules the deferred check only on a change to held; the destination must be set
            /// then.
            /// </summary>
            internal void SetDestinationHold(bool hold)
            {
                if (hold && !destinationHold)
                {
                    destination.GetTimeSource().ScheduleCallback(destination, destroyCheckHandler, CalendarCore.EventPriority.Deferred);
                }
                destinationHold = hold;
            }

            /// <summary>
            /// While held, an output with zero quantity and zero pending volume is destroyed when
            /// it is a regulator output, or when it sits reportable on this branch's link not in
            /// transfer. The hold always clears.
            /// </summary>
            private void OnDestroyCheck(ScheduledItem item)
            {
                PerformanceMonitor.ProfilerScope? scope = Owner.GetRunSpaceContext().GetProfileTimer()?.BeginScope(Owner.HierarchicalName + " (DoDestroyEntityCheck Event)", Owner.Definition);
                try
                {
                    if (destinationHold)
                    {
                        TravelingEntity entity = item.State() as TravelingEntity;
                        if (destination != null && (object)destination == (object)entity && destination.GetRunSpaceOwner().GetQuantity() == 0d && destination.GetPendingVolume() == 0d)
                        {
                            if (destination.IsRegulatorOutput() || link != null && !link.IsInTransfer() && (object)destination.CurrentLink() == (object)link && ((Agent2)destination).IsReportable().GetValue() != 0d)
                            {
                                ((Agent2)destination).GetHierarchicalDisplayName().Destroy((Agent2)destination, null, true);
                            }
                        }
                        destinationHold = false;
                    }
                }
                finally
                {
                    if (scope.HasValue)
                    {
                        scope.GetValueOrDefault().Dispose();
                    }
                }
            }

            /// <summary>
            /// Drops the destination, with its callback, and the receiver link.
            /// </summary>
            public void Reset()
            {
                SetDestination(null);
                SetFlowLink(null);
            }
        }

        /// <summary>
        /// Bit 1 reallocates inflow and bit 2 redistributes outflow; RecomputeAll sets both.
        /// </summary>
        [Flags]
        private enum ReevaluationFlags
        {
            RecomputeBranches = 1,
            RecomputeFlows = 2,
            RecomputeAll = 3,
        }
    }
}
