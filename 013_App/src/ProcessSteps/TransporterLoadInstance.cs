/*
 * Runs a transporter load step: it resolves a transporter and a transfer node, checks that the
 * transporter has at least one free place, and chooses one pickup visit waiting in the node's
 * inbound queue. It then starts loading that visit's entity. Property items are looked up by name
 * once in BindToPropertyInstances and cached, so Execute relies on binding having run first. The
 * search first considers visits whose entity is already assigned to this transporter, and it falls
 * back to unassigned ones only when none qualifies. CheckVisitForSelectionGoal scores candidates
 * for every goal except FirstInQueue. Each failure path writes a trace message when tracing is on
 * and leaves through the alternate exit.
 */
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tokens;
using App.Transporters;
using System;
using Dorvetec.DorvetecEnums;
using Targets;

namespace ProcessSteps
{
	/// <summary>
	/// The generic argument is PickupStep, so this instance is tied to the PickupStep definition.
	/// </summary>
	class TransporterLoadInstance : DefinitionBase<PickupStep>
	{
		// The below fields are just used for caching.
		private EnumPropertyItem transporterTypeProperty;
		private ObjectReferenceProperty transporterObjectProperty;
		private NodeNameProperty nodeNameProperty;
		private EnumPropertyItem selectionGoalProperty;
		private ExpressionProperty loadTimeProperty;

		public TransporterLoadInstance(string name, ModelContext context) : base(name, context)
		{
		}

		protected override void BindToPropertyInstances()
		{
			// Each lookup matches an exact property name under RuleOrigin.Default. The as cast
			// leaves a field null when nothing matches or the match has another type.
			this.transporterTypeProperty = this.propertyGroup.FindProperty(p => p.Name == "TransporterType", RuleOrigin.Default) as EnumPropertyItem;
			this.transporterObjectProperty = this.propertyGroup.FindProperty(p => p.Name == "TransporterObject", RuleOrigin.Default) as ObjectReferenceProperty;
			this.nodeNameProperty = this.propertyGroup.FindProperty(p => p.Name == "NodeName", RuleOrigin.Default) as NodeNameProperty;
			this.selectionGoalProperty = this.propertyGroup.FindProperty(p => p.Name == "SelectionGoal", RuleOrigin.Default) as EnumPropertyItem;
			this.loadTimeProperty = this.propertyGroup.FindProperty(p => p.Name == "LoadTime", RuleOrigin.Default) as ExpressionProperty;

			// The base binding runs after this class has filled its cached fields.
			base.BindToPropertyInstances();
		}

		/// <summary>
		/// These accessors return the cached items, which stay null until BindToPropertyInstances
		/// has run.
		/// </summary>
		public EnumPropertyItem TransporterTypeProperty()
		{
			return this.transporterTypeProperty;
		}

		public ObjectReferenceProperty TransporterObjectProperty()
		{
			return this.transporterObjectProperty;
		}

		public NodeNameProperty NodeNameProperty()
		{
			return this.nodeNameProperty;
		}

		public EnumPropertyItem SelectionGoalProperty()
		{
			return this.selectionGoalProperty;
		}

		public ExpressionProperty LoadTimeProperty()
		{
			return this.loadTimeProperty;
		}

