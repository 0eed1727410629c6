/*
 * Shows the entity Gantt for planning and risk runs. It gives the shared base view the runner's
 * planning logs, reports itself as not interactive, and links the base record handlers to the
 * planning log views of the view manager. It also lets callers select the row that owns a resource
 * usage record. Wiring follows the base order: the base handlers come first, then the four
 * planning log views if a view manager was given.
 */
using AddInRegistry;
using App.Drawing;
using App.ListViews;
using App.Properties;
using Commands;
using Editing;
using Dorvetec.Subdermal;
using Timeline;
using App.Support2;

namespace AgentModel
{
	/// <summary>
	/// 
	/// </summary>
	internal class PlanAndRiskGanttView : GanttViewBase
	{
		internal PlanAndRiskGanttView(ExperimentRunner runner, ProjectController projectController, ModelViewManager viewManager)
			: base(runner, runner.GetPlanningLogs(), projectController, viewManager)
		{

		}

		/// <summary>
		/// Passes no view manager, so displaySource stays null and no planning log-view handlers
		/// are attached.
		/// </summary>
		public static PlanAndRiskGanttView Create(ExperimentRunner runner, ProjectController projectController)
		{
			return new PlanAndRiskGanttView(runner, projectController, null);
		}

        /// <summary>
        /// Name of command to handle label activation
        /// </summary>
        public override DorvetecCommand LabelUpdateCommand
        {
            get { return DorvetecCommand.PlanAndRiskAnalysisResultsStatus; }
        }

        /// <summary>
        /// Text displayed when empty.
        /// </summary>
        public override string EmptyNotificationText
        {
            get { return LocalizedStrings.PlanAndRiskGanttViewEmptyNotification(); }
        }

        /// <summary>
        /// 
        /// </summary>
        internal override bool IsInteractive
        {
            get { return false; }
        }
    
		/// <summary>
		/// 
		/// </summary>
		/// <param name="runner"></param>
		/// <returns></returns>
		protected override bool ForceReloadWhenRunInterrupted(ExperimentRunner runner)
		{
			// The base run-state handler passes this result to the gantt's IsEnabled. The flag
			// therefore follows whether the runner reports a run in progress, unlike the
			// interactive view, which checks the run mode.
			return runner.IsRunning2();
		}

		public override string Description
		{
			get { return LocalizedStrings.MbdsEntityWorkflowDescription(); }
		}

        #region Model Event Wiring
        
		protected override void WireToModelEvents()
		{
			base.WireToModelEvents();

			// Nothing to wire without a view manager
			if (displaySource == null)
				return;

			// The null-conditional calls skip any planning log view the manager lacks.
			// UnwireFromModelEvents removes the same handlers in the same order.
			displaySource.PlanningResourceUsageLogView?.AddFilteredListChangedHandler(OnResourceUsageRecordsReceived);
			displaySource.PlanningConstraintLogView?.AddFilteredListChangedHandler(OnConstraintRecordsReceived);
			displaySource.PlanningTransporterUsageLogView?.AddFilteredListChangedHandler(OnTransporterUsageRecordsReceived);
			displaySource.PlanningTaskLogView?.AddFilteredListChangedHandler(OnTaskRecordsReceived);
		}

		protected override void UnwireFromModelEvents()
		{
		    base.UnwireFromModelEvents();

			// Nothing to unwire without a view manager
			if (displaySource == null)
				return;

			displaySource.PlanningResourceUsageLogView?.RemoveFilteredListChangedHandler(OnResourceUsageRecordsReceived);
			displaySource.PlanningConstraintLogView?.RemoveFilteredListChangedHandler(OnConstraintRecordsReceived);
			displaySource.PlanningTransporterUsageLogView?.RemoveFilteredListChangedHandler(OnTransporterUsageRecordsReceived);
			displaySource.PlanningTaskLogView?.RemoveFilteredListChangedHandler(OnTaskRecordsReceived);
		}

		#endregion Model Event Wiring

		/// <summary>
		/// Selects the row of the record's owner.
		/// </summary>
		/// <param name="record"></param>
		public void SelectOwnerRow(ResourceUsageRecord record)
		{
			// Gantt returns the OwnerGantt built in the base constructor, so the cast holds. The
			// row is looked up by owner name, and a null result leaves the selection unchanged.
			ResourceTimeline ownerRow = ((OwnerGantt)Gantt).GetOwner(record.OwnerName);
			if (ownerRow != null)
				GanttView.SelectRow(ownerRow);
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// Guards against repeated disposal so the base Dispose runs only once through this
			// path.
			if (fDisposed)
				return;
			base.Dispose(disposing);
			fDisposed = true;
		}

		#endregion dispose
				
		private bool fDisposed;
	}
}
