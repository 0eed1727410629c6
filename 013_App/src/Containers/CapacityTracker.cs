/*
 * Tracks one resource object's capacity, allocated amount and utilized amount over time, keeping
 * time-weighted integrals, minimums and maximums so averages and a utilization percentage can be
 * read at any moment. Capacity is either fixed at Initialize or follows a work schedule; schedule
 * changes reach the tracker through the owner's element data, and each capacity change reruns
 * pending seize requests and, when capacity grows, tries to allocate from the owner's queue.
 * Allocation walks that queue either in ranking order or through a dynamic selection rule over a
 * CandidateSet, and restarts its scan when a request is added or cancelled during the walk.
 * Reservations per reserving object hold back capacity, and AvailableCapacity (unallocated minus
 * reserved) raises an event when it moves. Each UpdateUtilization call consults
 * ResourceStateMachine, or an attached external state, to decide how much counts as utilized and
 * to adjust idle and usage cost rates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Model;
using App.Storage;
using App.Support2;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Engine;
using Parsing;
using Resources;
using Dorvetec.Containers;
using Dorvetec.Engine.Resources;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using ResourceSeizing;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace Containers;

/// <summary>
/// One tracker belongs to one owner object; the state machine, schedule handlers and queue
/// callbacks created in the constructor and Initialize all point back to this instance.
/// </summary>
internal class CapacityTracker
{
	/// <summary>
	/// Time-source reading at which statistics were last reset; the three Average properties divide
	/// their integrals by the time elapsed since this mark.
	/// </summary>
	private double statisticsStartTime;

	/// <summary>
	/// Running area under the Capacity curve up to capacityIntegralTime; ComputeCumulativeCapacity
	/// extends it to the present using the Capacity held since that mark.
	/// </summary>
	private double capacityIntegral;

	private double capacityIntegralTime;

	/// <summary>
	/// Same pairing as the capacity integral, for AllocatedCapacity; maintained by AllocateCapacity
	/// and ComputeCumulativeAllocation.
	/// </summary>
	private double allocatedIntegral;

	private double allocatedIntegralTime;

	/// <summary>
	/// Same pairing again, for Utilized; maintained by UtilizeCapacity and
	/// ComputeCumulativeUtilization.
	/// </summary>
	private double utilizedIntegral;

	private double utilizedIntegralTime;

	/// <summary>
	/// Listeners told by RaiseStateChanged; filled through the AddAvailableCapacityChangedHandler
	/// overload that takes ResourceStateChangeArgs handlers.
	/// </summary>
	private EventHandler<ResourceStateChangeArgs> stateChanged;

	/// <summary>
	/// Scheduled item whose handler reruns AllocateFromQueue; UpdateAllocationRegistration,
	/// UnregisterAllocationRequest and AllocateFromQueue all hand it to the time source depending
	/// on whether it is already linked.
	/// </summary>
	private readonly ScheduledItem allocationEvent;

	/// <summary>
	/// Created in Initialize only when a dynamic selection rule exists; the dynamic branch of
	/// AllocateFromQueue is entered only in that case, so the field is non-null whenever it is
	/// used.
	/// </summary>
	private CandidateSet candidateSet;

	private readonly ProcessFlow evaluatingSeizeProcess;

	/// <summary>
	/// Set by RequestAllocation and CancelAllocationRequest; AllocateFromQueue clears it before a
	/// scan and checks it after each TryProceed, so a queue edit made during the scan makes the
	/// outer loop start the scan again instead of proceeding with a stale item.
	/// </summary>
	private bool queueChanged;

	private readonly ReadOnlyList<ResourceSeizure> seizeRequestsView;

	private readonly ReadOnlyList<VisitRequest> visitRequestsView;

	/// <summary>
	/// Cached result of IsAvailable; null means it must be recomputed, and UpdateUtilization(true)
	/// sets it back to null.
	/// </summary>
	private bool? isAvailableCache;

	/// <summary>
	/// Until EnableAvailabilityTracking runs, IsAvailable returns false without looking at
	/// capacity.
	/// </summary>
	private bool availabilityTrackingEnabled;

	private readonly ReadOnlyList<TravelRequest> reservationsView;

	/// <summary>
	/// Backing field of AvailableCapacity; the initial branch of ChangeCapacity writes it directly
	/// so the first assignment raises no availableCapacityChanged event.
	/// </summary>
	private double availableCapacity;

	private EventHandler<RouteCostEventArgs> availableCapacityChanged;

	/// <summary>
	/// These four flags are fixed in Initialize and gate all cost work in UpdateUtilization,
	/// CapacityCost and ComputePrimaryCost, so costs stay zero until Initialize has run with
	/// configure set.
	/// </summary>
	private bool hasCapacityCost;

	private bool hasSecondaryCost;

	private bool hasUsageCost;

	/// <summary>
	/// True when some activity run space under the owner carries its own usage cost rate; it makes
	/// UpdateUtilization recompute per-seizure costs even without a resource usage rate.
	/// </summary>
	private bool hasActivityUsageCost;

	/// <summary>
	/// Time-source reading at which CostRate last changed; ApplyCostChange and TotalCost multiply
	/// CostRate by the time since this mark.
	/// </summary>
	private double costRateTime;

	private double accumulatedCost;

	private double secondaryCostRateTime;

	private double accumulatedSecondaryCost;

	/// <summary>
	/// Kept as one delegate instance so that the += in RequestAllocation and the -= in
	/// CancelAllocationRequest refer to the same handler.
	/// </summary>
	private readonly EventHandler<ConstraintEventArgs> constraintChangedHandler;

	private readonly List<ResourceSeizure> seizeRequests = new List<ResourceSeizure>();

	/// <summary>
	/// Work list for ReevaluateSeizures; RemoveSeizeRequest also removes from it, so a seizure
	/// dropped while another seizure's process runs is not reevaluated.
	/// </summary>
	private readonly List<ResourceSeizure> pendingReevaluation = new List<ResourceSeizure>(0);

	private readonly List<VisitRequest> visitRequests = new List<VisitRequest>(0);

	private readonly List<TravelRequest> reservations = new List<TravelRequest>(0);

	/// <summary>
	/// Total reserved per reserving object; AdjustReservedFor keeps only positive totals, so an
	/// object without an entry has nothing reserved.
	/// </summary>
	private readonly Dictionary<ObjectRunSpace, double> reservedByObject = new Dictionary<ObjectRunSpace, double>();

	/// <summary>
	/// Wires the tracker to its owner: the state machine, the capacity-state subscription, an
	/// inactive allocation event, read-only views over the internal lists, and the optional
	/// interface processes of the owner's facility model.
	/// </summary>
	public CapacityTracker(ObjectRunSpace owner)
	{
		Owner = owner;
		ResourceState = new ResourceStateMachine(this);
		ResourceState.StateChanged += OnResourceStateChanged;
		// Capacity changes made to the owner's element data, for example by a schedule, come back
		// through OnCapacityStateChanged.
		Owner.GetElementData().SubscribeStateChange(new ContextAction(OnCapacityStateChanged), (StateRunSpace.ArrayIndex?)null);
		allocationEvent = ((ElementRunSpace)Owner).GetRunSpaceContext().GetModelRecord().A();
		// The event starts inactive and with OnAllocationEvent as its handler; it is only handed
		// to the time source later, by UpdateAllocationRegistration or
		// UnregisterAllocationRequest.
		allocationEvent.IsActive(false);
		allocationEvent.Handler(new BreakpointHandler(OnAllocationEvent));
		// The views wrap the live lists, so callers see later additions and removals without being
		// able to edit the lists.
		seizeRequestsView = ItemSetFactory.A<ResourceSeizure>(seizeRequests);
		visitRequestsView = ItemSetFactory.A<VisitRequest>(visitRequests);
		reservationsView = ItemSetFactory.A<TravelRequest>(reservations);
		constraintChangedHandler = new EventHandler<ConstraintEventArgs>(OnConstraintChanged);
		// Each interface process below is looked up on the facility model and resolved for this
		// owner; when the model defines none, the matching property or field stays null and the ?.
		// calls elsewhere skip it.
		FacilityModel facility = Resource.definition as FacilityModel;
		ProcessElement newSeizeProcess = facility.GetInterfaceProcess(ObjectInterfaceProcess.OnNewSeizeRequest);
		OnNewSeizeProcess = ((Element)newSeizeProcess)?.GetRunSpace(Owner) as ProcessFlow;
		ProcessElement capacityChangedProcess = facility.GetInterfaceProcess(ObjectInterfaceProcess.OnCapacityChanged);
		OnCapacityChangedProcess = ((Element)capacityChangedProcess)?.GetRunSpace(Owner) as ProcessFlow;
		ProcessElement reservationCancelledProcess = facility.GetInterfaceProcess(ObjectInterfaceProcess.OnCapacityReservationCancelled);
		OnReservationCancelledProcess = ((Element)reservationCancelledProcess)?.GetRunSpace(Owner) as ProcessFlow;
		ProcessElement capacityAllocatedProcess = facility.GetInterfaceProcess(ObjectInterfaceProcess.OnCapacityAllocated);
		OnCapacityAllocatedProcess = ((Element)capacityAllocatedProcess)?.GetRunSpace(Owner) as ProcessFlow;
		ProcessElement capacityReleasedProcess = facility.GetInterfaceProcess(ObjectInterfaceProcess.OnCapacityReleased);
		OnCapacityReleasedProcess = ((Element)capacityReleasedProcess)?.GetRunSpace(Owner) as ProcessFlow;
		ProcessElement evaluatingProcess = facility.GetInterfaceProcess(ObjectInterfaceProcess.OnEvaluatingSeizeRequest);
		evaluatingSeizeProcess = ((Element)evaluatingProcess)?.GetRunSpace(Owner) as ProcessFlow;
	}

	/// <summary>
	/// configure reads the model's properties and sets capacity, ranking, selection rule and cost
	/// flags; resetStatistics restarts all integrals, extremes and cost totals from the current
	/// values. The two can run independently, but capacity and cost flags are only meaningful after
	/// a configure pass.
	/// </summary>
	internal void Initialize(bool configure, bool resetStatistics)
	{
		if (configure)
		{
			CapacityType = (CapacityType)Resource.Cl().A((IRunSpaceContext)Owner, Owner.ParentObjectRunSpace2);
			switch (CapacityType)
			{
			case CapacityType.Fixed:
				// Fixed capacity is floored, so an initial value of 2.7 gives 2 units.
				InitialCapacity = Math.Floor((double)Resource.InitialCapacityProperty().F(Owner, Owner.ParentObjectRunSpace2));
				break;
			case CapacityType.WorkSchedule:
			{
				WorkSchedule schedule = Resource.InitialWorkScheduleProperty().FindSchedule((IRunSpaceContext)null, Owner.ParentObjectRunSpace2);
				AttachSchedule(schedule);
				// A schedule-driven capacity starts at the floored current schedule value; with no
				// schedule attached it starts at zero.
				InitialCapacity = CapacityDefinition != null ? Math.Floor(CapacityDefinition.GetCurrentValue()) : 0.0;
				break;
			}
			}
			// ForceReleaseQueueItem is handed over with the ranking so queue items can be
			// force-released through the queue.
			Owner.IsRoot().SetRanking((QueueRanking)Resource.RankingRuleProperty().A((IRunSpaceContext)Owner, Owner.ParentObjectRunSpace2), Resource.RankingExpressionProperty(), ForceReleaseQueueItem);
			SelectionRule = SelectionRuleEntry.Create((IRunSpaceContext)Owner, Resource.DynamicSelectionRuleProperty());
			// A CandidateSet and its proxy run space are built only when a dynamic selection rule
			// exists; static ranking needs neither.
			if (SelectionRule.GetRule() != null)
			{
				ElementRunSpaceProxy proxy = ((ElementRunSpace)Owner).GetRunSpaceContext().GetRunSpacePool().A(Owner, (ElementRunSpace)null, SelectionRule.GetRunSpace(), (RefSetCache)null);
				candidateSet = new CandidateSet(Owner, SelectionRule, proxy);
			}
			Owner.UpdateLogResourceUsage();
			// Each flag is the negation of the property's a(...) result for this owner, and
			// decides whether that cost is ever computed.
			hasCapacityCost = !Resource.ResourceIdleCostRateProperty().a((IRunSpaceContext)Owner, Owner.ParentObjectRunSpace2);
			hasSecondaryCost = !Resource.ResourceCostPerUseProperty().a((IRunSpaceContext)Owner, Owner.ParentObjectRunSpace2);
			hasUsageCost = !Resource.ResourceUsageCostRateProperty().a((IRunSpaceContext)Owner, Owner.ParentObjectRunSpace2);
			hasActivityUsageCost = false;
			// Stops at the first activity with a usage cost rate, since one is enough to set the
			// flag.
			if (Owner.ElementRunSpaces != null)
			{
				foreach (ElementRunSpace runSpace in Owner.ElementRunSpaces)
				{
					if (runSpace is ActivityRunSpace activity && !(activity.Definition as ActivityElement).GetResourceUsageCostRate().a((IRunSpaceContext)activity, activity.ParentObjectRunSpace2))
					{
						hasActivityUsageCost = true;
						break;
					}
				}
			}
			// Runs after the cost flags are set because ChangeCapacity calls UpdateUtilization,
			// which reads them; the initial flag makes it set Capacity to InitialCapacity outright
			// instead of adding it.
			ChangeCapacity(InitialCapacity, true);
			if (Owner.IsTracked())
			{
				((ElementRunSpace)Owner).GetRunSpaceContext().LogObjectEvent(Owner);
			}
		}
		// Extremes restart at the current values and every integral and cost total restarts at
		// zero with its time mark at the current time-source reading, so averages cover only the
		// time after this reset.
		if (resetStatistics)
		{
			Owner.IsRoot().ClearStatistics();
			MinCapacity = Capacity;
			MaxCapacity = Capacity;
			capacityIntegral = 0.0;
			capacityIntegralTime = Owner.GetTimeSource().d();
			MinAllocated = AllocatedCapacity;
			MaxAllocated = AllocatedCapacity;
			CumulativeAllocation = 0.0;
			allocatedIntegral = 0.0;
			allocatedIntegralTime = Owner.GetTimeSource().d();
			MinUtilized = Utilized;
			MaxUtilized = Utilized;
			utilizedIntegral = 0.0;
			utilizedIntegralTime = Owner.GetTimeSource().d();
			accumulatedCost = 0.0;
			costRateTime = Owner.GetTimeSource().d();
			accumulatedSecondaryCost = 0.0;
			secondaryCostRateTime = Owner.GetTimeSource().d();
			statisticsStartTime = Owner.GetTimeSource().d();
		}
	}

	public ObjectRunSpace Owner
	{
		get;
		private set;
	}

	public AttachedObjectType Resource => Owner.Definition as AttachedObjectType;

	public CapacityType CapacityType
	{
		get;
		private set;
	}

	public double InitialCapacity
	{
		get;
		private set;
	}

	public double Capacity
	{
		get;
		private set;
	}

	public double PreviousCapacity
	{
		get;
		private set;
	}

	/// <summary>
	/// With a schedule attached this is the schedule's current value, unfloored, which can differ
	/// from Capacity until the change has flowed through the element data; GetNextCapacity returns
	/// it.
	/// </summary>
	public double EffectiveCapacity()
	{
		if (CapacityDefinition == null)
		{
			return Capacity;
		}
		return CapacityDefinition.GetCurrentValue();
	}

	public double LastCapacity
	{
		get;
		private set;
	}

	/// <summary>
	/// Time since LastCapacity, which ChangeCapacity and ApplyCapacityFromState stamp on every
	/// capacity change.
	/// </summary>
	public double TimeSinceLastCapacity => Owner.GetTimeSource().d() - LastCapacity;

	/// <summary>
	/// Without a schedule no change is expected, so the deadline is positive infinity and
	/// TimeUntilDeadline is infinite too.
	/// </summary>
	public double CapacityDeadline()
	{
		if (CapacityDefinition == null)
		{
			return double.PositiveInfinity;
		}
		return Owner.GetTimeSource().d() + CapacityDefinition.GetTimeToNextChange();
	}

	public double TimeUntilDeadline()
	{
		return CapacityDeadline() - Owner.GetTimeSource().d();
	}

	/// <summary>
	/// Time-weighted mean since the last statistics reset; for example an integral of 30 over 10
	/// time units gives 3. With no elapsed time it falls back to the current Capacity to avoid
	/// dividing by zero.
	/// </summary>
	public double AverageCapacity
	{
		get
		{
			double elapsed = Owner.GetTimeSource().d() - statisticsStartTime;
			if (elapsed <= 0.0)
			{
				return Capacity;
			}
			return ComputeCumulativeCapacity() / elapsed;
		}
	}

	public double MinCapacity
	{
		get;
		private set;
	}

	public double MaxCapacity
	{
		get;
		private set;
	}

	/// <summary>
	/// Applies a capacity delta, or with initial set assigns the value outright. Both paths refresh
	/// extremes, time marks, element data and utilization; only the non-initial path raises the
	/// capacity-change hooks, reruns seizures and tries to allocate.
	/// </summary>
	internal void ChangeCapacity(double change, bool initial = false)
	{
		// A result that is NaN or negative is replaced by a change of -Capacity, taking capacity
		// to zero; for example Capacity 3 with change -5 gives -2, a warning, and Capacity 0.
		if (!ValidateCapacity(Capacity + change))
		{
			change = -Capacity;
		}
		if (!initial)
		{
			// The integral is closed at the old Capacity before Capacity changes; doing it
			// afterwards would credit the whole elapsed span to the new value.
			capacityIntegral = ComputeCumulativeCapacity();
			PreviousCapacity = Capacity;
			if (double.IsPositiveInfinity(change))
			{
				Capacity = double.PositiveInfinity;
			}
			else
			{
				Capacity = Capacity + change;
			}
			if (Capacity > MaxCapacity)
			{
				MaxCapacity = Capacity;
			}
			if (Capacity < MinCapacity)
			{
				MinCapacity = Capacity;
			}
			// Setting the property here raises availableCapacityChanged if the value moved; the
			// initial branch below writes the field and raises nothing.
			AvailableCapacity = UnallocatedCapacity - ReservedAmount;
		}
		else
		{
			PreviousCapacity = change;
			Capacity = change;
			MaxCapacity = change;
			MinCapacity = change;
			availableCapacity = UnallocatedCapacity - ReservedAmount;
		}
		LastCapacity = Owner.GetTimeSource().d();
		capacityIntegralTime = Owner.GetTimeSource().d();
		if (!initial)
		{
			// The non-initial path writes the value through SetDoubleValue; because Capacity
			// already holds the new value, OnCapacityStateChanged finds them equal if that write
			// notifies it and does not apply the change twice.
			Owner.OnResourceCapacityChanged(change);
			Owner.GetElementData().SetDoubleValue(Capacity);
		}
		else
		{
			Owner.OnResourceInitialCapacityAssigned(change);
			Owner.GetElementData().B(Capacity);
		}
		// Capacity affects the automatic state (zero capacity means OffShift) and the idle cost
		// rate, so both are refreshed after every change.
		UpdateUtilization(true);
		if (!initial)
		{
			// A zero change skips seizure reevaluation, so assigning the same capacity reruns
			// nothing.
			if (change != 0.0)
			{
				if (Owner.IsTracked())
				{
					((ElementRunSpace)Owner).GetRunSpaceContext().LogProcessExit(Owner);
				}
				Owner.GetRunSpaceOwner().A(Owner);
				ReevaluateSeizures();
			}
			// Only a rise can free room for queued requests; when the context asks for late
			// allocation the attempt is deferred to the allocation event, otherwise it runs at
			// once.
			if (change > 0.0)
			{
				if (((ElementRunSpace)Owner).GetRunSpaceContext().IsLateAllocationScheduled())
				{
					UpdateAllocationRegistration();
				}
				else
				{
					TryAllocate();
				}
			}
		}
		else if (Owner.IsTracked())
		{
			((ElementRunSpace)Owner).GetRunSpaceContext().LogProcessExit(Owner);
		}
	}

	/// <summary>
	/// Runs when the owner's element data changes; it acts only when that value differs from
	/// Capacity, so values ChangeCapacity has already applied are ignored.
	/// </summary>
	private void OnCapacityStateChanged(StateRunSpace state)
	{
		if (Owner.GetElementData().GetDoubleValue() != Capacity)
		{
			ApplyCapacityFromState();
		}
	}

	/// <summary>
	/// Takes the element data's value as the new Capacity and runs the same follow-up as a
	/// non-initial ChangeCapacity, except that the delta is derived here from the previous and new
	/// values.
	/// </summary>
	private void ApplyCapacityFromState()
	{
		// An invalid value is replaced through B(0.0) on the element data before it is read back
		// below, so Capacity then takes the value read back.
		if (!ValidateCapacity(Owner.GetElementData().GetDoubleValue()))
		{
			Owner.GetElementData().B(0.0);
		}
		capacityIntegral = ComputeCumulativeCapacity();
		PreviousCapacity = Capacity;
		Capacity = Owner.GetElementData().GetDoubleValue();
		AvailableCapacity = UnallocatedCapacity - ReservedAmount;
		// Derived after the assignment: going from 4 to 1 gives -3, which reruns seizures but
		// attempts no allocation.
		double change = Capacity - PreviousCapacity;
		if (Capacity > MaxCapacity)
		{
			MaxCapacity = Capacity;
		}
		if (Capacity < MinCapacity)
		{
			MinCapacity = Capacity;
		}
		LastCapacity = Owner.GetTimeSource().d();
		capacityIntegralTime = Owner.GetTimeSource().d();
		Owner.OnResourceCapacityChanged(change);
		UpdateUtilization(true);
		if (change != 0.0)
		{
			if (Owner.IsTracked())
			{
				((ElementRunSpace)Owner).GetRunSpaceContext().LogProcessExit(Owner);
			}
			Owner.GetRunSpaceOwner().A(Owner);
			ReevaluateSeizures();
		}
		if (change > 0.0)
		{
			if (((ElementRunSpace)Owner).GetRunSpaceContext().IsLateAllocationScheduled())
			{
				UpdateAllocationRegistration();
			}
			else
			{
				TryAllocate();
			}
		}
	}

	/// <summary>
	/// Reports NaN as an error and a negative value as a runtime warning; either one returns false,
	/// and callers then force capacity to zero.
	/// </summary>
	private bool ValidateCapacity(double value)
	{
		if (double.IsNaN(value))
		{
			ErrorReporter.Report((IRunSpaceContext)Owner, string.Format(ResourceStrings.mC(), Owner.GetElementData().GetHierarchicalName(), value));
			return false;
		}
		if (value < 0.0)
		{
			Owner.runtimeWarningHandler(Owner, new RuntimeWarning(Owner.GetElementData().GetHierarchicalName() + "_NegativeValueAssigned"), (TokenRunSpace)null, string.Format(ResourceStrings.NegativeStateValueAssignedHeading(), Owner.GetElementData().GetHierarchicalName(), value), ResourceStrings.NegativeStateValueAssignedBody(), (string)null);
			return false;
		}
		return true;
	}

	/// <summary>
	/// First snapshots every seizure that has a Request, then runs each one's process. Working from
	/// the separate list means processes that add or remove seizures during the run do not disturb
	/// the iteration over seizeRequests.
	/// </summary>
	private void ReevaluateSeizures()
	{
		foreach (ResourceSeizure seizure in seizeRequests)
		{
			if (seizure.Request() != null)
			{
				pendingReevaluation.Add(seizure);
			}
		}
		// Always takes the head item and removes it afterwards; a seizure removed meanwhile by
		// RemoveSeizeRequest has already left the list and is not run.
		while (pendingReevaluation.Count > 0)
		{
			ResourceSeizure seizure = pendingReevaluation[0];
			seizure.Request().ExecuteProcess(seizure.TargetResource(), seizure.SeizedResource(), seizure.ValidEntity(), null, seizure.Claim().GetTableRowReferences(), default(ConstraintFilter), false, false);
			pendingReevaluation.Remove(seizure);
		}
		// After all seizures have been reevaluated, the facility's capacity-changed process runs
		// once, if one is defined.
		OnCapacityChangedProcess?.ExecuteProcess(Owner, null, null, null, null, default(ConstraintFilter), false, false);
	}

	/// <summary>
	/// Extends the stored integral by Capacity times the time since capacityIntegralTime without
	/// saving it; for example 10 stored at time 5 with Capacity 2 gives 16 when the reading is 8.
	/// </summary>
	private double ComputeCumulativeCapacity()
	{
		double elapsed = Owner.GetTimeSource().d() - capacityIntegralTime;
		// Once the integral is infinite it stays infinite, and a zero or negative elapsed time
		// adds nothing.
		if (elapsed <= 0.0 || double.IsInfinity(capacityIntegral))
		{
			return capacityIntegral;
		}
		// An infinite Capacity makes the integral infinite and stores that, avoiding an
		// infinity-times-zero NaN later.
		if (double.IsPositiveInfinity(Capacity))
		{
			return capacityIntegral = double.PositiveInfinity;
		}
		if (double.IsNegativeInfinity(Capacity))
		{
			return capacityIntegral = double.NegativeInfinity;
		}
		return capacityIntegral + Capacity * elapsed;
	}

	public double AllocatedCapacity
	{
		get;
		private set;
	}

	public double AverageAllocatedCapacity
	{
		get
		{
			double elapsed = Owner.GetTimeSource().d() - statisticsStartTime;
			if (elapsed <= 0.0)
			{
				return AllocatedCapacity;
			}
			return ComputeCumulativeAllocation() / elapsed;
		}
	}

	public double MinAllocated
	{
		get;
		private set;
	}

	public double MaxAllocated
	{
		get;
		private set;
	}

	public double CumulativeAllocation
	{
		get;
		private set;
	}

	/// <summary>
	/// Closes the allocation integral at the old amount, applies the delta, updates extremes and
	/// the positive-only cumulative total, then refreshes available capacity and utilization,
	/// because allocation drives the Busy state.
	/// </summary>
	internal void AllocateCapacity(double change)
	{
		allocatedIntegral = ComputeCumulativeAllocation();
		if (double.IsPositiveInfinity(change))
		{
			AllocatedCapacity = double.PositiveInfinity;
		}
		else
		{
			AllocatedCapacity = AllocatedCapacity + change;
		}
		if (AllocatedCapacity > MaxAllocated)
		{
			MaxAllocated = AllocatedCapacity;
		}
		if (AllocatedCapacity < MinAllocated)
		{
			MinAllocated = AllocatedCapacity;
		}
		// Only increases count toward the total: +2, -1, +3 gives CumulativeAllocation 5 while
		// AllocatedCapacity ends at 4.
		if (change > 0.0)
		{
			CumulativeAllocation = CumulativeAllocation + change;
		}
		allocatedIntegralTime = Owner.GetTimeSource().d();
		Owner.OnResourceCapacityAllocatedChanged(change);
		AvailableCapacity = UnallocatedCapacity - ReservedAmount;
		UpdateUtilization(true);
	}

	/// <summary>
	/// Same integration rule as ComputeCumulativeCapacity, applied to AllocatedCapacity.
	/// </summary>
	private double ComputeCumulativeAllocation()
	{
		double elapsed = Owner.GetTimeSource().d() - allocatedIntegralTime;
		if (elapsed <= 0.0 || double.IsInfinity(allocatedIntegral))
		{
			return allocatedIntegral;
		}
		if (double.IsPositiveInfinity(AllocatedCapacity))
		{
			return allocatedIntegral = double.PositiveInfinity;
		}
		if (double.IsNegativeInfinity(AllocatedCapacity))
		{
			return allocatedIntegral = double.NegativeInfinity;
		}
		return allocatedIntegral + AllocatedCapacity * elapsed;
	}

	/// <summary>
	/// Can be negative if capacity drops below the amount already allocated; AllocateFromQueue
	/// stops at zero or below.
	/// </summary>
	public double UnallocatedCapacity => Capacity - AllocatedCapacity;

	public double Utilized
	{
		get;
		private set;
	}

	public double AverageUtilized
	{
		get
		{
			double elapsed = Owner.GetTimeSource().d() - statisticsStartTime;
			if (elapsed <= 0.0)
			{
				return Utilized;
			}
			return ComputeCumulativeUtilization() / elapsed;
		}
	}

	public double MinUtilized
	{
		get;
		private set;
	}

	public double MaxUtilized
	{
		get;
		private set;
	}

	/// <summary>
	/// Same integral-then-update order as AllocateCapacity, applied to Utilized; it is driven only
	/// by the delta computed in UpdateUtilization.
	/// </summary>
	internal void UtilizeCapacity(double change)
	{
		utilizedIntegral = ComputeCumulativeUtilization();
		if (double.IsPositiveInfinity(change))
		{
			Utilized = double.PositiveInfinity;
		}
		else
		{
			Utilized = Utilized + change;
		}
		if (Utilized > MaxUtilized)
		{
			MaxUtilized = Utilized;
		}
		if (Utilized < MinUtilized)
		{
			MinUtilized = Utilized;
		}
		utilizedIntegralTime = Owner.GetTimeSource().d();
		Owner.OnResourceCapacityUtilizedChanged(change);
	}

	/// <summary>
	/// Same integration rule as ComputeCumulativeCapacity, applied to Utilized.
	/// </summary>
	private double ComputeCumulativeUtilization()
	{
		double elapsed = Owner.GetTimeSource().d() - utilizedIntegralTime;
		if (elapsed <= 0.0 || double.IsInfinity(utilizedIntegral))
		{
			return utilizedIntegral;
		}
		if (double.IsPositiveInfinity(Utilized))
		{
			return utilizedIntegral = double.PositiveInfinity;
		}
		if (double.IsNegativeInfinity(Utilized))
		{
			return utilizedIntegral = double.NegativeInfinity;
		}
		return utilizedIntegral + Utilized * elapsed;
	}

	public double UtilizationPercent
	{
		get
		{
			double average = AverageCapacity;
			// The negated test also catches NaN; for example an average utilized of 1.5 over an
			// average capacity of 3 gives 50.
			if (!(average > 0.0))
			{
				return 0.0;
			}
			return 100.0 * (AverageUtilized / average);
		}
	}

	public SelectionRuleEntry SelectionRule
	{
		get;
		private set;
	}

	public ResourceStateMachine ResourceState
	{
		get;
		private set;
	}

	/// <summary>
	/// Number of failures begun and not yet ended; IsFailed and the Failed state depend only on
	/// whether it is above zero.
	/// </summary>
	private int failureCount;

	/// <summary>
	/// A failure of the owner begins (its failure step starts): the owner counts as failed until
	/// each begun failure has ended.
	/// </summary>
	public void BeginFailure()
	{
		failureCount++;
		UpdateUtilization(true);
	}

	/// <summary>
	/// A failure of the owner ends (it is repaired).
	/// </summary>
	public void EndFailure()
	{
		// The guard keeps the count from going negative when EndFailure is called without a
		// matching BeginFailure.
		if (failureCount > 0)
		{
			failureCount--;
		}
		UpdateUtilization(true);
	}

	/// <summary>
	/// True while a failure of the owner is under way.
	/// </summary>
	internal bool IsFailed() => failureCount > 0;

	/// <summary>
	/// Forwards internal state changes only while no external state is attached; with one attached,
	/// OnExternalStateChanged raises the event instead.
	/// </summary>
	private void OnResourceStateChanged(object sender, EventArgs e)
	{
		if (ExternalState == null)
		{
			RaiseStateChanged();
		}
	}

	public ExternalResourceState ExternalState
	{
		get;
		private set;
	}

	/// <summary>
	/// Accepts one external state for the tracker's lifetime; null or a second attachment returns
	/// false and changes nothing.
	/// </summary>
	internal bool AttachExternalState(ExternalResourceState state)
	{
		if (state == null || ExternalState != null)
		{
			return false;
		}
		ExternalState = state;
		ExternalState.A(new ContextAction(OnExternalStateChanged), (StateRunSpace.ArrayIndex?)null);
		return true;
	}

	/// <summary>
	/// Passes false so the availability cache and the internal state machine are left alone; only
	/// utilization and costs are recomputed from the external state's value.
	/// </summary>
	private void OnExternalStateChanged(StateRunSpace state)
	{
		UpdateUtilization(false);
		RaiseStateChanged();
	}

	/// <summary>
	/// Recomputes the utilized amount from the current state and then the per-seizure usage cost
	/// rates and the idle cost rate. Callers that change capacity, allocation, failures or active
	/// counts pass true, so the cached availability and the automatic state are refreshed first.
	/// </summary>
	internal void UpdateUtilization(bool resetAvailability = true)
	{
		if (resetAvailability)
		{
			isAvailableCache = null;
			// When UpdateState reports a change it has already raised StateChanged; if an external
			// state is attached the method stops here, before recomputing utilization.
			if (ResourceState.UpdateState() && ExternalState != null)
			{
				return;
			}
		}
		ResourceUtilizationType utilizationType = GetUtilizationType(CurrentStateValue());
		double utilized = 0.0;
		if (utilizationType == ResourceUtilizationType.Utilized)
		{
			// In this mode only seizures whose entity is not parked at one of the owner's stations
			// count as utilized, each adding its units; otherwise the whole allocated amount
			// counts.
			if (((ElementRunSpace)Owner).GetRunSpaceContext().IsChildStationEntityExcluded() && GetUtilizationType(2) == default(ResourceUtilizationType))
			{
				for (int i = 0; i < seizeRequests.Count; i++)
				{
					ResourceSeizure seizure = seizeRequests[i];
					if (!IsHeldByOwner(seizure.SeizedResource()))
					{
						utilized += seizure.Units();
					}
				}
			}
			else
			{
				utilized = AllocatedCapacity;
			}
		}
		// Passes the delta, so UtilizeCapacity moves Utilized to exactly the amount computed
		// above.
		UtilizeCapacity(utilized - Utilized);
		// Each accruing seizure gets its usage cost rate recomputed; the difference from its
		// previous rate is charged to the seized entity, and the new rate is stored so the next
		// pass charges only further changes.
		if (hasUsageCost || hasActivityUsageCost)
		{
			for (int i = 0; i < seizeRequests.Count; i++)
			{
				ResourceSeizure seizure = seizeRequests[i];
				if (seizure.IsAccruing())
				{
					double previousCost = seizure.PerUseCost();
					double cost = 0.0;
					// A seizure carries a usage rate only while the state counts as utilized and,
					// in the excluded-station mode, only if its entity is not parked at the
					// owner's station; otherwise its rate drops to zero.
					if (utilizationType == ResourceUtilizationType.Utilized && (!((ElementRunSpace)Owner).GetRunSpaceContext().IsChildStationEntityExcluded() || !IsHeldByOwner(seizure.SeizedResource())))
					{
						cost = ComputePrimaryCost(seizure.Claim()) * seizure.Units();
					}
					ChargeSecondaryCost(seizure.SeizedResource(), cost - previousCost);
					seizure.SetPerUseCost(cost);
				}
			}
		}
		if (hasCapacityCost)
		{
			// The idle rate applies to unutilized units, floored at zero; for example a cost of 4
			// with capacity 3 and 1 utilized gives a rate of 8, and only the difference from
			// CostRate is applied.
			double idleCostRate = CapacityCost() * Math.Max(Capacity - Utilized, 0.0);
			ApplyCostChange(idleCostRate - CostRate);
		}
	}

	/// <summary>
	/// The external state, once attached, supplies the state value; otherwise the internal state
	/// machine does.
	/// </summary>
	public int CurrentStateValue()
	{
		if (ExternalState != null)
		{
			return ExternalState.m();
		}
		return ResourceState.GetCurrentStateValue();
	}

	public string CurrentStateName()
	{
		if (ExternalState != null)
		{
			return ExternalState.M();
		}
		return ResourceState.GetCurrentStateName();
	}

	private void RaiseStateChanged()
	{
		if (Owner.IsTracked())
		{
			((ElementRunSpace)Owner).GetRunSpaceContext().LogObjectExit(Owner);
		}
		// The arguments always come from the internal state machine's previous and current values.
		stateChanged?.Invoke(this, new ResourceStateChangeArgs((ResourceAutoState)ResourceState.GetPreviousStateValue(), (ResourceAutoState)ResourceState.GetCurrentStateValue()));
	}

	/// <summary>
	/// Adds a handler to stateChanged with a compare-and-swap retry loop, so a concurrent add or
	/// remove cannot overwrite the other's update.
	/// </summary>
	public void AddAvailableCapacityChangedHandler(EventHandler<ResourceStateChangeArgs> handler)
	{
		EventHandler<ResourceStateChangeArgs> eventHandler = stateChanged;
		EventHandler<ResourceStateChangeArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<ResourceStateChangeArgs> value = (EventHandler<ResourceStateChangeArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref stateChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveAvailableCapacityChangedHandler(EventHandler<ResourceStateChangeArgs> handler)
	{
		EventHandler<ResourceStateChangeArgs> eventHandler = stateChanged;
		EventHandler<ResourceStateChangeArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<ResourceStateChangeArgs> value = (EventHandler<ResourceStateChangeArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref stateChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public ResourceUtilizationType GetUtilizationType(int stateValue)
	{
		if (ExternalState != null)
		{
			return ExternalState.C(stateValue);
		}
		return ResourceState.GetUtilizationType(stateValue);
	}

	/// <summary>
	/// If the allocation event is linked and its Phase() is below 2, it is passed to the time
	/// source's F; if it is not linked afterwards, it is passed to D.
	/// </summary>
	internal void UpdateAllocationRegistration()
	{
		if (allocationEvent.IsLinked() && allocationEvent.Phase() < 2)
		{
			Owner.GetTimeSource().F(allocationEvent);
		}
		if (!allocationEvent.IsLinked())
		{
			Owner.GetTimeSource().D(allocationEvent);
		}
	}

	/// <summary>
	/// Passes the allocation event to ScheduleLast only when it is not already linked, so it is
	/// never queued twice.
	/// </summary>
	internal void UnregisterAllocationRequest()
	{
		if (!allocationEvent.IsLinked())
		{
			Owner.GetTimeSource().ScheduleLast(allocationEvent);
		}
	}

	/// <summary>
	/// Allocation attempt without a token, so trace lines carry no token; the amount allocated is
	/// discarded.
	/// </summary>
	public bool TryAllocate()
	{
		return AllocateFromQueue(null, out double _);
	}

	/// <summary>
	/// The token is used only for tracing; allocated receives the total capacity granted during the
	/// call.
	/// </summary>
	public bool TryAllocateWithToken(TokenRunSpace token, out double allocated)
	{
		return AllocateFromQueue(token, out allocated);
	}

	private void OnAllocationEvent(ScheduledItem item)
	{
		AllocateFromQueue(null, out double _);
	}

	/// <summary>
	/// Loops while the queue has items: each pass picks one item that can proceed, by static
	/// ranking or through the dynamic rule, proceeds it and adds the rise in AllocatedCapacity to
	/// allocated. It returns true when anything was allocated.
	/// </summary>
	internal bool AllocateFromQueue(TokenRunSpace token, out double allocated)
	{
		allocated = 0.0;
		using (Owner.GetTimeSource().HTx?.a("Attempting resource capacity allocation (" + Owner.HierarchicalName + ")", Owner.Definition))
		{
			while (Owner.IsRoot().NumberInQueue > 0)
			{
				// Every pass hands the allocation event to the time source's F before trying,
				// whether or not this call was started by the event.
				Owner.GetTimeSource().F(allocationEvent);
				if (Owner.TraceFlag)
				{
					string text = string.Format(ResourceStrings.asu(), Owner.HierarchicalName, Owner.IsRoot().NumberInQueue.ToString());
					Owner.traceMethod(token, ExperimentPhase.Member0, text);
				}
				// Stops when nothing is left unallocated; items stay queued until capacity rises
				// or an allocation is released.
				if (UnallocatedCapacity <= 0.0)
				{
					if (Owner.TraceFlag)
					{
						string text2 = string.Format(ResourceStrings.asV(), Owner.HierarchicalName);
						Owner.traceMethod(token, ExperimentPhase.Member0, text2);
					}
					break;
				}
				// With an evaluating process that has no routable exits or is not in its run
				// state, and whose wait value is zero or below, allocation stops for now.
				if (evaluatingSeizeProcess != null && (!evaluatingSeizeProcess.HasRoutableExits || !evaluatingSeizeProcess.RunStateValue.Value) && evaluatingSeizeProcess.WaitStateValue.GetValue() <= 0.0)
				{
					if (Owner.TraceFlag)
					{
						string text3 = string.Format(ResourceStrings.asv(), Owner.HierarchicalName);
						Owner.traceMethod(token, ExperimentPhase.Member0, text3);
					}
					break;
				}
				QueueItem<ResourceAvailabilityChecker> selected = null;
				// Recorded so the amount granted by Proceed can be measured as a difference
				// afterwards.
				double allocatedBefore = AllocatedCapacity;
				if (SelectionRule.GetRule() == null)
				{
					using (Owner.GetTimeSource().HTx?.a("Selecting allocation queue item via static ranking (" + Owner.HierarchicalName + ")", Owner.Definition))
					{
						// Cleared before the scan so only queue edits made by TryProceed during
						// this scan are detected.
						queueChanged = false;
						int rank = 0;
						using (LinkedQueue<ResourceAvailabilityChecker>.QueueEnumerator enumerator = Owner.IsRoot().GetItemList().Enumerate())
						{
							while (enumerator.MoveNext())
							{
								QueueItem<ResourceAvailabilityChecker> item = enumerator.Current;
								// Each item is given its 1-based position in this scan before
								// being asked to proceed.
								item.a(++rank);
								bool canProceed = item.E().TryProceed(item);
								// A request was added or cancelled during TryProceed; the
								// enumeration may be stale, so the scan is abandoned and the outer
								// loop starts it again.
								if (queueChanged)
								{
									break;
								}
								if (canProceed)
								{
									selected = item;
									break;
								}
								// Unless the context allows skipping to the first eligible item,
								// only the head of the queue may take capacity; if it cannot
								// proceed, allocation stops.
								if (!((ElementRunSpace)Owner).GetRunSpaceContext().IsFirstEligibleAllocation())
								{
									if (Owner.IsRoot().NumberInQueue > 1 && Owner.TraceFlag)
									{
										string text4 = string.Format(ResourceStrings.asX(), Owner.HierarchicalName);
										Owner.traceMethod(token, ExperimentPhase.Member0, text4);
									}
									break;
								}
							}
						}
					}
				}
				else
				{
					using (Owner.GetTimeSource().HTx?.a("Selecting allocation queue item via dynamic selection (" + Owner.HierarchicalName + ")", Owner.Definition))
					{
						queueChanged = false;
						int rank = 0;
						using (Owner.GetTimeSource().HTx?.a("Determining candidate allocation queue items (" + Owner.HierarchicalName + ")", Owner.Definition))
						{
							using (LinkedQueue<ResourceAvailabilityChecker>.QueueEnumerator enumerator = Owner.IsRoot().GetItemList().Enumerate())
							{
								while (enumerator.MoveNext())
								{
									QueueItem<ResourceAvailabilityChecker> item = enumerator.Current;
									item.a(++rank);
									bool canProceed = item.E().TryProceed(item);
									if (queueChanged)
									{
										// Candidates collected before the queue edit may be stale,
										// so they are dropped and the outer loop rescans.
										candidateSet.ClearCandidates();
										break;
									}
									if (canProceed)
									{
										candidateSet.AddCandidate(item);
									}
								}
							}
						}
						// The rule runs only when at least one item could proceed; if it returns
						// no ranked selection, selected stays null and the loop ends.
						if (candidateSet.Count > 0)
						{
							using (Owner.GetTimeSource().HTx?.a("Running dynamic selection rule on candidates (" + Owner.HierarchicalName + ")", Owner.Definition))
							{
								SelectionRule.Initialize((IRunSpaceContext)Owner, (ElementRunSpace)Owner, (App.Properties.Entity2)Owner.IsRoot());
								if (SelectionRule.SelectContext(candidateSet) is RankedSelection<ResourceAvailabilityChecker> selection)
								{
									selected = selection.dcv;
								}
								candidateSet.ClearCandidates();
							}
						}
					}
				}
				// After a queue edit nothing is proceeded in this pass, and the outer while starts
				// a fresh scan instead.
				if (!queueChanged)
				{
					if (selected == null)
					{
						break;
					}
					if (Owner.TraceFlag)
					{
						string text5 = string.Format(ResourceStrings.asw(), Owner.HierarchicalName, selected.AssociatedObjectRunSpace.HierarchicalName, selected.f().ToString(), Owner.IsRoot().NumberInQueue.ToString());
						Owner.traceMethod(token, ExperimentPhase.Member0, text5);
					}
					selected.E().Proceed(selected);
					// For example, if AllocatedCapacity was 2 before Proceed and 5 after, 3 is
					// added to allocated.
					allocated += AllocatedCapacity - allocatedBefore;
				}
			}
			return allocated > 0.0;
		}
	}

	/// <summary>
	/// True when an evaluating process exists and either it has routable exits and is in its run
	/// state, or its wait value is zero or below.
	/// </summary>
	internal bool IsSeizeBlocked()
	{
		if (evaluatingSeizeProcess != null && (evaluatingSeizeProcess.HasRoutableExits && evaluatingSeizeProcess.RunStateValue.Value || evaluatingSeizeProcess.WaitStateValue.GetValue() <= 0.0))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Runs the evaluating-seize process for the entity through ProcessFlow.ExecuteAndTrace and
	/// returns its result.
	/// </summary>
	internal bool CanSeize(ObjectRunSpace entity, ConstraintFilter filter)
	{
		return ProcessFlow.ExecuteAndTrace(evaluatingSeizeProcess, entity, filter.A(), null, filter);
	}

	/// <summary>
	/// Queues the item under the current time-source reading, listens for constraint changes on its
	/// context when it has one, registers the allocation event and marks the queue as changed for
	/// any scan in progress.
	/// </summary>
	internal void RequestAllocation(QueueItem<ResourceAvailabilityChecker> item)
	{
		if (item.E().Context().G() != null)
		{
			item.E().Context().G().StatusChanged += constraintChangedHandler;
		}
		Owner.IsRoot().InsertItem(item, Owner.GetTimeSource().d());
		UpdateAllocationRegistration();
		queueChanged = true;
	}

	/// <summary>
	/// Mirror of RequestAllocation: unsubscribes the same handler instance, removes the item and
	/// flags the queue change.
	/// </summary>
	internal void CancelAllocationRequest(QueueItem<ResourceAvailabilityChecker> item)
	{
		if (item.E().Context().G() != null)
		{
			item.E().Context().G().StatusChanged -= constraintChangedHandler;
		}
		Owner.IsRoot().RemoveItem(item);
		queueChanged = true;
	}

	/// <summary>
	/// Static callback given to SetRanking in Initialize; it force-releases the item's checker.
	/// </summary>
	private static void ForceReleaseQueueItem(IRunSpaceContext context, QueueItem<ResourceAvailabilityChecker> item)
	{
		item.E().ForceRelease();
	}

	public ReadOnlyList<ResourceSeizure> SeizeRequests => seizeRequestsView;

	/// <summary>
	/// The selection rule is notified with the seized entity each time a seizure is added.
	/// </summary>
	internal void AddSeizeRequest(ResourceSeizure seizure)
	{
		seizeRequests.Add(seizure);
		SelectionRule.Notify((IRunSpaceContext)Owner, (ElementRunSpace)Owner, seizure.SeizedResource(), default(SelectionRuleNotificationReason));
	}

	/// <summary>
	/// Removes the seizure from both lists; when visit requests exist and the context auto-cancels
	/// move requests, the visit requests of the seized entity are also cancelled once it holds no
	/// units on this owner.
	/// </summary>
	internal void RemoveSeizeRequest(ResourceSeizure seizure)
	{
		seizeRequests.Remove(seizure);
		pendingReevaluation.Remove(seizure);
		if (visitRequests.Count <= 0 || !((ElementRunSpace)Owner).GetRunSpaceContext().IsMoveRequestAutoCancelled())
		{
			return;
		}
		ObjectRunSpace seized = seizure.SeizedResource();
		// Another seizure by the same entity keeps its visit requests alive; only a total of zero
		// units cancels them.
		if (!(SeizureQueries.TotalUnitsFor(Owner, seized.SeizeRecordsView) == 0.0))
		{
			return;
		}
		// Matches are gathered first and notified afterwards, so a notification that removes from
		// visitRequests cannot shift the loop's indices.
		List<VisitRequest> cancelled = new List<VisitRequest>();
		for (int i = 0; i < visitRequests.Count; i++)
		{
			if (visitRequests[i].Batch.a() == seized)
			{
				cancelled.Add(visitRequests[i]);
			}
		}
		for (int i = 0; i < cancelled.Count; i++)
		{
			cancelled[i].NotifyVisitRequestCancelled();
		}
	}

	public ReadOnlyList<VisitRequest> VisitRequests => visitRequestsView;

	internal void AddVisitRequest(VisitRequest request)
	{
		visitRequests.Add(request);
	}

	internal void RemoveVisitRequest(VisitRequest request)
	{
		visitRequests.Remove(request);
	}

	public int ActiveCount
	{
		get;
		private set;
	}

	/// <summary>
	/// The active count feeds utilization, so both changes refresh it; the pending counters below
	/// change nothing else.
	/// </summary>
	public void IncrementActiveCount()
	{
		ActiveCount++;
		UpdateUtilization(true);
	}

	public void DecrementActiveCount()
	{
		ActiveCount--;
		UpdateUtilization(true);
	}

	public int PendingCount
	{
		get;
		private set;
	}

	public void IncrementPending()
	{
		PendingCount++;
	}

	public void DecrementPending()
	{
		PendingCount--;
	}

	/// <summary>
	/// Adjusts the same PendingCount as IncrementPending, so queued and pending entries share one
	/// counter.
	/// </summary>
	public void IncrementQueued()
	{
		PendingCount++;
	}

	public void DecrementQueued()
	{
		PendingCount--;
	}

	/// <summary>
	/// Cached until the next UpdateUtilization(true).
	/// </summary>
	public bool IsAvailable()
	{
		if (!availabilityTrackingEnabled)
		{
			return false;
		}
		if (!isAvailableCache.HasValue)
		{
			// False when there is no capacity or some is still unallocated; otherwise true only if
			// every seizure's entity is parked at one of the owner's stations.
			if (Capacity == 0.0 || UnallocatedCapacity > 0.0)
			{
				isAvailableCache = false;
			}
			else
			{
				isAvailableCache = true;
				for (int i = 0; i < seizeRequests.Count; i++)
				{
					if (!IsHeldByOwner(seizeRequests[i].SeizedResource()))
					{
						isAvailableCache = false;
						break;
					}
				}
			}
		}
		return isAvailableCache.Value;
	}

	/// <summary>
	/// Turns IsAvailable on and refreshes utilization so the cache starts empty.
	/// </summary>
	public void EnableAvailabilityTracking()
	{
		availabilityTrackingEnabled = true;
		UpdateUtilization(true);
	}

	/// <summary>
	/// Held means a traveling entity whose current station's parent object is the owner and which
	/// is parked there.
	/// </summary>
	private bool IsHeldByOwner(ObjectRunSpace runSpace)
	{
		if (runSpace is TravelingEntity traveler && traveler.CurrentStation()?.ParentObjectRunSpace2 == Owner && traveler.IsParked())
		{
			return true;
		}
		return false;
	}

	public ReadOnlyList<TravelRequest> Reservations => reservationsView;

	/// <summary>
	/// Rents a request from the context's pool, records it, and raises both the total and the
	/// reserver's own reserved amount by the request's Distance, which then lowers
	/// AvailableCapacity.
	/// </summary>
	public void AddReservation(double amount, double duration, ObjectRunSpace reserver, TokenRunSpace tokenRunSpace, ListReference2 list)
	{
		if (Owner.TraceFlag && (tokenRunSpace == null || tokenRunSpace.TraceFlag))
		{
			string text = string.Format(ResourceStrings.asW(), reserver.HierarchicalName, amount.ToString(), Owner.HierarchicalName);
			Owner.traceMethod(tokenRunSpace, ExperimentPhase.Member0, text);
		}
		TravelRequest reservation = ((ElementRunSpace)Owner).GetRunSpaceContext().GetTravelRequestPool().Rent(reserver, Owner, list, amount, duration);
		reservations.Add(reservation);
		// The request's Distance, not the amount argument, is what gets counted, so later releases
		// subtract the same value.
		ReservedAmount = ReservedAmount + reservation.Distance;
		AdjustReservedFor(reserver, reservation.Distance);
		AvailableCapacity = UnallocatedCapacity - ReservedAmount;
	}

	/// <summary>
	/// Undoes one whole reservation; notify runs the reservation-cancelled process for the reserver
	/// and reschedule re-registers the allocation event, since freed capacity may serve queued
	/// requests.
	/// </summary>
	public void RemoveReservation(TravelRequest reservation, bool notify = true, bool reschedule = true, bool silent = false)
	{
		if (Owner.TraceFlag && !silent)
		{
			string text = string.Format(ResourceStrings.asU(), reservation.Origin.HierarchicalName, reservation.Distance.ToString(), Owner.HierarchicalName);
			Owner.traceMethod((TokenRunSpace)null, ExperimentPhase.Member0, text);
		}
		// The origin is read before the request goes back to the pool, so nothing reads it after
		// its return.
		ObjectRunSpace reserver = reservation.Origin;
		reservations.Remove(reservation);
		ReservedAmount = ReservedAmount - reservation.Distance;
		AdjustReservedFor(reserver, 0.0 - reservation.Distance);
		((ElementRunSpace)Owner).GetRunSpaceContext().GetTravelRequestPool().Return(reservation);
		AvailableCapacity = UnallocatedCapacity - ReservedAmount;
		if (notify)
		{
			OnReservationCancelledProcess?.ExecuteProcess(reserver, null, null, null, null, default(ConstraintFilter), false, false);
		}
		if (reschedule)
		{
			UpdateAllocationRegistration();
		}
	}

	/// <summary>
	/// Releases up to amount of one reserver's reservations, removing whole requests in list order
	/// and shrinking the last one partly released.
	/// </summary>
	public void ReleaseReservedAmount(ObjectRunSpace reserver, double amount, TokenRunSpace token, bool notify = true, bool reschedule = true, bool silent = false)
	{
		// The amount is clamped to what the reserver holds; a reserver with nothing reserved
		// traces and returns without notifying or rescheduling.
		amount = Math.Min(GetReservedAmount(reserver), amount);
		if (Owner.TraceFlag && !silent)
		{
			string text = string.Format(ResourceStrings.asU(), reserver.HierarchicalName, amount.ToString(), Owner.HierarchicalName);
			Owner.traceMethod(token, ExperimentPhase.Member0, text);
		}
		if (amount <= 0.0)
		{
			return;
		}
		int index = 0;
		// The index advances only past other reservers' requests; after a RemoveAt the next
		// request has moved into the same index.
		while (index <= reservations.Count - 1)
		{
			TravelRequest reservation = reservations[index];
			if (reservation.Origin == reserver)
			{
				// For example, a reserver holding 2 and then 3, releasing 4: the 2 is removed,
				// leaving 2 to release, and the 3 is cut to 1, ending the loop.
				if (reservation.Distance <= amount)
				{
					amount -= reservation.Distance;
					reservations.RemoveAt(index);
					ReservedAmount = ReservedAmount - reservation.Distance;
					AdjustReservedFor(reserver, 0.0 - reservation.Distance);
					((ElementRunSpace)Owner).GetRunSpaceContext().GetTravelRequestPool().Return(reservation);
				}
				else
				{
					reservation.Distance = reservation.Distance - amount;
					ReservedAmount = ReservedAmount - amount;
					AdjustReservedFor(reserver, 0.0 - amount);
					amount = 0.0;
				}
				// A whole removal that leaves some amount to release continues at the same index;
				// anything else ends the walk.
				if (amount != 0.0)
				{
					continue;
				}
				break;
			}
			index++;
		}
		// Recomputed once after all adjustments, so at most one availableCapacityChanged event is
		// raised.
		AvailableCapacity = UnallocatedCapacity - ReservedAmount;
		if (notify)
		{
			OnReservationCancelledProcess?.ExecuteProcess(reserver, null, null, null, null, default(ConstraintFilter), false, false);
		}
		if (reschedule)
		{
			UpdateAllocationRegistration();
		}
	}

	/// <summary>
	/// Adds change to the reserver's total; a positive result is stored and zero or below removes
	/// the entry. For example, 3 reserved minus 3 removes the key.
	/// </summary>
	private void AdjustReservedFor(ObjectRunSpace reserver, double change)
	{
		bool found = reservedByObject.TryGetValue(reserver, out var value);
		value += change;
		if (value > 0.0)
		{
			if (found)
			{
				reservedByObject[reserver] = value;
			}
			else
			{
				reservedByObject.Add(reserver, value);
			}
		}
		else if (found)
		{
			reservedByObject.Remove(reserver);
		}
	}

	public double ReservedAmount
	{
		get;
		private set;
	}

	/// <summary>
	/// Zero for any object without an entry in reservedByObject.
	/// </summary>
	public double GetReservedAmount(ObjectRunSpace reserver)
	{
		if (reservedByObject.TryGetValue(reserver, out var value))
		{
			return value;
		}
		return 0.0;
	}

	public int GetReservationIndex(ObjectRunSpace reserver)
	{
		return FindReservation(reserver, out var _);
	}

	/// <summary>
	/// Returns the index and the request of the reserver's first reservation in list order, or -1
	/// and null.
	/// </summary>
	public int FindReservation(ObjectRunSpace reserver, out TravelRequest reservation)
	{
		reservation = null;
		for (int i = 0; i < reservations.Count; i++)
		{
			if (reservations[i].Origin == reserver)
			{
				reservation = reservations[i];
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Holds UnallocatedCapacity minus ReservedAmount as last recomputed; it is reassigned after
	/// every capacity, allocation or reservation change.
	/// </summary>
	public double AvailableCapacity
	{
		get
		{
			return availableCapacity;
		}
		private set
		{
			double previous = availableCapacity;
			availableCapacity = value;
			// Listeners hear only real changes, receiving the old and new values.
			if (availableCapacity != previous)
			{
				availableCapacityChanged?.Invoke(this, new RouteCostEventArgs(previous, availableCapacity));
			}
		}
	}

	/// <summary>
	/// Other objects' reservations are subtracted, floored at zero, and the caller's own are added
	/// back, never exceeding UnallocatedCapacity. For example, 6 unallocated with 5 reserved, 2 of
	/// them by this reserver, gives 3; for a reserver holding none it gives 1.
	/// </summary>
	public double GetAvailableCapacityFor(ObjectRunSpace reserver)
	{
		return Math.Min(UnallocatedCapacity, Math.Max(UnallocatedCapacity - ReservedAmount, 0.0) + GetReservedAmount(reserver));
	}

	/// <summary>
	/// RouteCostEventArgs overload: adds to availableCapacityChanged with the same compare-and-swap
	/// retry loop as the state-change handlers.
	/// </summary>
	public void AddAvailableCapacityChangedHandler(EventHandler<RouteCostEventArgs> handler)
	{
		EventHandler<RouteCostEventArgs> eventHandler = availableCapacityChanged;
		EventHandler<RouteCostEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<RouteCostEventArgs> value = (EventHandler<RouteCostEventArgs>)Delegate.Combine(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref availableCapacityChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveAvailableCapacityChangedHandler(EventHandler<RouteCostEventArgs> handler)
	{
		EventHandler<RouteCostEventArgs> eventHandler = availableCapacityChanged;
		EventHandler<RouteCostEventArgs> eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler<RouteCostEventArgs> value = (EventHandler<RouteCostEventArgs>)Delegate.Remove(eventHandler2, handler);
			eventHandler = Interlocked.CompareExchange(ref availableCapacityChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Idle cost rate per unit, scaled by the schedule's cost multiplier; a negative value is
	/// reported but still returned.
	/// </summary>
	internal double CapacityCost()
	{
		if (hasCapacityCost)
		{
			double cost = (double)Resource.ResourceIdleCostRateProperty().F(Owner, Owner.ParentObjectRunSpace2);
			if (cost < 0.0)
			{
				ErrorReporter.Report((IRunSpaceContext)Owner, string.Format(ResourceStrings.lm(), cost, Resource.ResourceIdleCostRateProperty().bD()));
			}
			return cost * CostMultiplier;
		}
		return 0.0;
	}

	/// <summary>
	/// Per-use cost evaluated in the proxy's context; unlike the two rate methods it is not scaled
	/// by CostMultiplier.
	/// </summary>
	internal double ComputeSecondaryCost(ElementRunSpaceProxy proxy)
	{
		if (hasSecondaryCost)
		{
			double cost = (double)Resource.ResourceCostPerUseProperty().A((IRunSpaceContext)proxy, Owner.ParentObjectRunSpace2, (ElementRunSpace)Owner, (ElementRunSpace)null);
			if (cost < 0.0)
			{
				ErrorReporter.Report((IRunSpaceContext)Owner, string.Format(ResourceStrings.lm(), cost, Resource.ResourceCostPerUseProperty().bD()));
			}
			return cost;
		}
		return 0.0;
	}

	/// <summary>
	/// Usage cost rate per unit: the resource's own rate plus, for a traveling entity whose object
	/// from NeedsDefaultCostCenter() resolves back to this owner, the usage cost of the activity
	/// reached from it; the sum is scaled by CostMultiplier.
	/// </summary>
	internal double ComputePrimaryCost(ElementRunSpaceProxy proxy)
	{
		double cost = 0.0;
		if (hasUsageCost)
		{
			cost = (double)Resource.ResourceUsageCostRateProperty().A((IRunSpaceContext)proxy, Owner.ParentObjectRunSpace2, (ElementRunSpace)Owner, (ElementRunSpace)null);
			if (cost < 0.0)
			{
				ErrorReporter.Report((IRunSpaceContext)Owner, string.Format(ResourceStrings.lm(), cost, Resource.ResourceUsageCostRateProperty().bD()));
			}
		}
		if (hasActivityUsageCost && proxy.AssociatedObjectRunSpace is TravelingEntity traveler && traveler.NeedsDefaultCostCenter()?.b().GetModelContext() == Owner)
		{
			ActivityRunSpace activity = traveler.NeedsDefaultCostCenter().A(traveler.NeedsDefaultCostCenter().e())?.B();
			cost += activity?.ComputeResourceUsageCost(traveler, proxy) ?? 0.0;
		}
		// For example, a rate of 5 plus an activity cost of 1 under a multiplier of 1.5 gives 9.
		return cost * CostMultiplier;
	}

	/// <summary>
	/// Without a schedule the multiplier is 1, leaving costs unchanged.
	/// </summary>
	public double CostMultiplier => CapacityDefinition?.GetCostMultiplier() ?? 1.0;

	/// <summary>
	/// Moves the owner's cost rate and each entry reported by the cost-center enumeration by
	/// change. Cost accrued at the old CostRate is banked before the rate changes; for example a
	/// rate of 8 held from time 10 to 15 banks 40, and a change of -2 leaves a rate of 6.
	/// </summary>
	internal void ApplyCostChange(double change)
	{
		if (change != 0.0)
		{
			Owner.Cost.SetRateSilently(FloatComparer.A(Owner.Cost.GetRate() + change, 1E-08));
			using (CostUpdateIterator iterator = CostCenterEnumeration.A(Owner).A())
			{
				while (iterator.MoveNext())
				{
					iterator.GetCurrent().UpdateCostStateAndRate(0.0, change);
				}
			}
			// Must come before CostRate is updated, or the elapsed span would be billed at the new
			// rate.
			accumulatedCost += (Owner.GetTimeSource().d() - costRateTime) * CostRate;
			CostRate = FloatComparer.A(CostRate + change, 1E-08);
			costRateTime = Owner.GetTimeSource().d();
		}
	}

	public double CostRate
	{
		get;
		private set;
	}

	/// <summary>
	/// Banked cost plus the current rate applied to the time since the last rate change.
	/// </summary>
	public double TotalCost => accumulatedCost + (Owner.GetTimeSource().d() - costRateTime) * CostRate;

	/// <summary>
	/// One-off charge: only positive amounts raise the target's cost level and its cost centers,
	/// and are added to the secondary total.
	/// </summary>
	internal void ChargeCost(ObjectRunSpace target, double amount)
	{
		if (amount > 0.0)
		{
			target.Cost.SetLevelSilently(target.Cost.GetLevel() + amount);
			using (CostUpdateIterator iterator = CostCenterEnumeration.A(target).A())
			{
				while (iterator.MoveNext())
				{
					iterator.GetCurrent().UpdateCostStateAndRate(amount, 0.0);
				}
			}
			accumulatedSecondaryCost += amount;
		}
	}

	/// <summary>
	/// Rate counterpart of ChargeCost, with the same bank-then-update order as ApplyCostChange,
	/// applied to SecondaryCostRate.
	/// </summary>
	internal void ChargeSecondaryCost(ObjectRunSpace target, double change)
	{
		if (change != 0.0)
		{
			target.Cost.SetRateSilently(FloatComparer.A(target.Cost.GetRate() + change, 1E-08));
			using (CostUpdateIterator iterator = CostCenterEnumeration.A(target).A())
			{
				while (iterator.MoveNext())
				{
					iterator.GetCurrent().UpdateCostStateAndRate(0.0, change);
				}
			}
			accumulatedSecondaryCost += (Owner.GetTimeSource().d() - secondaryCostRateTime) * SecondaryCostRate;
			SecondaryCostRate = FloatComparer.A(SecondaryCostRate + change, 1E-08);
			secondaryCostRateTime = Owner.GetTimeSource().d();
		}
	}

	public double SecondaryCostRate
	{
		get;
		private set;
	}

	/// <summary>
	/// Banked secondary cost plus the current secondary rate applied to the time since that rate
	/// last changed.
	/// </summary>
	public double TotalSecondaryCost => accumulatedSecondaryCost + (Owner.GetTimeSource().d() - secondaryCostRateTime) * SecondaryCostRate;

	public Schedule2 CapacityDefinition
	{
		get;
		private set;
	}

	/// <summary>
	/// Writes the floored schedule value into the owner's element data, where
	/// OnCapacityStateChanged compares it with Capacity.
	/// </summary>
	private void OnScheduleCapacityChanged(object sender, EventArgs e)
	{
		Owner.GetElementData().SetDoubleValue(CapacityDefinition != null ? Math.Floor(CapacityDefinition.GetCurrentValue()) : 0.0);
	}

	/// <summary>
	/// A period change keeps the availability cache and state as they are and only recomputes
	/// utilization and costs.
	/// </summary>
	private void OnScheduleChanged(object sender, EventArgs e)
	{
		UpdateUtilization(false);
	}

	/// <summary>
	/// Replaces the schedule, then pushes the new capacity value and a utilization refresh at once
	/// instead of waiting for the schedule to raise its events.
	/// </summary>
	public void AssignCapacityDefinition(WorkSchedule schedule)
	{
		AttachSchedule(schedule);
		OnScheduleCapacityChanged(this, EventArgs.Empty);
		OnScheduleChanged(this, EventArgs.Empty);
	}

	/// <summary>
	/// Detaches handlers from the old schedule, builds or looks up the new one, and attaches
	/// handlers to it, so at most one schedule drives this tracker.
	/// </summary>
	private void AttachSchedule(WorkSchedule schedule)
	{
		if (CapacityDefinition != null)
		{
			// New delegate instances are enough here, because delegates on the same target and
			// method compare equal when removed.
			CapacityDefinition.RemoveValueChangedHandler(new EventHandler(OnScheduleCapacityChanged));
			CapacityDefinition.RemovePeriodChangedHandler(new EventHandler(OnScheduleChanged));
		}
		CapacityDefinition = null;
		// A null result falls back to the shared work-schedule cache whenever a schedule was
		// given; with no schedule CapacityDefinition stays null.
		CapacityDefinition = CreateSchedule(Resource, Owner, schedule);
		if (CapacityDefinition == null && schedule != null)
		{
			CapacityDefinition = ((ElementRunSpace)Owner).GetRunSpaceContext().GetWorkScheduleCache().GetSchedule(schedule);
		}
		if (CapacityDefinition != null)
		{
			CapacityDefinition.AddValueChangedHandler(new EventHandler(OnScheduleCapacityChanged));
			CapacityDefinition.AddPeriodChangedHandler(new EventHandler(OnScheduleChanged));
		}
	}

	/// <summary>
	/// Builds a per-owner schedule when the resource's Cm() or CN() table has entries, turning
	/// their rows into day and period exceptions; with no entries only a non-static schedule gets a
	/// per-owner instance, and null is returned otherwise.
	/// </summary>
	private static Schedule2 CreateSchedule(AttachedObjectType resource, ObjectRunSpace owner, WorkSchedule schedule)
	{
		if (resource.Cm().fdk.Count > 0 || resource.CN().fdk.Count > 0)
		{
			FacilityModel facility = resource.Parent;
			List<WorkDayException> dayExceptions = new List<WorkDayException>();
			List<WorkPeriodException> periodExceptions = new List<WorkPeriodException>();
			ElementRunSpace scope = owner;
			// When the context ignores schedule table references, rows are read without the owner
			// as scope.
			if (((ElementRunSpace)owner).GetRunSpaceContext().IsScheduleTableReferenceIgnored())
			{
				scope = null;
			}
			using (ElementRunSpaceProxy proxy = ((ElementRunSpace)owner).GetRunSpaceContext().GetRunSpacePool().A((ObjectRunSpace)null, (ElementRunSpace)owner, owner, new RefSetCache(((ElementRunSpace)owner).GetRunSpaceContext(), null)))
			{
				int rowCount = resource.Cm().A((IRunSpaceContext)proxy, owner.ParentObjectRunSpace2, scope);
				for (int row = 0; row < rowCount; row++)
				{
					using (TableCellCursor cursor = resource.Cm().A(row, (IRunSpaceContext)proxy, owner.ParentObjectRunSpace2, scope, DefinitionKind.CRg))
					{
						ResolvedSlot<ITimeProperty> dateSlot = cursor.GetSlot<ITimeProperty>(0);
						ResolvedSlot<ResourceValueColumn> patternSlot = cursor.GetSlot<ResourceValueColumn>(1);
						if (dateSlot.TestCondition(proxy, owner.ParentObjectRunSpace2, row) && patternSlot.TestCondition(proxy, owner.ParentObjectRunSpace2, row))
						{
							DayPattern2 pattern = patternSlot.EvaluateRange(proxy, owner.ParentObjectRunSpace2, row);
							// A row with no resolvable pattern is reported, but its day exception
							// is still added, with a null pattern.
							if (pattern == null)
							{
								ErrorReporter.Report((IRunSpaceContext)owner, patternSlot.GetValue(), string.Format(ResourceStrings.lU(), owner.HierarchicalName, patternSlot.EvaluateText((IRunSpaceContext)owner, owner.ParentObjectRunSpace2)));
							}
							WorkDayException dayException = new WorkDayException(facility, null);
							dayExceptions.Add(dayException);
							DateTime? date = dateSlot.EvaluateDate((IRunSpaceContext)proxy, owner.ParentObjectRunSpace2, (ElementRunSpace)null, row);
							// A missing date is reported and the exception keeps its default Date.
							if (!date.HasValue)
							{
								ErrorReporter.Report((IRunSpaceContext)owner, patternSlot.GetValue(), string.Format(ResourceStrings.lu(), owner.HierarchicalName));
							}
							else
							{
								dayException.Date = date.Value;
							}
							dayException.Pattern = pattern;
						}
					}
				}
				rowCount = resource.CN().A((IRunSpaceContext)proxy, owner.ParentObjectRunSpace2, scope);
				for (int row = 0; row < rowCount; row++)
				{
					using (TableCellCursor cursor = resource.CN().A(row, (IRunSpaceContext)proxy, owner.ParentObjectRunSpace2, scope, DefinitionKind.CRg))
					{
						ResolvedSlot<ITimeProperty> startSlot = cursor.GetSlot<ITimeProperty>(0);
						ResolvedSlot<ITimeProperty> endSlot = cursor.GetSlot<ITimeProperty>(1);
						ResolvedSlot<EnumPropertyItem> typeSlot = cursor.GetSlot<EnumPropertyItem>(2);
						ResolvedSlot<ExpressionProperty> valueSlot = cursor.GetSlot<ExpressionProperty>(3);
						ResolvedSlot<ExpressionProperty> costMultiplierSlot = cursor.GetSlot<ExpressionProperty>(4);
						if (startSlot.TestCondition(proxy, owner.ParentObjectRunSpace2, row) && endSlot.TestCondition(proxy, owner.ParentObjectRunSpace2, row) && typeSlot.TestCondition(proxy, owner.ParentObjectRunSpace2, row))
						{
							// These defaults are used when the row's type evaluates to 0; for any
							// other type the value and cost-multiplier columns must pass their
							// conditions, or the row is skipped.
							string value = "0";
							string costMultiplier = "1";
							bool include = false;
							if (typeSlot.Evaluate((IRunSpaceContext)proxy, owner.ParentObjectRunSpace2, row).A() == 0.0)
							{
								include = true;
							}
							else if (valueSlot.TestCondition(proxy, owner.ParentObjectRunSpace2, row) && costMultiplierSlot.TestCondition(proxy, owner.ParentObjectRunSpace2, row))
							{
								value = valueSlot.Evaluate((IRunSpaceContext)proxy, owner.ParentObjectRunSpace2, row).A().ToString();
								costMultiplier = costMultiplierSlot.Evaluate((IRunSpaceContext)proxy, owner.ParentObjectRunSpace2, row).A().ToString();
								include = true;
							}
							if (include)
							{
								DateTime? start = startSlot.EvaluateDate((IRunSpaceContext)proxy, owner.ParentObjectRunSpace2, (ElementRunSpace)null, row);
								DateTime? end = endSlot.EvaluateDate((IRunSpaceContext)proxy, owner.ParentObjectRunSpace2, (ElementRunSpace)null, row);
								// Reversed and missing dates are reported, but the period is still
								// added.
								if (start > end)
								{
									ErrorReporter.Report((IRunSpaceContext)owner, startSlot.GetValue(), string.Format(ResourceStrings.lV(), owner.HierarchicalName, start, end));
								}
								if (!start.HasValue || !end.HasValue)
								{
									ErrorReporter.Report((IRunSpaceContext)owner, startSlot.GetValue(), string.Format(ResourceStrings.lu(), owner.HierarchicalName));
								}
								WorkPeriodException periodException = new WorkPeriodException(facility, null, false, false);
								periodExceptions.Add(periodException);
								// Missing dates are reported first, and a missing date leaves the
								// period's default value in place.
								periodException.Start = start ?? periodException.Start;
								periodException.End = end ?? periodException.End;
								periodException.Value = value;
								periodException.CostMultiplier = costMultiplier;
							}
						}
					}
				}
			}
			// With exceptions but no base schedule, a fresh non-static schedule for the facility
			// model carries them.
			if (schedule == null)
			{
				schedule = new App.Experimentation.WorkSchedule(resource.definition as FacilityModel, false);
			}
			return new Schedule2(schedule, owner.GetTimeSource(), ((ElementRunSpace)owner).GetRunSpaceContext().GetRunSpacePool().A(owner, (ElementRunSpace)null, owner.ParentObjectRunSpace2, new RefSetCache(((ElementRunSpace)owner).GetRunSpaceContext(), null)), owner.ParentObjectRunSpace2, dayExceptions.ToArray(), periodExceptions.ToArray());
		}
		if (schedule != null && !schedule.IsStatic)
		{
			return new Schedule2(schedule, owner.GetTimeSource(), ((ElementRunSpace)owner).GetRunSpaceContext().GetRunSpacePool().A(owner, (ElementRunSpace)null, owner.ParentObjectRunSpace2, new RefSetCache(((ElementRunSpace)owner).GetRunSpaceContext(), null)), owner.ParentObjectRunSpace2, null, null);
		}
		return null;
	}

	/// <summary>
	/// Only real changes matter: depending on the context, the allocation event is either queued
	/// through ScheduleLast or re-registered.
	/// </summary>
	private void OnConstraintChanged(object sender, ConstraintEventArgs e)
	{
		if (e.IsChanged())
		{
			if (((ElementRunSpace)Owner).GetRunSpaceContext().IsConstraintQueueCheckScheduled())
			{
				UnregisterAllocationRequest();
				return;
			}
			UpdateAllocationRegistration();
		}
	}

	public ProcessFlow OnNewSeizeProcess
	{
		get;
		private set;
	}

	public ProcessFlow OnCapacityChangedProcess
	{
		get;
		private set;
	}

	public ProcessFlow OnReservationCancelledProcess
	{
		get;
		private set;
	}

	public ProcessFlow OnCapacityAllocatedProcess
	{
		get;
		private set;
	}

	public ProcessFlow OnCapacityReleasedProcess
	{
		get;
		private set;
	}

	/// <summary>
	/// The dictionary check rules out reservers with nothing reserved before the list is scanned;
	/// otherwise it finds the first request in list order.
	/// </summary>
	public bool TryGetReservation(ObjectRunSpace reserver, out TravelRequest reservation)
	{
		reservation = null;
		if (!reservedByObject.ContainsKey(reserver))
		{
			return false;
		}
		for (int i = 0; i < reservations.Count; i++)
		{
			if (reservations[i].Origin == reserver)
			{
				reservation = reservations[i];
				return true;
			}
		}
		return false;
	}

	public double GetCapacity() => Capacity;

	/// <summary>
	/// Returns Capacity, exactly as GetCapacity does; the schedule's own value is available from
	/// GetNextCapacity.
	/// </summary>
	public double GetScheduledCapacity() => Capacity;

	public double GetInitialCapacity() => InitialCapacity;

	public double GetPreviousCapacity() => PreviousCapacity;

	/// <summary>
	/// Returns the schedule's current value, or Capacity when no schedule is attached.
	/// </summary>
	public double GetNextCapacity() => EffectiveCapacity();

	public double GetAverageCapacity() => AverageCapacity;

	public double GetMinimumCapacity() => MinCapacity;

	public double GetMaximumCapacity() => MaxCapacity;

	public double GetAllocated() => AllocatedCapacity;

	public double GetAllocatedCapacity() => AllocatedCapacity;

	public double GetAverageAllocated() => AverageAllocatedCapacity;

	public double GetMinimumAllocated() => MinAllocated;

	public double GetMaximumAllocated() => MaxAllocated;

	public double GetTotalAllocated() => CumulativeAllocation;

	public double GetRemaining() => UnallocatedCapacity;

	/// <summary>
	/// Both this and l() return the same unallocated amount as GetRemaining.
	/// </summary>
	public double GetIdleUnits() => UnallocatedCapacity;

	public double l() => UnallocatedCapacity;

	public double GetUtilized() => Utilized;

	public double GetUtilizedCapacity() => Utilized;

	public double GetAverageUtilized() => AverageUtilized;

	public double GetMinimumUtilized() => MinUtilized;

	public double GetMaximumUtilized() => MaxUtilized;

	public double GetScheduledUtilization() => UtilizationPercent;

	public double GetIdleCost() => TotalCost;

	public double GetUsageCostCharged() => TotalSecondaryCost;

	public double GetTimeOfLastChange() => LastCapacity;

	public double GetTimeOfNextChange() => CapacityDeadline();

	public double GetTimeSinceLastChange() => TimeSinceLastCapacity;

	public double GetTimeUntilNextChange() => TimeUntilDeadline();

	public double GetReserved() => ReservedAmount;

	public double GetReservedTo(ObjectRunSpace reserver) => GetReservedAmount(reserver);

	/// <summary>
	/// Returns the reserved amount for the reserver, like GetReservedTo, not any allocated amount.
	/// </summary>
	public double GetAllocatedAmount(ObjectRunSpace reserver) => GetReservedAmount(reserver);

	public double GetAvailableAmount(ObjectRunSpace reserver) => GetAvailableCapacityFor(reserver);

	public ReadOnlyList<ResourceSeizure> GetOwners() => SeizeRequests;

	public ReadOnlyList<ResourceSeizure> U() => SeizeRequests;

	public ReadOnlyList<TravelRequest> GetReservationOwners() => Reservations;

	public ReadOnlyList<TravelRequest> FixedReservations() => Reservations;

	public ReadOnlyList<TravelRequest> aA() => Reservations;

	public int IndexOfReservationOwner(ObjectRunSpace reserver) => GetReservationIndex(reserver);

	public double aa() => ReservedAmount;

	public bool TryGetRequest(ObjectRunSpace reserver, out TravelRequest reservation) => TryGetReservation(reserver, out reservation);

	public void A(double amount, double duration, ObjectRunSpace reserver, TokenRunSpace tokenRunSpace, ListReference2 list)
		=> AddReservation(amount, duration, reserver, tokenRunSpace, list);

	public void A(ObjectRunSpace reserver, double amount, TokenRunSpace token, bool notify, bool reschedule, bool silent)
		=> ReleaseReservedAmount(reserver, amount, token, notify, reschedule, silent);

	public void CompleteTravel(TravelRequest reservation, bool notify, bool reschedule, bool silent) => RemoveReservation(reservation, notify, reschedule, silent);

	public void CancelReservation(TravelRequest reservation, bool notify, bool reschedule, bool silent) => RemoveReservation(reservation, notify, reschedule, silent);

	internal void AddWaitState(QueueItem<ResourceAvailabilityChecker> item) => RequestAllocation(item);

	internal void RemoveWaitState(QueueItem<ResourceAvailabilityChecker> item) => CancelAllocationRequest(item);

	/// <summary>
	/// True when the resource runs its own process while a seize request is evaluated.
	/// </summary>
	internal bool HasAvailabilityCheck() => evaluatingSeizeProcess != null;

	internal bool CheckAvailable(ObjectRunSpace entity, ConstraintFilter filter) => CanSeize(entity, filter);

	public int CurrentValue() => CurrentStateValue();

	public string CurrentName() => CurrentStateName();

	public ResourceStateMachine CurrentAutoState() => ResourceState;

	public CapacityType B() => CapacityType;

	public Schedule2 ae() => CapacityDefinition;

	public void A(WorkSchedule schedule) => AssignCapacityDefinition(schedule);

	internal void A(bool resetAvailability) => UpdateUtilization(resetAvailability);

	/// <summary>
	/// Uses the default, so the availability cache is cleared and the state machine updated.
	/// </summary>
	internal void Refresh() => UpdateUtilization();

	public int w() => ActiveCount;

	public void A(EventHandler<ResourceStateChangeArgs> handler) => AddAvailableCapacityChangedHandler(handler);

	public void A(EventHandler<RouteCostEventArgs> handler) => AddAvailableCapacityChangedHandler(handler);

	/// <summary>
	/// Holds the queue items that could proceed in one dynamic scan and presents them to the
	/// selection rule as execution contexts; AllocateFromQueue clears it after each use.
	/// </summary>
	private class CandidateSet : IEnumerable<IExecutionContext>, IEnumerable
	{
		public readonly ObjectRunSpace Owner2;

		public readonly SelectionRuleEntry SelectionRule2;

		public readonly IRunSpaceContext ExecutionContext;

		private readonly CandidateEnumerator candidateEnumerator;

		private readonly List<QueueItem<ResourceAvailabilityChecker>> candidates = new List<QueueItem<ResourceAvailabilityChecker>>();

		internal CandidateSet(ObjectRunSpace owner, SelectionRuleEntry selectionRule, IRunSpaceContext executionContext)
		{
			Owner2 = owner;
			SelectionRule2 = selectionRule;
			ExecutionContext = executionContext;
			candidateEnumerator = new CandidateEnumerator(this);
		}

		public void AddCandidate(QueueItem<ResourceAvailabilityChecker> item)
		{
			candidates.Add(item);
		}

		public int Count => candidates.Count;

		public void ClearCandidates()
		{
			candidates.Clear();
		}

		/// <summary>
		/// Each call resets and returns the same enumerator instance, so only one enumeration can
		/// be in progress at a time.
		/// </summary>
		public IEnumerator<IExecutionContext> GetEnumerator()
		{
			candidateEnumerator.Reset();
			return candidateEnumerator;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private class CandidateEnumerator : IEnumerator<IExecutionContext>, IEnumerator, IDisposable
		{
			private readonly CandidateSet parent;

			private List<QueueItem<ResourceAvailabilityChecker>>.Enumerator candidateIterator;

			private IExecutionContext current;

			internal CandidateEnumerator(CandidateSet parent)
			{
				this.parent = parent;
			}

			public IExecutionContext Current => current;

			object IEnumerator.Current => Current;

			/// <summary>
			/// Moves to the next candidate and wraps it through GetOrCreateAllocation for the
			/// selection rule.
			/// </summary>
			public bool MoveNext()
			{
				if (candidateIterator.MoveNext())
				{
					QueueItem<ResourceAvailabilityChecker> item = candidateIterator.Current;
					IRunSpaceContext context;
					// Unless the context associates dynamic selection, each candidate is evaluated
					// in its own item's context; otherwise all share the proxy context built in
					// Initialize.
					if (!((ElementRunSpace)parent.Owner2).GetRunSpaceContext().IsDynamicSelectionAssociated())
					{
						context = item.E().Context().A();
					}
					else
					{
						context = parent.ExecutionContext;
					}
					current = (IExecutionContext)item.E().GetOrCreateAllocation(parent.Owner2, parent.SelectionRule2, context);
					return true;
				}
				return false;
			}

			public void Reset()
			{
				current = null;
				candidateIterator = parent.candidates.GetEnumerator();
			}

			public void Dispose()
			{
			}
		}
	}
}

/// <summary>
/// The automatic state of a resource, as its capacity tracker shows it: failed while a failure is
/// under way, busy while some of its capacity is allocated, off shift while it has no capacity,
/// else starved. Only the busy state counts as utilized.
/// </summary>
internal class ResourceStateMachine : PropertyGrid.IStateTracker
{
	private readonly CapacityTracker tracker;

	/// <summary>
	/// Both fields start as Starved, so a first UpdateState with capacity and nothing allocated
	/// reports no change and raises no event.
	/// </summary>
	private ResourceAutoState current = ResourceAutoState.Starved;

	private ResourceAutoState previous = ResourceAutoState.Starved;

	public event EventHandler StateChanged;

	public ResourceStateMachine(CapacityTracker tracker)
	{
		this.tracker = tracker;
	}

	/// <summary>
	/// Takes the state the tracker is in now; true, after those listening have heard of it, when
	/// it changed.
	/// </summary>
	public bool UpdateState()
	{
		ResourceAutoState state;
		// Checked in priority order: a failed resource counts as Failed even with capacity
		// allocated, and zero capacity counts as OffShift only when nothing is allocated.
		if (tracker.IsFailed())
		{
			state = ResourceAutoState.Failed;
		}
		else if (tracker.AllocatedCapacity > 0.0)
		{
			state = ResourceAutoState.Busy;
		}
		else if (tracker.Capacity <= 0.0)
		{
			state = ResourceAutoState.OffShift;
		}
		else
		{
			state = ResourceAutoState.Starved;
		}
		// An unchanged state leaves previous alone, so GetPreviousStateValue keeps the state
		// before the last real change.
		if (state == current)
		{
			return false;
		}
		previous = current;
		current = state;
		StateChanged?.Invoke(this, EventArgs.Empty);
		return true;
	}

	/// <summary>
	/// Whether the state of the given value counts as utilized: only busy does.
	/// </summary>
	public ResourceUtilizationType GetUtilizationType(int stateValue)
	{
		return stateValue == (int)ResourceAutoState.Busy ? ResourceUtilizationType.Utilized : ResourceUtilizationType.NotUtilized;
	}

	public int GetCurrentStateValue() => (int)current;

	public int GetPreviousStateValue() => (int)previous;

	public string GetCurrentStateName() => current.ToString();

	public string GetPreviousStateName() => previous.ToString();

	public override string ToString() => GetCurrentStateName();
}
