/*
 * Defines a step that marks matching visit requests as completed for a traveling entity that has
 * an outgoing node. The definition declares how the entity is chosen, plus an optional explicit
 * reference. The instance binds both by name and maps older saved files onto the current property
 * names and defaults. Execute resolves the entity, completes each pending request that targets the
 * entity's outgoing node, and always proceeds through the primary exit.
 */
using System.Collections.Generic;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using App.Storage;
using App.Tokens;
using Csv;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace StepDefinitions
{
	#region StepDefinition

	/// <summary>
	/// Definition of the Arrive step.
	/// </summary>
	[Dorvetec.Containers.StepCategory("Entity")]
	class ArriveStep : TypedStep<ArriveStep>
	{
		public ArriveStep(ModelContext context) : base("Arrive", context)
		{
			this.SetDescription(ResourceStrings.ArriveStepDescription());
			EnumPropertyDefinition robd;
			ElementReferenceProperty robp;
			robd = new EnumPropertyDefinition("EntityType", typeof(DorvetecEnums.ArriveObjectType));
			robd.DisplayName = ResourceStrings.ArriveEntityTypeDisplayName();
			robd.Description = ResourceStrings.ArriveEntityTypeDescription();
			robd.CategoryName = ResourceStrings.CategoryAdvanced();
			robd.DefaultString = DorvetecEnums.ArriveObjectType.AssociatedObject.ToString();
			robp = new ElementReferenceProperty("EntityObject");
			robp.DisplayName = ResourceStrings.ArriveEntityObjectDisplayName();
			robp.Description = ResourceStrings.ArriveEntityObjectDescription();
			robp.CategoryName = ResourceStrings.CategoryAdvanced();
			robp.DefaultString = string.Empty;
			robp.RequiredValue = false;
			robp.SwitchProperty = (NumericPropertyDefinition) robd;
			// EntityObject applies only when EntityType's numeric value equals 2.0.
			robp.SetSwitchNumericValue(2.0);
			GetPropertyDefinitions().Add(robd);
			GetPropertyDefinitions().Add(robp);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new ArriveStepInstance(name, this.Context);
		}
	}

	#endregion StepDefinition

	#region StepInstance

	class ArriveStepInstance : DefinitionBase<ArriveStep>
	{
		private EnumPropertyItem entityType;
		private ObjectReferenceProperty entityObject;

		public ArriveStepInstance(string instanceName, ModelContext context) : base(instanceName, context)
		{
		}

		protected override void BindToPropertyInstances()
		{
			this.EntityType = propertyGroup.FindProperty(p => p.Name == "EntityType", RuleOrigin.Definition) as EnumPropertyItem;
			this.EntityObject = propertyGroup.FindProperty(p => p.Name == "EntityObject", RuleOrigin.Definition) as ObjectReferenceProperty;
			base.BindToPropertyInstances();
		}

		public EnumPropertyItem EntityType
		{
			get { return entityType; }
			private set { entityType = value; }
		}

		public ObjectReferenceProperty EntityObject
		{
			get { return entityObject; }
			private set { entityObject = value; }
		}

		public override void LoadOldDefaultValuesForLoadFrom(LoadContext loadContext)
		{
			// Files saved below version 39 get ParentObject as the entity type instead of the
			// AssociatedObject default.
			if (loadContext.GetFileVersion() < 39)
			{
				this.EntityType.ValueString = DorvetecEnums.ArriveObjectType.ParentObject.ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(loadContext);
		}

		public override PropertyInstance GetPropertyForLoad(string propertyName, LoadContext loadContext)
		{
			// Files below version 78 saved this property under the name ObjectType, so that name
			// is routed to EntityType. Any other name, or a newer file, uses the base lookup.
			if (loadContext.GetFileVersion() < 78 && NameComparer.AreEqual(propertyName, "ObjectType"))
				return this.EntityType;
			return base.GetPropertyForLoad(propertyName, loadContext);
		}

		public override void Execute(TokenRunSpace token)
		{
			TravelingEntity entityObj;
			entityObj = ElementResolver.ResolveElementFromObject<TravelingEntity>(token, this.EntityType, this.EntityObject, false, false);
			// The null-conditional covers both an unresolved entity and an entity with no outgoing
			// node. In either case the step goes straight to the exit.
			if (entityObj?.OutgoingNode != null)
			{
				var pendingWaitsAndRouteSteps = new List<QueueItem<IVisitRequest>>();
				// The queue comes from the object returned by IsRoot(), not directly from the
				// entity.
				using (LinkedQueue<IVisitRequest>.QueueEnumerator enumerator = entityObj.IsRoot().GetStatistics().Enumerate())
				{
					while (enumerator.MoveNext())
					{
						var currentStep = enumerator.Current;
						// The object casts force a reference comparison, so a request matches only
						// if it targets this exact node instance and has reason Member1.
						if (currentStep.Value.VisitRequestReason == VisitRequestReason.Member1 && (object) currentStep.Value.VisitTarget == (object) entityObj.OutgoingNode)
							pendingWaitsAndRouteSteps.Add(currentStep);
					}
				}
				// Completion is signalled only after enumeration has ended, so the queue is not
				// being walked while NotifyVisitRequestCompleted runs.
				foreach (var waitAndRouteStep in pendingWaitsAndRouteSteps)
					waitAndRouteStep.Value.NotifyVisitRequestCompleted();
			}
			this.PrimaryExit.Proceed(token, false);
		}
	}

	#endregion
}
