/*
 * Two lists built on ResourceCapacitySource, which differ only in the values they hand to the
 * base: which logs of the ExperimentRunner they read, a log name prefix, the status command and
 * the empty-list text.
 */
using Dorvetec.Subdermal;
using App.ResourceLogs;
using App.Diagnostics;
using App.Support2;
using AddInRegistry;
using Commands;

namespace App.Caching
{
    class InteractiveLogList : ResourceCapacitySource
    {
        public InteractiveLogList(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
        }

        protected override IModelLogs GetLogsFrom(ExperimentRunner runner)
        {
            // The interactive list reads the runner's results writer.
            return runner.ResultsWriter();
        }

        protected override string LogNamePrefix { get { return "Interactive"; } }

        public override DorvetecCommand LabelUpdateCommand { get { return DorvetecCommand.InteractiveResultsStatus; } }

        public override string EmptyListNotification { get { return LocalizedStrings.EmptyInteractiveList(); } }
    }

    class PlanningLogList : ResourceCapacitySource
    {
        public PlanningLogList(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
        }

        protected override IModelLogs GetLogsFrom(ExperimentRunner runner)
        {
            // The planning list reads the plan results writer instead, so it stays separate from
            // the interactive list.
            return runner.PlanResultsWriter();
        }

        protected override string LogNamePrefix { get { return "Planning"; } }

        /// <summary>
        /// The status command is paired with the planning list, just as InteractiveResultsStatus is
        /// paired with the interactive one.
        /// </summary>
        public override DorvetecCommand LabelUpdateCommand { get { return DorvetecCommand.PlanResultsStatus; } }

        public override string EmptyListNotification { get { return LocalizedStrings.EmptyPlanningList(); } }
    }
}
