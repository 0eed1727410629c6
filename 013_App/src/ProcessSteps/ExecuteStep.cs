/*
 * Defines the "Execute" step type. It declares three properties: the process to run, whether the
 * token waits for it, and whether table-row references are copied back. CreateInstance builds an
 * ExecuteStepInstance on the same model context.
 */
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps
{
	/// <summary>
	/// Listed under "Common Steps".
	/// </summary>
	[global::Dorvetec.Containers.StepCategory("Common Steps")]
	class ExecuteStep : TypedStep<ExecuteStep>
	{
		/// <summary>
		/// The null passed to base means no extra exit is declared beyond the default one.
		/// </summary>
		public ExecuteStep(ModelContext context) : base("Execute", context, null)
		{
			n(ResourceStrings.aLs());

			// Add PropertyDefs
			ElementReferenceProperty processName = new ElementReferenceProperty("ProcessName", typeof(ProcessElement));
			processName.DisplayName = ResourceStrings.Ol();
			processName.Description = ResourceStrings.OL();
			processName.CategoryName = ResourceStrings.cs();
			processName.DefaultString = string.Empty;
			processName.RequiredValue = false;

			EnumPropertyDefinition tokenWaitAction = new EnumPropertyDefinition("TokenWaitAction", typeof(ExecuteStepAction));
			tokenWaitAction.DisplayName = ResourceStrings.Om();
			tokenWaitAction.Description = ResourceStrings.OM();
			tokenWaitAction.CategoryName = ResourceStrings.cP();
			tokenWaitAction.DefaultString = ExecuteStepAction.WaitUntilProcessCompleted.ToString();

			BooleanPropertyDefinition copyTableRowReferences = new BooleanPropertyDefinition("CopyTableRowReferencesFromCreatedToken");
			copyTableRowReferences.DisplayName = ResourceStrings.Ok();
			copyTableRowReferences.Description = ResourceStrings.OK();
			copyTableRowReferences.CategoryName = ResourceStrings.cP();
			copyTableRowReferences.DefaultBooleanValue = true;
			((PropertyDefinition)copyTableRowReferences).HXa = (NumericPropertyDefinition)tokenWaitAction;
			copyTableRowReferences.SwitchNumericCondition = SwitchNumericConditions.Equal;
			((PropertyDefinition)copyTableRowReferences).d(0.0);

			Bw().Add(processName);
			Bw().Add(tokenWaitAction);
			Bw().Add(copyTableRowReferences);
		}


		/// <summary>
		/// Each named instance gets its own ExecuteStepInstance sharing HXo.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
			return new ExecuteStepInstance(name, HXo);
		}
	}
}
