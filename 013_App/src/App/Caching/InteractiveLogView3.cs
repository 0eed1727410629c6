/*
 * Adapts the base state-observation source to interactive results: it takes logs from the runner's
 * results writer and supplies the "Interactive" log-name prefix, its own status command and its
 * empty-list text.
 */
namespace App.Caching
{
	internal class InteractiveLogView3
		: App.ViewStates.StateObservationSource
	{
		public InteractiveLogView3( global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner ) : base( controller, runner ) { }
		
		protected override global::App.Diagnostics.IModelLogs GetLogsFrom( AddInRegistry.ExperimentRunner runner ) => runner.ResultsWriter();
		
		protected override string LogNamePrefix => "Interactive";
		
		public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.InteractiveResultsStatus;
		
		public override string EmptyListNotification => App.Support2.LocalizedStrings.StateObservationLogInteractiveEmptyListNotification;
	}
}
