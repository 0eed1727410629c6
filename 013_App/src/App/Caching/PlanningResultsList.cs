/*
 * Specializes the filterable log report for planning results through the same four overrides: logs
 * come from the runner's PlanResultsWriter, names carry the "Planning" prefix, and the plan status
 * command and planning empty-list message are returned. Warning 1591 is disabled here.
 */
#pragma warning disable 1591

namespace App.Caching
{
    internal class PlanningResultsList :  App.ResourceLogs.FilterableLogReport
    {
        public PlanningResultsList(global::Commands.ProjectController dataSource, AddInRegistry.ExperimentRunner compositor) : base(dataSource, compositor)
        {
        }

        protected override global::App.Diagnostics.IModelLogs GetLogsFrom(AddInRegistry.ExperimentRunner compositor)
        {
            // Calling PlanResultsWriter rather than ResultsWriter is what separates these logs
            // from the interactive list.
            return compositor.PlanResultsWriter();
        }

        protected override string LogNamePrefix
        {
            get
            {
                return "Planning";
            }
        }

        public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand
        {
            get
            {
                return Dorvetec.Subdermal.DorvetecCommand.PlanResultsStatus;
            }
        }

        public override string EmptyListNotification
        {
            get
            {
                return App.Support2.LocalizedStrings.PlanningResultsListEmpty();
            }
        }
    }
}
