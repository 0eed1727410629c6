/*
 * Specializes the tally log view base for planning results, differing from the interactive view
 * only in its log source, name prefix, status command and empty-list message.
 */
using AddInRegistry;
using App.Diagnostics;
using App.ResourceLogs;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Caching
{
	internal class PlanningResultsLog : TallyLogViewBase
	{
		/// <summary>
		/// Uses PlanResultsWriter rather than ResultsWriter as the log source.
		/// </summary>
		protected override IModelLogs GetLogsFrom(ExperimentRunner parentProject)
		{
			return parentProject.PlanResultsWriter();
		}

		public PlanningResultsLog(ProjectController parentDialog, ExperimentRunner project)
			: base(parentDialog, project)
		{
		}

		protected override string LogNamePrefix => "Planning";

		public override DorvetecCommand LabelUpdateCommand => DorvetecCommand.PlanResultsStatus;

		public override string EmptyListNotification => LocalizedStrings.RuntimeLogPlanningEmptyListNotification;
	}
}
