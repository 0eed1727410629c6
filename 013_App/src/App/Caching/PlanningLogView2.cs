/*
 * Specializes the resource-info log presenter for planning runs. It shares the planning state
 * panel's log source, prefix and status command, and differs only in base class and empty-list
 * text.
 */
using System;
using Dorvetec.Subdermal;
using App.Diagnostics;
using App.ResourceLogs;
using App.Support2;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace App.Caching
{
    internal class PlanningLogView2 : ResourceInfoLogPresenter
    {
        public PlanningLogView2(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
        }

        protected override IModelLogs GetLogsFrom(ExperimentRunner runner)
        {
            return runner.PlanResultsWriter();
        }

        protected override String LogNamePrefix { get { return "Planning"; } }
        public override DorvetecCommand LabelUpdateCommand { get { return DorvetecCommand.PlanResultsStatus; } }
        /// <summary>
        /// Read from a localized-strings property rather than the method the planning state panel
        /// calls.
        /// </summary>
        public override String EmptyListNotification { get { return LocalizedStrings.RuntimeLogPlanningEmptyListNotification; } }
    }
}
