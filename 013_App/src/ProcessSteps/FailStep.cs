/*
 * Defines the "Fail" step type for repair definitions. It declares a failure reference and a token
 * wait action, whose default is RemoveToken. CreateInstance returns a FailStepInstance on the same
 * context.
 */
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps
{
	/// <summary>
	/// Placed in the "Regular" category and tied to RepairDefinition.
	/// </summary>
	[global::Dorvetec.Containers.StepCategoryAttribute("Regular", typeof(RepairDefinition))]
	class FailStep : TypedStep<FailStep>
	{
		public FailStep(ModelContext context) : base("Fail", context, null)
		{
			n(ResourceStrings.aLT());

			// Add PropertyDefs
			ElementReferenceProperty failureName = new ElementReferenceProperty("FailureName", typeof(FailureElement));
			failureName.DisplayName = ResourceStrings.pB();
			failureName.Description = ResourceStrings.pa();
			failureName.CategoryName = ResourceStrings.cs();
			failureName.DefaultString = string.Empty;
			failureName.RequiredValue = false;

			// The wait action is stored as an enum of type FailTokenWaitAction.
			EnumPropertyDefinition tokenWaitAction = new EnumPropertyDefinition("TokenWaitAction", typeof(FailTokenWaitAction));
			tokenWaitAction.DisplayName = ResourceStrings.pC();
			tokenWaitAction.Description = ResourceStrings.pb();
			tokenWaitAction.CategoryName = ResourceStrings.cP();
			tokenWaitAction.DefaultString = FailTokenWaitAction.RemoveToken.ToString();

			Bw().Add(failureName);
			Bw().Add(tokenWaitAction);
		}


		/// <summary>
		/// Each named instance gets its own FailStepInstance sharing HXo.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new FailStepInstance(name, HXo);
		}
	}
}
