/*
 * A pooled request from a traveling entity that waits to be picked up by a transporter. Initialize
 * records the token, target, selection condition and reservation method, starts a constraint wait,
 * and may open a usage-log interval. The eligibility methods decide whether a candidate
 * transporter may reserve or pick up the entity, and they trace the reason for each rejection.
 * SubscribeToQueue puts a queue item in the root queue, and NotifyVisitRequestAccepted moves it to
 * the accepting transporter's queue. Completion or cancellation ends the wait, closes the
 * interval, removes queue items and returns the object to RidePickupVisitPool, so it must not be
 * used afterwards.
 */
using AddInContexts;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Storage;
using App.Tables;
using App.Tokens;
using App.Transporters;
using AutoCompleteProviders;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
namespace App.Model
{
	class NodeRidePickupVisit : ITokenContext, IVisitRequest
	{
		/// <summary>
		/// Null when Initialize received the default wait action. The constraint wait and the
		/// disposal on cancellation act only through this token.
		/// </summary>
		private  TokenRunSpace token;

		private  ProcessFlow process;

		private  VisitTarget target;

		/// <summary>
		/// Set once in Initialize. When false, the selection condition is never evaluated per
		/// transporter.
		/// </summary>
		private  bool evaluateSelectionCondition;

		private  ExpressionProperty selectionCondition;

		private  ReservationMethod reservationMethod;

		/// <summary>
		/// Null when the context had no usage log at Initialize time.
		/// </summary>
		private  ConstraintRecord constraintRecord;

		private  TravelingEntity entity;

		private  NodeRidePickupVisit nextPooled;

		/// <summary>
		/// The item currently queued for this request, either in the root queue or in the accepted
		/// transporter's queue.
		/// </summary>
		private  QueueItem<IVisitRequest> queueItem;

		public  NodeRidePickupVisit()
		{
		}

		internal  void Initialize(TokenRunSpace tokenRunSpace, TransferTokenWaitAction waitAction, TravelingEntity traveler, VisitTarget visitTarget, ExpressionProperty condition, ReservationMethod method)
		{
			// The token is kept only for a non-default wait action. The process flow below is
			// still taken from the run space that was passed in.
			this.token = ((waitAction != default(TransferTokenWaitAction)) ? tokenRunSpace : null);
			this.entity = traveler;
			this.process = tokenRunSpace.GetProcessFlow();
			this.target = visitTarget;
			this.selectionCondition = condition;
			// The condition is evaluated once against the token, and only a result of exactly 1.0
			// enables it. For example, 0.5 or 2.0 leaves per-transporter evaluation off.
			this.evaluateSelectionCondition = (this.selectionCondition.A((IRunSpaceContext)tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2) == 1.0);
			this.reservationMethod = method;
			// Paired with EndConstraintWait in NotifyVisitRequestCompleted and
			// NotifyVisitRequestCancelled.
			this.token?.GetEntity()?.BeginConstraintWait();
			if (((ElementRunSpace)this.entity).GetRunSpaceContext().HasUsageLog())
			{
				// The interval starts at the token entity's C() value, or 0 when the token has no
				// entity. It is labelled with the target's name, location and description.
				this.constraintRecord = ((ElementRunSpace)this.entity).GetRunSpaceContext().OpenInterval(this.entity, tokenRunSpace.GetEntity()?.C() ?? 0, "Transporter Pickup", this.target.GetName(), this.target.GetLocationName(), this.target.GetDescription());
			}
		}

		public  TravelingEntity GetVisitedObject()
		{
			return this.entity;
		}

		public NodeRidePickupVisit NextPooled
		{
			get
			{
				return this.nextPooled;
			}
			set
			{
				this.nextPooled = value;
			}
		}

