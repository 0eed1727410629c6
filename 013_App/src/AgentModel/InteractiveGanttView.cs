/*
 * Shows the entity Gantt for interactive runs. It gives the shared base view the runner's
 * interactive logs, reports itself as interactive, and links the base record handlers to the
 * interactive log views of the view manager. The base class supplies WireToModelEvents and
 * UnwireFromModelEvents as attach callbacks. Each override here runs the base part first and then
 * adds or removes the four log-view handlers. When no view manager was given, the overrides add
 * nothing beyond the base part.
 */
using AddInRegistry;
using App.Drawing;
using App.ListViews;
using Commands;
using Editing;
using Dorvetec.Subdermal;
using App.Support2;

namespace AgentModel
{
    /// <summary>
    /// 
    /// </summary>
    internal class InteractiveGanttView : GanttViewBase
    {
        internal InteractiveGanttView(ExperimentRunner runner, ProjectController projectController, ModelViewManager viewManager)
            : base(runner, runner.GetInteractiveLogs(), projectController, viewManager)
        {

        }

        /// <summary>
        /// Builds the view with no view manager, so displaySource stays null. The wiring overrides
        /// then add no log-view handlers, and a double-click skips the resource gantt range step.
        /// </summary>
        public static InteractiveGanttView Create(ExperimentRunner runner, ProjectController projectController)
        {
            return new InteractiveGanttView(runner, projectController, null);
        }

        /// <summary>
        /// Name of command to handle label activation
        /// </summary>
        public override DorvetecCommand LabelUpdateCommand
        {
            get { return DorvetecCommand.InteractiveResultsStatus; }
        }

        /// <summary>
        /// Text displayed when empty.
        /// </summary>
        public override string EmptyNotificationText
        {
            get { return LocalizedStrings.InteractiveGanttViewEmptyNotification(); }
        }

        /// <summary>
        /// 
        /// </summary>
        internal override bool IsInteractive
        {
            get { return true; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="runner"></param>
        /// <returns></returns>
        protected override bool ForceReloadWhenRunInterrupted(ExperimentRunner runner)
        {
            // The base run-state handler passes this result to the gantt's IsEnabled. Only a
            // runner in InteractiveMode yields true; every other mode yields false.
            return runner.GetRunMode() == ExperimentRunner.RunMode.InteractiveMode;
        }

        /// <summary>
        /// Short description for this output.
        /// </summary>
        public override string Description
        {
            get { return LocalizedStrings.MbdsInteractiveEntityWorkflowDescription(); }
        }

        #region Model Event Wiring

        protected override void WireToModelEvents()
        {
            base.WireToModelEvents();

            // Nothing to wire without a view manager
            if (displaySource == null)
                return;

            // Each handler is added only if that log view exists. UnwireFromModelEvents must
            // remove the same four handlers, passing the same methods.
            displaySource.InteractiveResourceUsageLogView?.AddFilteredListChangedHandler(OnResourceUsageRecordsReceived);
            displaySource.InteractiveConstraintLogView?.AddFilteredListChangedHandler(OnConstraintRecordsReceived);
            displaySource.InteractiveTransporterUsageLogView?.AddFilteredListChangedHandler(OnTransporterUsageRecordsReceived);
            displaySource.InteractiveTaskLogView?.AddFilteredListChangedHandler(OnTaskRecordsReceived);
        }

        protected override void UnwireFromModelEvents()
        {
            base.UnwireFromModelEvents();

            // Nothing to unwire without a view manager
            if (displaySource == null)
                return;

            displaySource.InteractiveResourceUsageLogView?.RemoveFilteredListChangedHandler(OnResourceUsageRecordsReceived);
            displaySource.InteractiveConstraintLogView?.RemoveFilteredListChangedHandler(OnConstraintRecordsReceived);
            displaySource.InteractiveTransporterUsageLogView?.RemoveFilteredListChangedHandler(OnTransporterUsageRecordsReceived);
            displaySource.InteractiveTaskLogView?.RemoveFilteredListChangedHandler(OnTaskRecordsReceived);
        }

        #endregion Model Event Wiring

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // The flag stops a second call from running the base disposal again. The base class
            // also keeps its own flag.
            if (fDisposed)
                return;
            base.Dispose(disposing);
            fDisposed = true;
        }

        #endregion dispose
        
        private bool fDisposed;
    }
}
