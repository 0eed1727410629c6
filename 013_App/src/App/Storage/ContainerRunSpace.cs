namespace App.Storage;

using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Support;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// Container run space class.
/// </summary>
internal class ContainerRunSpace : ElementRunSpace, IStateTracker
{
	/// <summary>
	/// Indicates the current status of the container.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum ContainerLevelStatus
	{
		Empty = 0,

		PartiallyFull = 1,

		Full = 2
	}

	/// <summary>
	/// Used to internally trigger certain behaviors when contents are handled.
	/// </summary>
	private enum LevelChangeCause
	{
		Default = 0,

		PrimaryInflow = 1,

		SecondaryInflow = 2,

		PrimaryOutflow = 3,

		SecondaryOutflow = 4
	}

	/// <summary>
	/// Smallest content level that schedules a status refresh.
	/// </summary>
	private const double MinimumRefreshLevel = 1e-05;

	private Container2 containerDefinition;
	private double primaryCapacity;
	private double secondaryCapacity;
	private CrossTimeTracker primaryFullTracker;
	private CrossTimeTracker secondaryFullTracker;
	private CrossTimeTracker primaryDrainTracker;
	private CrossTimeTracker secondaryDrainTracker;
	private ProcessFlow onFullProcess;
	private ProcessFlow onEmptyProcess;
	private ContainerLevelStatus primaryStatus;
	private ContainerLevelStatus secondaryStatus;
	private ScheduledItem refreshItem;
	private bool isAdjusting;
	private ContainerLevelStatus previousState;
	private ContainerLevelStatus currentState;
	private int stateIndex;
	private double primaryInflowBaseline;
	private double secondaryInflowBaseline;
	private double primaryOutflowBaseline;
	private double secondaryOutflowBaseline;

	/// <summary>
	/// Content level at the last scheduled status refresh.
	/// </summary>
	private double lastRefreshLevel = double.NaN;

	/// <summary>
	/// Time of the last scheduled status refresh.
	/// </summary>
	private double lastRefreshTime = -1;

	/// <summary>
	/// Event raised when this element's state changes.
	/// </summary>
	public event EventHandler StateChanged;

	public VolumeWeightRunSpace ContentQueue()
	{
		return (VolumeWeightRunSpace)this.StateRunSpaces[0];
	}

	public DoubleState PrimaryCapacity()
	{
		return (DoubleState)this.StateRunSpaces[1];
	}

	public DoubleState SecondaryCapacity()
	{
		return (DoubleState)this.StateRunSpaces[2];
	}

	public AccumulatedValue PrimaryInflow()
	{
		return (AccumulatedValue)this.StateRunSpaces[3];
	}

	public AccumulatedValue SecondaryInflow()
	{
		return (AccumulatedValue)this.StateRunSpaces[4];
	}

	public AccumulatedValue PrimaryOutflow()
	{
		return (AccumulatedValue)this.StateRunSpaces[5];
	}

	public AccumulatedValue SecondaryOutflow()
	{
		return (AccumulatedValue)this.StateRunSpaces[6];
	}

	public ElementEvent EntryTrigger()
	{
		return this.EventRunSpaces[0];
	}

	public ElementEvent ExitTrigger()
	{
		return this.EventRunSpaces[1];
	}

	public ElementEvent FullTrigger()
	{
		return this.EventRunSpaces[2];
	}

	public ElementEvent EmptyTrigger()
	{
		return this.EventRunSpaces[3];
	}

	/// <summary>
	/// Runspace constructor
	/// </summary>
	/// <param name="entity">Entity for this element.</param>
	/// <param name="runner">Simulation run environment.</param>
	/// <param name="elementDefinition">ElementDefinition for this element.</param>
	public ContainerRunSpace(ObjectRunSpace entity, SimulationRun runner, Container2 elementDefinition) : base(entity, runner, elementDefinition)
	{
		containerDefinition = this.Definition as Container2;
		// Trackers watch the content queue for threshold crossings; index 0 is used for the
		// primary measure and 2 for the secondary one, and each measure has one tracker for rising
		// to capacity and one for draining below it.
		primaryFullTracker = new CrossTimeTracker(this.ContentQueue(), 0, true);
		primaryDrainTracker = new CrossTimeTracker(this.ContentQueue(), 0, true);
		secondaryFullTracker = new CrossTimeTracker(this.ContentQueue(), 2, true);
		secondaryDrainTracker = new CrossTimeTracker(this.ContentQueue(), 2, true);

		// Capacity and content changes are wired here, so every later change runs the handlers
		// below without explicit calls.
		this.PrimaryCapacity().SubscribeStateChange(new ContextAction(this.OnPrimaryCapacityChanged), default(StateRunSpace.ArrayIndex?));
		this.SecondaryCapacity().SubscribeStateChange(new ContextAction(this.OnSecondaryCapacityChanged), default(StateRunSpace.ArrayIndex?));
		((StateRunSpace)this.ContentQueue()).A(new ContextAction(this.OnContentChanged), default(StateRunSpace.ArrayIndex?));
	}

	/// <summary>
	/// Moves an entity into this container.  An entity that already belongs to this
	/// container is only repositioned; any other entity is transferred from its
	/// current container.
	/// </summary>
	/// <param name="entity">Entity entering this container.</param>
	/// <param name="debugContext">Token used for tracing, if tracing is on.</param>
	public void Enter(TravelingEntity entity, TokenRunSpace debugContext)
	{
		// An entity already in this container is only repositioned; it must not leave and
		// re-enter, or exit and entry events and flow counts would repeat.
		if (entity.CurrentContainer() == this)
		{
			this.ReenterEntity(entity, debugContext);
		}
		else
		{
			this.TransferEntity(entity, debugContext);
		}
	}

