/*
 * Defines the PlanVisit step and its runtime instance. The step definition names its exits "OK"
 * and "Failed" and declares entity type, entity object and selection goal properties.
 * CreateInstance returns a PlanVisitInstance, which caches those three properties by name during
 * binding. Execute resolves the entity and scans the visit queue reached from the root run space
 * for visits eligible under ConstraintFilter.Any. It picks one by the selection goal and accepts
 * it for the entity. When no eligible visit exists, it writes a trace message and takes the
 * alternate exit.
 */
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Storage;
using App.Tokens;
using System;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps
{
	[StepCategory("Entity")]
	class PlanVisitStep : TypedStep<PlanVisitStep>
	{
		/// <summary>
		/// The third base argument names an alternate exit "Failed" with its own description and
		/// display strings. The primary exit item is then renamed "OK".
		/// </summary>
		public PlanVisitStep(ModelContext context) : base("PlanVisit", context, ("Failed", ResourceStrings.Property_Condition_PlanVisitFailedCondition, ResourceStrings.Condition_PlanVisitFailedCondition))
		{
			this.SetDescription(ResourceStrings.PlanVisit_StepDescription);
			this.ExitPointItem().Name = "OK";
			this.ExitPointItem().Description = ResourceStrings.Property_Condition_PlanVisitSuccessCondition;
			this.ExitPointItem().DisplayName = ResourceStrings.Condition_PlanVisitSuccessCondition;

			var EntityTypeProperty = new EnumPropertyDefinition("EntityType", typeof(SetValueObjectType));
			EntityTypeProperty.DisplayName = ResourceStrings.ProductionObject_EntityPropertyName;
			EntityTypeProperty.Description = ResourceStrings.Property_ProductionObject_EntityPropertyName;
			EntityTypeProperty.DefaultString = SetValueObjectType.AssociatedObject.ToString();
			EntityTypeProperty.CategoryName = ResourceStrings.Category_General;

			var EntityObjectProperty = new ElementReferenceProperty("EntityObject");
			EntityObjectProperty.DisplayName = ResourceStrings.ProductionObject_EntityObjectPropertyName;
			EntityObjectProperty.Description = ResourceStrings.Property_ProductionObject_EntityObjectPropertyName;
			EntityObjectProperty.DefaultString = String.Empty;
			EntityObjectProperty.RequiredValue = false;
			EntityObjectProperty.CategoryName = ResourceStrings.Category_General;
			EntityObjectProperty.PropertyType = EntityTypeProperty;
			// EntityObject is optional and applies only when EntityType's numeric value equals 2.
			EntityObjectProperty.SetSwitchNumericValue(2d);

			var SelectionGoalProperty = new EnumPropertyDefinition("SelectionGoal", typeof(TripSelectionGoal));
			SelectionGoalProperty.Description = ResourceStrings.Property_Plan_VisitSelectionGoal;
			SelectionGoalProperty.DisplayName = ResourceStrings.Plan_VisitSelectionGoal;
			// The default goal is FirstInQueue, which takes the first eligible visit and does no
			// scoring.
			SelectionGoalProperty.DefaultString = TripSelectionGoal.FirstInQueue.ToString();
			SelectionGoalProperty.CategoryName = ResourceStrings.Category_Behavior;

			this.PropertyDefinitions.Add(EntityTypeProperty);
			this.PropertyDefinitions.Add(EntityObjectProperty);
			this.PropertyDefinitions.Add(SelectionGoalProperty);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new PlanVisitInstance(name, this.Context);
		}
	}

	class PlanVisitInstance : DefinitionBase<PlanVisitStep>
	{
		// The below fields are just used for caching.
		private EnumPropertyItem entityTypeProperty;
		private ObjectReferenceProperty entityObjectProperty;
		private EnumPropertyItem selectionGoalProperty;

		public PlanVisitInstance(string name, ModelContext context) : base(name, context)
		{
		}

		protected override void BindToPropertyInstances()
		{
			// Lookups match exact names. A missing or mismatched property leaves its field null,
			// and the accessors below return these cached fields.
			this.entityTypeProperty = this.propertyGroup.FindProperty(p => p.Name == "EntityType", RuleOrigin.Default) as EnumPropertyItem;
			this.entityObjectProperty = this.propertyGroup.FindProperty(p => p.Name == "EntityObject", RuleOrigin.Default) as ObjectReferenceProperty;
			this.selectionGoalProperty = this.propertyGroup.FindProperty(p => p.Name == "SelectionGoal", RuleOrigin.Default) as EnumPropertyItem;

			base.BindToPropertyInstances();
		}

		public EnumPropertyItem EntityTypeProperty()
		{
			return this.entityTypeProperty;
		}

		public ObjectReferenceProperty EntityObjectProperty()
		{
			return this.entityObjectProperty;
		}

		public EnumPropertyItem SelectionGoalProperty()
		{
			return this.selectionGoalProperty;
		}

		public override void LoadOldDefaultValuesForLoadFrom(LoadContext loadContext)
		{
			// This method is called when coming from older versions to allow for previously hard-coded default values to be restored.
			if (loadContext.BuildNumber < 73)
			{
				// For models saved below build 73, EntityType's default is restored to the name
				// string of ResourceType.AssociatedObject.
				this.EntityTypeProperty().DefaultString = ResourceType.AssociatedObject.ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(loadContext);
		}

		public override void Execute(TokenRunSpace processExecution)
		{
			// A null entity skips selection entirely and leaves through the primary exit with
			// false.
			TravelingEntity EntityOrBatch = ElementResolver.ResolveElementFromObject<TravelingEntity>(processExecution, this.EntityTypeProperty(), this.EntityObjectProperty(), false, false);
			if (EntityOrBatch != null)
			{
				// The queue is reached from the run-space context's root run space, not from the
				// entity.
				var QueueStorage = ((ObjectRunSpace)processExecution.GetRunSpaceContext().GetRootRunSpace()).GetHierarchicalDisplayName().VisitQueue();

				// Get the selection target
				TripSelectionGoal SelectionGoal = (TripSelectionGoal)this.SelectionGoalProperty().GetEnumValue(processExecution, processExecution.ParentObjectRunSpace2);

				if (processExecution.TraceFlag)
				{
					string infoMessage = string.Format(ResourceStrings.PlanEntityVisitStepBeginMessage, EntityOrBatch.HierarchicalName, EntityOrBatch.CurrentFacilityRunSpace.HierarchicalName, QueueStorage.NumberInQueue);
					processExecution.traceMethod(processExecution, ExperimentPhase.Member0, infoMessage);
				}

				IVisitRequest BestVisit = null;
				double BestScore = double.PositiveInfinity;

				// FirstInQueue stops at the first eligible visit in queue order, while the other
				// goals score every eligible visit.
				if (SelectionGoal == TripSelectionGoal.FirstInQueue)
				{
					var QueueEnumerator = QueueStorage.GetItemList().Enumerate();
					try
					{
						while (QueueEnumerator.MoveNext())
						{
							QueueItem<IVisitRequest> WrappedVisit = QueueEnumerator.Current;
							var Visit = WrappedVisit.GetItem();
							if (Visit.IsEligibleForPlanVisitSelection(processExecution, EntityOrBatch, ConstraintFilter.Any))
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
					var QueueEnumerator = QueueStorage.GetItemList().Enumerate();
					try
					{
						while (QueueEnumerator.MoveNext())
						{
							QueueItem<IVisitRequest> WrappedVisit = QueueEnumerator.Current;
							var Visit = WrappedVisit.GetItem();
							if (Visit.IsEligibleForPlanVisitSelection(processExecution, EntityOrBatch, ConstraintFilter.Any))
							{
								// Compute the best score for this PlanVisit
								double CandidateValue;
								// Distance goals measure from the entity to the visit's
								// VisitTarget, and other goals use VisitRequestPriority. Under
								// LargestPriority, priorities 2 and 7 become -2 and -7, so 7 wins.
								// The strict less-than keeps the earlier visit when scores are
								// equal.
								if (SelectionGoal == TripSelectionGoal.SmallestDistance || SelectionGoal == TripSelectionGoal.LargestDistance)
								{
									CandidateValue = EntityOrBatch.GetShortestPathDistanceToNode(Visit.VisitTarget);
								}
								else
								{
									CandidateValue = Visit.VisitRequestPriority;
								}

								if (SelectionGoal == TripSelectionGoal.LargestDistance || SelectionGoal == TripSelectionGoal.LargestPriority)
									CandidateValue = -CandidateValue;

								// Is this score the best score so far?
								if (CandidateValue < BestScore)
								{
									BestVisit = Visit;
									BestScore = CandidateValue;
								}
							}
						}
					}
					finally
					{
						QueueEnumerator.Dispose();
					}
				}

				if (BestVisit == null)
				{
					if (processExecution.TraceFlag)
					{
						string infoMessage = string.Format(ResourceStrings.PlanEntityVisitStepMessageNoEligibleVisitsFormat, EntityOrBatch.HierarchicalName);
						processExecution.traceMethod(processExecution, ExperimentPhase.Member0, infoMessage);
					}
					// Fail Step
					this.AlternateExit.ExecuteStep(processExecution, false);
					return;
				}

				// The chosen visit is accepted for this entity before the primary exit is taken.
				BestVisit.NotifyVisitRequestAccepted(processExecution, EntityOrBatch);
			}

			this.PrimaryExit.ExecuteStep(processExecution, false);
		}
	}
}
