/*
 * Specializes the filterable log report for interactive results by overriding four members: logs
 * come from the runner's ResultsWriter, names carry the "Interactive" prefix, and the status
 * command and empty-list text are the interactive ones. Warning 1591, for missing XML comments, is
 * turned off here.
 */
#pragma warning disable 1591

namespace App.Caching
{
    internal class InteractiveResultsList :  App.ResourceLogs.FilterableLogReport
    {
        /// <summary>
        /// Keeps no state of its own; both arguments pass unchanged to the base constructor.
        /// </summary>
        public InteractiveResultsList(global::Commands.ProjectController dataSource, AddInRegistry.ExperimentRunner compositor) : base(dataSource, compositor)
        {
        }

        protected override global::App.Diagnostics.IModelLogs GetLogsFrom(AddInRegistry.ExperimentRunner compositor)
        {
            return compositor.ResultsWriter();
        }

        protected override string LogNamePrefix
        {
            get
            {
                return "Interactive";
            }
        }

        public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand
        {
            get
            {
                return Dorvetec.Subdermal.DorvetecCommand.InteractiveResultsStatus;
            }
        }

        public override string EmptyListNotification
        {
            get
            {
                return App.Support2.LocalizedStrings.InteractiveResultsListEmpty();
            }
        }
    }

}
