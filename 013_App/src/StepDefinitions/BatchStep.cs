/*
 * Declares the Batch step's property schema: how the entity is chosen, an optional explicit entity
 * reference, the batch logic element to use, and the batch queue category. Instances are created
 * as BatchStep2 rather than as a DefinitionBase subclass defined alongside, so run-time behaviour
 * lives in that type.
 */
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using App.Storage;
using Steps;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace StepDefinitions
{
	#region StepDefinition

	/// <summary>
	/// Definition of the Batch step.
	/// </summary>
	[Dorvetec.Containers.StepCategory("Regular", typeof(UnBatchStep))]
	class BatchStep : TypedStep<BatchStep>
	{
		public BatchStep(ModelContext context) : base("Batch", context)
		{
			this.SetDescription(ResourceStrings.BatchStepDescription());
			EnumPropertyDefinition robd;
			ElementReferenceProperty robp;
			ElementReferenceProperty batchLogicName;
			EnumPropertyDefinition batchQueueType;
			robd = new EnumPropertyDefinition("EntityType", typeof(DorvetecEnums.BatchEntityType));
			robd.DisplayName = ResourceStrings.BatchEntityTypeDisplayName();
			robd.Description = ResourceStrings.BatchEntityTypeDescription();
			robd.CategoryName = ResourceStrings.CategoryAdvanced();
			robd.DefaultString = DorvetecEnums.BatchEntityType.AssociatedObject.ToString();
			robp = new ElementReferenceProperty("EntityObject");
			robp.DisplayName = ResourceStrings.BatchEntityObjectDisplayName();
			robp.Description = ResourceStrings.BatchEntityObjectDescription();
			robp.CategoryName = ResourceStrings.CategoryAdvanced();
			robp.DefaultString = string.Empty;
			robp.RequiredValue = false;
			robp.SwitchProperty = (NumericPropertyDefinition) robd;
			// EntityObject applies only when EntityType's numeric value equals 2.0, the same
			// switch value the Arrive and Allocate steps use.
			robp.SetSwitchNumericValue(2.0);
			// Only BatchLogicElement instances can be referenced here.
			batchLogicName = new ElementReferenceProperty("BatchLogicName", typeof(BatchLogicElement));
			batchLogicName.DisplayName = ResourceStrings.BatchLogicNameDisplayName();
			batchLogicName.Description = ResourceStrings.BatchLogicNameDescription();
			batchLogicName.CategoryName = ResourceStrings.CategoryBehavior();
			batchLogicName.DefaultString = string.Empty;
			batchLogicName.RequiredValue = false;
			batchQueueType = new EnumPropertyDefinition("BatchQueueType", typeof(DorvetecEnums.BatchCategories));
			batchQueueType.DisplayName = ResourceStrings.BatchQueueTypeDisplayName();
			batchQueueType.Description = ResourceStrings.BatchQueueTypeDescription();
			batchQueueType.CategoryName = ResourceStrings.CategoryBehavior();
			// Batching defaults to the MemberQueue category.
			batchQueueType.DefaultString = DorvetecEnums.BatchCategories.MemberQueue.ToString();
			// Properties are registered in this order on the step's definition list.
			GetPropertyDefinitions().Add(robd);
			GetPropertyDefinitions().Add(robp);
			GetPropertyDefinitions().Add(batchLogicName);
			GetPropertyDefinitions().Add(batchQueueType);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			// Each new instance is a BatchStep2 built with this definition's context.
			return new BatchStep2(name, this.Context);
		}
	}

	#endregion StepDefinition
}
