/*
 * Specializes the resource-state log presenter for planning runs. Logs come from the runner's
 * PlanResultsWriter(), and the prefix, status command and empty-list text are the planning
 * variants. The base class supplies all other behavior.
 */
using System;
using App.Diagnostics;
using App.ResourceLogs;
using App.Support2;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Dorvetec.Subdermal;

namespace App.Caching
{
    internal class PlanningLogPanel2 : ResourceStateLogPresenter
    {
        public PlanningLogPanel2(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
        }

        protected override IModelLogs GetLogsFrom(ExperimentRunner runner)
        {
            return runner.PlanResultsWriter();
        }

        protected override String LogNamePrefix { get { return "Planning"; } }
        public override DorvetecCommand LabelUpdateCommand { get { return DorvetecCommand.PlanResultsStatus; } }
        /// <summary>
        /// Re-evaluated through a method call on each read rather than held in a field.
        /// </summary>
        public override String EmptyListNotification { get { return LocalizedStrings.RuntimeLogPlanningStateEmptyListNotification(); } }
    }
}
