/*
 * Specializes the shared constraint log grid for interactive results by handing it the runner's
 * results writer, an "Interactive" name prefix, a status command and a localized empty-list
 * message.
 */
namespace App.Adapters
{
	internal class InteractiveResultsList : global::Commands.ConstraintLogGrid
	{
		public InteractiveResultsList(global::Commands.ProjectController projectController, global::AddInRegistry.ExperimentRunner experimentRunner) : base(projectController, experimentRunner)
		{
		}

		protected override global::App.Diagnostics.IModelLogs GetLogsFrom(global::AddInRegistry.ExperimentRunner experimentRunner)
		{
			// Reads from the general results writer, unlike the planning list, which reads from
			// the plan results writer.
			return experimentRunner.ResultsWriter();
		}

		protected override string LogNamePrefix => "Interactive";

		public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.InteractiveResultsStatus;
		public override string EmptyListNotification => global::App.Support2.LocalizedStrings.RuntimeLogInteractiveEmptyListNotification;
	}
}