	/// <summary>
	/// Repositions an entity that already belongs to this container and logs
	/// its departure from its location.
	/// </summary>
	/// <param name="entity">Entity joining this element.</param>
	/// <param name="debugContext">Token used for tracing, if tracing is on.</param>
	private void ReenterEntity(TravelingEntity entity, TokenRunSpace debugContext)
	{
		if (debugContext.TraceFlag)
		{
			var msg = string.Format(ResourceStrings.aVY(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, this.HierarchicalName);
			debugContext.traceMethod(debugContext, ExperimentPhase.Member0, msg);
		}

		((ElementRunSpace)entity).GetRunSpaceContext().LogObjectExit(entity);

		entity.LeaveNetwork();
		entity.A(this.ParentObjectRunSpace2, EntityLocationType.Container, entity.Location, 0.0, 0.0);

		entity.GetHierarchicalDisplayName().A(entity);
	}

	/// <summary>
	/// Takes an entity from its current container and places it into this one,
	/// logging its departure from its location.
	/// </summary>
	/// <param name="entity">Entity joining this element.</param>
	/// <param name="debugContext">Token used for tracing, if tracing is on.</param>
	private void TransferEntity(TravelingEntity entity, TokenRunSpace debugContext)
	{
		if (debugContext.TraceFlag)
		{
			var msg = string.Format(ResourceStrings.aVY(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, this.HierarchicalName);
			debugContext.traceMethod(debugContext, ExperimentPhase.Member0, msg);
		}

		((ElementRunSpace)entity).GetRunSpaceContext().LogObjectExit(entity);
		//
		// Let the old parent know that this entity is going away.
		//
		if (entity.CurrentContainer() != null)
		{
			entity.CurrentContainer().Leave(entity);
		}

		if (entity.CurrentStation() != null)
		{
			entity.CurrentStation().a(entity);
		}

		entity.LeaveNetwork();
		this.PlaceEntity(entity, debugContext);
	}

	/// <summary>
	/// Adds the entity to the content queue of this container, updates the
	/// level status and fires the entry event.
	/// </summary>
	/// <param name="entity">Entity joining this element.</param>
	/// <param name="traceWriter">Context of the caller.</param>
	private void PlaceEntity(TravelingEntity entity, IRunSpaceContext traceWriter)
	{
		// A positive requested amount refreshes status before insertion, so transitions are
		// evaluated against the level as it was before this entity arrives.
		if (entity.GetRunSpaceOwner().GetLevel() > 0.0)
		{
			this.UpdateLevelStatus();
		}

		entity.SetCurrentContainer(this);

		this.ContentQueue().InsertItem(base.GetRunSpaceContext().EntitySet.A(entity), this.GetTimeSource().d());

		entity.A(this.ParentObjectRunSpace2, EntityLocationType.Container, entity.Location, 0.0, 0.0);
		entity.OutgoingNode = this.ParentObjectRunSpace2 as TransferNode;
		// Status is recomputed after insertion and location update so that full or empty events
		// see the new content; the entry event fires only after that.
		this.UpdateLevelStatus();

		this.EntryTrigger().Fire(entity);
	}

	/// <summary>
	/// Removes the entity from this container.
	/// </summary>
	/// <param name="entity">Entity that is done with this element.</param>
	public void Leave(TravelingEntity entity)
	{
		if (entity.CurrentContainer() == this)
		{
			entity.SetCurrentContainer((ContainerRunSpace)null);
		}

		// The queue item is removed before the status update so that an empty event can fire when
		// the last entity leaves; the exit event comes last.
		this.ContentQueue().RemoveQueueItem(entity);

		this.UpdateLevelStatus();

		this.ExitTrigger().Fire(entity);
	}

	/// <summary>
	/// Applies a new primary capacity.
	/// </summary>
	/// <param name="state">State that changed.</param>
	private void OnPrimaryCapacityChanged(StateRunSpace state)
	{
		// A NaN or negative capacity raises a runtime warning and is forced to 0; writing 0 back
		// may itself raise a change notification.
		if (double.IsNaN(this.PrimaryCapacity().GetValue()) || this.PrimaryCapacity().GetValue() < 0.0)
		{
			this.runtimeWarningHandler(this.ParentObjectRunSpace2, new RuntimeWarning("ContainerElement_InvalidCapacityAssignment"), null, string.Format(ResourceStrings.NegativeStateValueAssignedHeading(), this.PrimaryCapacity().GetHierarchicalName(), this.PrimaryCapacity().GetValue()), ResourceStrings.NegativeStateValueAssignedBody(), null);
			this.PrimaryCapacity().SetValue(0.0);
		}

		// The trackers restart on every notification, even when the value is unchanged, so
		// crossing times follow the current content rates.
		this.primaryFullTracker.Start(this.PrimaryCapacity().GetValue(), CrossDirection.Positive, this.OnPrimaryFull, this, false);
		this.primaryDrainTracker.Start(this.PrimaryCapacity().GetValue(), CrossDirection.Negative, this.OnPrimaryDrained, this, false);

		// An equal capacity skips the status refresh, avoiding a redundant full or empty
		// evaluation.
		if (this.PrimaryCapacity().GetValue() == this.primaryCapacity)
		{
			return;
		}

		this.primaryCapacity = this.PrimaryCapacity().GetValue();

		this.UpdateLevelStatus();
	}

	/// <summary>
	/// Applies a new secondary capacity.
	/// </summary>
	/// <param name="state">State that changed.</param>
	private void OnSecondaryCapacityChanged(StateRunSpace state)
	{
		if (double.IsNaN(this.SecondaryCapacity().GetValue()) || this.SecondaryCapacity().GetValue() < 0.0)
		{
			this.runtimeWarningHandler(this.ParentObjectRunSpace2, new RuntimeWarning("ContainerElement_InvalidCapacityAssignment"), null, string.Format(ResourceStrings.NegativeStateValueAssignedHeading(), this.SecondaryCapacity().GetHierarchicalName(), this.SecondaryCapacity().GetValue()), ResourceStrings.NegativeStateValueAssignedBody(), null);
			this.SecondaryCapacity().SetValue(0.0);
		}

		this.secondaryFullTracker.Start(this.SecondaryCapacity().GetValue(), CrossDirection.Positive, this.OnSecondaryFull, this, false);
		this.secondaryDrainTracker.Start(this.SecondaryCapacity().GetValue(), CrossDirection.Negative, this.OnSecondaryDrained, this, false);

		if (this.SecondaryCapacity().GetValue() == this.secondaryCapacity)
		{
			return;
		}

		this.secondaryCapacity = this.SecondaryCapacity().GetValue();

		this.UpdateLevelStatus();
	}

	/// <summary>
	/// Scheduled item used to refresh the level status.
	/// </summary>
	private ScheduledItem GetRefreshItem()
	{
		// The refresh item is created lazily, once, and reused; it starts inactive and calls
		// OnRefreshDue when due.
		if (this.refreshItem == null)
		{
			this.refreshItem = base.GetRunSpaceContext().GetModelRecord().A();
			this.refreshItem.IsActive(false);
			this.refreshItem.Handler(new BreakpointHandler(this.OnRefreshDue));
		}

		return this.refreshItem;
	}

	private void ScheduleRefresh()
	{
		// A refresh item that is already linked into the time source is not scheduled again, so
		// many content changes in one step cause one refresh.
		if (!this.GetRefreshItem().IsLinked())
		{
			this.GetTimeSource().e(this.GetRefreshItem());
		}
	}

	private void OnContentChanged(StateRunSpace state)
	{
		double level = this.ContentQueue().GetTotalMaxContent();
		// Levels at or below 1e-05 never schedule a refresh; treating tiny residues as zero keeps
		// near-empty noise from rescheduling.
		if (level > MinimumRefreshLevel)
		{
			// Refresh only when the time or the level differs from the last refresh, so repeated
			// notifications at one instant and one level schedule a single status update.
			if (this.lastRefreshTime != this.GetTimeSource().d() || this.lastRefreshLevel != level)
			{
				this.lastRefreshLevel = this.ContentQueue().GetTotalMaxContent();
				this.lastRefreshTime = this.GetTimeSource().d();
				this.ScheduleRefresh();
			}
		}
	}

	public void A(TravelingEntity entity, TokenRunSpace debugContext) => Enter(entity, debugContext);

	public void A(TravelingEntity entity) => Leave(entity);

	public void ReleaseEntity(TravelingEntity entity) => Leave(entity);

	/// <summary>
	/// Whether another entity can enter this container load-out point.
	/// </summary>
	/// <param name="entity">Entity to test against.</param>
	/// <returns>True if the entity can enter, false if not.</returns>
	public bool CanAccept(TravelingEntity entity)
	{
		// If the entity is already inside this element, allow it.
		if (entity.CurrentContainer() == this)
		{
			return true;
		}
		else if (entity.GetRunSpaceOwner().GetLevel() <= 0.0) //or if the requested amount is 0 or less
		{
			return true;
		}
		//Allow if there is remaining capacity.
		else if (entity.GetStartingCost().GetLevel() <= this.GetRunSpaceContext() && entity.GetRunSpaceOwner().GetLevel() <= this.IsReportable())
		{
			return true;
		}
		else
			return false;
	}

	private void OnPrimaryFull(ScheduledItem item)
	{
		// An infinite maximum volume turns off crossing events, so all four crossing handlers
		// return with no action.
		if (double.IsPositiveInfinity(this.ContentQueue().GetMaxVolume()))
		{
			return;
		}

		ContainerLevelStatus levelPreviousStatus = this.primaryStatus;
		// A crossing up forces Full before any evaluation, because content may lie a little below
		// capacity from rounding at the crossing time.
		this.primaryStatus = ContainerLevelStatus.Full;
		this.ApplyLevelStatus(levelPreviousStatus, this.secondaryStatus, LevelChangeCause.PrimaryInflow);
	}

	private void OnSecondaryFull(ScheduledItem item)
	{
		if (double.IsPositiveInfinity(this.ContentQueue().GetMaxVolume()))
		{
			return;
		}

		ContainerLevelStatus baseTypePreviousStatus = this.secondaryStatus;
		this.secondaryStatus = ContainerLevelStatus.Full;
		this.ApplyLevelStatus(this.primaryStatus, baseTypePreviousStatus, LevelChangeCause.SecondaryInflow);
	}

	private void OnPrimaryDrained(ScheduledItem item)
	{
		if (double.IsPositiveInfinity(this.ContentQueue().GetMaxVolume()))
		{
			return;
		}

		this.ApplyLevelStatus(this.primaryStatus, this.secondaryStatus, LevelChangeCause.PrimaryOutflow);
	}

	private void OnSecondaryDrained(ScheduledItem item)
	{
		if (double.IsPositiveInfinity(this.ContentQueue().GetMaxVolume()))
		{
			return;
		}

		this.ApplyLevelStatus(this.primaryStatus, this.secondaryStatus, LevelChangeCause.SecondaryOutflow);
	}

	private void UpdateLevelStatus()
	{
		ContainerLevelStatus levelPreviousStatus = this.primaryStatus;
		ContainerLevelStatus baseTypePreviousStatus = this.secondaryStatus;

		if (this.ContentQueue().GetAverageVolume() >= this.primaryCapacity)
		{
			this.primaryStatus = ContainerLevelStatus.Full;
		}
		else if (this.ContentQueue().GetAverageVolume() <= 0.0)
		{
			this.primaryStatus = ContainerLevelStatus.Empty;
		}
		else
		{
			this.primaryStatus = ContainerLevelStatus.PartiallyFull;
		}

		if (this.ContentQueue().GetAverageWeight() >= this.secondaryCapacity)
		{
			this.secondaryStatus = ContainerLevelStatus.Full;
		}
		else if (this.ContentQueue().GetAverageWeight() <= 0.0)
		{
			this.secondaryStatus = ContainerLevelStatus.Empty;
		}
		else
		{
			this.secondaryStatus = ContainerLevelStatus.PartiallyFull;
		}

		this.ApplyLevelStatus(levelPreviousStatus, baseTypePreviousStatus, LevelChangeCause.Default);
	}

	private void ApplyLevelStatus(ContainerLevelStatus levelPreviousStatus, ContainerLevelStatus baseTypePreviousStatus, LevelChangeCause change = LevelChangeCause.Default)
	{
		bool flag = false;

		if (this.primaryStatus == ContainerLevelStatus.Full)
		{
			if (change == LevelChangeCause.PrimaryInflow || change == LevelChangeCause.PrimaryOutflow)
			{
				// A single occupant whose volume misses capacity exactly is snapped to the
				// capacity value, so the reported level equals capacity at the crossing.
				if (this.ContentQueue().GetAverageVolume() != this.PrimaryCapacity().GetValue() && this.ContentQueue().NumberInQueue == 1)
				{
					this.ContentQueue().GetItemList().First().E().GetRunSpaceOwner().SetLevel(this.PrimaryCapacity().GetValue());
				}
				else if (change == LevelChangeCause.PrimaryInflow && this.ContentQueue().GetAverageVolume() < this.PrimaryCapacity().GetValue() && this.ContentQueue().NumberInQueue > 1)
				{
					TravelingEntity adjustNext = null;
					foreach (var queueItem in this.ContentQueue().GetItemList())
					{
						// With several occupants, the one with the largest requested amount
						// absorbs the shortfall.
						if (adjustNext == null || queueItem.E().GetRunSpaceOwner().GetLevel() > adjustNext.GetRunSpaceOwner().GetLevel())
						{
							adjustNext = queueItem.E();
						}
					}
					if (adjustNext != null)
					{
						// At most 10 top-ups, each adding the remaining gap; this caps the loop if
						// the volume never rises to capacity.
						for (int i = 0; i < 10 && this.ContentQueue().GetAverageVolume() < this.PrimaryCapacity().GetValue(); i++)
						{
							double additionalLoadingNeeded = this.PrimaryCapacity().GetValue() - this.ContentQueue().GetAverageVolume();
							adjustNext.GetRunSpaceOwner().SetLevel(adjustNext.GetRunSpaceOwner().GetLevel() + additionalLoadingNeeded);
						}
					}
				}
			}

			// A negative maximum volume means content is falling; when the downward crossing is
			// due now, the full state ends and the up tracker is rearmed.
			if (this.ContentQueue().GetMaxVolume() < 0.0)
			{
					double timeActualNow = this.GetTimeSource().d() + this.ContentQueue().GetVolumeTimeUntilCross(this.primaryCapacity, CrossDirection.Negative);
					if (timeActualNow == this.GetTimeSource().d())
					{
						flag = true;
						this.primaryFullTracker.Start(this.PrimaryCapacity().GetValue(), CrossDirection.Positive, this.OnPrimaryFull, this, false);
					}
			}

			if (!flag)
			{
					// Overfull content not caused by primary inflow zeroes all loading.
					if (this.ContentQueue().GetAverageVolume() > this.primaryCapacity && change != LevelChangeCause.PrimaryInflow)
					{
							this.AdjustPrimaryLoading(0.0);
					}
					else
					{
							double containifiedPreviously = this.SumPrimaryAdjustable();
							double containified = this.SumPrimaryEffective();

							if (containifiedPreviously >= containified)
							{
									// Loading is spread repeatedly until the effective sum stops
									// falling; each pass can lower it, and a pass with no fall
									// ends the loop.
									while (true)
									{
											this.AdjustPrimaryLoading(containified);

											double containifiedReal = this.SumPrimaryEffective();
											if (containifiedReal >= containified)
											{
													break;
											}
											containified = containifiedReal;
									}
							}
							else if (Math.Abs(containifiedPreviously - containified) >= 0.000001)
							{
									flag = true;
							}
					}
			}
		}
		else
		{
			// A primary status other than Full always resets loading, clearing limits from an
			// earlier full period.
			flag = true;
		}

		if (flag)
		{
			this.ResetPrimaryLoading();
		}

		// The flag is reused for the secondary measure, so its value from the primary pass must be
		// cleared.
		flag = false;
		if (this.secondaryStatus == ContainerLevelStatus.Full)
		{
			if (change == LevelChangeCause.SecondaryInflow || change == LevelChangeCause.SecondaryOutflow)
			{
				if (this.ContentQueue().GetAverageWeight() != this.SecondaryCapacity().GetValue() && this.ContentQueue().NumberInQueue == 1)
				{
					this.ContentQueue().GetItemList().First().E().GetStartingCost().SetLevel(this.SecondaryCapacity().GetValue());
				}

			}

			if (this.ContentQueue().GetMaxWeight() < 0.0)
			{
				var timeActualNow = this.GetTimeSource().d() + this.ContentQueue().GetWeightTimeUntilCross(this.secondaryCapacity, CrossDirection.Negative);
				if (timeActualNow == this.GetTimeSource().d())
				{
					flag = true;
					this.secondaryFullTracker.Start(this.SecondaryCapacity().GetValue(), CrossDirection.Positive, this.OnSecondaryFull, this, false);
				}
			}

			if (!flag)
			{
				if (this.ContentQueue().GetAverageWeight() > this.secondaryCapacity && change != LevelChangeCause.SecondaryInflow)
				{
					this.AdjustSecondaryLoading(0.0);
				}
				else
				{
					var containifiedPreviously = this.SumSecondaryAdjustable();
					var containified = this.SumSecondaryEffective();
					if (containifiedPreviously >= containified)
					{
						// Every 50 passes the time source is called through j() before the next
						// redistribution pass.
						const int BatchSize = 50;
						for (var loopCounter = 0;; ++loopCounter)
						{
								if (loopCounter > 0 && loopCounter % BatchSize == 0)
								{
										this.GetTimeSource().j();
								}

								this.AdjustSecondaryLoading(containified);

							var containifiedReal = this.SumSecondaryEffective();
							if (containifiedReal >= containified)
							{
									break;
							}
							containified = containifiedReal;
						}
					}
					else if (Math.Abs(containifiedPreviously - containified) >= 0.000001)
					{
							flag = true;
					}
				}
			}
		}
		else
		{
			flag = true;
		}

		if (flag)
		{
			this.ResetSecondaryLoading();
		}

		// The full event fires only on a transition into Full for either measure, and only with
		// positive content, so an empty container with zero capacity never reports full.
		if ((levelPreviousStatus != this.primaryStatus && this.primaryStatus == ContainerLevelStatus.Full) || (baseTypePreviousStatus != this.secondaryStatus && this.secondaryStatus == ContainerLevelStatus.Full))
		{
			if (this.ContentQueue().GetAverageVolume() > 0.0 || this.ContentQueue().GetAverageWeight() > 0.0)
			{
				this.FullTrigger().Fire(this.ParentObjectRunSpace2);

				if (this.onFullProcess != null)
				{
					var debugContext = this.onFullProcess.CreateToken(null, null, this.ParentObjectRunSpace2, this.onFullProcess.ParentObjectRunSpace2, null, null, null);
					this.onFullProcess.ExecuteToken(debugContext);
				}
			}
		}
		// The empty event fires on a transition into Empty for either measure; no content check
		// applies here.
		if ((levelPreviousStatus != this.primaryStatus && this.primaryStatus == ContainerLevelStatus.Empty) || (baseTypePreviousStatus != this.secondaryStatus && this.secondaryStatus == ContainerLevelStatus.Empty))
		{
			this.EmptyTrigger().Fire(this.ParentObjectRunSpace2);

			if (this.onEmptyProcess != null)
			{
				var debugContext = this.onEmptyProcess.CreateToken(null, null, this.ParentObjectRunSpace2, this.onEmptyProcess.ParentObjectRunSpace2, null, null, null);
				this.onEmptyProcess.ExecuteToken(debugContext);
			}
		}

		// Flow rates and the combined state are recomputed last so that they reflect any loading
		// adjustments made above.
		this.UpdateFlowStatistics();

		this.UpdateContainerState();
	}

	private void UpdateFlowStatistics()
	{
		double totalLevel = this.SumPrimaryInflowRates();
		double totalReq = this.SumSecondaryInflowRates();

		double totalLevelInBase = this.SumPrimaryOutflowRates();
		double totalReqInBase = this.SumSecondaryOutflowRates();

		this.PrimaryInflow().SetRate(totalLevel);
		this.SecondaryInflow().SetRate(totalReq);

		this.PrimaryOutflow().SetRate(totalLevelInBase);
		this.SecondaryOutflow().SetRate(totalReqInBase);
	}

	internal void AddPrimary(double levelAdded, double requestAdded)
	{
		this.PrimaryInflow().SetLevel(this.PrimaryInflow().GetLevel() + levelAdded);
		this.PrimaryOutflow().SetLevel(this.PrimaryOutflow().GetLevel() + requestAdded);

		this.UpdateLevelStatus();
	}

	internal void AddSecondary(double levelAdded, double requestAdded)
	{
		this.SecondaryInflow().SetLevel(this.SecondaryInflow().GetLevel() + levelAdded);
		this.SecondaryOutflow().SetLevel(this.SecondaryOutflow().GetLevel() + requestAdded);

		this.UpdateLevelStatus();
	}

	/// <summary>
	/// Spreads the amount over the queue in order: each entity takes up to GetInflowRate(), and the remainder
	/// never drops below 0. For example, 10 over entities allowing 6 and 8 gives 6 and 4.
	/// </summary>
	private void AdjustPrimaryLoading(double containifiable)
	{
		// isAdjusting suppresses RefreshIfIdle while loads change, so no status update re-enters
		// in the middle of a pass.
		this.isAdjusting = true;

		// Iterates over a copy, since adjusting an entity may change the queue during the loop.
		foreach (var q in this.ContentQueue().GetItemList().ToList())
		{
			var activeEntity = q.E();
			var adjust = Math.Min(activeEntity.GetInflowRate(), containifiable);
			activeEntity.SetVolumeInflowLimit(adjust);
			containifiable = Math.Max(0.0, containifiable - adjust);
		}

		this.isAdjusting = false;
	}

	private void ResetPrimaryLoading()
	{
		this.isAdjusting = true;

		foreach (var q in this.ContentQueue().GetItemList().ToList())
		{
			var activeEntity = q.E();
			activeEntity.ClearVolumeInflowLimit();
		}

		this.isAdjusting = false;
	}

	private void AdjustSecondaryLoading(double containifiable)
	{
		this.isAdjusting = true;

		foreach (var q in this.ContentQueue().GetItemList().ToList())
		{
			var activeEntity = q.E();
			var adjust = Math.Min(activeEntity.GetRequestedWeightInflowRate(), containifiable);
			activeEntity.SetWeightInflowLimit(adjust);
			containifiable = Math.Max(0.0, containifiable - adjust);
		}

		this.isAdjusting = false;
	}

	private void ResetSecondaryLoading()
	{
		this.isAdjusting = true;

		foreach (var q in this.ContentQueue().GetItemList().ToList())
		{
			var activeEntity = q.E();
			activeEntity.ClearWeightInflowLimit();
		}

		this.isAdjusting = false;
	}

	private double SumPrimaryInflowRates()
	{
		double total = 0;
		foreach (var q in this.ContentQueue().GetItemList())
		{
			var m = q.E();
			total += m.GetInflowVolumeRate();
		}
		return total;
	}

	private double SumSecondaryInflowRates()
	{
		double total = 0;
		foreach (var q in this.ContentQueue().GetItemList())
		{
			var m = q.E();
			total += m.GetInflowWeightRate();
		}
		return total;
	}

	private double SumPrimaryOutflowRates()
	{
		double total = 0;
		foreach (var q in this.ContentQueue().GetItemList())
		{
			var m = q.E();
			total += m.GetVolumeOutflowRate();
		}
		return total;
	}

	private double SumSecondaryOutflowRates()
	{
		double total = 0;
		foreach (var q in this.ContentQueue().GetItemList())
		{
			var m = q.E();
			total += m.GetWeightOutflowRate();
		}
		return total;
	}

	private double SumPrimaryAdjustable()
	{
		double total = 0;
		foreach (var q in this.ContentQueue().GetItemList())
		{
			var m = q.E();
			total += m.GetInflowRate();
		}
		return total;
	}

	private double SumPrimaryEffective()
	{
		double total = 0;
		foreach (var q in this.ContentQueue().GetItemList())
		{
			var m = q.E();
			total += m.GetEffectiveVolumeInflowRate();
		}
		return total;
	}

	private double SumSecondaryAdjustable()
	{
		double total = 0;
		foreach (var q in this.ContentQueue().GetItemList())
		{
			var m = q.E();
			total += m.GetRequestedWeightInflowRate();
		}
		return total;
	}

	private double SumSecondaryEffective()
	{
		double total = 0;
		foreach (var q in this.ContentQueue().GetItemList())
		{
			var m = q.E();
			total += m.GetEffectiveWeightInflowRate();
		}
		return total;
	}
	internal void RefreshIfIdle()
	{
		// Skipped during an adjustment pass, to avoid re-entering status evaluation.
		if (!this.isAdjusting)
		{
				this.UpdateLevelStatus();
				this.UpdateFlowStatistics();
		}
	}

	public double MinimumCrossingValue()
	{
		return Math.Min(this.primaryFullTracker.EventTime, this.secondaryFullTracker.EventTime);
	}

	public double MinimumCrossingRate()
	{
		return Math.Min(this.primaryFullTracker.TimeUntilEvent, this.secondaryFullTracker.TimeUntilEvent);
	}

	private void UpdateContainerState()
	{
		ContainerLevelStatus prevState = this.currentState;
		
		// Empty needs zero current and maximum values for both measures; otherwise at capacity
		// counts as Full while rising or steady, or while the drain crossing still lies in the
		// future.
		if (this.ContentQueue().GetAverageVolume() <= 0.0 && this.ContentQueue().GetMaxVolume() <= 0.0
				 && this.ContentQueue().GetAverageWeight() <= 0.0 && this.ContentQueue().GetMaxWeight() <= 0.0)
		{
				this.currentState = ContainerLevelStatus.Empty;
		}
		else if ((this.ContentQueue().GetAverageVolume() >= this.primaryCapacity && (this.ContentQueue().GetMaxVolume() >= 0.0 || this.primaryDrainTracker.EventTime > base.GetRunSpaceContext().GetRunClock().d()))
				 || (this.ContentQueue().GetAverageWeight() >= this.secondaryCapacity && (this.ContentQueue().GetMaxWeight() >= 0.0 || this.secondaryDrainTracker.EventTime > base.GetRunSpaceContext().GetRunClock().d())))
		{
				this.currentState = ContainerLevelStatus.Full;
		}
		else
		{
				this.currentState = ContainerLevelStatus.PartiallyFull;
		}

		// previousState and StateChanged change only on a real transition.
		if (this.currentState != prevState)
		{
				this.previousState = prevState;
				if (this.StateChanged != null)
				{
						this.StateChanged(this, EventArgs.Empty);
				}
		}
	}
	/// <summary>
	/// Integer representing the iteration level at which this element's state last changed.
	/// </summary>
	public int StateIndex()
	{
			return this.stateIndex;
	}
	/// <summary>
	/// Integer representing the iteration level at which this element's state last changed.
	/// </summary>
	private void SetStateIndex(int value)
	{
			this.stateIndex = value;
	}

	/// <summary>
	/// Returns the previous state value, as defined by the integer enum items.
	/// </summary>
	public int GetPreviousStateValue()
	{
		return (int) this.previousState;
	}

	/// <summary>
	/// Returns the current state value, as defined by the integer enum items.
	/// </summary>
	public int GetCurrentStateValue()
	{
		return (int) this.currentState;
	}

	/// <summary>
	/// Returns the previous state value's string form.
	/// </summary>
	public string GetPreviousStateName()
	{
		return this.previousState.ToString();
	}

	/// <summary>
	/// Returns the current state value's string form.
	/// </summary>
	public string GetCurrentStateName()
	{
		return this.currentState.ToString();
	}

	/// <summary>
	/// Post-creation initialization method.
	/// </summary>
	/// <param name="forFirstTimeInSimulation">Whether this is for a newly-created simulator run or if it has been reinitialized.</param>
	/// <param name="forSimultaneousRunsInSameExperiment">Whether this is for a model that has other simulator runs active in its experiment.</param>
	public override void Initialize(bool forFirstTimeInSimulation, bool forSimultaneousRunsInSameExperiment)
	{
		base.Initialize(forFirstTimeInSimulation, forSimultaneousRunsInSameExperiment);

		// Ranking, linked processes and the initial capacities are set on first use only; a
		// missing process leaves its field null and disables that callback.
		if (forFirstTimeInSimulation)
		{
			((QueueState<TravelingEntity>) this.ContentQueue()).SetRanking((QueueRanking) this.containerDefinition.GetRankingRule().A(this, this.ParentObjectRunSpace2), this.containerDefinition.GetRankingExpression());

			this.onFullProcess = ElementResolver.ResolveSpecificElement<ProcessFlow>(this, this.containerDefinition.GetOnFullProcess(), false, false);
			this.onEmptyProcess = ElementResolver.ResolveSpecificElement<ProcessFlow>(this, this.containerDefinition.GetOnEmptyProcess(), false, false);

			// Initialize the capacity amounts.
			this.primaryCapacity = (double) this.containerDefinition.GetPrimaryCapacity().F(this, this.ParentObjectRunSpace2);
			// The field is set before SetValue, so the change notification finds the value equal
			// and skips a status update.
			this.PrimaryCapacity().SetValue(this.primaryCapacity);

			this.secondaryCapacity = (double) this.containerDefinition.GetSecondaryCapacity().F(this, this.ParentObjectRunSpace2);
			this.SecondaryCapacity().SetValue(this.secondaryCapacity);
		}

		// The current totals become baselines; the reported figures are deltas from these
		// baselines.
		if (forSimultaneousRunsInSameExperiment)
		{
			this.primaryInflowBaseline = this.PrimaryInflow().GetLevel();
			this.secondaryInflowBaseline = this.SecondaryInflow().GetLevel();
			this.primaryOutflowBaseline = this.PrimaryOutflow().GetLevel();
			this.secondaryOutflowBaseline = this.SecondaryOutflow().GetLevel();
		}
	}
	/// <summary>
	/// Method to clear this element of all runtime information.
	/// </summary>
	/// <param name="operation">Reason for this element being cleared.</param>
	public override void Clear(ResultKind operation)
	{
		// When the experiment is restarting, 
		// we need to tell capacitied attached 
		// entities to leave, in case of warm-up.
		if (operation == ResultKind.Member1 ||
			operation == ResultKind.Member2)
		{
			while (this.ContentQueue().NumberInQueue > 0)
			{
				TravelingEntity element = this.ContentQueue().GetItemList().First().E();
				(element as Agent2).GetHierarchicalDisplayName().A((Agent2)element, null, true);
			}
		}

		this.primaryFullTracker.Reset();
		this.secondaryFullTracker.Reset();
		this.primaryDrainTracker.Reset();
		this.secondaryDrainTracker.Reset();

		this.lastRefreshLevel = double.NaN;
		this.lastRefreshTime = -1;

		this.currentState = ContainerLevelStatus.Empty;
		this.primaryStatus = ContainerLevelStatus.Empty;
		this.secondaryStatus = ContainerLevelStatus.Empty;

		this.isAdjusting = false;

		// A pending refresh is taken out of the time source so that it cannot fire after the
		// clear.
		if (this.refreshItem != null)
		{
			this.GetTimeSource().F(this.refreshItem);
		}

		base.Clear(operation);
	}

	public double PrimaryInflowDelta()
	{
			return this.PrimaryInflow().GetLevel() - this.primaryInflowBaseline;
	}

	public double SecondaryInflowDelta()
	{
			return this.SecondaryInflow().GetLevel() - this.secondaryInflowBaseline;
	}

	public double PrimaryOutflowDelta()
	{
			return this.PrimaryOutflow().GetLevel() - this.primaryOutflowBaseline;
	}

	public double SecondaryOutflowDelta()
	{
			return this.SecondaryOutflow().GetLevel() - this.secondaryOutflowBaseline;
	}

	/// <summary>
	/// Remaining primary room; negative when the container is overfull.
	/// </summary>
	public new double IsReportable()
	{
			return this.primaryCapacity - this.ContentQueue().GetAverageVolume();
	}

	/// <summary>
	/// Remaining secondary room, by weight; this hides the base member of the same name.
	/// </summary>
	public new double GetRunSpaceContext()
	{
			return this.secondaryCapacity - this.ContentQueue().GetAverageWeight();
	}
	/// <summary>
	/// Runs per replication, reports statistics for this element.
	/// </summary>
	/// <param name="reportStatistics">Reportable object.</param>
	public override void GetReportedStatistics(IStatisticsArchive reportStatistics)
	{
		// Statistics are reported as deltas from the baselines, and only when the base marks this
		// element reportable.
		if (base.IsReportable())
		{
			var indexer = StatisticFlag.Member1;
			reportStatistics.ReportStatistic(QueueStatisticNames.bJy, StatisticGroup.bjj, StatisticSubject.bJc, this, this.SecondaryInflowDelta(), null, indexer, UnitType.Weight);
			reportStatistics.ReportStatistic(QueueStatisticNames.bJz, StatisticGroup.bjj, StatisticSubject.bJc, this, this.SecondaryOutflowDelta(), null, indexer, UnitType.Weight);
			reportStatistics.ReportStatistic(QueueStatisticNames.bJY, StatisticGroup.bjj, StatisticSubject.bJc, this, this.PrimaryInflowDelta(), null, indexer, UnitType.Volume);
			reportStatistics.ReportStatistic(QueueStatisticNames.bJZ, StatisticGroup.bjj, StatisticSubject.bJc, this, this.PrimaryOutflowDelta(), null, indexer, UnitType.Volume);

			base.GetReportedStatistics(reportStatistics);
		}
	}

	private void OnRefreshDue(ScheduledItem q)
	{
			this.UpdateLevelStatus();
	}
}

/// <summary>
/// Element instance for the Container element type: typed handles to the properties its run space
/// reads when a run starts (the content ranking rule and expression, the processes run when the
/// container fills and empties, the primary and secondary capacities). They are bound after the
/// base properties in the order the run space reads them, which the definition must add them in.
/// </summary>
internal class Container2 : Element
{
	private EnumPropertyItem rankingRule;
	private ExpressionProperty rankingExpression;
	private ObjectReferenceProperty onFullProcess;
	private ObjectReferenceProperty onEmptyProcess;
	private ExpressionProperty primaryCapacity;
	private ExpressionProperty secondaryCapacity;

	public Container2(ElementDefinitionBase definition, string name, ElementScope scope) : base(definition, name, scope)
	{
	}

	/// <summary>The ranking rule of the content queue.</summary>
	public EnumPropertyItem GetRankingRule() => rankingRule;

	/// <summary>The ranking expression of the content queue.</summary>
	public ExpressionProperty GetRankingExpression() => rankingExpression;

	/// <summary>The process run when the container becomes full.</summary>
	public ObjectReferenceProperty GetOnFullProcess() => onFullProcess;

	/// <summary>The process run when the container becomes empty.</summary>
	public ObjectReferenceProperty GetOnEmptyProcess() => onEmptyProcess;

	/// <summary>The initial primary capacity.</summary>
	public ExpressionProperty GetPrimaryCapacity() => primaryCapacity;

	/// <summary>The initial secondary capacity.</summary>
	public ExpressionProperty GetSecondaryCapacity() => secondaryCapacity;

	protected override int BindPropertyInstanceReferences(int index)
	{
		index = base.BindPropertyInstanceReferences(index);
		rankingRule = (EnumPropertyItem)propertyGroup[index++];
		rankingExpression = (ExpressionProperty)propertyGroup[index++];
		onFullProcess = (ObjectReferenceProperty)propertyGroup[index++];
		onEmptyProcess = (ObjectReferenceProperty)propertyGroup[index++];
		primaryCapacity = (ExpressionProperty)propertyGroup[index++];
		secondaryCapacity = (ExpressionProperty)propertyGroup[index++];
		return index;
	}

	public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parentObjectRunSpace, SimulationRun runContext)
	{
		return new ContainerRunSpace(parentObjectRunSpace, runContext, this);
	}

	public override int IconIndex => (int)ElementIconIndex.Container;
}

/// <summary>
/// The definition of the Container element, which the add-container command and the element menu
/// place: it holds entities and tracks their primary and secondary measures against two
/// capacities. Its properties, states and events are added in the order Container2 and
/// ContainerRunSpace read them by index: the content ranking rule and expression, the processes
/// run when the container becomes full and empty, the initial primary and secondary capacities;
/// the contents queue, the two capacities, the primary and secondary inflows and outflows; the
/// Entered, Exited, Full and Empty events.
/// </summary>
internal class ContainerDefinition : ElementDefinitionBase
{
	public ContainerDefinition(ModelContext designerData)
		: base("Container", designerData)
	{
		SetDescription("Holds entities and tracks their primary and secondary measures against the container's capacities.");

		EnumPropertyDefinition rankingRule = new EnumPropertyDefinition("RankingRule", typeof(QueueRanking))
		{
			DisplayName = "Ranking Rule",
			Description = "The order in which the contents of the container are ranked.",
			CategoryName = ResourceStrings._Basic,
			DefaultString = QueueRanking.FirstInFirstOut.ToString(),
		};
		ExpressionPropertyDefinition rankingExpression = new ExpressionPropertyDefinition("RankingExpression")
		{
			DisplayName = "Ranking Expression",
			Description = "The expression the contents are ranked by, for the ranking rules that use one.",
			ParentProperty = rankingRule,
			DefaultString = "0.0",
			RequiredValue = false,
		};
		// As for the storage element: the expression is shown only for the rules past the two
		// fixed orders.
		rankingExpression.SwitchNumericProperty = rankingRule;
		rankingExpression.SetSwitchNumericValue(1d);
		rankingExpression.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
		ElementReferenceProperty onFullProcess = new ElementReferenceProperty("OnFullProcess", typeof(ProcessElement))
		{
			DisplayName = "On Full Process",
			Description = "The process run when the container becomes full.",
			CategoryName = ResourceStrings._Basic,
			DefaultString = string.Empty,
			RequiredValue = false,
		};
		ElementReferenceProperty onEmptyProcess = new ElementReferenceProperty("OnEmptyProcess", typeof(ProcessElement))
		{
			DisplayName = "On Empty Process",
			Description = "The process run when the container becomes empty.",
			CategoryName = ResourceStrings._Basic,
			DefaultString = string.Empty,
			RequiredValue = false,
		};
		ExpressionPropertyDefinition primaryCapacity = new ExpressionPropertyDefinition("InitialPrimaryCapacity")
		{
			DisplayName = "Initial Primary Capacity",
			Description = "The capacity of the container for the primary measure of its contents at the start of a run.",
			CategoryName = ResourceStrings._Basic,
			DefaultString = "Infinity",
		};
		ExpressionPropertyDefinition secondaryCapacity = new ExpressionPropertyDefinition("InitialSecondaryCapacity")
		{
			DisplayName = "Initial Secondary Capacity",
			Description = "The capacity of the container for the secondary measure of its contents at the start of a run.",
			CategoryName = ResourceStrings._Basic,
			DefaultString = "Infinity",
		};
		PropertyDefinitions.Add(rankingRule);
		PropertyDefinitions.Add(rankingExpression);
		PropertyDefinitions.Add(onFullProcess);
		PropertyDefinitions.Add(onEmptyProcess);
		PropertyDefinitions.Add(primaryCapacity);
		PropertyDefinitions.Add(secondaryCapacity);

		GetStates().Add(new VolumeWeightQueueDefinition("Contents", Dorvetec.Containers.QueueStateType.ContainerContentsQueue) { Description = "The entities in the container." });
		GetStates().Add(new StateVariable2("PrimaryCapacity", false, false, NumericDataType.Real) { Description = "The current capacity for the primary measure." });
		GetStates().Add(new StateVariable2("SecondaryCapacity", false, false, NumericDataType.Real) { Description = "The current capacity for the secondary measure." });
		GetStates().Add(new RateProperties("PrimaryInflow", true, false) { Description = "The primary measure that has entered the container." });
		GetStates().Add(new RateProperties("SecondaryInflow", true, false) { Description = "The secondary measure that has entered the container." });
		GetStates().Add(new RateProperties("PrimaryOutflow", true, false) { Description = "The primary measure that has left the container." });
		GetStates().Add(new RateProperties("SecondaryOutflow", true, false) { Description = "The secondary measure that has left the container." });

		GetEvents().Add(new App.FunctionBases.EventDefinition("Entered", false) { Description = "Occurs when an entity enters the container." });
		GetEvents().Add(new App.FunctionBases.EventDefinition("Exited", false) { Description = "Occurs when an entity leaves the container." });
		GetEvents().Add(new App.FunctionBases.EventDefinition("Full", false) { Description = "Occurs when the container becomes full." });
		GetEvents().Add(new App.FunctionBases.EventDefinition("Empty", false) { Description = "Occurs when the container becomes empty." });
	}

	public override ObjectInstance CreateInstance(string name)
	{
		return new Container2(this, name, ElementScope.Private);
	}

	public override Type ElementType => typeof(Container2);

	public override Type RunSpaceType => typeof(ContainerRunSpace);
}
