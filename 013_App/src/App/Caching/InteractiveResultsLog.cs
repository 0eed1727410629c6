/*
 * Specializes the tally log view base for interactive results by overriding where logs come from,
 * the name prefix, the status-label command and the empty-list message.
 */
using AddInRegistry;
using App.Diagnostics;
using App.ResourceLogs;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;
namespace App.Caching
{
	internal class InteractiveResultsLog : TallyLogViewBase
	{
		/// <summary>
		/// Supplies the runner's ResultsWriter as this view's log source.
		/// </summary>
		protected override IModelLogs GetLogsFrom(ExperimentRunner parentProject)
		{
			return parentProject.ResultsWriter();
		}

		public InteractiveResultsLog(ProjectController parentDialog, ExperimentRunner project)
			: base(parentDialog, project)
		{
		}

		protected override string LogNamePrefix => "Interactive";

		public override DorvetecCommand LabelUpdateCommand => DorvetecCommand.InteractiveResultsStatus;

		public override string EmptyListNotification => LocalizedStrings.RuntimeLogInteractiveEmptyListNotification;
	}
}