		public override void LoadOldDefaultValuesForLoadFrom(LoadContext loadContext)
		{
			// This method is called when coming from older versions to allow for previously hard-coded default values to be restored.
			if (loadContext.BuildNumber < 72)
			{
				// For models saved with a build number below 72, TransporterType's default is
				// reset to the AssociatedObject name before the base loader runs.
				this.TransporterTypeProperty().DefaultString = ResourceType.AssociatedObject.ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(loadContext);
		}

		public override void Execute(TokenRunSpace processExecution)
		{
			// If resolution yields null, every check is skipped and the method leaves through the
			// primary exit with false at its end.
			TransporterRunSpace EntityOrBatch = ElementResolver.ResolveElementFromObject<TransporterRunSpace>(processExecution, this.TransporterTypeProperty(), this.TransporterObjectProperty(), false, false);
			if (EntityOrBatch != null)
			{
				// A node that resolves to null falls back to the transporter's OutgoingNode. If
				// that is also null, the step fails.
				TransferNode TargetNode = ElementResolver.ResolveSpecificElement<TransferNode>(processExecution, this.NodeNameProperty(), false, false);
				if (TargetNode == null)
				{
					if (EntityOrBatch.OutgoingNode != null)
					{
						TargetNode = EntityOrBatch.OutgoingNode;
					}
					else
					{
						if (processExecution.TraceFlag)
						{
							string traceMessage = string.Format(ResourceStrings.PreferentMoveMessagsge, EntityOrBatch.HierarchicalName);
							processExecution.traceMethod(processExecution, ExperimentPhase.Member0, traceMessage);
						}
						// Fail Step
						this.AlternateExit.ExecuteStep(processExecution, false);
						return;
					}
				}

				// Free places are ride capacity minus riders, and fewer than one fails. Capacity 4
				// with 4 riders gives 0 and capacity 2.5 with 2 riders gives 0.5, so both fail,
				// while 3 with 2 gives 1 and passes.
				if (EntityOrBatch.GetRideCapacity().GetValue() - EntityOrBatch.GetRiderCount() < 1d)
				{
					if (processExecution.TraceFlag)
					{
						string infoMessage = string.Format(ResourceStrings.TransporterClosedMessage, EntityOrBatch.HierarchicalName, TargetNode.HierarchicalName);
						processExecution.traceMethod(processExecution, ExperimentPhase.Member0, infoMessage);
					}
					// Fail Step
					this.AlternateExit.ExecuteStep(processExecution, false);
					return;
				}

				// Get the selection target
				TripSelectionGoal SelectionGoal = (TripSelectionGoal)this.SelectionGoalProperty().GetEnumValue(processExecution, processExecution.ParentObjectRunSpace2);

				if (processExecution.TraceFlag)
				{
					string infoMessage = string.Format(ResourceStrings.MoveStepBeginMessage, EntityOrBatch.HierarchicalName, TargetNode.GetInboundQueue().NumberInQueue, TargetNode.HierarchicalName);
					processExecution.traceMethod(processExecution, ExperimentPhase.Member0, infoMessage);
				}

				NodeRidePickupVisit BestVisit = null;
				// Starting at positive infinity lets any finite score win the first comparison,
				// but a candidate scoring positive infinity is never chosen.
				double BestScore = double.PositiveInfinity;

				// FirstInQueue takes the first visit in queue order whose entity is assigned to
				// this transporter and that CanPickUpAt accepts. The other goals scan the whole
				// queue and keep the lowest score.
				if (SelectionGoal == TripSelectionGoal.FirstInQueue)
				{
					var QueueEnumerator = TargetNode.GetInboundQueue().GetItemList().Enumerate();
					try
					{
						while (QueueEnumerator.MoveNext())
						{
							var Visit = QueueEnumerator.Current.GetItem();

							if (Visit.GetVisitedObject().GetAssignedTransporter() == EntityOrBatch && Visit.CanPickUpAt(EntityOrBatch, processExecution, true))
							{
								BestVisit = Visit;
								break;
							}
						}
					}
					finally
					{
						// The finally block disposes the enumerator even when a check throws.
						QueueEnumerator.Dispose();
					}
				}
				else
				{
					var QueueEnumerator = TargetNode.GetInboundQueue().GetItemList().Enumerate();
					try
					{
						while (QueueEnumerator.MoveNext())
						{
							var Visit = QueueEnumerator.Current.GetItem();

							if (Visit.GetVisitedObject().GetAssignedTransporter() == EntityOrBatch)
								this.CheckVisitForSelectionGoal(Visit, EntityOrBatch, processExecution, SelectionGoal, ref BestVisit, ref BestScore);
						}
					}
					finally
					{
						QueueEnumerator.Dispose();
					}
				}

				// The fallback over unassigned visits runs only when the assigned pass found
				// nothing. BestScore is still infinity at that point because no candidate was
				// taken.
				if (BestVisit == null)
				{
					if (SelectionGoal == TripSelectionGoal.FirstInQueue)
					{
						var QueueEnumerator = TargetNode.GetInboundQueue().GetItemList().Enumerate();
						try
						{
							while (QueueEnumerator.MoveNext())
							{
								var Visit = QueueEnumerator.Current.GetItem();

								if (Visit.GetVisitedObject().GetAssignedTransporter() == null && Visit.CanPickUpAt(EntityOrBatch, processExecution, true))
								{
									BestVisit = Visit;
									break;
								}
							}
						}
						finally
						{
							QueueEnumerator.Dispose();
						}
					}
					else
					{
						var QueueEnumerator = TargetNode.GetInboundQueue().GetItemList().Enumerate();
						try
						{
							while (QueueEnumerator.MoveNext())
							{
								var Visit = QueueEnumerator.Current.GetItem();

								if (Visit.GetVisitedObject().GetAssignedTransporter() == null)
									this.CheckVisitForSelectionGoal(Visit, EntityOrBatch, processExecution, SelectionGoal, ref BestVisit, ref BestScore);
							}
						}
						finally
						{
							QueueEnumerator.Dispose();
						}
					}
				}

				if (BestVisit == null)
				{
					if (processExecution.TraceFlag)
					{
						string infoMessage = string.Format(ResourceStrings.MoveStepEndMessaggeNodeNoEligibleVisits, EntityOrBatch.HierarchicalName, TargetNode.HierarchicalName);
						processExecution.traceMethod(processExecution, ExperimentPhase.Member0, infoMessage);
					}
					// Fail Step
					this.AlternateExit.ExecuteStep(processExecution, false);
					return;
				}

				// The chosen visit's entity is what the proxy, the wait flag, the trace messages
				// and the transfer token use from here on.
				TravelingEntity Destination = BestVisit.GetVisitedObject();

				if (processExecution.TraceFlag)
				{
					string infoMessage = string.Format(ResourceStrings.MoveStepEndMessaggeVisitFound, EntityOrBatch.HierarchicalName, Destination.HierarchicalName, TargetNode.HierarchicalName);
					processExecution.traceMethod(processExecution, ExperimentPhase.Member0, infoMessage);
				}

				// The visit is marked completed before the load time is evaluated, so it stays
				// completed even if the duration later proves negative.
				BestVisit.NotifyVisitRequestCompleted();
				double dur;
				// The proxy from the pool scopes the load-time expression to the entity and the
				// transporter, and it is disposed at the end of the using block.
				using (var AccessTracker = processExecution.GetRunSpaceContext().GetProxyPool().Acquire(Destination, EntityOrBatch, processExecution.ParentObjectRunSpace2, null))
				{
					dur = (double)this.LoadTimeProperty().Evaluate(AccessTracker, processExecution.ParentObjectRunSpace2);
				}
				// A negative duration is reported as an error, but execution continues with that
				// value.
				if (dur < 0)
				{
					ErrorReporter.Report(processExecution, string.Format(ResourceStrings.StepDurationLtZeroErrorMessageFormat, processExecution.GetRunSpaceContext().ToCurrentUnits(dur, Dorvetec.DorvetecEnums.UnitType.Time).ToString(), processExecution.GetRunSpaceContext().GetDisplayUnitString(Dorvetec.DorvetecEnums.UnitType.Time) + " ", this.LoadTimeProperty().GetDisplayName()));
				}

				// The loading trace is written only for durations above Double.Epsilon, so a zero
				// load time writes nothing. The message includes the finish time, current time
				// plus dur, in display units.
				if ((processExecution.TraceFlag) && (dur > Double.Epsilon))
				{
					string infoMessage = string.Format(ResourceStrings.MoveStepLoadingTransporterMessage,
						Destination.HierarchicalName,
						processExecution.GetRunSpaceContext().ToCurrentUnits(dur, Dorvetec.DorvetecEnums.UnitType.Time).ToString(),
						processExecution.GetRunSpaceContext().GetDisplayUnitString(Dorvetec.DorvetecEnums.UnitType.Time),
						processExecution.GetRunSpaceContext().ToCurrentUnits(processExecution.GetTimeSource().GetCurrentTime() + dur, Dorvetec.DorvetecEnums.UnitType.Time).ToString());

					processExecution.traceMethod(processExecution, ExperimentPhase.Member0, infoMessage);
				}

				// The primary exit is taken with the entity's wait flag before the loading token
				// is acquired and handed to StartLoading.
				this.PrimaryExit.ExecuteStep(processExecution, Destination.GetWaitFlag());

				var LoadProcess = processExecution.GetRunSpaceContext().GetTransferTokenPool().Acquire(TransferToken.TransferState.Loading, processExecution, EntityOrBatch, Destination, TargetNode, dur);
				EntityOrBatch.StartLoading(processExecution, LoadProcess);
				return;
			}

			this.PrimaryExit.ExecuteStep(processExecution, false);
		}

		/// <summary>
		/// The lower score wins. Distance goals use the shortest-path distance to the entity's
		/// destination node, or 0 when it has none, and other goals use priority. Largest goals are
		/// negated so the same minimum test picks the largest: distances 5 and 12 become -5 and
		/// -12, so 12 wins. The strict less-than keeps the earlier visit on a tie.
		/// </summary>
		private void CheckVisitForSelectionGoal(NodeRidePickupVisit Visit, TransporterRunSpace Transporter, TokenRunSpace processExecution, TripSelectionGoal SelectionGoal, ref NodeRidePickupVisit BestVisit, ref double CurrentBestValue)
		{
			if (Visit.CanPickUpAt(Transporter, processExecution, true))
			{
				var Destination = Visit.GetVisitedObject();

				double CandidateValue;
				if (SelectionGoal == TripSelectionGoal.SmallestDistance || SelectionGoal == TripSelectionGoal.LargestDistance)
				{
					CandidateValue = Destination.DestinationNode != null ? Transporter.GetShortestPathDistanceToNode(Destination.DestinationNode) : 0;
				}
				else
				{
					CandidateValue = Destination.GetPriority().GetValue();
				}

				if (SelectionGoal == TripSelectionGoal.LargestDistance || SelectionGoal == TripSelectionGoal.LargestPriority)
					CandidateValue = -CandidateValue;

				if (CandidateValue < CurrentBestValue)
				{
					BestVisit = Visit;
					CurrentBestValue = CandidateValue;
				}
			}
		}
	}
}
