/*
 * Specializes the resource-state log presenter for interactive runs. It uses the runner's
 * ResultsWriter() as the log source and fixes the interactive prefix, status command and
 * empty-list text. All other behavior comes from the base class.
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
    internal class InteractiveLogPanel : ResourceStateLogPresenter
    {
        public InteractiveLogPanel(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
        }

        protected override IModelLogs GetLogsFrom(ExperimentRunner runner)
        {
            return runner.ResultsWriter();
        }

        protected override String LogNamePrefix { get { return "Interactive"; } }
        public override DorvetecCommand LabelUpdateCommand { get { return DorvetecCommand.InteractiveResultsStatus; } }
        /// <summary>
        /// Calls the localization method again on every read, so nothing is stored here.
        /// </summary>
        public override String EmptyListNotification { get { return LocalizedStrings.RuntimeLogInteractiveStateEmptyListNotification(); } }
    }
}
