/*
 * Specializes the resource-info log presenter for interactive runs. It differs from the
 * interactive state panel only in base class and empty-list text.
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
    internal class InteractiveLogView : ResourceInfoLogPresenter
    {
        public InteractiveLogView(ProjectController controller, ExperimentRunner runner) : base(controller, runner)
        {
        }

        protected override IModelLogs GetLogsFrom(ExperimentRunner runner)
        {
            // Returns the same writer as the interactive state panel's override, so both
            // presenters draw on one log source.
            return runner.ResultsWriter();
        }

        protected override String LogNamePrefix { get { return "Interactive"; } }
        public override DorvetecCommand LabelUpdateCommand { get { return DorvetecCommand.InteractiveResultsStatus; } }
        public override String EmptyListNotification { get { return LocalizedStrings.RuntimeLogInteractiveEmptyListNotification; } }
    }
}
