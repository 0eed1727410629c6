/*
 * Moves flowing entities through a regulating element. Transfer requests queue in InputQueue and
 * the head becomes currentRequest; under MergeFlows, compatible waiting requests join it, and each
 * gets an OutputFlowConnector that registers back into inflows. TryStartOutflow creates an output
 * entity per LinkAllocation and hands it to a link, node or station, whose InputFlowConnector
 * reports back through AddOutboundItem and HandleOutboundStarted. UpdateRates recomputes the
 * capped inflow total and outflow capacity, then AllocateInflow and AllocateOutflow set
 * per-connector limits by the merge and split rules. Input-change callbacks and lazily created
 * event tokens trigger these recalculations and the deferred steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents;
using App.EnumCache;
using App.Utilities;
using ExpressionBindings;
using Extensibility;
using Grids;
using LibraryServices;
using Licensing;
using o;
using Outflow;
using PooledBuffers;
using Pooling;
using Publishing;
using Q;
using ReplicationResolution;
using ResourceSeizing;
using Rules;
using Statistics;
using u;
using U;
using Token = App.Tokens.TokenRunSpace;
using AssociatedObject = App.Facility.ObjectRunSpace;
using AgentMember = App.Containers.TravelingEntity;
using AgentPopulationObserver = AgentModel.Agent2;
using ElementRunSpaceBase = App.Elements.ElementRunSpace;
using AllocationHost = AddInRegistry.SimulationRun;
using IEventToken = AgentStatistics.ScheduledItem;

namespace App.Processing
{
	public class Regulator : ElementRunSpaceBase
	{
		/// <summary>
		/// Typed view of csT, cast once in the constructor; Initialize reads the ranking, unit and
		/// mode settings from it, and EvaluateMergeProportion reads the merge proportion
		/// expression. It is null if csT is not a RegulatorInstance.
		/// </summary>
		private RegulatorInstance regulatorInstance;
		/// <summary>
		/// True while StopCurrentFlows or the release loop in OnStopFlowCheck runs;
		/// RemoveOutboundItem checks it so it does not restart outflow in the middle of that
		/// teardown.
		/// </summary>
		private bool isStoppingFlows;
		/// <summary>
		/// Created lazily by StarvationAllocationEvent with OnAllocateStarvations as its handler;
		/// Clear passes it to r().F if it exists.
		/// </summary>
		private IEventToken starvationAllocationEvent;
		private IEventToken refreshLinksEvent;
		/// <summary>
		/// Set only inside TryReselect, so that SelectMergeEntity returns it ahead of
		/// desiredOutputEntity while the outbound items are released and rebuilt; it is cleared
		/// again before TryReselect returns.
		/// </summary>
		private AgentMember forcedOutputEntity;
		/// <summary>
		/// Raised during TryReselect so that RegisterFlow and OnFlowEnded, reached while flows are
		/// rebuilt, do not call ScheduleReselect again.
		/// </summary>
		private bool isReselecting;
		private IEventToken reselectEvent;
		/// <summary>
		/// A single delegate instance, so the object registered on a queued entity in
		/// OnQueueItemInserted is the same one passed back for removal in OnQueueItemRemoved.
		/// </summary>
		private readonly Action<AgentMember> entityChangedCallback;
		/// <summary>
		/// The request whose flow leads the regulator; set only through SetCurrentRequest (Clear
		/// excepted), which moves the destroyed-entity subscription along with it.
		/// </summary>
		private TransferRequest currentRequest;
		/// <summary>
		/// Queue head captured when the first request of a new batch arrives, before that request
		/// is inserted; TryFinishPendingTransfers compares it with the head found later to tell
		/// whether ranking put a new request in front.
		/// </summary>
		private NO<TransferRequest> pendingHead;
		private bool hasPendingHead;
		/// <summary>
		/// Created lazily by FinishTransferEvent; EnqueueTransfer passes it to r().D when its D()
		/// is false, and it is passed to r().F when the batch is finished early or emptied.
		/// </summary>
		private IEventToken finishTransferEvent;
		private Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy inputFlowStrategy;
		private Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule mergeMatchingRule;
		private Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule mergeAllocationRule;
		/// <summary>
		/// Re-entrancy guard for AllocateInflow: a nested call only raises
		/// inflowAllocationRequested, and the outer loop then runs another pass.
		/// </summary>
		private bool isAllocatingInflow;
		private bool inflowAllocationRequested;
		/// <summary>
		/// Cached answer of UsesLinkWeights; UpdateMergeProportions and Clear reset it to null so
		/// the next call recomputes it.
		/// </summary>
		private bool? usesLinkWeights;
		private IEventToken outboundUpdateEvent;
		private Dorvetec.DorvetecEnums.FlowRateUnitType flowRateUnit;
		/// <summary>
		/// Extra cap on the inflow total. Null reads as positive infinity through MergeConstraint;
		/// AllocateInflow resets it to infinity under MergeFlows, and
		/// AllocateInflowByMergeProportion may lower it.
		/// </summary>
		private double? mergeConstraint;
		/// <summary>
		/// Last inflow total and outflow capacity stored by UpdateRates; null until the first
		/// change, and CurrentFlowRate and CurrentMergeRate then report 0.
		/// </summary>
		private double? currentFlowRate;
		private double? currentMergeRate;
		/// <summary>
		/// True while a stop-flow token handed over by SetStopFlowCheck is still to run; clearing
		/// it makes OnStopFlowCheck do nothing.
		/// </summary>
		private bool stopFlowCheckPending;
		/// <summary>
		/// Raised by OnStopFlowCheck while it releases transfers; it makes ClearLinkAllocations
		/// return early and keeps UnregisterFlow from releasing outbound items.
		/// </summary>
		private bool isReleasingLinks;
		private readonly RowChangedHandler stopFlowHandler;
		/// <summary>
		/// Copy of the output yield input. Outflow limits and passed statistics are multiplied by
		/// it, and capacity and routed supply are divided by it.
		/// </summary>
		private double outputYieldFactor;
		/// <summary>
		/// Entity given by CapacityExpression through OnDesiredEntityChanged; when set,
		/// SelectMergeEntity returns it without voting.
		/// </summary>
		private AgentMember desiredOutputEntity;
		/// <summary>
		/// Effective maximum rate, held at 0 while EnabledInput().N() is false or a flow suspension
		/// is active; it caps both ComputeInflowTotal and ComputeOutflowCapacity.
		/// </summary>
		private double maxFlowRate;
		private bool wasEnabled;
		/// <summary>
		/// Nesting depth of BeginFlowSuspension calls; flow resumes when EndFlowSuspension brings
		/// it back to 0.
		/// </summary>
		private int flowSuspensionCount;
		/// <summary>
		/// Sums of the inflow entities' CP() and Cp() values, cached by RefreshInflowTotals for one
		/// r().d() value.
		/// </summary>
		private double inflowVolumeTotal;
		private double inflowWeightTotal;
		/// <summary>
		/// Statistic values saved when Initialize resets statistics; the *Delta methods report
		/// growth since then.
		/// </summary>
		private double unitsPassedBaseline;
		private double volumePassedBaseline;
		private double unitsStartedBaseline;
		private double volumeStartedBaseline;
		/// <summary>
		/// Held through b() for the whole of OnAllocateStarvations; ScheduleStarvationAllocation
		/// reads A() to choose how to pass on its token.
		/// </summary>
		private readonly CallbackGate allocationGate = new CallbackGate(null);
		/// <summary>
		/// Requests enqueued since the last TryFinishPendingTransfers; removals from the queue also
		/// remove them here.
		/// </summary>
		private List<TransferRequest> newRequests = new List<TransferRequest>();
		/// <summary>
		/// Held through b() while TryStartOutflow hands units to their destinations; IsTransferring
		/// reports it, so HandleOutboundStarted skips starvation scheduling during that hand-off.
		/// </summary>
		private CallbackGate transferGate = new CallbackGate(null);
		/// <summary>
		/// One entry per connected inflow, added by RegisterFlow and removed by UnregisterFlow; its
		/// order is the index order used by the proportional inflow allocators.
		/// </summary>
		private readonly List<PendingTransfer> inflows = new List<PendingTransfer>();
		/// <summary>
		/// Outgoing destinations of the current request, built in StartNextRequest, one per link or
		/// destination, each holding the output unit and its InputFlowConnector.
		/// </summary>
		private readonly List<LinkAllocation> linkAllocations = new List<LinkAllocation>();
		/// <summary>
		/// Outgoing connectors added by AddOutboundItem and removed by RemoveOutboundItem; its
		/// count gates outflow allocation and ApportionToUnit.
		/// </summary>
		private List<InputFlowConnector> outboundItems = new List<InputFlowConnector>();
		/// <summary>
		/// Time stamp of the cached inflow totals, compared with r().d(); Clear sets it back to -1
		/// along with the totals.
		/// </summary>
		private double inflowTotalsTime = -1.0;
		/// <summary>
		/// Static so that one delegate serves every regulator; SetCurrentRequest registers it with
		/// this instance as the owner object, and the handler casts that object back.
		/// </summary>
		private static readonly Action<object, AgentPopulationObserver> requestEntityDestroyedHandler = new Action<object, AgentPopulationObserver>(OnRequestEntityDestroyed);

		/// <summary>
		/// Wires the four input callbacks and the queue insert and remove events once; the inputs
		/// get their values later in Initialize, which then fires these callbacks.
		/// </summary>
		public Regulator(AssociatedObject parent, AllocationHost host, RegulatorInstance instance) : base(parent, host, instance)
		{
			this.regulatorInstance = this.csT as RegulatorInstance;
			this.stopFlowHandler = new RowChangedHandler(this.OnStopFlowCheck);
			this.entityChangedCallback = new Action<AgentMember>(this.OnEntityChanged);
			this.MaxFlowRateInput().A(new ValueCallback(this.OnMaxFlowRateChanged), default(EvaluationContext.b?));
			this.OutputYieldInput().A(new ValueCallback(this.OnOutputYieldChanged), default(EvaluationContext.b?));
			this.CapacityExpression().A(new ValueCallback(this.OnDesiredEntityChanged), default(EvaluationContext.b?));
			this.EnabledInput().A(new ValueCallback(this.OnEnabledChanged), default(EvaluationContext.b?));
			this.InputQueue().QueueItemInserted += this.OnQueueItemInserted;
			this.InputQueue().QueueItemRemoved += this.OnQueueItemRemoved;
		}

		/// <summary>
		/// Each accessor reads a fixed slot of csS and casts it, so a slot holding another type
		/// throws InvalidCastException.
		/// </summary>
		public tY<TransferRequest> InputQueue()
		{
			return (tY<TransferRequest>)this.csS[0];
		}

		public JS MaxFlowRateInput()
		{
			return (JS)this.csS[1];
		}

		public JS OutputYieldInput()
		{
			return (JS)this.csS[2];
		}

		public Jv EnabledInput()
		{
			return (Jv)this.csS[3];
		}

		public Hs UnitsPassedStatistic()
		{
			return (Hs)this.csS[4];
		}

		public Hs VolumePassedStatistic()
		{
			return (Hs)this.csS[5];
		}

		public Hs UnitsStartedStatistic()
		{
			return (Hs)this.csS[6];
		}

		public Hs VolumeStartedStatistic()
		{
			return (Hs)this.csS[7];
		}

		public Hi CapacityExpression()
		{
			return (Hi)this.csS[8];
		}

		/// <summary>
		/// Traces if enabled, then builds a connector linking the request's entity to this
		/// regulator; callers store the result on the request.
		/// </summary>
		private OutputFlowConnector CreateOutputConnector(TransferRequest request)
		{
			if (base.aS().TraceFlag)
			{
				string message = string.Format(StringResources.asE(), this.HierarchicalName, request.GetAgentMember().HierarchicalName);
				base.aS().traceMethod(request.GetTokenRunSpace(), ReportKind.Item0, message);
			}
			return new OutputFlowConnector(request.GetAgentMember(), this, request);
		}

		/// <summary>
		/// Works on a copy, so outboundItems can change during ProcessPendingUpdate without
		/// breaking the loop.
		/// </summary>
		private void ProcessOutboundUpdates()
		{
			foreach (InputFlowConnector item in this.outboundItems.ToArray())
			{
				item.ProcessPendingUpdate();
			}
		}

		/// <summary>
		/// Also iterates a copy, since disconnecting may reach UnregisterFlow, which removes
		/// entries from inflows.
		/// </summary>
		private void DisconnectInflows()
		{
			PendingTransfer[] flows = this.inflows.ToArray();
			for (int index = 0; index < flows.Length; index++)
			{
				flows[index].Flow.Disconnect(false);
			}
		}

		/// <summary>
		/// Tears down the active inflows and returns every queued request to the unconnected state.
		/// The next StartNextRequest then sees a null connector on the head and rebuilds its link
		/// allocations from scratch.
		/// </summary>
		private void StopCurrentFlows()
		{
			this.isStoppingFlows = true;
			this.ProcessOutboundUpdates();
			this.DisconnectInflows();
			// Covers connected and waiting requests alike. Connectors are only cleared here; the
			// inflow connectors themselves were disconnected above.
			using (Fp<TransferRequest>.eul items = this.InputQueue().aM().e())
			{
				while (items.MoveNext())
				{
					NO<TransferRequest> item = items.Current;
					item.E().GetAgentMember().A(Dorvetec.EntityLocationTransitionState.WaitingToFlowThroughRegulator);
					item.E().SetOutputConnector(null);
				}
			}
			this.isStoppingFlows = false;
		}

		/// <summary>
		/// Does nothing for an unconnected request. The entity's state is reset only if it is not
		/// on the free list, so a released entity is not marked as waiting again.
		/// </summary>
		private void DisconnectRequest(TransferRequest request)
		{
			if (request.GetOutputConnector() != null)
			{
				request.GetOutputConnector().Disconnect(false);
				if (!request.GetAgentMember().IsAgentPopulationMemberOnFreeList)
				{
					request.GetAgentMember().A(Dorvetec.EntityLocationTransitionState.WaitingToFlowThroughRegulator);
				}
				request.SetOutputConnector(null);
			}
		}

		/// <summary>
		/// Returns the output entity for one link allocation. A matching entity already offered by
		/// a station target is reused; otherwise a new one is created from template at the source
		/// entity's facility and location and given the source's attributes.
		/// </summary>
		private AgentMember CreateOutputEntity(TransferRequest request, AgentMember template, double? initialVolume, bool useDensity)
		{
			AgentMember existing = this.FindExistingOutputEntity(request, template);
			if (existing != null)
			{
				return existing;
			}
			AgentMember source = request.GetAgentMember();
			// The new object is created through the template's @as() factory, so its type follows
			// the template, not the source entity.
			AgentMember created = ((AgentPopulationObserver)template).@as().A((Token)null, source.CurrentFacilityRunSpace, source.Location, source.csu, Dorvetec.ObjectCreationReason.RegulatorElement) as AgentMember;
			created.k(true);
			created.j(true);
			created.CopyFrom(source);
			// When the source has bj() set, its at().M() is zero and Bh() is positive, Bh() is
			// carried into the new entity through at().A.
			if (source.bj() != null && ((AssociatedObject)source).at().M() == 0.0 && ((AssociatedObject)source).Bh() > 0.0)
			{
				((AssociatedObject)created).at().A(((AssociatedObject)source).Bh());
			}
			created.dyI = source.dyI;
			created.dyH = source.dyH;
			created.F(source.BY());
			// A non-positive starting volume becomes 1, so a link whose BI() is 0 still yields an
			// entity with volume; for example, 0 and -3 both give 1.0.
			if (initialVolume.HasValue)
			{
				double volume = initialVolume.Value;
				if (volume <= 0.0)
				{
					volume = 1.0;
				}
				((AssociatedObject)created).at().A(0.0, volume, 1.0);
			}
			// With useDensity, the entity takes its density from its own type's bP() instead of
			// keeping the copied value.
			if (useDensity)
			{
				((AssociatedObject)created).at().A((created.csT as uM).bP());
			}
			// Rates start at zero, so the new entity begins empty until outflow limits are set.
			created.aV().a(0.0, 0.0);
			((AgentPopulationObserver)created).ar().D(0.0);
			return created;
		}

		/// <summary>
		/// Applies only to Station transfers, whose tB target returns a pair of candidates for the
		/// token and entity; the first candidate matching the template's type wins. Other transfer
		/// types get null.
		/// </summary>
		private AgentMember FindExistingOutputEntity(TransferRequest request, AgentMember template)
		{
			if (request.GetTransferType() == Dorvetec.DorvetecEnums.TransferToType.Station)
			{
				tB station = request.GetTransferData() as tB;
				if (station != null)
				{
					Tuple<AgentMember, AgentMember> candidates = station.aa().a(request.GetTokenRunSpace(), (AssociatedObject)request.GetAgentMember());
					if (this.IsSameEntityType(candidates.Item1, template))
					{
						return candidates.Item1;
					}
					if (this.IsSameEntityType(candidates.Item2, template))
					{
						return candidates.Item2;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same csT, and same dyH unless the template's dyH is null, in which case any dyH matches.
		/// A null candidate never matches.
		/// </summary>
		private bool IsSameEntityType(AgentMember candidate, AgentMember template)
		{
			return candidate != null && candidate.csT == template.csT && (template.dyH == null || candidate.dyH == template.dyH);
		}

		/// <summary>
		/// Created once and reused; the handler OnAllocateStarvations stays attached for the life
		/// of the regulator.
		/// </summary>
		private IEventToken StarvationAllocationEvent()
		{
			if (this.starvationAllocationEvent == null)
			{
				this.starvationAllocationEvent = this.r().a().A();
				this.starvationAllocationEvent.A(false);
				this.starvationAllocationEvent.A(new RowChangedHandler(this.OnAllocateStarvations));
			}
			return this.starvationAllocationEvent;
		}

		/// <summary>
		/// No-op while the token's D() is true, so repeated calls in one step collapse into one.
		/// The token is stamped with r().d(), then passed to r().A with a priority while
		/// allocationGate is held, otherwise to r().D.
		/// </summary>
		private void ScheduleStarvationAllocation()
		{
			if (!this.StarvationAllocationEvent().D())
			{
				this.StarvationAllocationEvent().A(this.r().d());
				if (this.allocationGate.A())
				{
					this.r().A(this.StarvationAllocationEvent(), gq.fbi.CJg);
					return;
				}
				this.r().D(this.StarvationAllocationEvent());
			}
		}

		private IEventToken RefreshLinksEvent()
		{
			if (this.refreshLinksEvent == null)
			{
				this.refreshLinksEvent = this.r().a().A();
				this.refreshLinksEvent.A(false);
				this.refreshLinksEvent.A(new RowChangedHandler(this.OnRefreshLinks));
			}
			return this.refreshLinksEvent;
		}

		/// <summary>
		/// Skipped while the token's D() is true or its B() already equals r().d(), so link refresh
		/// is queued at most once per time value.
		/// </summary>
		private void ScheduleLinkRefresh()
		{
			if (!this.RefreshLinksEvent().D() && this.r().d() != this.RefreshLinksEvent().B())
			{
				this.RefreshLinksEvent().A(this.r().d());
				this.r().D(this.RefreshLinksEvent());
			}
		}

		private bool NeedsReselection()
		{
			return this.FindReselection().Item1;
		}

		/// <summary>
		/// Reports whether the entity type chosen by SelectMergeEntity, using current rates,
		/// differs from the csT of the first allocated output unit. With no current request, no
		/// allocations, no selection or no unit, the answer is false.
		/// </summary>
		private Tuple<bool, AgentMember> FindReselection()
		{
			if (this.currentRequest != null && this.linkAllocations.Count > 0)
			{
				AgentMember selected = this.SelectMergeEntity(this.currentRequest, false);
				if (selected == null)
				{
					return Tuple.Create(false, (AgentMember)null);
				}
				LinkAllocation allocated = this.linkAllocations.FirstOrDefault(allocation => allocation.GetUnit() != null);
				if (allocated != null && selected.csT != allocated.GetUnit().csT)
				{
					return Tuple.Create(true, selected);
				}
			}
			return Tuple.Create(false, (AgentMember)null);
		}

		/// <summary>
		/// Refuses while disabled or suspended. Otherwise it forces the newly chosen entity,
		/// flushes outbound updates and releases every outbound item, so the outflow rebuilt from
		/// that release creates units of the chosen type; the flag and forced entity are cleared
		/// before returning.
		/// </summary>
		private bool TryReselect()
		{
			if (!this.EnabledInput().N() || this.flowSuspensionCount > 0)
			{
				return false;
			}
			this.isReselecting = true;
			Tuple<bool, AgentMember> reselection = this.FindReselection();
			if (reselection.Item1)
			{
				this.forcedOutputEntity = reselection.Item2;
				this.ProcessOutboundUpdates();
				this.ReleaseOutboundItems();
				this.isReselecting = false;
				this.forcedOutputEntity = null;
				return true;
			}
			this.isReselecting = false;
			return false;
		}

		/// <summary>
		/// Unlike the other tokens, this one comes from aS().Z() and is stamped with r().d() only
		/// when it is first created.
		/// </summary>
		private IEventToken ReselectEvent()
		{
			if (this.reselectEvent == null)
			{
				this.reselectEvent = base.aS().Z().A();
				this.reselectEvent.A(false);
				this.reselectEvent.A(new RowChangedHandler(this.OnReselect));
				this.reselectEvent.A(this.r().d());
			}
			return this.reselectEvent;
		}

		private void OnReselect(IEventToken token)
		{
			this.TryReselect();
		}

		/// <summary>
		/// Passes the token to r().D only while its D() is false, so at most one reselection waits
		/// at a time.
		/// </summary>
		private void ScheduleReselect()
		{
			if (!this.ReselectEvent().D())
			{
				this.r().D(this.ReselectEvent());
			}
		}

		/// <summary>
		/// A request may join the current flow only under MergeFlows. It must have the same
		/// transfer type and the same dyH as the current request; for types other than OutboundLink
		/// it also needs the very same transfer data object, and under SameEntityType the same csT.
		/// </summary>
		private bool CanMerge(TransferRequest request)
		{
			if (this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows)
			{
				if (this.currentRequest == null)
				{
					return false;
				}
				if (this.currentRequest.GetTransferType() != request.GetTransferType())
				{
					return false;
				}
				if (this.currentRequest.GetTransferType() != Dorvetec.DorvetecEnums.TransferToType.OutboundLink && this.currentRequest.GetTransferData() != request.GetTransferData())
				{
					return false;
				}
				if (this.currentRequest.GetAgentMember().dyH != request.GetAgentMember().dyH)
				{
					return false;
				}
				// Under AnyEntityType, requests with different csT merge as long as the earlier
				// checks pass; SelectMergeEntity then decides which type the output takes.
				if (this.mergeMatchingRule == Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule.SameEntityType && this.currentRequest.GetAgentMember().csT != request.GetAgentMember().csT)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Merging needs the current request to be connected; a fresh connector is then created for
		/// the joining request.
		/// </summary>
		private bool TryMerge(TransferRequest request)
		{
			if (this.CanMerge(request) && this.currentRequest.GetOutputConnector() != null)
			{
				this.ConnectRequest(request);
				return true;
			}
			return false;
		}

		private void ConnectRequest(TransferRequest request)
		{
			request.SetOutputConnector(this.CreateOutputConnector(request));
		}

		/// <summary>
		/// Tries every queued request after the head. Any success is reported so the caller can
		/// reallocate inflow.
		/// </summary>
		private bool MergeWaitingRequests()
		{
			bool merged = false;
			if (this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows)
			{
				foreach (TransferRequest request in this.WaitingRequests())
				{
					if (this.TryMerge(request))
					{
						merged = true;
					}
				}
			}
			return merged;
		}

		/// <summary>
		/// Skip(1) leaves out the queue head, treated as the current request; the sequence is lazy
		/// and reads the queue when enumerated.
		/// </summary>
		private IEnumerable<TransferRequest> WaitingRequests()
		{
			return this.InputQueue().aM().Skip(1).Select(item => item.E());
		}

		/// <summary>
		/// Chooses the entity whose type serves as the template for new output units. The forced
		/// entity wins, then the desired one; otherwise mergeable queue entries vote by csT,
		/// weighted by their current (or requested) inflow rate. Example: X at 3, Y at 5, X at 4
		/// gives X a weight of 7, so the first X entity is returned.
		/// </summary>
		private AgentMember SelectMergeEntity(TransferRequest request, bool useRequestedRates = false)
		{
			if (this.forcedOutputEntity != null)
			{
				return this.forcedOutputEntity;
			}
			if (this.desiredOutputEntity != null)
			{
				return this.desiredOutputEntity;
			}
			Dictionary<uM, WeightedCandidate> candidates = null;
			int order = 0;
			// order counts every queue position, mergeable or not, so the tie-break below follows
			// queue order.
			using (Fp<TransferRequest>.eul items = this.InputQueue().aM().e())
			{
				while (items.MoveNext())
				{
					NO<TransferRequest> item = items.Current;
					if (this.CanMerge(item.E()))
					{
						double weight = 0.0;
						// An unconnected but mergeable request still creates an entry for its
						// type, with weight 0.
						if (item.E().GetOutputConnector() != null)
						{
							if (useRequestedRates)
							{
								weight = this.GetRequestedRate(item.E());
							}
							else
							{
								weight = this.GetInflowRate(item.E().GetOutputConnector());
							}
						}
						if (candidates == null)
						{
							candidates = new Dictionary<uM, WeightedCandidate>();
						}
						uM entityType = item.E().GetAgentMember().csT as uM;
						WeightedCandidate candidate = new WeightedCandidate(0.0, null, 0);
						// On a miss, TryGetValue overwrites candidate with the default, so the
						// first entity seen for a type and its position are recorded.
						if (!candidates.TryGetValue(entityType, out candidate))
						{
							candidate = new WeightedCandidate(0.0, item.E().GetAgentMember(), order);
						}
						candidates[entityType] = new WeightedCandidate(candidate.Weight + weight, candidate.Unit, candidate.Order);
					}
					order++;
				}
			}
			AgentMember selected = null;
			if (candidates != null)
			{
				double bestWeight = 0.0;
				int bestOrder = int.MaxValue;
				foreach (KeyValuePair<uM, WeightedCandidate> entry in candidates)
				{
					double weight = entry.Value.Weight;
					// A higher total wins; on equal positive totals the type seen earlier in the
					// queue wins. When every total is 0, nothing is selected and null is returned.
					if (weight > bestWeight || weight > 0.0 && weight == bestWeight && entry.Value.Order < bestOrder)
					{
						bestWeight = weight;
						bestOrder = entry.Value.Order;
						selected = entry.Value.Unit;
					}
				}
			}
			return selected;
		}

		/// <summary>
		/// Each queued entity gets the shared change callback, which drives OnEntityChanged.
		/// </summary>
		private void OnQueueItemInserted(object sender, FP e)
		{
			(e.a() as NO<TransferRequest>).E().GetAgentMember().A(this.entityChangedCallback);
		}

		/// <summary>
		/// Unregisters the callback. If the removal empties the pending batch, the head snapshot is
		/// dropped and the waiting finish-transfer token is withdrawn, since nothing is left to
		/// finish.
		/// </summary>
		private void OnQueueItemRemoved(object sender, FQ e)
		{
			NO<TransferRequest> item = e.a() as NO<TransferRequest>;
			item.E().GetAgentMember().a(this.entityChangedCallback);
			if (this.newRequests.Remove(item.E()) && this.newRequests.Count == 0)
			{
				this.hasPendingHead = false;
				this.pendingHead = null;
				if (this.FinishTransferEvent().D())
				{
					this.r().F(this.FinishTransferEvent());
				}
			}
		}

		/// <summary>
		/// Reacts to a change on a queued entity. If it is the current request's entity, flows
		/// restart from the queue head. Under MergeFlows, another entity that still qualifies is
		/// merged in and inflow reallocated; one that no longer qualifies is disconnected.
		/// </summary>
		private void OnEntityChanged(AgentMember entity)
		{
			if (this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows && this.currentRequest != null)
			{
				if (this.currentRequest.GetAgentMember() == entity)
				{
					this.StopCurrentFlows();
					this.StartNextRequest(null);
					return;
				}
				TransferRequest request = this.InputQueue().aM().Select(item => item.E()).FirstOrDefault(candidate => candidate.GetAgentMember() == entity);
				if (request != null)
				{
					if (this.CanMerge(request))
					{
						// When TryMerge fails because the current request has no connector,
						// nothing further happens for this entity.
						if (this.TryMerge(request))
						{
							this.UpdateRates(UpdateScope.All);
							this.AllocateInflow();
							return;
						}
					}
					else
					{
						this.DisconnectRequest(request);
						return;
					}
				}
			}
			else if (this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.SingleFlow && this.currentRequest != null && this.currentRequest.GetAgentMember() == entity)
			{
				this.StopCurrentFlows();
				this.StartNextRequest(null);
			}
		}

		/// <summary>
		/// Moves the destroyed-entity subscription from the old current entity to the new one, so
		/// only the active request's entity can trigger HandleRequestEntityDestroyed.
		/// </summary>
		private void SetCurrentRequest(TransferRequest request)
		{
			if (this.currentRequest != null && this.currentRequest.GetAgentMember() != null)
			{
				((AgentPopulationObserver)this.currentRequest.GetAgentMember()).A((object)this);
			}
			this.currentRequest = request;
			if (this.currentRequest != null && this.currentRequest.GetAgentMember() != null)
			{
				this.currentRequest.GetAgentMember().A(this, requestEntityDestroyedHandler);
			}
		}

		private static void OnRequestEntityDestroyed(object owner, AgentPopulationObserver entity)
		{
			(owner as Regulator).HandleRequestEntityDestroyed(entity);
		}

		/// <summary>
		/// Restarts from the queue only when the destroyed entity belongs to the current request
		/// and no outbound items remain.
		/// </summary>
		private void HandleRequestEntityDestroyed(AgentPopulationObserver entity)
		{
			if (this.currentRequest != null && this.currentRequest.GetAgentMember() == entity && this.outboundItems.Count == 0)
			{
				this.StopCurrentFlows();
				this.SetCurrentRequest(null);
				this.StartNextRequest(null);
			}
		}

		/// <summary>
		/// The public entry points differ only in defaults: default routing, SingleFlow output,
		/// Equal split and no Hp destination unless given.
		/// </summary>
		public void TransferUnit(Token token, AgentMember entity, Dorvetec.DorvetecEnums.TransferToType transferType, object transferData)
		{
			this.EnqueueTransfer(token, entity, transferType, transferData, Ch.b.blW, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.SingleFlow, Dorvetec.DorvetecEnums.NodeSplitAllocationRule.Equal, null);
		}

		public void TransferUnitToHp(Token token, AgentMember entity, Dorvetec.DorvetecEnums.TransferToType transferType, Hp destination)
		{
			this.EnqueueTransfer(token, entity, transferType, null, Ch.b.blW, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.SingleFlow, Dorvetec.DorvetecEnums.NodeSplitAllocationRule.Equal, destination);
		}

		public void TransferUnitWithRules(Token token, AgentMember entity, Dorvetec.DorvetecEnums.TransferToType transferType, object transferData, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy outputFlowStrategy, Dorvetec.DorvetecEnums.NodeSplitAllocationRule splitAllocationRule)
		{
			this.EnqueueTransfer(token, entity, transferType, transferData, Ch.b.blW, outputFlowStrategy, splitAllocationRule, null);
		}

		public void TransferUnitWithStrategy(Token token, AgentMember entity, Dorvetec.DorvetecEnums.TransferToType transferType, object transferData, Ch.b routing, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy outputFlowStrategy, Dorvetec.DorvetecEnums.NodeSplitAllocationRule splitAllocationRule)
		{
			this.EnqueueTransfer(token, entity, transferType, transferData, routing, outputFlowStrategy, splitAllocationRule, null);
		}

		/// <summary>
		/// Creates a request, marks the entity as waiting, records it in the pending batch, then
		/// inserts it into the ranked queue. Starting is deferred to the finish-transfer event, so
		/// several arrivals at one time are handled together.
		/// </summary>
		private void EnqueueTransfer(Token token, AgentMember entity, Dorvetec.DorvetecEnums.TransferToType transferType, object transferData, Ch.b routing, Dorvetec.DorvetecEnums.NodeOutputFlowStrategy outputFlowStrategy, Dorvetec.DorvetecEnums.NodeSplitAllocationRule splitAllocationRule, Hp destination)
		{
			if (token.TraceFlag)
			{
				string message = string.Format(StringResources.aVU(), entity.HierarchicalName, transferType, this.HierarchicalName);
				token.traceMethod(token, ReportKind.Item0, message);
			}
			TransferRequest request = base.aS().al().A(token, entity, transferType, transferData, routing, outputFlowStrategy, splitAllocationRule, destination);
			entity.A(Dorvetec.EntityLocationTransitionState.WaitingToFlowThroughRegulator);
			this.newRequests.Add(request);
			if (!this.hasPendingHead)
			{
				this.hasPendingHead = true;
				// Taken before the insert below, so the snapshot is the head as it was before this
				// batch.
				this.pendingHead = this.InputQueue().aM().B();
			}
			// When enabled and the request's output target reports a(), the transfer data is
			// replaced by the target's d() value before queuing.
			if (this.EnabledInput().N() && request.GetOutputTarget() != null && request.GetOutputTarget().a())
			{
				request.SetTransferData(request.GetOutputTarget().d());
			}
			this.InputQueue().A(base.aS().boW.A(request), this.r().d());
			// Passes the token to r().D only if its D() is false, so a burst of arrivals causes
			// one finish pass.
			if (!this.FinishTransferEvent().D())
			{
				this.r().D(this.FinishTransferEvent());
			}
		}

		/// <summary>
		/// Processes the pending batch. Returns false on an empty batch, and true only if the queue
		/// head changed and a new request was started.
		/// </summary>
		private bool TryFinishPendingTransfers(AgentMember entity = null)
		{
			if (this.newRequests.Count == 0)
			{
				return false;
			}
			// Copies and clears the batch first, so requests enqueued during the merges below
			// start a new batch.
			List<TransferRequest> requests = new List<TransferRequest>(this.newRequests);
			this.newRequests.Clear();
			NO<TransferRequest> previousHead = this.pendingHead;
			this.pendingHead = null;
			this.hasPendingHead = false;
			NO<TransferRequest> head = this.InputQueue().aM().B();
			if (base.aS().TraceFlag)
			{
				string message = string.Format(StringResources.ase(), this.HierarchicalName, head.E().GetAgentMember().HierarchicalName);
				base.aS().traceMethod(head.E().GetTokenRunSpace(), ReportKind.Item0, message);
			}
			bool merged = false;
			foreach (TransferRequest request in requests)
			{
				// If the head is unchanged, every new request is offered for merging; if a new
				// request became head, that one is skipped here and handled below.
				if (head == previousHead || head.E() != request)
				{
					if (this.TryMerge(request))
					{
						merged = true;
					}
				}
			}
			if (merged)
			{
				this.UpdateRates(UpdateScope.All);
				this.AllocateInflow();
			}
			// A new head either merges into the running flow or forces a full stop; in both cases
			// StartNextRequest then takes over from the head.
			if (head != previousHead)
			{
				if (!this.TryMerge(head.E()))
				{
					this.StopCurrentFlows();
				}
				this.StartNextRequest(entity);
				return true;
			}
			return false;
		}

		private IEventToken FinishTransferEvent()
		{
			if (this.finishTransferEvent == null)
			{
				this.finishTransferEvent = base.aS().Z().A();
				this.finishTransferEvent.A(false);
				this.finishTransferEvent.A(new RowChangedHandler(this.OnFinishTransfer));
			}
			return this.finishTransferEvent;
		}

		/// <summary>
		/// Runs the pending batch inside an optional scope from aS().CK(), disposed in finally even
		/// if the work throws.
		/// </summary>
		private void OnFinishTransfer(IEventToken token)
		{
			lJ.gtt? scope = base.aS().CK()?.a(this.HierarchicalName + " (FinishTransferThroughRegulator Event)", this.csT);
			try
			{
				this.TryFinishPendingTransfers(null);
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
		/// Starts the queue head only when nothing is current.
		/// </summary>
		public void EnsureRequest()
		{
			if (this.currentRequest == null)
			{
				this.StartNextRequest(null);
			}
		}

		/// <summary>
		/// Connects the current request and pulls in mergeable waiting ones. Inflow is allocated
		/// and rates updated when something merged, or when maxFlowRate is infinite.
		/// </summary>
		private bool ConnectAndMergeRequests()
		{
			bool merged = false;
			this.ConnectRequest(this.currentRequest);
			if (this.MergeWaitingRequests())
			{
				merged = true;
			}
			if (merged || double.IsInfinity(this.maxFlowRate))
			{
				this.AllocateInflow();
				this.UpdateRates(UpdateScope.Rate);
			}
			return merged;
		}

		private bool IsTransferring()
		{
			return this.transferGate.A();
		}

		/// <summary>
		/// Makes the queue head the current request. A waiting finish-transfer token is consumed
		/// first, and if that pass started a request, nothing more happens. A head already
		/// connected (merged earlier) only gets inflow reallocated; an unconnected head whose
		/// entity's CC() is false gets fresh link allocations and outflow.
		/// </summary>
		private void StartNextRequest(AgentMember entity = null)
		{
			if (this.FinishTransferEvent().D())
			{
				this.r().F(this.FinishTransferEvent());
				if (this.TryFinishPendingTransfers(entity))
				{
					return;
				}
			}
			if (this.InputQueue().aM().a() > 0)
			{
				NO<TransferRequest> head = this.InputQueue().aM().B();
				if (base.aS().TraceFlag)
				{
					string message = string.Format(StringResources.asF(), this.HierarchicalName, head.E().GetAgentMember().HierarchicalName);
					base.aS().traceMethod(head.E().GetTokenRunSpace(), ReportKind.Item0, message);
				}
				this.SetCurrentRequest(head.E());
				if (this.currentRequest.GetOutputConnector() != null)
				{
					if (base.aS().TraceFlag)
					{
						string message = string.Format(StringResources.asf(), this.HierarchicalName, head.E().GetAgentMember().HierarchicalName);
						base.aS().traceMethod(head.E().GetTokenRunSpace(), ReportKind.Item0, message);
					}
					this.AllocateInflow();
					// Under MergeFlows with AnyEntityType, a connected head whose output units
					// have the wrong type is corrected here.
					if (this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows && this.mergeMatchingRule == Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule.AnyEntityType && this.NeedsReselection())
					{
						// For a single-link transfer routed by LargestLinkWeight, flows are
						// rebuilt from scratch. StopCurrentFlows clears the head's connector, so
						// the recursive call takes the rebuild branch and does not come back here.
						if (this.currentRequest.GetTransferData() is AgentPopulation && this.currentRequest.GetRoutingRule().blU == Ch.SelectionRule.LargestLinkWeight)
						{
							if (base.aS().TraceFlag)
							{
								string message = string.Format(StringResources.asH(), this.HierarchicalName, head.E().GetAgentMember().HierarchicalName);
								base.aS().traceMethod(head.E().GetTokenRunSpace(), ReportKind.Item0, message);
							}
							this.StopCurrentFlows();
							this.StartNextRequest(null);
							return;
						}
						if (base.aS().TraceFlag)
						{
							string message = string.Format(StringResources.asG(), this.HierarchicalName, head.E().GetAgentMember().HierarchicalName);
							base.aS().traceMethod(head.E().GetTokenRunSpace(), ReportKind.Item0, message);
						}
						// Otherwise pending outbound updates are processed and the method stops
						// here.
						this.ProcessOutboundUpdates();
						return;
					}
				}
				else if (!this.currentRequest.GetAgentMember().CC())
				{
					if (base.aS().TraceFlag)
					{
						string message = string.Format(StringResources.asg(), this.HierarchicalName, head.E().GetAgentMember().HierarchicalName);
						base.aS().traceMethod(head.E().GetTokenRunSpace(), ReportKind.Item0, message);
					}
					// A full restart: old flows are stopped, allocations dropped, and the cached
					// rates and merge cap reset, so UpdateRates below treats the new values as
					// changes.
					this.StopCurrentFlows();
					this.ClearLinkAllocations();
					this.mergeConstraint = null;
					this.currentFlowRate = null;
					this.currentMergeRate = null;
					// Transfer data determines the allocations: a CI array gives one per
					// destination; a single AgentPopulation gives one with rate 1; anything else
					// gives one with no source and a NaN rate.
					CI[] destinations = this.currentRequest.GetTransferData() as CI[];
					if (destinations == null)
					{
						AgentPopulation link = this.currentRequest.GetTransferData() as AgentPopulation;
						if (link != null)
						{
							this.linkAllocations.Add(new LinkAllocation(link, 1.0, this));
						}
						else
						{
							this.linkAllocations.Add(new LinkAllocation(this));
						}
					}
					else
					{
						foreach (CI destination in destinations)
						{
							// Under ProportionalBasedOnLinkWeights, destinations with non-positive
							// weight are dropped; weights 2, 0 and 3 give two allocations with
							// rates 2 and 3.
							if (!(this.currentRequest.GetSplitAllocationRule() == Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeights && destination.arv <= 0.0))
							{
								LinkAllocation allocation = new LinkAllocation(destination.arV, destination.arv, this);
								this.linkAllocations.Add(allocation);
							}
						}
					}
					// Cleared so that ConnectAndMergeRequests creates the head's connector anew.
					this.currentRequest.SetOutputConnector(null);
					this.ConnectAndMergeRequests();
					// The head entity serves as the template only if passed in; otherwise
					// TryStartOutflow chooses one.
					this.TryStartOutflow(this.linkAllocations, entity, true, head?.E()?.GetTokenRunSpace());
					this.UpdateRates(UpdateScope.All);
					this.AllocateInflow();
				}
			}
		}

		/// <summary>
		/// Queue cancel callback installed by Initialize. The request leaves the queue before
		/// anything else, so a restart below cannot pick it again. It is returned to the pool last,
		/// after its entity and batch entry are cleaned up.
		/// </summary>
		private void CancelRequest(IObjectRunContext context, NO<TransferRequest> item)
		{
			TransferRequest request = item.E();
			((ElementRunSpaceBase)request.GetAgentMember()).aS();
			// Cancelling during inflow allocation is logged to TraceLog but still proceeds.
			if (this.isAllocatingInflow)
			{
				TraceLog.A(context, string.Format(StringResources.MI(), this.HierarchicalName));
			}
			item.RemoveFromParentQueueState(false);
			bool wasActive = false;
			// Evaluated before the disconnect, while the request still qualifies as current or
			// mergeable.
			if (request == this.currentRequest || this.CanMerge(request))
			{
				wasActive = true;
			}
			this.DisconnectRequest(request);
			request.GetAgentMember().A(Dorvetec.EntityLocationTransitionState.None);
			request.GetAgentMember().@as().A((AssociatedObject)request.GetAgentMember());
			this.newRequests.Remove(request);
			request.ReturnToPool();
			// Losing an active request restarts from the new queue head.
			if (wasActive)
			{
				this.SetCurrentRequest(null);
				this.StartNextRequest(null);
			}
		}

		/// <summary>
		/// Called when an inflow connector comes up. Merge proportions are re-evaluated under the
		/// proportional rule, rates updated if outflow exists, and under AnyEntityType a
		/// reselection is queued.
		/// </summary>
		internal void RegisterFlow(TransferRequest request, OutputFlowConnector connector)
		{
			this.inflows.Add(new PendingTransfer(request, connector));
			if (this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows && this.mergeAllocationRule == Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.ProportionalBasedOnMergeProportions)
			{
				this.UpdateMergeProportions();
			}
			if (this.outboundItems.Count > 0)
			{
				this.UpdateRates(UpdateScope.All);
			}
			if (this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows && this.mergeMatchingRule == Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule.AnyEntityType && !this.isReselecting)
			{
				this.ScheduleReselect();
			}
		}

		/// <summary>
		/// Called when an inflow connector goes away. The current request is dropped if it owned
		/// it. When the last inflow is gone, outbound items are released unless OnStopFlowCheck is
		/// already releasing them.
		/// </summary>
		internal void UnregisterFlow(OutputFlowConnector connector)
		{
			this.inflows.RemoveAll(inflow => inflow.Flow == connector);
			if (this.currentRequest != null && this.currentRequest.GetOutputConnector() == connector)
			{
				this.currentRequest.SetOutputConnector(null);
				this.SetCurrentRequest(null);
			}
			if (this.inflows.Count == 0 && !this.isReleasingLinks)
			{
				this.ProcessOutboundUpdates();
				this.ReleaseOutboundItems();
			}
			// If rates did not change, the proportional rule still needs new proportions and a
			// reallocation, since the remaining inflows' shares differ.
			if (!this.UpdateRates(UpdateScope.All) && this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows && this.mergeAllocationRule == Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.ProportionalBasedOnMergeProportions)
			{
				this.UpdateMergeProportions();
				this.AllocateInflow();
				this.UpdateRateStatistics();
			}
		}

		/// <summary>
		/// After an inflow ends, link refresh is queued, waiting link entities are resumed, and
		/// inflow is reallocated at the new rates.
		/// </summary>
		internal void OnFlowEnded(OutputFlowConnector connector)
		{
			this.ScheduleLinkRefresh();
			this.ResumeWaitingEntities();
			this.UpdateRates(UpdateScope.Rate);
			this.AllocateInflow();
			if (this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows && this.mergeMatchingRule == Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule.AnyEntityType && !this.isReselecting)
			{
				this.ScheduleReselect();
			}
		}

		/// <summary>
		/// Current rate read from the connector for the configured flowRateUnit; any other unit
		/// value gives 0.
		/// </summary>
		private double GetInflowRate(OutputFlowConnector connector)
		{
			double rate = 0.0;
			switch (this.flowRateUnit)
			{
				case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
					rate = connector.GetCurrentWeightRate();
					break;
				case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
					rate = connector.GetCurrentVolumeRate();
					break;
			}
			return rate;
		}

		/// <summary>
		/// Starts from the connector's starving flow for the configured unit. When the entity's
		/// aV().j() is 0, CI() is true and CC() and bD() are false, the entity's own Cl() or CM()
		/// value replaces it. An unconnected request without that override gives 0.
		/// </summary>
		private double GetRequestedRate(TransferRequest request)
		{
			double rate = 0.0;
			OutputFlowConnector connector = request.GetOutputConnector();
			if (connector != null)
			{
				switch (this.flowRateUnit)
				{
					case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
						rate = connector.GetEffectiveStarvingVolumeFlow();
						break;
					case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
						rate = connector.GetEffectiveStarvingWeightFlow();
						break;
				}
			}
			AgentMember entity = request.GetAgentMember();
			if (entity.aV().j() == 0.0 && entity.CI() && !entity.CC() && !entity.bD())
			{
				switch (this.flowRateUnit)
				{
					case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
						rate = entity.Cl();
						break;
					case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
						rate = entity.CM();
						break;
				}
			}
			return rate;
		}

		/// <summary>
		/// Sets the connector's volume or weight limit to match flowRateUnit; other unit values
		/// leave it untouched.
		/// </summary>
		private void SetInflowLimit(OutputFlowConnector connector, double limit)
		{
			switch (this.flowRateUnit)
			{
				case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
					((FlowConstraintBase)connector).SetVolumeLimit(limit);
					break;
				case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
					connector.SetWeightLimit(limit);
					break;
			}
		}

		/// <summary>
		/// Returns the entity of the only inflow; with zero or several inflows the answer is null.
		/// </summary>
		public AgentMember SoleCurrentUnit()
		{
			if (this.inflows != null && this.inflows.Count == 1)
			{
				return this.inflows[0].Request.GetAgentMember();
			}
			return null;
		}

		/// <summary>
		/// Calls BP() on the source link of allocated units that are waiting to transfer to a link,
		/// but only while maxFlowRate is positive.
		/// </summary>
		private void ResumeWaitingEntities()
		{
			foreach (LinkAllocation allocation in this.linkAllocations)
			{
				if (allocation.GetUnit() != null && allocation.GetUnit().bG() == Dorvetec.EntityLocationTransitionState.WaitingToTransferToLink && allocation.GetSource() != null && this.maxFlowRate > 0.0)
				{
					allocation.GetSource().BP();
				}
			}
		}

		/// <summary>
		/// Pushes limits onto inflow connectors. A nested call only sets a flag, and the loop
		/// repeats until no nested request came in; every 50th repeat calls r().j().
		/// </summary>
		private void AllocateInflow()
		{
			if (this.inflows.Count > 0)
			{
				if (this.isAllocatingInflow)
				{
					this.inflowAllocationRequested = true;
					return;
				}
				int iteration = 0;
				do
				{
					if (iteration > 0 && iteration % 50 == 0)
					{
						this.r().j();
					}
					this.isAllocatingInflow = true;
					this.inflowAllocationRequested = false;
					if (this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows)
					{
						// Reset before each pass so a merge-proportion cap from an earlier pass is
						// not reused; AllocateInflowByMergeProportion may lower it again.
						this.mergeConstraint = double.PositiveInfinity;
						switch (this.mergeAllocationRule)
						{
							case Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.PreferredOrder:
								this.AllocateInflowInOrder();
								break;
							case Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.ProportionalBasedOnDemand:
								this.AllocateInflowByDemand();
								break;
							case Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.ProportionalBasedOnMergeProportions:
								this.AllocateInflowByMergeProportion();
								break;
						}
					}
					else
					{
						// SingleFlow gives the first inflow the whole merge rate. Unconnected
						// queued entities with bD() set get a zero G() value and no connector.
						this.SetInflowLimit(this.inflows[0].Flow, this.CurrentMergeRate());
						using (Fp<TransferRequest>.eul items = this.InputQueue().aM().e())
						{
							while (items.MoveNext())
							{
								NO<TransferRequest> item = items.Current;
								if (item.E().GetOutputConnector() == null && item.E().GetAgentMember() != null && item.E().GetAgentMember().bD())
								{
									item.E().GetAgentMember().G(0.0);
									item.E().GetAgentMember().B((OutputFlowConnector)null);
								}
							}
						}
					}
					this.isAllocatingInflow = false;
					iteration++;
				}
				while (this.inflowAllocationRequested);
			}
		}

		/// <summary>
		/// Grants requests in queue order from the merge rate. A request granted in full gets the
		/// whole merge rate as its limit; a partly granted one is capped at the grant. Example:
		/// merge 10, requests 6 then 7: the first is capped at 10, the second at 4, and any later
		/// positive request at 0.
		/// </summary>
		private void AllocateInflowInOrder()
		{
			double remaining = this.CurrentMergeRate();
			using (Fp<TransferRequest>.eul items = this.InputQueue().aM().e())
			{
				while (items.MoveNext())
				{
					NO<TransferRequest> item = items.Current;
					OutputFlowConnector connector = item.E().GetOutputConnector();
					if (connector != null)
					{
						double requested = this.GetRequestedRate(item.E());
						double granted = Math.Min(requested, remaining);
						if (granted < requested)
						{
							this.SetInflowLimit(connector, granted);
						}
						else
						{
							this.SetInflowLimit(connector, this.CurrentMergeRate());
						}
						remaining = Math.Max(0.0, remaining - granted);
					}
				}
			}
		}

		/// <summary>
		/// Splits the merge rate in proportion to requested rates. Example: requests 2 and 6, merge
		/// 4: shares .25 and .75 give caps 1 and 3. With merge 10, both shares cover their
		/// requests, so both are capped at 10 instead.
		/// </summary>
		private void AllocateInflowByDemand()
		{
			double[] requested = new double[this.inflows.Count];
			double totalRequested = 0.0;
			double[] shares = new double[this.inflows.Count];
			for (int index = 0; index < this.inflows.Count; index++)
			{
				requested[index] = this.GetRequestedRate(this.inflows[index].Request);
				totalRequested += requested[index];
			}
			if (totalRequested > 0.0)
			{
				// When some requests are infinite, only those share equally; finite requests get
				// share 0 and a cap of 0 if they asked for anything.
				if (double.IsInfinity(totalRequested))
				{
					double infiniteCount = 0.0;
					for (int index = 0; index < this.inflows.Count; index++)
					{
						if (double.IsInfinity(requested[index]))
						{
							infiniteCount++;
						}
					}
					for (int index = 0; index < this.inflows.Count; index++)
					{
						if (double.IsInfinity(requested[index]))
						{
							shares[index] = 1.0 / infiniteCount;
						}
					}
				}
				else
				{
					for (int index = 0; index < this.inflows.Count; index++)
					{
						shares[index] = requested[index] / totalRequested;
					}
				}
			}
			for (int index = 0; index < this.inflows.Count; index++)
			{
				double limit = shares[index] == 0.0 ? 0.0 : this.CurrentMergeRate() * shares[index];
				if (limit < requested[index])
				{
					this.SetInflowLimit(this.inflows[index].Flow, limit);
				}
				else
				{
					this.SetInflowLimit(this.inflows[index].Flow, this.CurrentMergeRate());
				}
			}
		}

		/// <summary>
		/// Splits by each request's transfer amount (its merge proportion) and lowers the common
		/// rate until no inflow would exceed its request. Example: merge 10, proportions 1 and 3,
		/// requests 4 and 3: the second needs 7.5 &gt; 3, so the rate drops to 4, giving caps 1 and
		/// 10 (fully served).
		/// </summary>
		private void AllocateInflowByMergeProportion()
		{
			double totalProportion = 0.0;
			double[] requested = new double[this.inflows.Count];
			double[] shares = new double[this.inflows.Count];
			double scaledRate = 0.0;
			for (int index = 0; index < this.inflows.Count; index++)
			{
				requested[index] = this.GetRequestedRate(this.inflows[index].Request);
				totalProportion += this.inflows[index].Request.GetTransferAmount();
			}
			if (totalProportion > 0.0)
			{
				scaledRate = this.CurrentMergeRate();
				for (int index = 0; index < this.inflows.Count; index++)
				{
					shares[index] = this.inflows[index].Request.GetTransferAmount() / totalProportion;
					// The rate only decreases, so an inflow checked earlier in the loop still fits
					// the final value.
					if (scaledRate * shares[index] > requested[index])
					{
						scaledRate = requested[index] / shares[index];
					}
				}
			}
			for (int index = 0; index < this.inflows.Count; index++)
			{
				double limit = shares[index] == 0.0 ? 0.0 : scaledRate * shares[index];
				if (limit < requested[index])
				{
					this.SetInflowLimit(this.inflows[index].Flow, limit);
				}
				else
				{
					this.SetInflowLimit(this.inflows[index].Flow, this.CurrentMergeRate());
				}
			}
			// A lowered rate becomes mergeConstraint, which ComputeInflowTotal applies; a rate of
			// 0 then triggers the stop-flow check.
			if (scaledRate < this.CurrentMergeRate())
			{
				this.mergeConstraint = scaledRate;
				this.UpdateRates(UpdateScope.Rate);
				this.CheckStopFlows();
			}
		}

		/// <summary>
		/// Evaluates the proportion expression for the request's entity. NaN or infinity is logged
		/// and treated as 0; negative values become 0.
		/// </summary>
		private double EvaluateMergeProportion(TransferRequest request)
		{
			using (RY context = base.aS().an().A((AssociatedObject)request.GetAgentMember(), (ElementRunSpaceBase)this.dxS, this.dxS, (TableRowReferences)null))
			{
				double proportion = (double)this.regulatorInstance.GetFlowMergeProportionExpression().F(context, this.dxS);
				if (double.IsNaN(proportion) || double.IsInfinity(proportion))
				{
					TraceLog.A((IObjectRunContext)this, string.Format(StringResources.MG(), proportion, this.regulatorInstance.GetFlowMergeProportionExpression().BF()));
					return 0.0;
				}
				if (proportion < 0.0)
				{
					proportion = 0.0;
				}
				return proportion;
			}
		}

		/// <summary>
		/// Stores fresh proportions into each queued request's transfer amount and reports whether
		/// any changed. It also clears the usesLinkWeights cache, since that answer depends on the
		/// same mode.
		/// </summary>
		private bool UpdateMergeProportions()
		{
			this.usesLinkWeights = null;
			bool changed = false;
			using (Fp<TransferRequest>.eul items = this.InputQueue().aM().e())
			{
				while (items.MoveNext())
				{
					TransferRequest request = items.Current.E();
					double proportion = this.EvaluateMergeProportion(request);
					if (proportion != request.GetTransferAmount())
					{
						request.SetTransferAmount(proportion);
						changed = true;
					}
				}
			}
			return changed;
		}

		/// <summary>
		/// True only under MergeFlows with proportional merging, when the node has links and every
		/// link without a queued entity has a weight that is not NaN and not positive. A weight
		/// lookup that throws (other than cancellation) is traced and counts as NaN, which makes
		/// the answer false.
		/// </summary>
		public bool UsesLinkWeights()
		{
			if (!this.usesLinkWeights.HasValue)
			{
				ModelNode node = this.dxS as ModelNode;
				if (node != null && node.at() != null && node.at().c().Count > 0 && this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows && this.mergeAllocationRule == Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.ProportionalBasedOnMergeProportions)
				{
					this.usesLinkWeights = true;
					using (lo<AgentPopulation>.gua links = node.at().c().A())
					{
						while (links.MoveNext())
						{
							AgentPopulation link = links.dxa;
							bool hasRequest = false;
							using (Fp<TransferRequest>.eul items = this.InputQueue().aM().e())
							{
								while (items.MoveNext())
								{
									NO<TransferRequest> item = items.Current;
									if (item.E().GetAgentMember().bj() == link || item.E().GetAgentMember().bl() == link)
									{
										hasRequest = true;
										break;
									}
								}
							}
							double weight = double.NaN;
							try
							{
								weight = link.A((AgentMember)null, true);
							}
							catch (Exception ex) when (!(ex is OperationCanceledException))
							{
								System.Diagnostics.Trace.TraceError("Exception getting link selection weight. Message: " + ex.Message);
							}
							if (!hasRequest)
							{
								if (double.IsNaN(weight) || weight > 0.0)
								{
									this.usesLinkWeights = false;
									break;
								}
							}
						}
					}
				}
				else
				{
					this.usesLinkWeights = false;
				}
			}
			return this.usesLinkWeights.Value;
		}

		public int LinkAllocationCount()
		{
			return this.linkAllocations.Count;
		}

		public AgentMember GetAllocatedUnit(int index)
		{
			return this.linkAllocations[index].GetUnit();
		}

		/// <summary>
		/// Returns early while OnStopFlowCheck walks linkAllocations, so the list is not modified
		/// under that loop. Otherwise each allocation drops its unit and transfer before the list
		/// is emptied.
		/// </summary>
		private void ClearLinkAllocations()
		{
			if (this.isReleasingLinks)
			{
				return;
			}
			foreach (LinkAllocation allocation in this.linkAllocations)
			{
				allocation.Reset();
			}
			this.linkAllocations.Clear();
		}

		/// <summary>
		/// With an unbounded maximum rate, outflow and inflow are allocated at once, without
		/// waiting for a rate change.
		/// </summary>
		internal void AddOutboundItem(InputFlowConnector item)
		{
			this.outboundItems.Add(item);
			if (double.IsInfinity(this.maxFlowRate))
			{
				this.AllocateOutflow();
				this.AllocateInflow();
			}
		}

		/// <summary>
		/// Resets allocations whose unit is gone or reports CI() false. Those are queued for
		/// restart only if the removed item has no constraint. Queued requests that can no longer
		/// accept a transfer are cancelled, then allocations are cleared or the queued ones
		/// restarted.
		/// </summary>
		internal void RemoveOutboundItem(InputFlowConnector item)
		{
			this.outboundItems.Remove(item);
			List<LinkAllocation> restart = new List<LinkAllocation>(this.linkAllocations.Count);
			foreach (LinkAllocation allocation in this.linkAllocations)
			{
				if (allocation.GetUnit() == null || allocation.GetUnit() != null && !allocation.GetUnit().CI())
				{
					allocation.Reset();
					if (!item.HasConstraint())
					{
						restart.Add(allocation);
					}
				}
			}
			// Works on a copy, because CancelRequest removes entries from the queue.
			foreach (NO<TransferRequest> queued in this.InputQueue().aM().Where(entry => !entry.E().CanAcceptTransfer()).ToArray())
			{
				this.CancelRequest(null, queued);
			}
			if (this.outboundItems.Count == 0 && (this.inflows.Count == 0 || this.currentRequest == null))
			{
				this.ClearLinkAllocations();
			}
			else if (this.inflows.Count > 0 && this.currentRequest != null && this.currentRequest.CanAcceptTransfer() && !this.isStoppingFlows)
			{
				this.TryStartOutflow(restart, null, false, this.currentRequest?.GetTokenRunSpace());
			}
			this.UpdateRates(UpdateScope.All);
		}

		private void ReleaseOutboundItems()
		{
			foreach (InputFlowConnector item in this.outboundItems.ToArray())
			{
				item.Release(false);
			}
		}

		/// <summary>
		/// True only with more than one outbound item and none reporting Bk() on its effective
		/// volume flow; zero or one item gives false.
		/// </summary>
		private bool AllOutboundIdle()
		{
			if (this.outboundItems.Count > 1)
			{
				foreach (InputFlowConnector item in this.outboundItems)
				{
					if (item.GetEffectiveVolumeFlow()?.Bk() ?? false)
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// When the new outbound item has a volume flow with bj() set, rates are updated and
		/// outflow is allocated now, or deferred while every item is idle or a full-yield update is
		/// already waiting. Without one, and outside a transfer, starvation allocation is queued.
		/// </summary>
		internal void HandleOutboundStarted(InputFlowConnector item)
		{
			this.ScheduleLinkRefresh();
			if (item.GetEffectiveVolumeFlow() != null && item.GetEffectiveVolumeFlow().bj() != null)
			{
				this.UpdateRates(UpdateScope.Allocation);
				bool fullYieldPending = (this.outboundUpdateEvent?.D() ?? false) && this.outputYieldFactor == 1.0;
				// The non-short-circuit | evaluates both sides, which has the same effect here
				// because AllOutboundIdle only reads state.
				if (this.AllOutboundIdle() | fullYieldPending)
				{
					this.ScheduleOutboundUpdate();
					return;
				}
				this.AllocateOutflow();
				return;
			}
			if (!this.IsTransferring())
			{
				this.UpdateRates(UpdateScope.Allocation);
				this.ScheduleStarvationAllocation();
			}
		}

		/// <summary>
		/// A pipe-flow source link supplies the capacity if the unit sits on that link or the value
		/// is finite. Otherwise the transfer's effective flow for the unit is used, and without a
		/// transfer the capacity is 0.
		/// </summary>
		private double GetLinkCapacity(LinkAllocation allocation)
		{
			if (allocation.GetSource()?.bC() == Dorvetec.LinkFlowConstraintMode.PipeFlow)
			{
				double capacity = allocation.GetSource().A(allocation.GetUnit(), allocation.owner.FlowRateUnit());
				if (allocation.GetUnit().bj() == allocation.GetSource() || !double.IsInfinity(capacity))
				{
					return capacity;
				}
			}
			if (allocation.GetTransfer() != null)
			{
				double capacity = 0.0;
				switch (allocation.owner.FlowRateUnit())
				{
					case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
						capacity = ((FlowConstraintBase)allocation.GetTransfer()).GetEffectiveVolumeFlow();
						break;
					case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
						capacity = ((FlowConstraintBase)allocation.GetTransfer()).GetEffectiveWeightFlow();
						break;
				}
				return capacity;
			}
			return 0.0;
		}

		private double GetLinkStarvingRate(LinkAllocation allocation)
		{
			double rate = 0.0;
			switch (allocation.owner.FlowRateUnit())
			{
				case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
					rate = allocation.GetTransfer().GetEffectiveStarvingVolumeFlow();
					break;
				case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
					rate = allocation.GetTransfer().GetEffectiveStarvingWeightFlow();
					break;
			}
			return rate;
		}

		/// <summary>
		/// Pipe-flow links get the limit on the link itself as well as on the transfer connector.
		/// </summary>
		private void SetLinkStarvingLimit(LinkAllocation allocation, double limit)
		{
			if (allocation.GetSource() != null && allocation.GetSource().bC() == Dorvetec.LinkFlowConstraintMode.PipeFlow)
			{
				allocation.GetSource().A(allocation.GetUnit(), allocation.owner.FlowRateUnit(), limit);
			}
			switch (allocation.owner.FlowRateUnit())
			{
				case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
					allocation.GetTransfer().SetStarvingVolumeLimit(limit);
					break;
				case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
					allocation.GetTransfer().SetStarvingWeightLimit(limit);
					break;
			}
		}

		/// <summary>
		/// Writes the limit only if it is at least 1e-6 below capacity or 1e-6 above the current
		/// starving rate. Example: capacity 10, current 10, limit 10 is skipped; limit 4 is
		/// written.
		/// </summary>
		private void UpdateLinkStarvingLimit(LinkAllocation allocation, double limit)
		{
			double capacity = this.GetLinkCapacity(allocation);
			double current = this.GetLinkStarvingRate(allocation);
			if (capacity - limit >= 1E-06 || limit - current >= 1E-06)
			{
				this.SetLinkStarvingLimit(allocation, limit);
			}
		}

		private IEventToken OutboundUpdateEvent()
		{
			if (this.outboundUpdateEvent == null)
			{
				this.outboundUpdateEvent = base.aS().Z().A();
				this.outboundUpdateEvent.A(false);
				this.outboundUpdateEvent.A(new RowChangedHandler(this.OnOutboundUpdate));
				this.outboundUpdateEvent.A(this.r().d());
			}
			return this.outboundUpdateEvent;
		}

		private void OnOutboundUpdate(IEventToken token)
		{
			this.AllocateOutflow();
		}

		/// <summary>
		/// Does nothing while a previous outbound update is still waiting; otherwise the token goes
		/// to r().B with a priority.
		/// </summary>
		private void ScheduleOutboundUpdate()
		{
			if (this.outboundUpdateEvent?.D() ?? false)
			{
				return;
			}
			this.r().B(this.OutboundUpdateEvent(), gq.fbi.CJg);
		}

		/// <summary>
		/// Split outflow on an outbound link uses the request's split rule. Otherwise a single
		/// started allocation gets the current rate times yield; for example, rate 8 and yield 0.5
		/// give 4.
		/// </summary>
		private void AllocateOutflow()
		{
			if (this.outboundItems.Count > 0 && this.currentRequest != null)
			{
				if (this.currentRequest.GetTransferType() == Dorvetec.DorvetecEnums.TransferToType.OutboundLink && this.currentRequest.GetOutputFlowStrategy() == Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.SplitFlow)
				{
					switch (this.currentRequest.GetSplitAllocationRule())
					{
						case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.Equal:
							this.SplitOutflowEqually(this.CurrentFlowRate() * this.outputYieldFactor);
							return;
						case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.PreferredOrderBasedOnLinkWeights:
							this.SplitOutflowInPreferredOrder(this.CurrentFlowRate() * this.outputYieldFactor);
							return;
						case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeights:
							this.SplitOutflowProportionally(this.CurrentFlowRate() * this.outputYieldFactor);
							return;
						case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeightsWithRedistribution:
							this.SplitOutflowWithRedistribution(this.CurrentFlowRate() * this.outputYieldFactor);
							return;
						default:
							return;
					}
				}
				if (this.linkAllocations != null && this.linkAllocations.Count == 1 && this.linkAllocations[0].GetTransfer() != null)
				{
					this.SetLinkStarvingLimit(this.linkAllocations[0], this.CurrentFlowRate() * this.outputYieldFactor);
				}
			}
		}

		/// <summary>
		/// Water-filling equal split. Example: total 12, capacities 2, 10 and 10. Round one gives
		/// shares of 4, caps the first link at 2 and leaves 2; round two adds 1 to each remaining
		/// link, giving 2, 5 and 5.
		/// </summary>
		private void SplitOutflowEqually(double total)
		{
			if (this.linkAllocations != null)
			{
				if (this.linkAllocations.Count == 1 && this.linkAllocations[0].GetTransfer() != null)
				{
					this.SetLinkStarvingLimit(this.linkAllocations[0], total);
					return;
				}
				LinkAllocation[] allocations = this.linkAllocations.Where(allocation => allocation.GetTransfer() != null).ToArray();
				double remaining = total;
				int open = allocations.Length;
				double[] limits = new double[allocations.Length];
				bool[] saturated = new bool[allocations.Length];
				while (remaining > 0.0 && open > 0)
				{
					double share = remaining / open;
					bool settled = true;
					for (int index = 0; index < allocations.Length; index++)
					{
						if (!saturated[index])
						{
							double capacity = this.GetLinkCapacity(allocations[index]);
							if (limits[index] + share > capacity)
							{
								remaining = this.Subtract(remaining, capacity - limits[index]);
								limits[index] = capacity;
								saturated[index] = true;
								settled = false;
								open--;
							}
							else
							{
								remaining = this.Subtract(remaining, share);
								limits[index] += share;
							}
						}
					}
					// A round that capped no link has distributed everything, so the loop ends.
					if (settled)
					{
						remaining = 0.0;
					}
				}
				// Limits are written while the starvation locks of all affected transfers are
				// held.
				using (this.LockLinks(allocations))
				{
					for (int index = 0; index < allocations.Length; index++)
					{
						this.UpdateLinkStarvingLimit(allocations[index], limits[index]);
					}
				}
			}
		}

		/// <summary>
		/// Fills links in descending rate order up to capacity. Example: total 7, two links of
		/// capacity 5 give 5 and 2. Units with bD() on links left with nothing are marked for
		/// destroy checks; units that get flow are unmarked.
		/// </summary>
		private void SplitOutflowInPreferredOrder(double total)
		{
			if (this.linkAllocations != null)
			{
				if (this.linkAllocations.Count == 1 && this.linkAllocations[0].GetTransfer() != null)
				{
					this.SetLinkStarvingLimit(this.linkAllocations[0], total);
					return;
				}
				LinkAllocation[] allocations = this.linkAllocations.Where(allocation => allocation.GetTransfer() != null).OrderByDescending(allocation => allocation.GetRate()).ToArray();
				double remaining = total;
				double[] limits = new double[allocations.Length];
				for (int index = 0; index < allocations.Length; index++)
				{
					if (remaining > 0.0)
					{
						double capacity = this.GetLinkCapacity(allocations[index]);
						limits[index] = Math.Min(remaining, capacity);
						remaining = this.Subtract(remaining, limits[index]);
						if (allocations[index].GetUnit() != null && allocations[index].GetUnit().bD())
						{
							allocations[index].SetDestroyPending(false);
						}
					}
					else if (allocations[index].GetUnit() != null && allocations[index].GetUnit().bD())
					{
						allocations[index].SetDestroyPending(true);
					}
				}
				for (int index = 0; index < allocations.Length; index++)
				{
					this.UpdateLinkStarvingLimit(allocations[index], limits[index]);
				}
			}
		}

		/// <summary>
		/// Splits by rate weights and scales the total down so no link exceeds capacity. Example:
		/// total 10, equal weights, capacities 3 and 10: the first link caps the total at 6, giving
		/// 3 and 3.
		/// </summary>
		private void SplitOutflowProportionally(double total)
		{
			if (this.linkAllocations != null)
			{
				if (this.linkAllocations.Count == 1 && this.linkAllocations[0].GetTransfer() != null)
				{
					// A lone allocation gets the full total only if its rate is positive; a zero
					// or NaN rate gives 0.
					this.SetLinkStarvingLimit(this.linkAllocations[0], total * (this.linkAllocations[0].GetRate() > 0.0 ? 1 : 0));
					return;
				}
				LinkAllocation[] allocations = this.linkAllocations.Where(allocation => allocation.GetTransfer() != null).ToArray();
				double totalWeight = 0.0;
				for (int index = 0; index < allocations.Length; index++)
				{
					totalWeight += allocations[index].GetRate();
				}
				double[] shares = new double[allocations.Length];
				double scaledTotal = 0.0;
				double?[] capped = new double?[allocations.Length];
				if (totalWeight > 0.0)
				{
					for (int index = 0; index < allocations.Length; index++)
					{
						shares[index] = allocations[index].GetRate() / totalWeight;
					}
					scaledTotal = total;
					for (int index = 0; index < allocations.Length; index++)
					{
						double capacity = this.GetLinkCapacity(allocations[index]);
						if (scaledTotal * shares[index] > capacity)
						{
							scaledTotal = capacity / shares[index];
							// Only the link that set the latest, lowest total keeps an explicit
							// cap; earlier ones get the scaled value, which is now below their
							// capacity.
							Array.Clear(capped, 0, capped.Length);
							capped[index] = capacity;
						}
					}
				}
				using (this.LockLinks(allocations))
				{
					for (int index = 0; index < allocations.Length; index++)
					{
						if (shares[index] == 0.0)
						{
							this.SetLinkStarvingLimit(allocations[index], 0.0);
						}
						else
						{
							double limit = scaledTotal * shares[index];
							if (capped[index].HasValue)
							{
								limit = capped[index].Value;
							}
							this.UpdateLinkStarvingLimit(allocations[index], limit);
						}
					}
				}
			}
		}

		/// <summary>
		/// Like the equal split, but each round shares what remains by the weights of unsaturated
		/// links, falling back to equal shares when those weights sum to 0. Capacity freed by a
		/// saturated link goes to the others.
		/// </summary>
		private void SplitOutflowWithRedistribution(double total)
		{
			if (this.linkAllocations != null)
			{
				if (this.linkAllocations.Count == 1 && this.linkAllocations[0].GetTransfer() != null)
				{
					this.SetLinkStarvingLimit(this.linkAllocations[0], total);
					return;
				}
				LinkAllocation[] allocations = this.linkAllocations.Where(allocation => allocation.GetTransfer() != null).ToArray();
				double remaining = total;
				int open = allocations.Length;
				double[] limits = new double[allocations.Length];
				bool[] saturated = new bool[allocations.Length];
				while (remaining > 0.0 && open > 0)
				{
					double openWeight = 0.0;
					for (int index = 0; index < allocations.Length; index++)
					{
						if (!saturated[index])
						{
							openWeight += allocations[index].GetRate();
						}
					}
					double[] shares = new double[allocations.Length];
					if (openWeight > 0.0)
					{
						for (int index = 0; index < allocations.Length; index++)
						{
							if (!saturated[index])
							{
								shares[index] = remaining * (allocations[index].GetRate() / openWeight);
							}
						}
					}
					else
					{
						for (int index = 0; index < allocations.Length; index++)
						{
							if (!saturated[index])
							{
								shares[index] = remaining / open;
							}
						}
					}
					bool settled = true;
					for (int index = 0; index < allocations.Length; index++)
					{
						if (!saturated[index])
						{
							double capacity = this.GetLinkCapacity(allocations[index]);
							if (limits[index] + shares[index] > capacity)
							{
								remaining = this.Subtract(remaining, capacity - limits[index]);
								limits[index] = capacity;
								saturated[index] = true;
								settled = false;
								open--;
							}
							else
							{
								remaining = this.Subtract(remaining, shares[index]);
								limits[index] += shares[index];
							}
							// Units with bD() set are marked for a destroy check when their latest
							// share is 0, and unmarked otherwise.
							if (allocations[index].GetUnit() != null && allocations[index].GetUnit().bD())
							{
								allocations[index].SetDestroyPending(shares[index] == 0.0);
							}
						}
					}
					if (settled)
					{
						remaining = 0.0;
					}
				}
				using (this.LockLinks(allocations))
				{
					for (int index = 0; index < allocations.Length; index++)
					{
						this.UpdateLinkStarvingLimit(allocations[index], limits[index]);
					}
				}
			}
		}

		/// <summary>
		/// Acquires each transfer's starvation lock and wraps them in one LA for the caller's using
		/// block.
		/// </summary>
		private IDisposable LockLinks(IEnumerable<LinkAllocation> allocations)
		{
			return new LA(allocations.Select<LinkAllocation, IDisposable>(allocation => ((FlowConstraintBase)allocation.GetTransfer()).AcquireStarvationLock()).ToArray());
		}

		/// <summary>
		/// Starts outflow for the given allocations. It refuses when there is no current request,
		/// the merge cap is 0, the regulator is disabled, maximum rate or yield is 0, or flow is
		/// suspended, and traces the first reason found.
		/// </summary>
		private bool TryStartOutflow(List<LinkAllocation> allocations, AgentMember entity, bool useRequestedRates = false, Token token = null)
		{
			if (this.currentRequest == null || this.MergeConstraint() == 0.0 || !this.EnabledInput().N() || this.MaxFlowRateInput().N() == 0.0 || this.OutputYieldInput().N() == 0.0 || this.flowSuspensionCount > 0)
			{
				if (base.aS().TraceFlag)
				{
					string format = StringResources.asd();
					string message = string.Empty;
					if (this.currentRequest == null)
					{
						message = string.Format(format, this.HierarchicalName, "Current Flow Request", "Nothing");
					}
					else if (this.MergeConstraint() == 0.0)
					{
						message = string.Format(format, this.HierarchicalName, "Current Merge Contraint", "0");
					}
					else if (!this.EnabledInput().N())
					{
						message = string.Format(format, this.HierarchicalName, "Enabled", "False");
					}
					else if (this.MaxFlowRateInput().N() == 0.0)
					{
						message = string.Format(format, this.HierarchicalName, "Current Maximum Flow Rate", "0");
					}
					else if (this.OutputYieldInput().N() == 0.0)
					{
						message = string.Format(format, this.HierarchicalName, "Current Output Yield Factor", "0");
					}
					else if (this.flowSuspensionCount > 0)
					{
						message = string.Format(format, this.HierarchicalName, "Number of Flow Suspensions", this.flowSuspensionCount);
					}
					base.aS().traceMethod(token, ReportKind.Item0, message);
				}
				return false;
			}
			// Station targets are refreshed from the output target, and an entity already at that
			// station is reported to TraceLog.
			if (this.currentRequest.GetTransferType() == Dorvetec.DorvetecEnums.TransferToType.Station)
			{
				if (this.currentRequest.GetOutputTarget() != null)
				{
					this.currentRequest.SetTransferData(this.currentRequest.GetOutputTarget().D());
				}
				if (this.currentRequest.GetAgentMember().bg() == this.currentRequest.GetTransferData())
				{
					TraceLog.A((IObjectRunContext)this, string.Format(StringResources.Mg(), this.currentRequest.GetAgentMember().HierarchicalName, this.currentRequest.GetAgentMember().bg().HierarchicalName, this.HierarchicalName));
				}
			}
			// First pass: each allocation gets a new transfer connector and an output entity.
			// Station units whose bg() is already set count as released and are not handed over.
			LinkAllocation[] starting = allocations.ToArray();
			foreach (LinkAllocation allocation in starting)
			{
				allocation.SetTransfer(new InputFlowConnector(this, null));
				double? initialVolume = null;
				if (this.currentRequest.GetTransferType() == Dorvetec.DorvetecEnums.TransferToType.OutboundLink)
				{
					if (allocation.GetSource() != null)
					{
						initialVolume = ((AssociatedObject)allocation.GetSource()).BI();
					}
					else
					{
						initialVolume = ((AssociatedObject)(this.currentRequest.GetTransferData() as AgentPopulation)).BI();
					}
				}
				// Template order: the passed entity, then the SelectMergeEntity choice, then the
				// current request's own entity.
				AgentMember template = entity ?? this.SelectMergeEntity(this.currentRequest, useRequestedRates) ?? this.currentRequest.GetAgentMember();
				allocation.SetUnit(this.CreateOutputEntity(this.currentRequest, template, initialVolume, allocation.GetSource() != null && allocation.GetSource().By()));
				if (this.currentRequest.GetTransferType() == Dorvetec.DorvetecEnums.TransferToType.Station && allocation.GetUnit().bg() != null)
				{
					allocation.SetReleased(true);
				}
				else
				{
					allocation.SetReleased(false);
				}
			}
			// Second pass runs inside transferGate so that HandleOutboundStarted, reached during
			// the hand-off, skips starvation scheduling.
			using (this.transferGate.b())
			{
				foreach (LinkAllocation allocation in starting)
				{
					Dorvetec.DorvetecEnums.TransferToType transferType = this.currentRequest.GetTransferType();
					if (transferType != Dorvetec.DorvetecEnums.TransferToType.OutboundLink)
					{
						if (transferType == Dorvetec.DorvetecEnums.TransferToType.Station && !allocation.IsReleased())
						{
							(this.currentRequest.GetTransferData() as tB).A(allocation.GetUnit(), this.currentRequest.GetTokenRunSpace());
						}
					}
					else
					{
						AgentPopulation link = allocation.GetSource() != null ? allocation.GetSource() : this.currentRequest.GetTransferData() as AgentPopulation;
						// On By() links the unit goes to the link end opposite its dyI and gets an
						// infinite g() value; other links take the unit directly, and a transfer
						// without positive capacity gets an unbounded volume limit.
						if (link.By())
						{
							ModelNode endNode = allocation.GetUnit().dyI == allocation.GetSource().bB() ? allocation.GetSource().bb() : allocation.GetSource().bB();
							allocation.GetUnit().A(allocation.GetSource(), endNode);
							allocation.GetUnit().K(true);
							allocation.GetUnit().g(double.PositiveInfinity);
							endNode.A(allocation.GetUnit(), this.currentRequest.GetTokenRunSpace());
						}
						else
						{
							link.A(allocation.GetUnit(), this.currentRequest.GetTokenRunSpace());
							if (!allocation.GetTransfer().HasPositiveCapacity())
							{
								((FlowConstraintBase)allocation.GetTransfer()).SetVolumeLimitUnbounded();
							}
						}
					}
					if (!allocation.IsReleased() && allocation.GetUnit() != null)
					{
						allocation.GetUnit().I(true);
					}
				}
			}
			return true;
		}

		public Dorvetec.DorvetecEnums.FlowRateUnitType FlowRateUnit()
		{
			return this.flowRateUnit;
		}

		/// <summary>
		/// Recomputes the inflow total and outflow capacity. Only on a change does it store them,
		/// refresh statistics and run the allocations named by scope. The return value tells
		/// callers whether that work happened.
		/// </summary>
		private bool UpdateRates(UpdateScope scope = UpdateScope.All)
		{
			double flowRate = this.ComputeInflowTotal();
			double mergeRate = this.ComputeOutflowCapacity();
			bool changed = this.currentFlowRate != flowRate || this.currentMergeRate != mergeRate;
			if (changed)
			{
				this.currentFlowRate = flowRate;
				this.currentMergeRate = mergeRate;
				this.UpdateRateStatistics();
				if ((scope & UpdateScope.Allocation) == UpdateScope.Allocation)
				{
					this.AllocateInflow();
				}
				if ((scope & UpdateScope.Rate) == UpdateScope.Rate)
				{
					this.AllocateOutflow();
				}
			}
			return changed;
		}

		/// <summary>
		/// Statistics receive the effective rate in volume and weight terms; two of them are scaled
		/// by the output yield.
		/// </summary>
		private void UpdateRateStatistics()
		{
			double volumeRate = this.GetVolumeFlowRate();
			double weightRate = this.GetWeightFlowRate();
			this.UnitsPassedStatistic().a(volumeRate);
			this.UnitsStartedStatistic().a(weightRate);
			this.VolumePassedStatistic().a(volumeRate * this.outputYieldFactor);
			this.VolumeStartedStatistic().a(weightRate * this.outputYieldFactor);
		}

		private AgentMember FirstAllocatedUnit()
		{
			foreach (LinkAllocation allocation in this.linkAllocations)
			{
				if (allocation.GetUnit() != null)
				{
					return allocation.GetUnit();
				}
			}
			return null;
		}

		/// <summary>
		/// The effective rate is the lower of inflow and outflow. In weight units it is divided by
		/// the first allocated unit's br(), or by 1 without one; rate 10 with br() 2 gives 5.
		/// </summary>
		private double GetVolumeFlowRate()
		{
			double rate = Math.Min(this.CurrentFlowRate(), this.CurrentMergeRate());
			if (this.flowRateUnit == Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate)
			{
				AgentMember unit = this.FirstAllocatedUnit();
				double density = unit != null ? unit.br() : 1.0;
				rate /= density;
			}
			return rate;
		}

		private double GetWeightFlowRate()
		{
			double rate = Math.Min(this.CurrentFlowRate(), this.CurrentMergeRate());
			if (this.flowRateUnit == Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate)
			{
				AgentMember unit = this.FirstAllocatedUnit();
				double density = unit != null ? unit.br() : 1.0;
				rate *= density;
			}
			return rate;
		}

		/// <summary>
		/// Sum of requested inflow rates, capped first by the merge constraint and then by
		/// maxFlowRate.
		/// </summary>
		internal double ComputeInflowTotal()
		{
			double total = 0.0;
			foreach (PendingTransfer inflow in this.inflows)
			{
				total += this.GetRequestedRate(inflow.Request);
			}
			total = Math.Min(total, this.MergeConstraint());
			return Math.Min(total, this.maxFlowRate);
		}

		/// <summary>
		/// Under proportional split, throughput is limited by the link that fills first. Example:
		/// weights 1 and 3, capacities 5 and 9 give 20 and 12, so 12. Otherwise started links'
		/// capacities add up. The result is divided by yield and capped by maxFlowRate.
		/// </summary>
		internal double ComputeOutflowCapacity()
		{
			double capacity = 0.0;
			if (this.outboundItems.Count > 0 && this.currentRequest != null && this.currentRequest.GetTransferType() == Dorvetec.DorvetecEnums.TransferToType.OutboundLink && this.currentRequest.GetOutputFlowStrategy() == Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.SplitFlow && this.currentRequest.GetSplitAllocationRule() == Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeights)
			{
				IEnumerable<LinkAllocation> active = this.linkAllocations.Where(allocation => allocation.GetTransfer() != null);
				if (active.Any())
				{
					double totalWeight = active.Sum(allocation => allocation.GetRate());
					capacity = active.Min(allocation => 1.0 / (allocation.GetRate() / totalWeight) * this.GetLinkCapacity(allocation));
				}
			}
			else
			{
				foreach (LinkAllocation allocation in this.linkAllocations)
				{
					if (allocation.GetTransfer() != null)
					{
						capacity += this.GetLinkCapacity(allocation);
					}
					else if (allocation.GetTransfer() == null && this.currentRequest != null && this.currentRequest.GetOutputFlowStrategy() == Dorvetec.DorvetecEnums.NodeOutputFlowStrategy.SplitFlow && this.currentRequest.GetSplitAllocationRule() == Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeightsWithRedistribution)
					{
						if (allocation.GetSource()?.By() ?? false)
						{
							capacity += double.PositiveInfinity;
						}
					}
				}
			}
			// A yield of 0 or below gives unlimited capacity before the maxFlowRate cap.
			capacity = this.outputYieldFactor > 0.0 ? capacity / this.outputYieldFactor : double.PositiveInfinity;
			return Math.Min(capacity, this.maxFlowRate);
		}

		private double MergeConstraint()
		{
			if (!this.mergeConstraint.HasValue)
			{
				return double.PositiveInfinity;
			}
			return this.mergeConstraint.Value;
		}

		public double CurrentFlowRate()
		{
			if (!this.currentFlowRate.HasValue)
			{
				return 0.0;
			}
			return this.currentFlowRate.Value;
		}

		public bool HasLinkFlow()
		{
			return this.inflows.Count > 0 && this.currentFlowRate.HasValue;
		}

		public double CurrentMergeRate()
		{
			if (!this.currentMergeRate.HasValue)
			{
				return 0.0;
			}
			return this.currentMergeRate.Value;
		}

		public bool HasMergeRate()
		{
			return this.outboundItems.Count > 0 && this.currentMergeRate.HasValue;
		}

		/// <summary>
		/// Flags a stop when the merge cap, enabled state, maximum rate, yield or suspension forbid
		/// flow; it clears the flag otherwise.
		/// </summary>
		private void CheckStopFlows()
		{
			bool stop = this.MergeConstraint() == 0.0 || !this.EnabledInput().N() || this.MaxFlowRateInput().N() == 0.0 || this.OutputYieldInput().N() == 0.0 || this.flowSuspensionCount > 0;
			this.SetStopFlowCheck(stop);
		}

		/// <summary>
		/// Hands over a new token only when moving from no pending stop to a pending one; later
		/// calls just update the flag, which OnStopFlowCheck reads when the token runs.
		/// </summary>
		private void SetStopFlowCheck(bool stop)
		{
			if (stop && !this.stopFlowCheckPending)
			{
				IEventToken token = this.r().a().A();
				token.A((object)this);
				token.A(this.stopFlowHandler);
				this.r().a(token, gq.fbi.CJg);
			}
			this.stopFlowCheckPending = stop;
		}

		/// <summary>
		/// Acts only if a stop is still pending and the blocking condition still holds, then
		/// releases transfers on By() links. Both flags are raised during the loop so
		/// ClearLinkAllocations and RemoveOutboundItem do not interfere.
		/// </summary>
		private void OnStopFlowCheck(IEventToken token)
		{
			if (this.stopFlowCheckPending)
			{
				if (this.MergeConstraint() == 0.0 || !this.EnabledInput().N() || this.MaxFlowRateInput().N() == 0.0 || this.OutputYieldInput().N() == 0.0 || this.flowSuspensionCount > 0)
				{
					this.isStoppingFlows = true;
					this.isReleasingLinks = true;
					foreach (LinkAllocation allocation in this.linkAllocations)
					{
						if (allocation.GetTransfer() != null && allocation.GetSource() != null && allocation.GetSource().By())
						{
							allocation.GetTransfer().ProcessPendingUpdate();
							allocation.GetTransfer()?.Release(false);
						}
					}
					this.isReleasingLinks = false;
					this.isStoppingFlows = false;
				}
				this.stopFlowCheckPending = false;
			}
		}

		/// <summary>
		/// When flow is allowed, starts outflow for allocations without a unit, then updates rates.
		/// </summary>
		private void TryStartIdleLinks()
		{
			if (this.MergeConstraint() > 0.0 && this.EnabledInput().N() && this.MaxFlowRateInput().N() > 0.0 && this.OutputYieldInput().N() > 0.0 && this.flowSuspensionCount == 0)
			{
				List<LinkAllocation> idle = new List<LinkAllocation>(this.linkAllocations.Count);
				foreach (LinkAllocation allocation in this.linkAllocations)
				{
					if (allocation.GetUnit() == null)
					{
						idle.Add(allocation);
					}
				}
				this.TryStartOutflow(idle, null, false, null);
				this.UpdateRates(UpdateScope.All);
			}
		}

		/// <summary>
		/// Invalid yields are logged but still applied. An unchanged value returns early; otherwise
		/// idle links are started and, if rates did not change, statistics and outflow are still
		/// refreshed with the new factor.
		/// </summary>
		private void OnOutputYieldChanged(EvaluationContext context)
		{
			if (double.IsNaN(this.OutputYieldInput().N()) || this.OutputYieldInput().N() < 0.0 || double.IsInfinity(this.OutputYieldInput().N()))
			{
				TraceLog.A((IObjectRunContext)this, string.Format(StringResources.Lw(), this.OutputYieldInput().N(), this.HierarchicalName + ".CurrentOutputYieldFactor"));
			}
			if (this.OutputYieldInput().N() == this.outputYieldFactor)
			{
				return;
			}
			this.outputYieldFactor = this.OutputYieldInput().N();
			this.TryStartIdleLinks();
			if (!this.UpdateRates(UpdateScope.All))
			{
				this.UpdateRateStatistics();
				this.AllocateOutflow();
			}
			this.CheckStopFlows();
		}

		private void OnDesiredEntityChanged(EvaluationContext context)
		{
			AgentMember entity = this.CapacityExpression().ExpressionValue.g() as AgentMember;
			AgentMember desired = entity != null ? ((AgentPopulationObserver)entity).@as().A() as AgentMember : null;
			if (desired == this.desiredOutputEntity)
			{
				return;
			}
			this.desiredOutputEntity = desired;
			this.StopCurrentFlows();
			this.StartNextRequest(null);
		}

		/// <summary>
		/// Invalid values are logged. The effective rate is the input while enabled and not
		/// suspended, otherwise 0.
		/// </summary>
		private void OnMaxFlowRateChanged(EvaluationContext context)
		{
			if (double.IsNaN(this.MaxFlowRateInput().N()) || this.MaxFlowRateInput().N() < 0.0)
			{
				TraceLog.A((IObjectRunContext)this, string.Format(StringResources.LX(), base.aS().A(this.MaxFlowRateInput().N(), this.flowRateUnit).ToString(), base.aS().A(this.flowRateUnit), this.HierarchicalName + ".CurrentMaximumFlowRate"));
			}
			if (this.MaxFlowRateInput().N() == this.maxFlowRate)
			{
				return;
			}
			this.maxFlowRate = this.EnabledInput().N() && this.flowSuspensionCount == 0 ? this.MaxFlowRateInput().N() : 0.0;
			this.TryStartIdleLinks();
			this.UpdateRates(UpdateScope.All);
			this.ResumeWaitingEntities();
			this.CheckStopFlows();
		}

		/// <summary>
		/// Acts on transitions only. Disabling drops the effective rate to 0. Enabling re-resolves
		/// outbound link routes and output targets for queued requests and restarts if the current
		/// request's route changed; otherwise it starts idle links and resumes waiting entities.
		/// </summary>
		private void OnEnabledChanged(EvaluationContext context)
		{
			if (!this.EnabledInput().N() && this.wasEnabled)
			{
				this.maxFlowRate = 0.0;
				this.UpdateRates(UpdateScope.All);
			}
			else if (this.EnabledInput().N() && !this.wasEnabled)
			{
				bool restart = this.InputQueue().am();
				if (this.inputFlowStrategy == Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy.MergeFlows && this.mergeAllocationRule == Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule.ProportionalBasedOnMergeProportions && this.UpdateMergeProportions())
				{
					restart = true;
				}
				using (Fp<TransferRequest>.eul items = this.InputQueue().aM().e())
				{
					while (items.MoveNext())
					{
						TransferRequest request = items.Current.E();
						if (request.GetTransferType() == Dorvetec.DorvetecEnums.TransferToType.OutboundLink)
						{
							// Destination sets are recomputed through Ch.A and compared element by
							// element; a null result also counts as a change.
							CI[] previousDestinations = request.GetTransferData() as CI[];
							if (previousDestinations != null)
							{
								CI[] destinations = Ch.A(request.GetAgentMember(), request.GetAgentMember().dyI, request.GetAgentMember().dyH, request.GetSplitAllocationRule());
								if (destinations == null || !destinations.SequenceEqual(previousDestinations))
								{
									request.SetTransferData(destinations);
									if (request == this.currentRequest)
									{
										restart = true;
									}
								}
							}
							else
							{
								AgentPopulation previousLink = request.GetTransferData() as AgentPopulation;
								AgentPopulation link = Ch.A(request.GetAgentMember(), request.GetAgentMember().dyI, request.GetRoutingRule());
								if (link != previousLink)
								{
									request.SetTransferData(link);
									if (request == this.currentRequest)
									{
										restart = true;
									}
								}
							}
						}
					}
				}
				using (Fp<TransferRequest>.eul items = this.InputQueue().aM().e())
				{
					while (items.MoveNext())
					{
						TransferRequest request = items.Current.E();
						if (request.GetOutputTarget() != null && request.GetOutputTarget().a())
						{
							object previousData = request.GetTransferData();
							request.SetTransferData(request.GetOutputTarget().d());
							if (request == this.currentRequest && request.GetTransferData() != previousData)
							{
								restart = true;
							}
						}
					}
				}
				this.maxFlowRate = this.flowSuspensionCount == 0 ? this.MaxFlowRateInput().N() : 0.0;
				if (restart)
				{
					this.StopCurrentFlows();
					this.StartNextRequest(null);
				}
				else
				{
					this.TryStartIdleLinks();
					this.UpdateRates(UpdateScope.All);
					this.ResumeWaitingEntities();
				}
			}
			this.CheckStopFlows();
			this.wasEnabled = this.EnabledInput().N();
		}

		public int FlowSuspensionCount()
		{
			return this.flowSuspensionCount;
		}

		/// <summary>
		/// Suspensions nest: only the first sets the rate to 0, and flow resumes after the matching
		/// number of EndFlowSuspension calls. For example, two begins followed by one end leave
		/// flow suspended.
		/// </summary>
		public void BeginFlowSuspension()
		{
			this.flowSuspensionCount++;
			if (this.flowSuspensionCount == 1)
			{
				this.maxFlowRate = 0.0;
				this.UpdateRates(UpdateScope.All);
				this.CheckStopFlows();
			}
		}

		public void EndFlowSuspension()
		{
			// Floored at 0, so an extra EndFlowSuspension cannot push the count negative.
			this.flowSuspensionCount = Math.Max(0, this.flowSuspensionCount - 1);
			if (this.flowSuspensionCount == 0)
			{
				this.maxFlowRate = this.EnabledInput().N() ? this.MaxFlowRateInput().N() : 0.0;
				this.TryStartIdleLinks();
				this.UpdateRates(UpdateScope.All);
				this.ResumeWaitingEntities();
			}
		}

		/// <summary>
		/// Gives one unit's part of a total when an outbound link request splits over several
		/// outbound items. Example: Equal with 3 started transfers and total 9 gives 3. With one or
		/// no item, or another transfer type, the whole total comes back.
		/// </summary>
		private double ApportionToUnit(AgentMember unit, double total)
		{
			if (this.currentRequest != null && this.currentRequest.GetTransferType() == Dorvetec.DorvetecEnums.TransferToType.OutboundLink && this.outboundItems.Count > 1)
			{
				IEnumerable<LinkAllocation> unbounded = this.linkAllocations.Where(allocation => allocation.GetTransfer() != null && double.IsInfinity(this.GetLinkCapacity(allocation)));
				LinkAllocation match;
				switch (this.currentRequest.GetSplitAllocationRule())
				{
					case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.Equal:
						match = this.linkAllocations.FirstOrDefault(allocation => allocation.GetUnit() == unit);
						if (match != null)
						{
							return total / this.linkAllocations.Count(allocation => allocation.GetTransfer() != null);
						}
						break;
					case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.PreferredOrderBasedOnLinkWeights:
						// Under preferred order, only the unit on the highest-rate unbounded link
						// receives anything.
						match = unbounded.OrderByDescending(allocation => allocation.GetRate()).FirstOrDefault();
						if (match != null && match.GetUnit() == unit)
						{
							return total;
						}
						return 0.0;
					case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeights:
					case Dorvetec.DorvetecEnums.NodeSplitAllocationRule.ProportionalBasedOnLinkWeightsWithRedistribution:
						double totalWeight = this.linkAllocations.Where(allocation => allocation.GetTransfer() != null).Sum(allocation => allocation.GetRate());
						match = this.linkAllocations.FirstOrDefault(allocation => allocation.GetUnit() == unit);
						if (match != null)
						{
							return total * (match.GetRate() / totalWeight);
						}
						break;
				}
			}
			return total;
		}

		/// <summary>
		/// Recomputed at most once per r().d() value, since GetSupplyFor and GetDemandFor may be
		/// called repeatedly at one time.
		/// </summary>
		private void RefreshInflowTotals()
		{
			if (this.r().d() != this.inflowTotalsTime)
			{
				this.inflowTotalsTime = this.r().d();
				this.inflowVolumeTotal = 0.0;
				foreach (PendingTransfer inflow in this.inflows)
				{
					this.inflowVolumeTotal += inflow.Request.GetAgentMember().CP();
				}
				this.inflowWeightTotal = 0.0;
				foreach (PendingTransfer inflow in this.inflows)
				{
					this.inflowWeightTotal += inflow.Request.GetAgentMember().Cp();
				}
			}
		}

		internal double GetSupplyFor(AgentMember unit)
		{
			this.RefreshInflowTotals();
			return this.ApportionToUnit(unit, this.inflowVolumeTotal) * this.outputYieldFactor;
		}

		internal double GetDemandFor(AgentMember unit)
		{
			this.RefreshInflowTotals();
			return this.ApportionToUnit(unit, this.inflowWeightTotal) * this.outputYieldFactor;
		}

		/// <summary>
		/// Treats infinity minus infinity as 0 instead of NaN, so the water-filling loops can
		/// finish with an unbounded total.
		/// </summary>
		private double Subtract(double value, double amount)
		{
			if (double.IsPositiveInfinity(value) && double.IsPositiveInfinity(amount))
			{
				return 0.0;
			}
			return value - amount;
		}

		/// <summary>
		/// Max-min fair split of available among items capped by their own constraint. Example:
		/// constraints 1, 4 and 5 with 6 available give 1, 2.5 and 2.5. The smallest is filled
		/// first and its unused share flows to the rest.
		/// </summary>
		private void Distribute<T>(IEnumerable<T> items, double available, Func<T, double> constraintOf, Action<T, double> apply)
		{
			double remaining = items.Sum(constraintOf);
			remaining = Math.Min(remaining, available);
			dzl<T, double>[] pairs = items.Select(item => new dzl<T, double>(item, constraintOf(item))).OrderBy(pair => pair.OriginalConstraint).ToArray();
			double[] unmet = pairs.Select(pair => pair.OriginalConstraint).ToArray();
			for (int index = 0; index < pairs.Length; index++)
			{
				int open = unmet.Count(value => value > 0.0);
				if (open > 0)
				{
					double granted = Math.Min(unmet[index] * open, remaining);
					remaining = this.Subtract(remaining, granted);
					double share = granted / open;
					for (int other = 0; other < pairs.Length; other++)
					{
						unmet[other] = Math.Max(0.0, this.Subtract(unmet[other], share));
					}
				}
			}
			for (int index = 0; index < pairs.Length; index++)
			{
				dzl<T, double> pair = pairs[index];
				double leftover = unmet[index];
				double amount = this.Subtract(pair.OriginalConstraint, leftover);
				apply(pair.Item, amount);
			}
		}

		/// <summary>
		/// Divides the outgoing rate by yield to get the inflow to draw, shares it across inflows
		/// by their current amounts, and lets each entity report what it actually gave. Totals feed
		/// the statistics; routed amounts return multiplied by yield.
		/// </summary>
		internal bool TryRouteFlow(double volumeRate, double weightRate, out double volumeRouted, out double weightRouted)
		{
			volumeRouted = 0.0;
			weightRouted = 0.0;
			if (this.inflows.Count > 0)
			{
				double totalVolume = 0.0;
				double totalWeight = 0.0;
				double routedVolume = 0.0;
				double routedWeight = 0.0;
				double available = 0.0;
				switch (this.flowRateUnit)
				{
					case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
						available = volumeRate / this.outputYieldFactor;
						break;
					case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
						available = weightRate / this.outputYieldFactor;
						break;
				}
				this.Distribute<PendingTransfer>(this.inflows, available, this.GetInflowAmount, (inflow, amount) =>
				{
					double volumeAmount = 0.0;
					double weightAmount = 0.0;
					// The first allocated unit's br(), or 1 without a unit, converts between
					// volume and weight.
					AgentMember unit = this.FirstAllocatedUnit();
					double density = unit != null ? unit.br() : 1.0;
					switch (this.flowRateUnit)
					{
						case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
							inflow.Request.GetAgentMember().A(amount, out volumeAmount);
							routedVolume += volumeAmount;
							weightAmount = volumeAmount * density;
							break;
						case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
							inflow.Request.GetAgentMember().a(amount, out weightAmount);
							routedWeight += weightAmount;
							volumeAmount = weightAmount / density;
							break;
					}
					totalVolume += volumeAmount;
					totalWeight += weightAmount;
				});
				volumeRouted = routedVolume * this.outputYieldFactor;
				weightRouted = routedWeight * this.outputYieldFactor;
				if (totalVolume > 0.0 || totalWeight > 0.0)
				{
					Hs unitsPassed = this.UnitsPassedStatistic();
					unitsPassed.A(unitsPassed.j() + totalVolume);
					Hs unitsStarted = this.UnitsStartedStatistic();
					unitsStarted.A(unitsStarted.j() + totalWeight);
					Hs volumePassed = this.VolumePassedStatistic();
					volumePassed.A(volumePassed.j() + totalVolume * this.outputYieldFactor);
					Hs volumeStarted = this.VolumeStartedStatistic();
					volumeStarted.A(volumeStarted.j() + totalWeight * this.outputYieldFactor);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each delta measures growth of a statistic since the baseline saved by Initialize.
		/// </summary>
		public double UnitsPassedDelta()
		{
			return this.UnitsPassedStatistic().j() - this.unitsPassedBaseline;
		}

		public double VolumePassedDelta()
		{
			return this.VolumePassedStatistic().j() - this.volumePassedBaseline;
		}

		public double UnitsStartedDelta()
		{
			return this.UnitsStartedStatistic().j() - this.unitsStartedBaseline;
		}

		public double VolumeStartedDelta()
		{
			return this.VolumeStartedStatistic().j() - this.volumeStartedBaseline;
		}

		/// <summary>
		/// The passed and started values are reported with scope 1 when positive. The other two get
		/// scope 0 when they equal the matching passed or started value.
		/// </summary>
		public override void GetReportedStatistics(IStatisticsArchive archive)
		{
			if (base.ar())
			{
				archive.ReportStatistic(Bn.aOr, BO.aoc, BN.anv, (IDataSourceInfoProvider)this, this.VolumePassedDelta(), (string)null, (ReportScope)(this.VolumePassedDelta() > 0.0 ? 1 : 0), Dorvetec.DorvetecEnums.UnitType.Volume);
				archive.ReportStatistic(Bn.aOs, BO.aoc, BN.anv, (IDataSourceInfoProvider)this, this.VolumeStartedDelta(), (string)null, (ReportScope)(this.VolumeStartedDelta() > 0.0 ? 1 : 0), Dorvetec.DorvetecEnums.UnitType.Weight);
				archive.ReportStatistic(Bn.aOR, BO.aoc, BN.anv, (IDataSourceInfoProvider)this, this.UnitsPassedDelta(), (string)null, (ReportScope)(this.UnitsPassedDelta() == this.VolumePassedDelta() ? 0 : 1), Dorvetec.DorvetecEnums.UnitType.Volume);
				archive.ReportStatistic(Bn.aOS, BO.aoc, BN.anv, (IDataSourceInfoProvider)this, this.UnitsStartedDelta(), (string)null, (ReportScope)(this.UnitsStartedDelta() == this.VolumeStartedDelta() ? 0 : 1), Dorvetec.DorvetecEnums.UnitType.Weight);
				base.GetReportedStatistics(archive);
			}
		}

		/// <summary>
		/// With initializeState, the queue gets its ranking and the CancelRequest callback, the
		/// modes are read, and the inputs are seeded, which fires their change callbacks. With
		/// resetStatistics, current statistic values become the new baselines.
		/// </summary>
		public override void Initialize(bool initializeState, bool resetStatistics)
		{
			base.Initialize(initializeState, resetStatistics);
			if (initializeState)
			{
				this.InputQueue().A((Dorvetec.DorvetecEnums.QueueRanking)this.regulatorInstance.GetFlowRequestRankingRule().A((IObjectRunContext)this, this.dxS), this.regulatorInstance.GetFlowRequestRankingExpression(), new Action<IObjectRunContext, NO<TransferRequest>>(this.CancelRequest));
				this.flowRateUnit = (Dorvetec.DorvetecEnums.FlowRateUnitType)this.regulatorInstance.GetFlowRateUnitType().A((IObjectRunContext)this, this.dxS);
				this.inputFlowStrategy = (Dorvetec.DorvetecEnums.RegulatorInputFlowStrategy)this.regulatorInstance.GetInputFlowControlMode().A((IObjectRunContext)this, this.dxS);
				this.mergeMatchingRule = (Dorvetec.DorvetecEnums.RegulatorMergeMatchingRule)this.regulatorInstance.GetFlowMergeMatchingRule().A((IObjectRunContext)this, this.dxS);
				this.mergeAllocationRule = (Dorvetec.DorvetecEnums.RegulatorMergeAllocationRule)this.regulatorInstance.GetFlowMergeAllocationRule().A((IObjectRunContext)this, this.dxS);
				this.MaxFlowRateInput().a((double)this.regulatorInstance.GetInitialMaximumFlowRate().F(this, this.dxS));
				this.OutputYieldInput().a((double)this.regulatorInstance.GetInitialOutputYieldFactor().F(this, this.dxS));
				this.CapacityExpression().ExpressionValue = (ExpressionResult)(ElementRunSpaceBase)Jf.A<AgentMember>((IObjectRunContext)this, (Attachment)this.regulatorInstance.GetInitialDesiredOutputEntityType(), true, false);
				this.EnabledInput().A(this.regulatorInstance.GetInitiallyEnabled().F(this, this.dxS).A() > 0.0);
			}
			if (resetStatistics)
			{
				this.unitsPassedBaseline = this.UnitsPassedStatistic().j();
				this.volumePassedBaseline = this.VolumePassedStatistic().j();
				this.unitsStartedBaseline = this.UnitsStartedStatistic().j();
				this.volumeStartedBaseline = this.VolumeStartedStatistic().j();
			}
		}

		/// <summary>
		/// Stops flows for Option1 or Option2, disposes the reselect token, withdraws the other
		/// tokens and resets every cache, flag and list before the base clear.
		/// </summary>
		public override void Clear(SeizeState state)
		{
			if (state == SeizeState.Option1 || state == SeizeState.Option2)
			{
				this.StopCurrentFlows();
			}
			if (this.reselectEvent != null)
			{
				base.aS().Z().A(this.reselectEvent);
				this.reselectEvent = null;
			}
			this.inflowTotalsTime = -1.0;
			this.inflowVolumeTotal = 0.0;
			this.inflowWeightTotal = 0.0;
			this.desiredOutputEntity = null;
			this.usesLinkWeights = null;
			this.isReselecting = false;
			this.inflowAllocationRequested = false;
			this.isAllocatingInflow = false;
			this.wasEnabled = false;
			this.stopFlowCheckPending = false;
			this.isStoppingFlows = false;
			this.isReleasingLinks = false;
			if (this.starvationAllocationEvent != null)
			{
				this.r().F(this.starvationAllocationEvent);
			}
			if (this.refreshLinksEvent != null)
			{
				this.r().F(this.refreshLinksEvent);
			}
			if (this.outboundUpdateEvent != null)
			{
				this.r().F(this.outboundUpdateEvent);
			}
			if (this.finishTransferEvent != null)
			{
				this.r().F(this.finishTransferEvent);
			}
			this.currentFlowRate = null;
			this.mergeConstraint = null;
			this.currentMergeRate = null;
			this.currentRequest = null;
			this.maxFlowRate = 0.0;
			this.flowSuspensionCount = 0;
			this.forcedOutputEntity = null;
			this.outputYieldFactor = 0.0;
			this.linkAllocations.Clear();
			this.inflows.Clear();
			this.outboundItems.Clear();
			this.newRequests.Clear();
			this.pendingHead = null;
			this.hasPendingHead = false;
			base.Clear(state);
		}

		/// <summary>
		/// Runs inside allocationGate so that starvation scheduling reached during this update
		/// takes the r().A path.
		/// </summary>
		private void OnAllocateStarvations(IEventToken token)
		{
			lJ.gtt? scope = base.aS().CK()?.a(this.HierarchicalName + " (AllocatedOutboundStarvationsAndUpdateCurrentFlowRateItem Event)", this.csT);
			try
			{
				using (this.allocationGate.b())
				{
					this.UpdateRates(UpdateScope.Allocation);
					this.AllocateOutflow();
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

		private void OnRefreshLinks(IEventToken token)
		{
			this.TryStartIdleLinks();
		}

		/// <summary>
		/// The inflow entity's current CP() or Cp() amount, chosen by flowRateUnit; Distribute uses
		/// it as each inflow's constraint.
		/// </summary>
		private double GetInflowAmount(PendingTransfer inflow)
		{
			switch (this.flowRateUnit)
			{
				case Dorvetec.DorvetecEnums.FlowRateUnitType.VolumeFlowRate:
					return inflow.Request.GetAgentMember().CP();
				case Dorvetec.DorvetecEnums.FlowRateUnitType.WeightFlowRate:
					return inflow.Request.GetAgentMember().Cp();
				default:
					return 0.0;
			}
		}

		/// <summary>
		/// Per-type tally for SelectMergeEntity: total weight, first entity seen and its queue
		/// position.
		/// </summary>
		private struct WeightedCandidate
		{
			public readonly double Weight;
			public readonly AgentMember Unit;
			public readonly int Order;

			public WeightedCandidate(double weight, AgentMember unit, int order)
			{
				this.Weight = weight;
				this.Unit = unit;
				this.Order = order;
			}
		}

		/// <summary>
		/// Pairs an inflow connector with the request it serves, so rate lookups reach the
		/// request's entity.
		/// </summary>
		private struct PendingTransfer
		{
			public readonly TransferRequest Request;
			public readonly OutputFlowConnector Flow;

			public PendingTransfer(TransferRequest request, OutputFlowConnector flow)
			{
				this.Request = request;
				this.Flow = flow;
			}
		}

		/// <summary>
		/// One outgoing destination: optional source link and weight rate, the output unit, its
		/// transfer connector and a released flag. It also carries the deferred checks scheduled on
		/// the unit.
		/// </summary>
		private class LinkAllocation
		{
			public readonly Regulator owner;
			private readonly AgentPopulation source;
			private readonly double rate;
			private AgentMember unit;
			private bool released;
			private InputFlowConnector transfer;
			private readonly RowChangedHandler unitCheckHandler;
			private bool destroyPending;
			private readonly RowChangedHandler destroyCheckHandler;
			private static readonly Action<object, AgentPopulationObserver> unitDestroyedHandler = new Action<object, AgentPopulationObserver>(OnUnitDestroyed);

			/// <summary>
			/// Without a source the rate is NaN, which proportional splitting treats as no weight.
			/// </summary>
			public LinkAllocation(Regulator owner) : this(null, double.NaN, owner)
			{
			}

			public LinkAllocation(AgentPopulation source, double rate, Regulator owner)
			{
				this.owner = owner;
				this.source = source;
				this.rate = rate;
				this.unitCheckHandler = new RowChangedHandler(this.OnUnitRateCheck);
				this.destroyCheckHandler = new RowChangedHandler(this.OnDestroyCheck);
			}

			public AgentPopulation GetSource()
			{
				return this.source;
			}

			public double GetRate()
			{
				return this.rate;
			}

			public AgentMember GetUnit()
			{
				return this.unit;
			}

			/// <summary>
			/// Replacing the unit moves the destroyed handler. A new unit on a By() source gets a
			/// rate check queued; on other sources it is marked for a destroy check.
			/// </summary>
			public void SetUnit(AgentMember value)
			{
				if (this.unit != null)
				{
					((AgentPopulationObserver)this.unit).A((object)this);
				}
				this.unit = value;
				if (this.unit != null)
				{
					if (this.GetTransfer() != null)
					{
						this.GetTransfer().ResolveTraceName(this.unit);
					}
					if (this.source != null)
					{
						if (this.source.By())
						{
							this.unit.r().A((object)this.unit, this.unitCheckHandler, gq.fbi.CJG);
						}
						else
						{
							this.SetDestroyPending(true);
						}
					}
					this.unit.A(this, unitDestroyedHandler);
				}
			}

			private static void OnUnitDestroyed(object owner, AgentPopulationObserver entity)
			{
				(owner as LinkAllocation).SetUnit(null);
			}

			public bool IsReleased()
			{
				return this.released;
			}

			public void SetReleased(bool value)
			{
				this.released = value;
			}

			public InputFlowConnector GetTransfer()
			{
				return this.transfer;
			}

			public void SetTransfer(InputFlowConnector value)
			{
				this.transfer = value;
			}

			/// <summary>
			/// Runs only for the still-current unit when bD() is set and Ch() is false, setting its
			/// g() value from bX().
			/// </summary>
			private void OnUnitRateCheck(IEventToken token)
			{
				AgentMember entity = token.C() as AgentMember;
				if (entity != null && this.unit == entity && this.unit.bD() && !this.unit.Ch())
				{
					this.unit.g(this.unit.bX());
				}
			}

			/// <summary>
			/// Queues a check only on the change from not pending to pending; clearing the flag
			/// cancels its effect because OnDestroyCheck reads it.
			/// </summary>
			internal void SetDestroyPending(bool pending)
			{
				if (pending && !this.destroyPending)
				{
					this.unit.r().A((object)this.unit, this.destroyCheckHandler, gq.fbi.CJH);
				}
				this.destroyPending = pending;
			}

			/// <summary>
			/// Destroys the unit only if it is still the current one with zero aV().j() and bY().
			/// It must also have bD() set or still sit on a non-By() source with a nonzero ar().j()
			/// value; the flag is cleared in any case.
			/// </summary>
			private void OnDestroyCheck(IEventToken token)
			{
				lJ.gtt? scope = this.owner.aS().CK()?.a(this.owner.HierarchicalName + " (DoDestroyEntityCheck Event)", this.owner.csT);
				try
				{
					if (this.destroyPending)
					{
						AgentMember entity = token.C() as AgentMember;
						if (this.unit != null && this.unit == entity && this.unit.aV().j() == 0.0 && this.unit.bY() == 0.0)
						{
							if (this.unit.bD() || this.source != null && !this.source.By() && this.unit.bj() == this.source && ((AgentPopulationObserver)this.unit).ar().j() != 0.0)
							{
								((AgentPopulationObserver)this.unit).@as().A((AgentPopulationObserver)this.unit, (Token)null, true);
							}
						}
						this.destroyPending = false;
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
			/// Dropping the unit also removes its destroyed handler.
			/// </summary>
			public void Reset()
			{
				this.SetUnit(null);
				this.SetTransfer(null);
			}
		}

		/// <summary>
		/// Bit flags for UpdateRates: Allocation runs AllocateInflow, Rate runs AllocateOutflow,
		/// and All runs both.
		/// </summary>
		[Flags]
		private enum UpdateScope
		{
			Allocation = 1,
			Rate = 2,
			All = 3
		}
	}
}
