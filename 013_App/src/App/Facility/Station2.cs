/*
 * Simulates a station that holds traveling entities up to a capacity and admits them one at a time
 * through a single reservation. An arriving entity goes through AcceptEntity. If nothing is
 * reserved and space is free, the entity is reserved and entered at once. Otherwise a transfer
 * request waits in the server queue until ExitStation, a capacity increase or the end of a
 * transfer calls TryAdmitNext again. Balking is decided by ShouldBalk or a scheduled CheckForBalk,
 * and reneging by per-row RenegeHandlers whose decisions are collected and acted on together at
 * the end of the time step. Capacity changes feed a time integral that drives average capacity and
 * the reported statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec.DorvetecEnums;
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.FunctionBases;
using App.Model;
using App.Storage;
using App.Support;
using App.Support2;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Containers;
using Engine;
using Logs;
using Parsing;
using Resources;
using StepDefinitions;
using ResourceSeizing;
using TransferRequest = AddInRegistry.StationTransferRequest;


namespace App.Facility
{

	internal  class Station2 : ElementRunSpace 	, ICostCenter
	{
		/// <summary>
		/// The state slots are fixed by index: 0 service state, 1 entry queue of entities inside, 2
		/// server queue of waiting transfer requests, 3 capacity counter, 4 accumulated cost.
		/// Events are 0 entered, 1 exited, 2 capacity status changed.
		/// </summary>
		public  new IntegerCell ServiceState()
		{
			return (IntegerCell)StateRunSpaces[0];
		}
		public  new VolumeWeightRunSpace EntryQueue()
		{
			return (VolumeWeightRunSpace)StateRunSpaces[1];
		}
		/// <summary>
		/// Queue and am return the entry queue, the same object as EntryQueue.
		/// </summary>
		public  VolumeWeightRunSpace Queue() => EntryQueue();
		public  VolumeWeightRunSpace am() => EntryQueue();
		public  new QueueState<TransferRequest> ServerQueue()
		{
			return (QueueState<TransferRequest>)StateRunSpaces[2];
		}
		public  new IntegerCell CapacityCounter()
		{
			return (IntegerCell)StateRunSpaces[3];
		}
		public  new AccumulatedValue Cost
		{
			get { return (AccumulatedValue)StateRunSpaces[4]; }
		}
		public  new ElementEvent EntryTracker()
		{
			return (ElementEvent)EventRunSpaces[0];
		}
		public  new ElementEvent ExitTracker()
		{
			return (ElementEvent)EventRunSpaces[1];
		}
		public  new ElementEvent StatusTracker()
		{
			return (ElementEvent)EventRunSpaces[2];
		}
		private StationElement stationElement;
		/// <summary>
		/// Mirror of the capacity counter as of the last handled change. OnCapacityChanged compares
		/// the counter against it to detect a real change and uses it to charge elapsed time at the
		/// old capacity.
		/// </summary>
		private double currentCapacity;
		private double baseCapacity;
		private double previousCapacity;
		/// <summary>
		/// The one entity currently transferring in. TryAdmitNext admits only while this is null,
		/// so at most one entry transfer is in progress at a time.
		/// </summary>
		private TravelingEntity reservedEntity;
		private SelectionRuleEntry entrySelectionRule;
		/// <summary>
		/// Net count of transfers begun minus ended, as returned by GetHierarchicalDisplayName.
		/// </summary>
		private int transferCount;
		private global::Dorvetec.DorvetecEnums.BalkEnteringDecisionType balkDecisionType;
		private readonly BreakpointHandler balkCheckHandler;
		private List<RenegeHandler> renegeHandlers = new List<RenegeHandler>();
		/// <summary>
		/// Reneging decisions made during a time step, acted on by ProcessPendingReneges when
		/// renegeCheckItem fires.
		/// </summary>
		private List<EntryRecord> pendingEntries = new List<EntryRecord>();
		private ProcessFlow balkedProcess;
		private TableSource renegeTableSource;
		private StationRedirect redirect = StationRedirect.Empty;
		/// <summary>
		/// A single reused scheduled item. AddPendingEntry schedules it at most once while it is
		/// linked.
		/// </summary>
		private ScheduledItem renegeCheckItem;
		private ICostCenter parentCostCenter;
		private bool hasCostPerUse;
		private bool hasHoldingCost;
		/// <summary>
		/// Counted by RegisterEntry and reported as NumberBalked.
		/// </summary>
		private double totalEntries;
		/// <summary>
		/// Counted in ProcessPendingReneges and reported as NumberReneged.
		/// </summary>
		private double totalExits;
		private double enteredCount;
		private double exitedCount;
		private double lowerCapacityLimit;
		private double upperCapacityLimit;
		private double statisticsStartTime;
		/// <summary>
		/// Capacity multiplied by time up to lastCapacityChangeTime. GetCapacityTimeIntegral
		/// extends it to the current time on demand.
		/// </summary>
		private double capacityTimeIntegral;
		private double lastCapacityChangeTime;
		/// <summary>
		/// Wires capacity changes to OnCapacityChanged. It also creates the balk handler once, so
		/// every scheduled balk check reuses it, and acquires the renege check item inactive until
		/// AddPendingEntry schedules it.
		/// </summary>
		public Station2( ObjectRunSpace parent, SimulationRun run, Element element) : base( parent, run, element)
		{
			stationElement = Definition as StationElement;
			CapacityCounter().SubscribeStateChange( new ContextAction( this.OnCapacityChanged));
			balkCheckHandler = new BreakpointHandler( this.CheckForBalk);
			renegeCheckItem = base.GetRunSpaceContext().GetModelRecord().Acquire();
			renegeCheckItem.IsActive( false);
			renegeCheckItem.Handler( new BreakpointHandler( this.ProcessPendingReneges));
		}
		private void OnCapacityChanged( StateRunSpace state)
		{
			// A negative capacity is reported as a runtime warning and clamped to 0 before being
			// compared with the stored value.
			if (CapacityCounter().GetDoubleValue() < 0)
			{
				runtimeWarningHandler( ParentObjectRunSpace2, new RuntimeWarning( "StationElement_InvalidCapacityAssignment"), (TokenRunSpace) null, String.Format( ResourceStrings.NegativeStateValueAssignedHeading(), CapacityCounter().GetHierarchicalName(), CapacityCounter().GetDoubleValue()), ResourceStrings.NegativeStateValueAssignedBody(), (string) null);
				CapacityCounter().UpdateDoubleValue( 0);
			}

			if (CapacityCounter().GetDoubleValue() == currentCapacity)
			{
				return;
			}
			// The integral is brought up to now before currentCapacity changes, so time since the
			// last change is charged at the old capacity. Example: capacity 2 from time 0 to 5
			// gives an integral of 10, and only then does the capacity become, say, 4.
			capacityTimeIntegral = GetCapacityTimeIntegral();
			SetPreviousCapacity( currentCapacity);

			currentCapacity = CapacityCounter().GetDoubleValue();

			// The upper and lower limits widen to include the new value. They are reset to the
			// current capacity in Initialize when statistics reset.
			if (currentCapacity > UpperCapacityLimit())
			{
				SetUpperCapacityLimit( currentCapacity);
			}
			if (currentCapacity < LowerCapacityLimit())
			{
				SetLowerCapacityLimit( currentCapacity);
			}
			lastCapacityChangeTime = GetTimeSource().CurrentTime();
			StatusTracker().Fire( ParentObjectRunSpace2);
			// When capacity grows there may be room for a waiting request, so an admission is
			// attempted with no caller entity.
			if (currentCapacity > PreviousCapacity())
			{
				IsReportable();
			}
		}
		public  double BaseCapacity()
		{
			return baseCapacity;
		}
		private  void SetBaseCapacity( double value)
		{
			baseCapacity = value;
		}
		public  double PreviousCapacity()
		{
			return previousCapacity;
		}
		private  void SetPreviousCapacity( double value)
		{
			previousCapacity = value;
		}
		/// <summary>
		/// Capacity minus the entities inside. Example: capacity 3 with 2 inside gives 1, and this
		/// can be 0 or negative after the capacity drops.
		/// </summary>
		public  double AvailableSpace()
		{
			return CapacityCounter().GetDoubleValue() - EntryQueue().NumberInQueue;
		}
		public  TravelingEntity ReservedEntity()
		{
			return reservedEntity;
		}
		/// <summary>
		/// These short members only forward: aR to ReservedEntity, aS to GetRunSpaceContext, b to
		/// BeginEntityTransfer, a to ExitStation, A to AcceptEntity and C to EndEntityTransfer.
		/// </summary>
		public  TravelingEntity aR() => ReservedEntity();
		public  void aS() => GetRunSpaceContext();
		public  void b( TravelingEntity entity) => BeginEntityTransfer( entity);
		public  void a( TravelingEntity entity) => ExitStation( entity);
		public  void A( TravelingEntity entity, TokenRunSpace token) => AcceptEntity( entity, token);
		public  void C( TravelingEntity entity) => EndEntityTransfer( entity);
		private  void SetReservedEntity( TravelingEntity entity)
		{
			reservedEntity = entity;
		}
		/// <summary>
		/// An entity already assigned to this station re-enters directly. Any other entity is
		/// either admitted now or parked as a pooled transfer request in the server queue, stamped
		/// with the current time. While parked, its transition state marks it as waiting.
		/// </summary>
		public  void AcceptEntity( TravelingEntity entity, TokenRunSpace token)
		{
			if (entity.CurrentStation() == this)
			{
				this.TransferBackIntoStation( entity, token);
			}
			else
			{
				if ( this.TryAdmitNext( entity, token))
				{
					ServerQueue().ClearStatistics();
				}
				else
				{
					if (token.TraceFlag)
					{
						string message = string.Format( ResourceStrings.EntityWaitingToEnterStation(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, HierarchicalName);
						token.traceMethod( token, ExperimentPhase.Member0, message);
					}
					entity.SetTransitionState( global::Dorvetec.EntityLocationTransitionState.WaitingToTransferToStation);
					TransferRequest request = base.GetRunSpaceContext().GetStationTransferRequestPool().CreateTransferRequest( token, entity, this);
					ServerQueue().InsertItem( base.GetRunSpaceContext().StatusSet.Acquire( request), GetTimeSource().CurrentTime());
				}
			}
		}
		/// <summary>
		/// Handles an entity that comes back into the station it already belongs to. It ends its
		/// transfer, puts it back at the station location, cancels any pending renege and restarts
		/// time-based renege timers for every row regardless of the start boundary.
		/// </summary>
		private  void TransferBackIntoStation( TravelingEntity entity, TokenRunSpace token)
		{
			if (token.TraceFlag)
			{
				string message = string.Format( ResourceStrings.EntityEnteringStation(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, HierarchicalName);
				token.traceMethod( token, ExperimentPhase.Member0, message);
			}
			entity.GetRunSpaceContext().Fire( (ObjectRunSpace) entity);
			EndEntityTransfer( entity);
			entity.InterruptTransfer();

			entity.SetLocation( ParentObjectRunSpace2, global::Dorvetec.EntityLocationType.Station, Location2.Empty, 0, entity.IsTracked());

			entity.GetHierarchicalDisplayName().Fire( (ObjectRunSpace) entity);

			if (entity.IsReneging())
			{
				RemovePendingEntry( entity);
				entity.SetReneging( false);
			}

			foreach ( RenegeHandler handler in renegeHandlers)
			{
				handler.RenegeOnAnyTrigger( entity);
			}
			ParentObjectRunSpace2.NotifyEntityTransferredBackIntoCurrentStation( entity, this);
		}
		/// <summary>
		/// Tries to admit the next waiting request. It is called after anything that may free room
		/// or the reservation.
		/// </summary>
		private  new bool IsReportable()
		{
			return this.TryAdmitNext( (TravelingEntity) null, (TokenRunSpace) null);
		}
		/// <summary>
		/// Runs only when nothing is reserved and there is space. A caller-supplied entity is
		/// reserved directly. With no entity, the server queue supplies one, picked by the dynamic
		/// selection rule if one is set and otherwise taken from the head of the queue. The chosen
		/// request's token replaces the null token, and the request is removed and released. When
		/// no space is free, nothing is reserved and the service state drops to 0, so AcceptEntity
		/// queues its entity instead.
		/// </summary>
		private  bool TryAdmitNext( TravelingEntity entity, TokenRunSpace token)
		{
			if (ReservedEntity() == null)
			{
				if (AvailableSpace() > 0)
				{
					if (entity != null)
					{
						SetReservedEntity( entity);
					}
					else
					{
						if (ServerQueue().NumberInQueue > 0)
						{
							QueueItem<TransferRequest> queued = null;

							if (entrySelectionRule.GetRule() != null)
							{
								entrySelectionRule.Initialize( this, this, ServerQueue());
								RankedSelection<TransferRequest> selection = entrySelectionRule.SelectContext( new ExecutionContextSequence( this, entrySelectionRule.GetRunSpace(), ServerQueue().GetItemList())) as RankedSelection<TransferRequest>;
								if (selection != null)
								{
									queued = selection.SelectedItem;
								}
							}
							else
							{
								queued = ServerQueue().GetItemList().First();
							}

							if (queued != null)
							{
								TransferRequest request = queued.GetItem();
								SetReservedEntity( request.Entity());
								token = request.Token();
								ServerQueue().RemoveItem( queued);
								request.Release();
							}
						}
					}
				}

				// An entity already in this station is not re-entered. Before EnterStation, the
				// entity leaves any other station and is released from its current location
				// object.
				if (ReservedEntity() != null && ReservedEntity().CurrentStation() != this)
				{
					entrySelectionRule.Notify( this, this, ReservedEntity(), global::GalteZa.Extensions.SelectionRuleNotificationReason.QueueSelected);

					if (token.TraceFlag)
					{
						string message = string.Format( ResourceStrings.EntityEnteringStation(), ReservedEntity().HierarchicalName, ReservedEntity().CurrentLocationDescriptionString, HierarchicalName);
						token.traceMethod( token, ExperimentPhase.Member0, message);
					}

					ReservedEntity().GetRunSpaceContext().Fire( (ObjectRunSpace) ReservedEntity());
					ServiceState().SetIntegerValue( 1);

					if (ReservedEntity().CurrentStation() != null)
					{
						ReservedEntity().CurrentStation().ExitStation( ReservedEntity());
					}
					if (ReservedEntity().CurrentLocationObject() != null)
					{
						ReservedEntity().CurrentLocationObject().ReleaseEntity( ReservedEntity());
					}

					TravelingEntity entered = ReservedEntity();
					EnterStation( entered, token);
					// Once entered the entity is wholly in the station: its transfer ends (unless its
					// entered logic already ended it or moved it on), freeing the entry for the next.
					if (ReservedEntity() == entered)
					{
						GetRunSpaceContext();
					}

					return true;
				}
				else
				{
					ServiceState().SetIntegerValue( 0);
				}
			}
			return false;
		}
		/// <summary>
		/// Ends the reserved entity's entry transfer. InterruptTransfer can itself clear the
		/// reservation, for example through ExitStation, and in that case the rest is skipped.
		/// Otherwise the location is cleared, renege timers with the EndedTransferIn boundary
		/// start, the reservation is freed and the next waiting request is tried, so each finished
		/// transfer pulls in the next.
		/// </summary>
		public  new void GetRunSpaceContext()
		{
			if (ReservedEntity() != null)
			{
				ReservedEntity().InterruptTransfer();
				if (ReservedEntity() == null)
				{
					return;
				}
				((Agent2) ReservedEntity()).IsReportable().Clear( Location2.Empty);
				ReservedEntity().GetHierarchicalDisplayName().Fire( (ObjectRunSpace) ReservedEntity());

				foreach ( RenegeHandler handler in renegeHandlers)
				{
					handler.StartOnExit( ReservedEntity());
				}
				SetReservedEntity( (TravelingEntity) null);
				IsReportable();
			}
		}
		public  void EnterStation( TravelingEntity entity, TokenRunSpace token)
		{
			// Costs stay 0 unless Initialize found a non-zero cost expression and the entity has a
			// parent cost center. A negative value is reported but still passed on to SetLocation.
			double costPerUse = 0;
			double holdingCostRate = 0;
			if (hasCostPerUse || hasHoldingCost)
			{
				if (entity.ParentCostCenter != null)
				{
					using (ElementRunSpaceProxy proxy = base.GetRunSpaceContext().GetRunSpacePool().RentProxy( (ObjectRunSpace) entity, (ElementRunSpace) ParentObjectRunSpace2, ParentObjectRunSpace2, (RefSetCache) null))
					{
						costPerUse = (double) stationElement.CostPerUse().EvaluateDouble( proxy, ParentObjectRunSpace2);
						if (costPerUse < 0)
						{
							ErrorReporter.Report( this, string.Format( ResourceStrings.NegativeCostAmount(), costPerUse, stationElement.CostPerUse().GetName()));
						}
						holdingCostRate = (double) stationElement.HoldingCostRate().EvaluateDouble( proxy, ParentObjectRunSpace2);
						if (holdingCostRate < 0)
						{
							ErrorReporter.Report( this, string.Format( ResourceStrings.NegativeCostAmount(), holdingCostRate, stationElement.HoldingCostRate().GetName()));
						}
					}
				}
			}

			entity.SetCurrentStation( this);
			EntryQueue().InsertItem( base.GetRunSpaceContext().EntitySet.Acquire( entity), GetTimeSource().CurrentTime());
			double entered = EnteredCount();
			SetEnteredCount( entered + 1);
			entity.SetLocation( ParentObjectRunSpace2, global::Dorvetec.EntityLocationType.Station, entity.Location, costPerUse, holdingCostRate);
			entity.OutgoingNode = ParentObjectRunSpace2 as TransferNode;
			((ObjectRunSpace) entity).ApplyPendingCostTransfers();
			EntryTracker().Fire( (ObjectRunSpace) entity);
			// Entering cancels a renege that was decided but not yet processed for this entity.
			if (entity.IsReneging())
			{
				RemovePendingEntry( entity);
				entity.SetReneging( false); //now it's not
			}

			foreach ( RenegeHandler handler in renegeHandlers)
			{
				handler.StartOnEnter( entity);
			}
			ParentObjectRunSpace2.NotifyEntityEnteredStation( entity, this);
		}
		/// <summary>
		/// Ends the entity's transfer. It clears the station link only if it points here and frees
		/// the reservation if the entity held it, then removes the entity from the entry queue. The
		/// freed space is offered to the next waiting request at the end.
		/// </summary>
		public  void ExitStation( TravelingEntity entity)
		{
			EndEntityTransfer( entity);
			if (entity.CurrentStation() == this)
			{
				entity.SetCurrentStation( (Station2) null);
			}
			if (ReservedEntity() == entity)
			{
				SetReservedEntity( (TravelingEntity) null);
			}
			EntryQueue().RemoveQueueItem( (ObjectRunSpace) entity);
			double exited = ExitedCount();
			SetExitedCount( exited + 1);

			ExitTracker().Fire( (ObjectRunSpace) entity);

			ParentObjectRunSpace2.NotifyEntityExitedStation( entity, this);
			IsReportable();
		}
		/// <summary>
		/// An entity already in this station is always accepted. Otherwise the answer is no once
		/// the waiting requests would use up the free space. Example: space 1 with 1 request
		/// waiting gives false, and space 2 with 1 waiting gives true.
		/// </summary>
		public  bool CanAcceptEntity( TravelingEntity entity)
		{
			if (entity.CurrentStation() == this)
			{
				return true;
			}
			if (ServerQueue().NumberInQueue >= AvailableSpace())
			{
				return false;
			}
			return true;
		}
		public  new int GetHierarchicalDisplayName()
		{
			return transferCount;
		}
		private  void SetTransferCount( int value)
		{
			transferCount = value;
		}
		/// <summary>
		/// Begin and end are expected in pairs, since each adjusts transferCount by one and toggles
		/// the entity's tracked flag. The parent's resource state is refreshed only when the entity
		/// holds seizures.
		/// </summary>
		public  void BeginEntityTransfer( TravelingEntity entity)
		{
			entity.SetTracked( true);
			int count = GetHierarchicalDisplayName();
			SetTransferCount( count + 1);
			if (entity.SeizeRecordsView.Count > 0)
			{
				ParentObjectRunSpace2.GetResourceState()?.Refresh();
			}
		}
		public  void EndEntityTransfer( TravelingEntity entity)
		{
			entity.SetTracked( false);
			int count = GetHierarchicalDisplayName();
			SetTransferCount( count - 1);
			if (entity.SeizeRecordsView.Count > 0)
			{
				ParentObjectRunSpace2.GetResourceState()?.Refresh();
			}
		}
		/// <summary>
		/// Returns true only when the entity balks now. For Blocked, nothing is decided here: a
		/// check is scheduled for the current time with an event subscription as its state, and
		/// CheckForBalk later removes the entity from the queue it is waiting in.
		/// </summary>
		public  bool ShouldBalk( TokenRunSpace token, TravelingEntity entity)
		{
			bool balks = false;
			EventTrigger trigger;
			ScheduledItem item;
			switch (balkDecisionType)
			{
				case global::Dorvetec.DorvetecEnums.BalkEnteringDecisionType.Blocked:
					trigger = entity.GetRunSpaceContext().Subscribe( token, (EventHandler<EventFiredArgs>) null, false);
					item = base.GetRunSpaceContext().GetModelRecord().Acquire();
					item.State( trigger);
					item.Handler( balkCheckHandler);
					GetTimeSource().ScheduleNow( item);
					break;
				case global::Dorvetec.DorvetecEnums.BalkEnteringDecisionType.Conditional:
					if (token.TraceFlag)
					{
						string message = string.Format( ResourceStrings.EvaluatingBalkCondition(), entity.HierarchicalName, HierarchicalName);
						token.traceMethod( token, ExperimentPhase.Member0, message);
					}

					using (ElementRunSpaceProxy proxy = base.GetRunSpaceContext().GetRunSpacePool().RentProxy( (ObjectRunSpace) entity, (ElementRunSpace) null, ParentObjectRunSpace2, (RefSetCache) null))
					{
						// The condition balks when the evaluated value is greater than 0.
						balks = (double) stationElement.BalkConditionOrProbability().Evaluate( proxy, ParentObjectRunSpace2, this, (ElementRunSpace) null) > 0;
					}

					break;
				case global::Dorvetec.DorvetecEnums.BalkEnteringDecisionType.Probabilistic:
					if (token.TraceFlag)
					{
						string message = string.Format( ResourceStrings.EvaluatingBalkProbability(), entity.HierarchicalName, HierarchicalName);
						token.traceMethod( token, ExperimentPhase.Member0, message);
					}

					using (ElementRunSpaceProxy proxy = base.GetRunSpaceContext().GetRunSpacePool().RentProxy( (ObjectRunSpace) entity, (ElementRunSpace) null, ParentObjectRunSpace2, (RefSetCache) null))
					{
						double probability = (double) stationElement.BalkConditionOrProbability().Evaluate( proxy, ParentObjectRunSpace2, this, (ElementRunSpace) null);
						// An out-of-range probability is reported but still used. Example: with p
						// = 0.3, a sample of 0.25 balks and a sample of 0.4 does not. A
						// probability of 0 never balks, even when the sample is 0.
						if (probability < 0 || probability > 1)
						{
							ErrorReporter.Report( this, stationElement.BalkConditionOrProbability(), string.Format( ResourceStrings.InvalidProbability(), probability.ToString()));
						}

						double sample = base.GetRunSpaceContext().GetRandomStreams().GetStream( 0).Uniform( 0, 1, base.GetRunSpaceContext().GetRandomnessDisabled());
						balks = probability > 0 && sample <= probability;
					}

					break;
			}

			if (balks)
			{
				if (token.TraceFlag)
				{
					string message = string.Format( ResourceStrings.EntityBalked(), entity.HierarchicalName, HierarchicalName);
					token.traceMethod( token, ExperimentPhase.Member0, message);
				}

				return true;
			}

			return false;
		}
		/// <summary>
		/// Handles the scheduled Blocked check. The entity's queue items are searched only when the
		/// trigger's counter is still 0. The first item in a station, link or node entry queue or a
		/// routing group route request queue is taken, and the subscription is removed whatever the
		/// outcome. When such an item is found, it is removed from its queue and the balk is
		/// registered.
		/// </summary>
		private  void CheckForBalk( ScheduledItem item)
		{
			using (PerformanceMonitor.ProfilerScope? scope = base.GetRunSpaceContext().GetProfileTimer()?.Start( "Check for entity balk"))
			{
				using (PerformanceMonitor.ProfilerScope? detailScope = base.GetRunSpaceContext().GetProfileTimer()?.StartDetail( "Check for entity balk (" + HierarchicalName + ")", Definition))
				{
					EventTrigger trigger = item.State() as EventTrigger;
					if (trigger.GetRunSpace() == null)
					{
						return;
					}

					bool found = false;
					IQueueItem waitingItem = null;
					TokenRunSpace token = trigger.GetRunSpace() as TokenRunSpace;
					TravelingEntity entity = trigger.GetTrigger().GetRunSpace() as TravelingEntity;

					if (trigger.GetCounter() == 0)
					{
						using (ReadOnlyList<IQueueItem>.ItemEnumerator enumerator = entity.ItemQueueView.Enumerate())
						{
							while (enumerator.MoveNext())
							{
								IQueueItem queueItem = enumerator.CurrentItem;
								global::Dorvetec.Containers.QueueStateType queueType = queueItem.ParentQueueStateType;
								if (queueType == global::Dorvetec.Containers.QueueStateType.StationEntryQueue || queueType == global::Dorvetec.Containers.QueueStateType.LinkEntryQueue || queueType == global::Dorvetec.Containers.QueueStateType.NodeEntryQueue || queueType == global::Dorvetec.Containers.QueueStateType.RoutingGroupRouteRequestQueue)
								{
									waitingItem = queueItem;
									found = true;
									break;
								}
							}
						}
					}

					entity.GetRunSpaceContext().Unsubscribe( trigger);

					if (found)
					{
						if (token.TraceFlag)
						{
							string message = string.Format( ResourceStrings.EntityBalkedWhileWaiting(), entity.HierarchicalName, HierarchicalName);
							traceMethod( token, ExperimentPhase.Member0, message);
						}

						waitingItem.RemoveFromParentQueueState( true);
						this.RegisterEntry( entity);
					}
				}
			}
		}
		/// <summary>
		/// Counts the balk in totalEntries, which is reported as NumberBalked, notifies the entity
		/// and starts a token in the balked process if one is configured.
		/// </summary>
		public  void RegisterEntry( TravelingEntity entity)
		{
			double entries = TotalEntries();
			SetTotalEntries( entries + 1);

			entity.OnBalked( this);
			if (balkedProcess != null)
			{
				TokenRunSpace token = balkedProcess.CreateToken( (TokenRunSpace) null, (StepBase) null, (ObjectRunSpace) entity, ParentObjectRunSpace2, (Entity2) null, (LotAllocation) null, (RefSetCache) null);
				balkedProcess.ExecuteToken( token);
			}
		}
		/// <summary>
		/// Used both as the removal callback given to the server queue in Initialize and by Clear
		/// with a null context. It undoes a waiting request: it drops the token's subscriptions on
		/// the entity, disposes the token, resets the transition state and ends the transfer at the
		/// entity's current station. The request goes back to its pool last, after its entity and
		/// token have been used.
		/// </summary>
		private static void RemoveQueuedRequest( IRunSpaceContext context, QueueItem<TransferRequest> queued)
		{
			TransferRequest request = queued.GetItem();
			queued.RemoveFromParentQueueState( false);
			request.Entity().GetRunSpaceContext().UnsubscribeAllFor( (IRunSpaceContext) request.Token());
			request.Entity().GetHierarchicalDisplayName().UnsubscribeAllFor( (IRunSpaceContext) request.Token());
			request.Token().GetProcess().DisposeToken( request.Token());
			request.Entity().SetTransitionState( global::Dorvetec.EntityLocationTransitionState.None);
			if (request.Entity().CurrentStation() != null)
			{
				request.Entity().CurrentStation().EndEntityTransfer( request.Entity());
			}

			request.Release();
		}
		/// <summary>
		/// Builds one RenegeHandler per row of the renege trigger table. Columns are read by
		/// position: 0 trigger type, 1 wait duration, 2 event, 3 decision type, 4 condition or
		/// probability, 5 process, 6 start boundary. The row index is kept for per-row evaluation
		/// and for fencing the renege token's table rows.
		/// </summary>
		private  void InitializeRenegeTriggers()
		{
			int rowCount = stationElement.RenegeTriggers().GetRowCount( this, ParentObjectRunSpace2, this);
			for (int row = 0; row < rowCount; row++)
			{
				using (TableCellCursor cursor = stationElement.RenegeTriggers().GetRowCursor( row, this, ParentObjectRunSpace2, this, DefinitionKind.Row))
				{
					ResolvedSlot<EnumPropertyItem> triggerTypeSlot = cursor.GetSlot<EnumPropertyItem>( 0);
					RenegeTriggerType triggerType = (RenegeTriggerType) triggerTypeSlot.EvaluateEnum( this, ParentObjectRunSpace2, row);
					ResolvedSlot<ExpressionProperty> waitDurationSlot = cursor.GetSlot<ExpressionProperty>( 1);
					ResolvedSlot<EventNameProperty> eventSlot = cursor.GetSlot<EventNameProperty>( 2);
					ElementEvent triggerEvent = ElementResolver.ResolveChangeoverMatrixByProperty( this, eventSlot, row);
					ResolvedSlot<EnumPropertyItem> decisionTypeSlot = cursor.GetSlot<EnumPropertyItem>( 3);
					RenegeDecisionType decisionType = (RenegeDecisionType) decisionTypeSlot.EvaluateEnum( this, ParentObjectRunSpace2, row);
					ResolvedSlot<ExpressionProperty> conditionSlot = cursor.GetSlot<ExpressionProperty>( 4);
					ResolvedSlot<ObjectReferenceProperty> processSlot = cursor.GetSlot<ObjectReferenceProperty>( 5);
					ProcessFlow renegeProcess = ElementResolver.ResolveSpecificElementProperty<ProcessFlow, ObjectReferenceProperty>( this, processSlot, row, false, false);
					ResolvedSlot<EnumPropertyItem> boundarySlot = cursor.GetSlot<EnumPropertyItem>( 6);
					global::Dorvetec.DorvetecEnums.RenegeTriggerStartBoundary startBoundary = (RenegeTriggerStartBoundary) boundarySlot.EvaluateEnum( this, ParentObjectRunSpace2, row);
					renegeHandlers.Add( new RenegeHandler( this, triggerType, waitDurationSlot, triggerEvent, decisionType, conditionSlot, renegeProcess, startBoundary, row));
				}
			}
			renegeTableSource = ElementResolver.ResolvePathFromElement( this, stationElement.RenegeTriggers(), this);
		}
		/// <summary>
		/// Every entry recorded during a step is handled together by one end-of-step callback. The
		/// IsLinked check keeps it from being scheduled twice.
		/// </summary>
		public  void AddPendingEntry( TravelingEntity entity, ProcessFlow renegeProcess, int rowIndex)
		{
			pendingEntries.Add( new EntryRecord( entity, renegeProcess, rowIndex));
			if (!renegeCheckItem.IsLinked())
			{
				GetTimeSource().ScheduleEnd( renegeCheckItem);
			}
		}
		/// <summary>
		/// Removes only the first record for the entity.
		/// </summary>
		public  void RemovePendingEntry( TravelingEntity entity)
		{
			for (int index = 0; index < pendingEntries.Count; index++)
			{
				if (pendingEntries[index].Entity == entity)
				{
					pendingEntries.RemoveAt( index);
					return;
				}
			}
		}
		/// <summary>
		/// Acts only on records whose entity is still marked reneging, is still in this station,
		/// sits at a Station or Node location and returns null from IsParentCostCenterStale.
		/// Records cancelled by entering or transferring back are skipped. The whole list is
		/// cleared afterwards.
		/// </summary>
		private  void ProcessPendingReneges( ScheduledItem item)
		{
			foreach ( EntryRecord entry in pendingEntries)
			{
				if (entry.Entity.IsReneging() && entry.Entity.CurrentStation() == this)
				{
					if (entry.Entity.CurrentLocationType == global::Dorvetec.EntityLocationType.Station || entry.Entity.CurrentLocationType == global::Dorvetec.EntityLocationType.Node)
					{
						if (entry.Entity.IsParentCostCenterStale() == null)
						{
							if (TraceFlag)
							{
								string message = string.Format( ResourceStrings.EntityReneging(), entry.Entity.HierarchicalName, HierarchicalName);
								traceMethod( (TokenRunSpace) null, ExperimentPhase.Member0, message);
							}

							// Walks the entity's queue items and removes those in allocation,
							// entry, request and batch queues. The index advances only past items
							// it leaves in place.
							int index = 0;
							while (index < entry.Entity.ItemQueueView.Count)
							{
								IQueueItem queueItem = entry.Entity.ItemQueueView[index];
								global::Dorvetec.Containers.QueueStateType queueType = queueItem.ParentQueueStateType;
								if (queueType == global::Dorvetec.Containers.QueueStateType.ResourceAllocationQueue || queueType == global::Dorvetec.Containers.QueueStateType.MaterialAllocationQueue || queueType == global::Dorvetec.Containers.QueueStateType.StationEntryQueue || queueType == global::Dorvetec.Containers.QueueStateType.LinkEntryQueue || queueType == global::Dorvetec.Containers.QueueStateType.NodeEntryQueue || queueType == global::Dorvetec.Containers.QueueStateType.NetworkVisitRequestQueue || queueType == global::Dorvetec.Containers.QueueStateType.RoutingGroupRouteRequestQueue || queueType == global::Dorvetec.Containers.QueueStateType.BatchLogicParentQueue || queueType == global::Dorvetec.Containers.QueueStateType.BatchLogicMemberQueue)
								{
									if (TraceFlag)
									{
										string removedMessage = string.Format( ResourceStrings.EntityRemovedFromQueue(), entry.Entity.HierarchicalName, queueItem.ParentQueueStateRunSpace.GetHierarchicalName());
										traceMethod( (TokenRunSpace) null, ExperimentPhase.Member0, removedMessage);
									}

									queueItem.RemoveFromParentQueueState( true);
								}
								else
								{
									index++;
								}
							}

							// Seizures on this station's parent object are released, using the
							// same index pattern as the queue loop above.
							ReadOnlyList<ResourceSeizure> seizures = entry.Entity.SeizeRecordsView;
							if (seizures != null)
							{
								index = 0;
								while (index < seizures.Count)
								{
									if (seizures[index].TargetResource() == ParentObjectRunSpace2)
									{
										((ObjectRunSpace) entry.Entity).ReleaseUnits( seizures[index].TargetResource(), seizures[index].Units(), seizures[index].State());
									}
									else
									{
										index++;
									}
								}
							}

							entry.Entity.SetReneging( false);

							double exits = TotalExits();
							SetTotalExits( exits + 1);

							entry.Entity.OnReneged( this);
							if (entry.CostCenter != null)
							{
								// The renege process token gets its table rows fenced to the row
								// that decided the renege, so that row's data is visible to the
								// process.
								TokenRunSpace token = entry.CostCenter.CreateToken( (TokenRunSpace) null, (StepBase) null, (ObjectRunSpace) entry.Entity, ParentObjectRunSpace2, (Entity2) null, (LotAllocation) null, renegeTableSource.Element.TableRows);
								token.TableRows.FormatFenceByLink( renegeTableSource, renegeTableSource.RunSpace, (FenceSpec) entry.RouteIndex, token);
								entry.CostCenter.ExecuteToken( token);
							}
						}
					}
				}
			}

			pendingEntries.Clear();
		}
		/// <summary>
		/// Returns the redirect to use when the station has no capacity, or Empty when capacity is
		/// above 0. When the redirect target is another zero-capacity station with a redirect of
		/// its own, the answer comes from that station. Example: A and B both at capacity 0, A
		/// redirects to B and B redirects to C, so A returns B's answer.
		/// </summary>
		public  new StationRedirect GetHierarchicalNameWithDisplay()
		{
			if (CapacityCounter().GetDoubleValue() > 0)
			{
				return StationRedirect.Empty;
			}

			if (IsRoot().LocationType == global::Dorvetec.DorvetecEnums.StationRedirectLocationType.Station && IsRoot().StationTarget.CapacityCounter().GetDoubleValue() == 0 && IsRoot().StationTarget.IsRoot().LocationType != global::Dorvetec.DorvetecEnums.StationRedirectLocationType.None)
			{
				return IsRoot().StationTarget.GetHierarchicalNameWithDisplay();
			}

			return IsRoot();
		}
		public  new StationRedirect IsRoot()
		{
			return redirect;
		}
		private  void SetRedirect( StationRedirect value)
		{
			redirect = value;
		}
		/// <summary>
		/// Lists the stations reached by following redirect station targets, starting from this
		/// station's target, in order.
		/// </summary>
		public  new List<Station2> GetElementData()
		{
			List<Station2> chain = new List<Station2>();
			Station2 current = IsRoot().StationTarget;
			while (current != null)
			{
				chain.Add( current);
				current = current.IsRoot().StationTarget;
			}
			return chain;
		}
		/// <summary>
		/// Resolved once and cached. Without a configured cost center, the parent object run space
		/// is used.
		/// </summary>
		public  ICostCenter ParentCostCenter
		{
			get {
				if (parentCostCenter == null)
				{
					parentCostCenter = ElementResolver.ResolveEntity( this, stationElement.ParentCostCenter());
					if (parentCostCenter == null)
					{
						parentCostCenter = ParentObjectRunSpace2;
					}
				}
				return parentCostCenter;
			}
		}
		/// <summary>
		/// Adds the cost to the running total and the rate to the current rate. The summed rate
		/// passes through ZeroIfNegligible with tolerance 1e-8.
		/// </summary>
		public  void UpdateCostStateAndRate( double cost, double rate)
		{
			Cost.Set( Cost.Total() + cost, FloatComparer.ZeroIfNegligible( Cost.Rate() + rate, 0.00000001));
		}
		public  double GetEffectiveCostRate()
		{
			return Cost.Rate();
		}
		public  double TotalEntries()
		{
			return totalEntries;
		}
		private  void SetTotalEntries( double value)
		{
			totalEntries = value;
		}
		public  double TotalExits()
		{
			return totalExits;
		}
		private  void SetTotalExits( double value)
		{
			totalExits = value;
		}
		public  double EnteredCount()
		{
			return enteredCount;
		}
		private  void SetEnteredCount( double value)
		{
			enteredCount = value;
		}
		public  double ExitedCount()
		{
			return exitedCount;
		}
		private  void SetExitedCount( double value)
		{
			exitedCount = value;
		}
		public  double LowerCapacityLimit()
		{
			return lowerCapacityLimit;
		}
		private  void SetLowerCapacityLimit( double value)
		{
			lowerCapacityLimit = value;
		}
		public  double UpperCapacityLimit()
		{
			return upperCapacityLimit;
		}
		private  void SetUpperCapacityLimit( double value)
		{
			upperCapacityLimit = value;
		}
		/// <summary>
		/// Average capacity since statistics were reset. Example: an integral of 10 at time 5, then
		/// capacity 4 until time 8, gives 22 / 8 = 2.75. At the start time the current capacity is
		/// returned, which avoids dividing by zero.
		/// </summary>
		public  double TimeAverageCapacity()
		{
			double now = GetTimeSource().CurrentTime();
			if (now == statisticsStartTime)
			{
				return CapacityCounter().GetDoubleValue();
			}
			else
			{
				return GetCapacityTimeIntegral() / (now - statisticsStartTime);
			}
		}
		/// <summary>
		/// Adds current capacity times the time since the last change without storing it. An
		/// infinite capacity makes the stored integral infinite, and once it is infinite it is
		/// returned unchanged.
		/// </summary>
		private  double GetCapacityTimeIntegral()
		{
			double elapsed = GetTimeSource().CurrentTime() - lastCapacityChangeTime;
			if (elapsed <= 0 || double.IsInfinity( capacityTimeIntegral))
			{
				return capacityTimeIntegral;
			}
			if (double.IsInfinity( currentCapacity))
			{
				return capacityTimeIntegral = double.PositiveInfinity;
			}
			return capacityTimeIntegral + currentCapacity * elapsed;
		}
		/// <summary>
		/// Each statistic's flag is 1 when its value is non-zero. The entered and exited counts
		/// share one flag, set if either count or the average number waiting is above 0. The
		/// holding cost average, minimum and maximum share the flag of the average.
		/// </summary>
		public override void GetReportedStatistics(IStatisticsArchive result)
		{
			if (base.IsReportable())
			{
				result.ReportStatistic( QueueStatisticNames.NumberBalked, StatisticGroup.Total, StatisticSubject.Throughput, this, TotalEntries(), (string) null, (StatisticFlag) (TotalEntries() > 0 ? 1 : 0), global::Dorvetec.DorvetecEnums.UnitType.Unspecified);
				result.ReportStatistic( QueueStatisticNames.NumberReneged, StatisticGroup.Total, StatisticSubject.Throughput, this, TotalExits(), (string) null, (StatisticFlag) (TotalExits() > 0 ? 1 : 0), global::Dorvetec.DorvetecEnums.UnitType.Unspecified);
				StatisticFlag flag;
				result.ReportStatistic( QueueStatisticNames.NumberEntered, StatisticGroup.Total, StatisticSubject.Throughput, this, EnteredCount(), (string) null, flag = (StatisticFlag) (EnteredCount() > 0 || ExitedCount() > 0 || EntryQueue().AverageNumberWaiting > 0 ? 1 : 0), global::Dorvetec.DorvetecEnums.UnitType.Unspecified);
				result.ReportStatistic( QueueStatisticNames.NumberExited, StatisticGroup.Total, StatisticSubject.Throughput, this, ExitedCount(), (string) null, flag, global::Dorvetec.DorvetecEnums.UnitType.Unspecified);

				result.ReportStatistic( QueueStatisticNames.HoldingCost, StatisticGroup.Average, StatisticSubject.Costs, this, EntryQueue().AverageCostWaiting, (string) null, flag = (StatisticFlag) (EntryQueue().AverageCostWaiting > 0 ? 1 : 0), global::Dorvetec.DorvetecEnums.UnitType.Currency);
				result.ReportStatistic( QueueStatisticNames.HoldingCost, StatisticGroup.Minimum, StatisticSubject.Costs, this, EntryQueue().MinimumCostWaiting, (string) null, flag, global::Dorvetec.DorvetecEnums.UnitType.Currency);
				result.ReportStatistic( QueueStatisticNames.HoldingCost, StatisticGroup.Maximum, StatisticSubject.Costs, this, EntryQueue().MaximumCostWaiting, (string) null, flag, global::Dorvetec.DorvetecEnums.UnitType.Currency);

				result.ReportStatistic( QueueStatisticNames.TotalCost, StatisticGroup.Total, StatisticSubject.Costs, this, Cost.Total(), (string) null, flag = (StatisticFlag) (Cost.Total() > 0 ? 1 : 0), global::Dorvetec.DorvetecEnums.UnitType.Currency);

				base.GetReportedStatistics( result);
			}
		}
		/// <summary>
		/// A run start configures queues, capacity, selection, balking, redirect and reneging. A
		/// statistics reset zeroes counters and restarts the capacity integral from now.
		/// </summary>
		public override void Initialize( bool initializeRun, bool resetStatistics)
		{
			base.Initialize( initializeRun, resetStatistics);

			if (initializeRun)
			{
				((QueueState<TravelingEntity>) EntryQueue()).SetRanking( (global::Dorvetec.DorvetecEnums.QueueRanking) stationElement.ContentsRankingRule().GetEnumValue( this, ParentObjectRunSpace2), stationElement.ContentsRankingExpression());
				ServerQueue().SetRanking( (global::Dorvetec.DorvetecEnums.QueueRanking) stationElement.EntryRankingRule().GetEnumValue( this, ParentObjectRunSpace2), stationElement.EntryRankingExpression(), RemoveQueuedRequest);
				// The initial capacity is floored, so 3.7 becomes 3. currentCapacity is set before
				// the counter, so a change notification from SetDoubleValue finds an equal value
				// and returns early.
				SetBaseCapacity( Math.Floor( (double) stationElement.InitialCapacity().EvaluateDouble( this, ParentObjectRunSpace2)));
				SetPreviousCapacity( BaseCapacity());
				currentCapacity = BaseCapacity();
				CapacityCounter().SetDoubleValue( BaseCapacity());
				entrySelectionRule = SelectionRuleEntry.Create( this, stationElement.EntryDynamicSelectionRule());
				balkDecisionType = (global::Dorvetec.DorvetecEnums.BalkEnteringDecisionType) stationElement.BalkEnteringDecisionType().GetEnumValue( this, ParentObjectRunSpace2);
				balkedProcess = ElementResolver.ResolveSpecificElement<ProcessFlow>( this, stationElement.OnBalkedEnteringProcess(), false, false);
				switch ((global::Dorvetec.DorvetecEnums.StationRedirectLocationType) stationElement.RedirectLocationType().GetEnumValue( this, ParentObjectRunSpace2))
				{
					case global::Dorvetec.DorvetecEnums.StationRedirectLocationType.Station:
						Station2 parentStation = ElementResolver.ResolveSpecificElement<Station2>( this, stationElement.RedirectStationName(), false, false);
						if (parentStation != null)
						{
							SetRedirect( new StationRedirect( parentStation));
						}
						break;
					// A parent external node redirect is resolved only when the parent object is
					// not the root.
					case global::Dorvetec.DorvetecEnums.StationRedirectLocationType.ParentExternalNode:
						if (!((ElementRunSpace) ParentObjectRunSpace2).IsRoot())
						{
							TransferNode node = ElementResolver.ResolveSpecificElement<TransferNode>( this, stationElement.RedirectExternalNodeName(), false, false);
							if (node != null)
							{
								SetRedirect( new StationRedirect( node));
							}
						}
						break;
				}
				InitializeRenegeTriggers();
				hasCostPerUse = !stationElement.CostPerUse().IsZero( this, ParentObjectRunSpace2);
				hasHoldingCost = !stationElement.HoldingCostRate().IsZero( this, ParentObjectRunSpace2);
			}
			if (resetStatistics)
			{
				EntryQueue().EnableStatistics();
				ServerQueue().EnableStatistics();
				SetTotalEntries( 0);
				SetTotalExits( 0);
				SetEnteredCount( 0);
				SetExitedCount( 0);
				SetLowerCapacityLimit( CapacityCounter().GetDoubleValue());
				SetUpperCapacityLimit( CapacityCounter().GetDoubleValue());
				capacityTimeIntegral = 0;
				lastCapacityChangeTime = GetTimeSource().CurrentTime();
				statisticsStartTime = GetTimeSource().CurrentTime();
			}
		}
		/// <summary>
		/// For the two listed result kinds, it drains waiting requests through RemoveQueuedRequest
		/// and destroys every entity still inside. The runtime state is reset for every kind, and
		/// renege handlers and the scheduled renege check are released.
		/// </summary>
		public override void Clear( ResultKind kind)
		{
			if (kind == ResultKind.Member1 || kind == ResultKind.Member2)
			{
				for (; ServerQueue().NumberInQueue > 0; )
				{
					QueueItem<TransferRequest> queued = ServerQueue().GetItemList().First();
					RemoveQueuedRequest( (IRunSpaceContext) null, queued);
				}
				while (EntryQueue().NumberInQueue > 0)
				{
					TravelingEntity entity = EntryQueue().GetItemList().First().GetItem();
					((Agent2) entity).GetHierarchicalDisplayName().Destroy( (Agent2) entity, (TokenRunSpace) null, true);
				}
			}

			SetReservedEntity( (TravelingEntity) null);
			SetTransferCount( 0);
			entrySelectionRule = SelectionRuleEntry.Empty;
			balkDecisionType = global::Dorvetec.DorvetecEnums.BalkEnteringDecisionType.None;
			balkedProcess = null;
			SetRedirect( StationRedirect.Empty);
			foreach ( RenegeHandler handler in renegeHandlers)
			{
				handler.Release();
			}
			renegeHandlers.Clear();
			pendingEntries.Clear();
			renegeTableSource = TableSource.Empty;
			base.GetRunSpaceContext().GetRunClock().Cancel( renegeCheckItem);
			base.Clear( kind);
		}
		/// <summary>
		/// Applies one row of the renege trigger table. Time-based rows start a per-entity timer at
		/// the configured boundary, and event rows recheck every entity inside when the event
		/// fires. A positive decision marks the entity and hands it to the station's pending list.
		/// </summary>
		private class RenegeHandler
		{
			private Station2 station;
			private RenegeTriggerType triggerType;
			private ResolvedSlot<ExpressionProperty> waitDuration;
			private ElementEvent triggerEvent;
			private RenegeDecisionType decisionType;
			private ResolvedSlot<ExpressionProperty> renegeConditionOrProbability;
			private ProcessFlow renegeProcess;
			private RenegeTriggerStartBoundary startBoundary;
			private int rowIndex;
			private ScheduledItem eventCheckItem;
			private readonly BreakpointHandler waitExpiredHandler;
			/// <summary>
			/// Subscribes to the trigger event when there is one. The event check item is created
			/// inactive and scheduled only by OnTriggerEvent.
			/// </summary>
			public RenegeHandler( Station2 owner, RenegeTriggerType type, ResolvedSlot<ExpressionProperty> waitDurationPropertyInstance, ElementEvent triggeringEvent, RenegeDecisionType decision, ResolvedSlot<ExpressionProperty> renegeConditionOrProbabilityPropertyInstance, ProcessFlow process, RenegeTriggerStartBoundary boundary, int row)
			{
				station = owner;
				triggerType = type;
				waitDuration = waitDurationPropertyInstance;
				triggerEvent = triggeringEvent;
				decisionType = decision;
				renegeConditionOrProbability = renegeConditionOrProbabilityPropertyInstance;
				renegeProcess = process;
				startBoundary = boundary;
				rowIndex = row;
				if (triggerEvent != null)
				{
					triggerEvent.Subscribe( owner, new EventHandler<EventFiredArgs>( this.OnTriggerEvent), false);
				}
				eventCheckItem = ((ElementRunSpace) station).GetRunSpaceContext().GetModelRecord().Acquire();
				eventCheckItem.IsActive( false);
				eventCheckItem.Handler( new BreakpointHandler( this.OnTriggerCheck));
				waitExpiredHandler = new BreakpointHandler( this.OnWaitExpired);
			}
			/// <summary>
			/// Called from EnterStation, so it covers Entered-boundary timers.
			/// </summary>
			public void StartOnEnter( TravelingEntity entity)
			{
				if (triggerType == RenegeTriggerType.TimeBased && startBoundary == RenegeTriggerStartBoundary.Entered)
				{
					StartWaitTimer( entity);
				}
			}
			/// <summary>
			/// Called when the entry transfer ends, so it covers EndedTransferIn-boundary timers.
			/// </summary>
			public void StartOnExit( TravelingEntity entity)
			{
				if (triggerType == RenegeTriggerType.TimeBased && startBoundary == RenegeTriggerStartBoundary.EndedTransferIn)
				{
					StartWaitTimer( entity);
				}
			}
			/// <summary>
			/// Called on transfer back into the station, where time-based rows restart whatever
			/// their boundary.
			/// </summary>
			public void RenegeOnAnyTrigger( TravelingEntity entity)
			{
				if (triggerType == RenegeTriggerType.TimeBased)
				{
					StartWaitTimer( entity);
				}
			}
			/// <summary>
			/// A negative wait is reported, and any wait at or below double.Epsilon fires now
			/// rather than being scheduled ahead. The item's state is an event subscription on the
			/// entity, which OnWaitExpired checks and removes.
			/// </summary>
			private void StartWaitTimer( TravelingEntity entity)
			{
				using (ElementRunSpaceProxy proxy = ((ElementRunSpace) station).GetRunSpaceContext().GetRunSpacePool().RentProxy( (ObjectRunSpace) entity, (ElementRunSpace) null, station.ParentObjectRunSpace2, (RefSetCache) null))
				{
					double waitTime = (double) waitDuration.Evaluate( proxy, station.ParentObjectRunSpace2, rowIndex);
					if (waitTime < 0)
					{
						ErrorReporter.Report( station, waitDuration.GetValue(), string.Format( ResourceStrings.NegativeWaitDuration(), ((ElementRunSpace) station).GetRunSpaceContext().ConvertUnits( waitTime, global::Dorvetec.DorvetecEnums.UnitType.Time).ToString(), ((ElementRunSpace) station).GetRunSpaceContext().GetUnitLabel( global::Dorvetec.DorvetecEnums.UnitType.Time) + " ", waitDuration.GetValue().GetName()));
					}
					ScheduledItem item = ((ElementRunSpace) station).GetRunSpaceContext().GetModelRecord().Acquire();
					item.State( entity.GetRunSpaceContext().Subscribe( station, (EventHandler<EventFiredArgs>) null, false));
					item.Handler( waitExpiredHandler);
					if (waitTime > double.Epsilon)
					{
						item.DueTime( station.GetTimeSource().CurrentTime() + waitTime);
						station.GetTimeSource().ScheduleAt( item);
					}
					else station.GetTimeSource().ScheduleNow( item);
				}
			}
			/// <summary>
			/// Several firings in one step lead to a single check, since the item is scheduled only
			/// while unlinked.
			/// </summary>
			private void OnTriggerEvent( object sender, EventFiredArgs args)
			{
				if (!eventCheckItem.IsLinked())
				{
					station.GetTimeSource().ScheduleNow( eventCheckItem);
				}
			}
			/// <summary>
			/// Considers only entities not already reneging at a Node or Station location. For the
			/// EndedTransferIn boundary, the entity still transferring in (the reserved one) is
			/// skipped.
			/// </summary>
			private void OnTriggerCheck( ScheduledItem item)
			{
				using (LinkedQueue<TravelingEntity>.QueueEnumerator enumerator = station.EntryQueue().GetItemList().Enumerate())
				{
					while (enumerator.MoveNext())
					{
						TravelingEntity entity = enumerator.Current.GetItem();
						if (!entity.IsReneging())
						{
							if (startBoundary == RenegeTriggerStartBoundary.Entered || station.ReservedEntity() != entity)
							{
								if (entity.CurrentLocationType == global::Dorvetec.EntityLocationType.Node || entity.CurrentLocationType == global::Dorvetec.EntityLocationType.Station)
								{
									if (entity.IsParentCostCenterStale() == null)
									{
										TryRenege( entity);
									}
								}
							}
						}
					}
				}
			}
			/// <summary>
			/// Decides a renege only when the entity is not already reneging and the subscription's
			/// counter is 0. The subscription is removed in every case.
			/// </summary>
			private void OnWaitExpired( ScheduledItem item)
			{
				EventTrigger trigger = item.State() as EventTrigger;
				TravelingEntity entity = trigger.GetTrigger().GetRunSpace() as TravelingEntity;
				if (! entity.IsReneging() && trigger.GetCounter() == 0)
				{
					if (entity.IsParentCostCenterStale() == null)
					{
						TryRenege( entity);
					}
				}
				entity.GetRunSpaceContext().Unsubscribe( trigger);
			}
			/// <summary>
			/// The decision type selects how the row's expression is used. On a positive result the
			/// entity is marked reneging and recorded for the end-of-step pass.
			/// </summary>
			private void TryRenege( TravelingEntity entity)
			{
				bool reneges = false;
				switch (decisionType)
				{
					case RenegeDecisionType.Always:
						reneges = true;
						break;
					case RenegeDecisionType.Probabilistic:
						using (ElementRunSpaceProxy proxy = ((ElementRunSpace) station).GetRunSpaceContext().GetRunSpacePool().RentProxy( (ObjectRunSpace) entity, (ElementRunSpace) null, station.ParentObjectRunSpace2, (RefSetCache) null))
						{
							reneges = (double) renegeConditionOrProbability.Evaluate( proxy, station.ParentObjectRunSpace2, rowIndex) > 0;
						}
						break;
					case RenegeDecisionType.Conditional:
						using (ElementRunSpaceProxy proxy = ((ElementRunSpace) station).GetRunSpaceContext().GetRunSpacePool().RentProxy( (ObjectRunSpace) entity, (ElementRunSpace) null, station.ParentObjectRunSpace2, (RefSetCache) null))
						{
							double probability = (double) renegeConditionOrProbability.Evaluate( proxy, station.ParentObjectRunSpace2, rowIndex);
							if (probability < 0 || probability > 1)
							{
								ErrorReporter.Report( station, renegeConditionOrProbability.GetValue(), string.Format( ResourceStrings.InvalidProbability(), probability.ToString()));
							}

							double sample = ((ElementRunSpace) station).GetRunSpaceContext().GetRandomStreams().GetStream( 0).Uniform( 0, 1, ((ElementRunSpace) station).GetRunSpaceContext().GetRandomnessDisabled());
							reneges = probability > 0 && sample <= probability;
						}
						break;
				}
				if (reneges)
				{
					entity.SetReneging( true);
					station.AddPendingEntry( entity, renegeProcess, rowIndex);
				}
			}
			/// <summary>
			/// Drops references so the handler holds no station or expression after Clear.
			/// </summary>
			public void Release()
			{
				station = null;
				waitDuration = ResolvedSlot<ExpressionProperty>.Empty;
				triggerEvent = null;
				renegeConditionOrProbability = ResolvedSlot<ExpressionProperty>.Empty;
				renegeProcess = null;
			}
		}
		/// <summary>
		/// A pending renege. CostCenter holds the renege process from the table row and RouteIndex
		/// holds that row's index.
		/// </summary>
		private struct EntryRecord
		{
			public readonly TravelingEntity Entity;
			public readonly ProcessFlow CostCenter;
			public readonly int RouteIndex;
			public EntryRecord( TravelingEntity entity, ProcessFlow process, int routeIndex)
			{
				Entity = entity;
				CostCenter = process;
				RouteIndex = routeIndex;
			}
		}
		/// <summary>
		/// Presents the server queue to the dynamic selection rule as one execution context per
		/// waiting request, in queue order.
		/// </summary>
		private class ExecutionContextSequence : IEnumerable<IExecutionContext>
		{
			private readonly Station2 station;
			private readonly ObjectRunSpace runSpace;
			private readonly LinkedQueue<TransferRequest> queue;
			public ExecutionContextSequence( Station2 owner, ObjectRunSpace selectionRunSpace, LinkedQueue<TransferRequest> items)
			{
				station = owner;
				runSpace = selectionRunSpace;
				queue = items;
			}
			public  Station2 GetStation()
			{
				return station;
			}
			public  ObjectRunSpace GetEntity()
			{
				return runSpace;
			}
			public  LinkedQueue<TransferRequest> GetQueue()
			{
				return queue;
			}
			public IEnumerator<IExecutionContext> GetEnumerator()
			{
				return new ExecutionContextEnumerator( this);
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return new ExecutionContextEnumerator( this);
			}
			private class ExecutionContextEnumerator : IEnumerator<IExecutionContext>
			{
				private ExecutionContextSequence sequence;
				private IEnumerator<QueueItem<TransferRequest>> enumerator;
				private IExecutionContext current;
				public ExecutionContextEnumerator( ExecutionContextSequence owner)
				{
					sequence = owner;
					enumerator = sequence.GetQueue().Enumerate();
				}
				public IExecutionContext Current
				{
					get {
						return current;
					}
				}
				private  void SetCurrent( IExecutionContext value)
				{
					current = value;
				}
				public void Dispose()
				{
				}
				object System.Collections.IEnumerator.Current
				{
					get {
						return Current;
					}
				}
				/// <summary>
				/// The context is the station itself when dynamic selection is associated with the
				/// run space context, and otherwise the waiting request's own token. Current is
				/// null until the first MoveNext and again after Reset.
				/// </summary>
				public bool MoveNext()
				{
					if (enumerator.MoveNext())
					{
						QueueItem<TransferRequest> queued = enumerator.Current;
						TransferRequest request = queued.GetItem();
						IRunSpaceContext context = ((ElementRunSpace) sequence.GetStation()).GetRunSpaceContext().IsDynamicSelectionAssociated() ? (IRunSpaceContext) sequence.GetStation() : request.Token();
						this.SetCurrent( new RankedSelection<TransferRequest>( context, sequence.GetStation(), request.Entity(), sequence.GetEntity(), queued));
						return true;
					}
					return false;
				}
				public void Reset()
				{
					this.SetCurrent( (IExecutionContext) null);
					enumerator.Reset();
				}
			}
		}
	}
}