		/// <summary>
		/// Decides whether a transporter may pick the entity up now. An entity not in the
		/// NodeRidePickupQueue state always fails.
		/// </summary>
		public  bool CanPickUpAt(TransporterRunSpace transporter, TokenRunSpace traceToken, bool checkPickup)
		{
			if (!this.entity.HasQueueState(QueueStateType.NodeRidePickupQueue))
			{
				return false;
			}
			// A null result means the entity is not yet bound to a transporter, so the full
			// reservation checks run. Otherwise only the returned transporter passes on to the
			// pickup checks.
			if (this.entity.IsParentCostCenterStale() == null)
			{
				if (transporter == this.entity)
				{
					return false;
				}
				if (!transporter.ReservationMatches(this.target, this.entity))
				{
					return false;
				}
				// The transporter is rejected when its resource state reports a positive aa() and
				// holds no reservation for this entity (index -1). The trace names the first entry
				// of aA().
				if (((ObjectRunSpace)transporter).GetResourceState() != null && ((ObjectRunSpace)transporter).GetResourceState().aa() > 0.0 && ((ObjectRunSpace)transporter).GetResourceState().GetReservationIndex((ObjectRunSpace)this.entity) == -1)
				{
					if (traceToken.TraceFlag)
					{
						string message = string.Format(ResourceStrings.aSN(), this.entity.HierarchicalName, transporter.HierarchicalName, ((ObjectRunSpace)transporter).GetResourceState().aA()[0].A().HierarchicalName);
						traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
					}
					return false;
				}
				if (this.evaluateSelectionCondition)
				{
					// The proxy run space comes from the context's pool and is disposed by the
					// using block after the condition has been evaluated.
					using (ElementRunSpaceProxy touchpointChoicesAvoidDeadlockForVisit = ((ElementRunSpace)this.entity).GetRunSpaceContext().GetRunSpacePool().A(this.entity, (ElementRunSpace)this.process.ParentObjectRunSpace2, this.process.ParentObjectRunSpace2, null))
					{
						// Any result at or below zero rejects the transporter. Here the condition
						// is evaluated with ConstraintFilter.None.
						if (this.selectionCondition.A(touchpointChoicesAvoidDeadlockForVisit, this.process.ParentObjectRunSpace2, (ElementRunSpace)transporter, ConstraintFilter.None) <= 0.0)
						{
							if (traceToken.TraceFlag)
							{
								string message = string.Format(ResourceStrings.aSm(), this.entity.HierarchicalName, transporter.HierarchicalName);
								traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
							}
							return false;
						}
					}
				}
				// When the entity has a destination, the transporter must be able to reach it.
				if (this.entity.DestinationNode != null && !transporter.CanReach(this.entity.DestinationNode))
				{
					if (traceToken.TraceFlag)
					{
						string format = ResourceStrings.aSL();
						string halfDuplexBlockedMessage = string.Format(format, this.entity.HierarchicalName, transporter.HierarchicalName, transporter.CurrentLocationDescriptionString, this.entity.DestinationNode.HierarchicalName);
						traceToken.traceMethod(traceToken, ExperimentPhase.Member0, halfDuplexBlockedMessage);
					}
					return false;
				}
			}
			else if (this.entity.IsParentCostCenterStale() != transporter)
			{
				return false;
			}
			// With checkPickup false, only the reservation-level checks apply, and EvaluatePickup
			// and CanEnterObject are skipped.
			if (!checkPickup)
			{
				return true;
			}
			if (!transporter.EvaluatePickup(this.entity))
			{
				if (traceToken.TraceFlag)
				{
					string message = string.Format(ResourceStrings.aSM(), this.entity.HierarchicalName, transporter.HierarchicalName);
					traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
				}
				return false;
			}
			if (!this.entity.CanEnterObject(transporter))
			{
				if (traceToken.TraceFlag)
				{
					string message = string.Format(ResourceStrings.aSl(), this.entity.HierarchicalName, transporter.HierarchicalName);
					traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clears every reference so a pooled instance keeps no entity, token or queue item alive.
		/// The reservation method is not cleared, but Initialize always overwrites it.
		/// </summary>
		internal  void Reset()
		{
			this.token = null;
			this.entity = null;
			this.process = null;
			this.target = VisitTarget.Empty;
			this.evaluateSelectionCondition = false;
			this.selectionCondition = null;
			this.nextPooled = null;
			this.constraintRecord = null;
			this.queueItem = null;
		}

		public  VisitRequestReason VisitRequestReason
		{
			get
			{
				return VisitRequestReason.Member0;
			}
		}

		public  double VisitRequestPriority
		{
			get
			{
				return this.entity.GetNameWithDisplay().GetValue();
			}
		}

		/// <summary>
		/// The node a transporter must visit is the entity's current outgoing node.
		/// </summary>
		TransferNode IVisitRequest.VisitTarget
		{
			get
			{
				return this.entity.OutgoingNode;
			}
		}

		/// <summary>
		/// Used for planned visit selection and stricter than CanPickUpAt. It rejects any entity
		/// already bound to a transporter, and with FirstAvailableAtLocation it needs the
		/// transporter at the entity's outgoing node. It also needs both the outgoing node and the
		/// destination to be reachable, calls EvaluateReservation instead of EvaluatePickup, and
		/// passes the caller's filter to the condition.
		/// </summary>
		public  bool IsEligibleForPlanVisitSelection(TokenRunSpace traceToken, TravelingEntity candidate, ConstraintFilter filter)
		{
			TransporterRunSpace touchpoint;
			touchpoint = (candidate as TransporterRunSpace);
			if (touchpoint == null)
			{
				return false;
			}
			if (!this.entity.HasQueueState(QueueStateType.NodeRidePickupQueue) || this.entity.IsParentCostCenterStale() != null)
			{
				return false;
			}
			if (touchpoint == this.entity)
			{
				return false;
			}
			if (!touchpoint.ReservationMatches(this.target, this.entity))
			{
				return false;
			}
			if (this.reservationMethod == ReservationMethod.FirstAvailableAtLocation && touchpoint.OutgoingNode != this.entity.OutgoingNode)
			{
				return false;
			}
			if (((ObjectRunSpace)touchpoint).GetResourceState() != null && ((ObjectRunSpace)touchpoint).GetResourceState().aa() > 0.0 && ((ObjectRunSpace)touchpoint).GetResourceState().GetReservationIndex((ObjectRunSpace)this.entity) == -1)
			{
				if (traceToken.TraceFlag)
				{
					string message = string.Format(ResourceStrings.aSy(), this.entity.HierarchicalName, touchpoint.HierarchicalName, ((ObjectRunSpace)touchpoint).GetResourceState().aA()[0].A().HierarchicalName);
					traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
				}
				return false;
			}
			if (this.evaluateSelectionCondition)
			{
				using (ElementRunSpaceProxy touchpointChoicesAvoidDeadlockForVisit = ((ElementRunSpace)this.entity).GetRunSpaceContext().GetRunSpacePool().A(this.entity, (ElementRunSpace)this.process.ParentObjectRunSpace2, this.process.ParentObjectRunSpace2, null))
				{
					if (this.selectionCondition.A(touchpointChoicesAvoidDeadlockForVisit, this.process.ParentObjectRunSpace2, (ElementRunSpace)touchpoint, filter) <= 0.0)
					{
						if (traceToken.TraceFlag)
						{
							string message = string.Format(ResourceStrings.aSY(), this.entity.HierarchicalName, touchpoint.HierarchicalName);
							traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
						}
						return false;
					}
				}
			}
			if (!touchpoint.CanReach(this.entity.OutgoingNode))
			{
				if (traceToken.TraceFlag)
				{
					string format = ResourceStrings.aSw();
					// The outgoing node may be null, and the trace then shows
					// NodeObject.NoDestinationLabel.
					string message = string.Format(format, this.entity.HierarchicalName, touchpoint.HierarchicalName, touchpoint.CurrentLocationDescriptionString, this.entity.OutgoingNode?.HierarchicalName ?? NodeObject.NoDestinationLabel);
					traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
				}
				return false;
			}
			if (this.entity.DestinationNode != null && !touchpoint.CanReach(this.entity.DestinationNode))
			{
				if (traceToken.TraceFlag)
				{
					string format2 = ResourceStrings.aSW();
					string message = string.Format(format2, this.entity.HierarchicalName, touchpoint.HierarchicalName, touchpoint.CurrentLocationDescriptionString, this.entity.DestinationNode.HierarchicalName);
					traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
				}
				return false;
			}
			if (!touchpoint.EvaluateReservation(this.entity))
			{
				if (traceToken.TraceFlag)
				{
					string message = string.Format(ResourceStrings.aSx(), this.entity.HierarchicalName, touchpoint.HierarchicalName);
					traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
				}
				return false;
			}
			if (!this.entity.CanEnterObject(touchpoint))
			{
				if (traceToken.TraceFlag)
				{
					string message = string.Format(ResourceStrings.aSX(), this.entity.HierarchicalName, touchpoint.HierarchicalName);
					traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only reachability is checked here: the outgoing node, and the destination when one is
		/// set. Non-transporter candidates fail.
		/// </summary>
		public  bool IsEligibleForSelectVisitSelection(TokenRunSpace traceToken, TravelingEntity candidate)
		{
			TransporterRunSpace touchpoint = candidate as TransporterRunSpace;
			if (touchpoint == null)
			{
				return false;
			}
			if (!touchpoint.CanReach(this.entity.OutgoingNode))
			{
				if (traceToken.TraceFlag)
				{
					string format = ResourceStrings.atu();
					string message = string.Format(format, this.entity.HierarchicalName, touchpoint.HierarchicalName, touchpoint.CurrentLocationDescriptionString, this.entity.OutgoingNode?.HierarchicalName ?? NodeObject.NoDestinationLabel);
					traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
				}
				return false;
			}
			if (this.entity.DestinationNode != null && !touchpoint.CanReach(this.entity.DestinationNode))
			{
				if (traceToken.TraceFlag)
				{
					string format2 = ResourceStrings.atU();
					string message = string.Format(format2, this.entity.HierarchicalName, touchpoint.HierarchicalName, touchpoint.CurrentLocationDescriptionString, this.entity.DestinationNode.HierarchicalName);
					traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
				}
				return false;
			}
			return true;
		}

		public  void SubscribeToQueue()
		{
			// The new queue item is inserted into the root run space's queue, keyed by the time
			// taken from GetTimeSource().d().
			this.queueItem = ((ElementRunSpace)this.entity).GetRunSpaceContext().ItemSet.A(this);
			((ObjectRunSpace)((ElementRunSpace)this.entity).GetRunSpaceContext().GetRootRunSpace()).GetHierarchicalDisplayName().aF().InsertItem(this.queueItem, this.entity.GetTimeSource().d());
		}

		/// <summary>
		/// Candidates that are not transporters are ignored, which leaves the request unchanged.
		/// </summary>
		public  void NotifyVisitRequestAccepted(TokenRunSpace traceToken, TravelingEntity candidate)
		{
			TransporterRunSpace touchpoint = candidate as TransporterRunSpace;
			if (touchpoint != null)
			{
				this.entity.ReserveTransporter(touchpoint);
				((ObjectRunSpace)touchpoint).GetResourceState()?.A((ObjectRunSpace)this.entity, double.PositiveInfinity, traceToken, false, false, true);
				if (traceToken.TraceFlag)
				{
					string message = string.Format(ResourceStrings.aTS(), this.entity.HierarchicalName, touchpoint.HierarchicalName);
					traceToken.traceMethod(traceToken, ExperimentPhase.Member0, message);
				}
				// With no prior subscription the root queue is only refreshed; otherwise the old
				// item is removed from it.
				if (this.queueItem == null)
				{
					((ObjectRunSpace)((ElementRunSpace)this.entity).GetRunSpaceContext().GetRootRunSpace()).GetHierarchicalDisplayName().aF().Refresh();
				}
				else
				{
					((ObjectRunSpace)((ElementRunSpace)this.entity).GetRunSpaceContext().GetRootRunSpace()).GetHierarchicalDisplayName().aF().RemoveItem(this.queueItem);
				}
				// A fresh item goes into the transporter's own queue, and the later completion or
				// cancellation removes this item.
				this.queueItem = ((ElementRunSpace)this.entity).GetRunSpaceContext().ItemSet.A(this);
				touchpoint.IsRoot().InsertItem(this.queueItem, this.entity.GetTimeSource().d());
				touchpoint.FireReservationAccepted(this.entity);
			}
		}

		/// <summary>
		/// Release runs last because it resets every field that the earlier steps still read.
		/// </summary>
		public  void NotifyVisitRequestCompleted()
		{
			this.token?.GetEntity()?.EndConstraintWait();
			((ElementRunSpace)this.entity).GetRunSpaceContext().CloseInterval(this.constraintRecord);
			// Takes the entity out of its outgoing node's queue, if it has an outgoing node.
			this.entity.OutgoingNode?.GetRunSpaceContext().RemoveQueueItem(this.entity);
			this.queueItem?.RemoveFromParentQueueState(false);
			this.queueItem = null;
			((ElementRunSpace)this.entity).GetRunSpaceContext().GetRidePickupVisitPool().Release(this);
		}

		/// <summary>
		/// Like completion, but it also clears the entity's location transition state. When a token
		/// was kept, it detaches the token from the entity's contexts and disposes it through its
		/// process flow.
		/// </summary>
		public  void NotifyVisitRequestCancelled()
		{
			this.token?.GetEntity()?.EndConstraintWait();
			((ElementRunSpace)this.entity).GetRunSpaceContext().CloseInterval(this.constraintRecord);
			this.entity.SetLocationState(EntityLocationTransitionState.None);
			this.entity.OutgoingNode?.GetRunSpaceContext().RemoveQueueItem(this.entity);
			this.queueItem?.RemoveFromParentQueueState(false);
			this.queueItem = null;
			if (this.token != null)
			{
				this.entity.GetRunSpaceContext().a((IRunSpaceContext)this.token);
				this.entity.GetHierarchicalDisplayName().a((IRunSpaceContext)this.token);
				this.token.GetProcessFlow().DisposeToken(this.token);
			}
			((ElementRunSpace)this.entity).GetRunSpaceContext().GetRidePickupVisitPool().Release(this);
		}

		/// <summary>
		/// Null when the wait action was the default, because Initialize then stores no token.
		/// </summary>
		TokenRunSpace ITokenContext.TokenRunSpace
		{
			get
			{
				return this.token;
			}
		}

		ObjectRunSpace ITokenContext.AssociatedObjectRunSpace
		{
			get
			{
				return this.entity;
			}
		}
	}
}
