/*
 * Mirrors the interactive list for planning results, so both grids share one base and differ only
 * in log source, prefix, status command and empty message.
 */
namespace App.Adapters
{
	internal class PlanningResultsList : global::Commands.ConstraintLogGrid
	{
		public PlanningResultsList(global::Commands.ProjectController projectController, global::AddInRegistry.ExperimentRunner experimentRunner) : base(projectController, experimentRunner)
		{
		}

		protected override global::App.Diagnostics.IModelLogs GetLogsFrom(global::AddInRegistry.ExperimentRunner experimentRunner)
		{
			// Using the plan results writer keeps planning logs apart from interactive ones.
			return experimentRunner.PlanResultsWriter();
		}

		protected override string LogNamePrefix => "Planning";
		public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.PlanResultsStatus;
		public override string EmptyListNotification => global::App.Support2.LocalizedStrings.RuntimeLogPlanningEmptyListNotification;
	}
}
