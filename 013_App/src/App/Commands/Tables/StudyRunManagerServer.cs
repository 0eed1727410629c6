namespace App.Commands.Tables
{
    using System;
    using Dorvetec.Subdermal;
    using App.Diagnostics;
    using App.Support2;
    using App.ViewStates;
    using global::Commands;
    using AddInRegistry;

    /// <summary>
    /// Log view over interactive runs that matches InteractiveLogPanel in source, prefix, command
    /// and empty text and differs only in its base class.
    /// </summary>
    class InteractiveLogView : ExpressionLogView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InteractiveLogView(ProjectController aa, ExperimentRunner ab) : base(aa, ab)
        {
        }

        protected override IModelLogs GetLogsFrom(ExperimentRunner aa)
        {
            // Interactive views read the results writer and planning views read the plan results
            // writer, so swapping them would show plan logs under the Interactive prefix.
            return aa.ResultsWriter();
        }

        /// <summary>
        /// Keep this in step with the InteractiveResultsStatus command and interactive empty text;
        /// InteractiveLogPanel repeats all three, so change both classes together.
        /// </summary>
        protected override string LogNamePrefix => "Interactive";

        /// <summary>
        /// DorvetecCommand for requesting list update GUI.
        /// </summary>
        public override DorvetecCommand LabelUpdateCommand => DorvetecCommand.InteractiveResultsStatus;

        /// <summary>
        /// String saying GUI is empty.
        /// </summary>
        public override string EmptyListNotification => LocalizedStrings.RuntimeLogInteractiveEmptyListNotification;
    }

    /// <summary>
    /// Planning counterpart of InteractiveLogView.
    /// </summary>
    class PlanningLogView : ExpressionLogView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PlanningLogView(ProjectController aa, ExperimentRunner ab) : base(aa, ab)
        {
        }

        protected override IModelLogs GetLogsFrom(ExperimentRunner aa)
        {
            // Plan logs, paired with the Planning prefix and PlanResultsStatus command.
            return aa.PlanResultsWriter();
        }

        protected override string LogNamePrefix => "Planning";

        /// <summary>
        /// DorvetecCommand for requesting list update GUI.
        /// </summary>
        public override DorvetecCommand LabelUpdateCommand => DorvetecCommand.PlanResultsStatus;

        /// <summary>
        /// String saying GUI is empty.
        /// </summary>
        public override string EmptyListNotification => LocalizedStrings.RuntimeLogPlanningEmptyListNotification;

    }

    /// <summary>
    /// Interactive log list built on TaskStateLogView rather than ExpressionLogView.
    /// </summary>
    class InteractiveLogPanel : TaskStateLogView
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public InteractiveLogPanel(ProjectController aa, ExperimentRunner ab) : base(aa, ab)
        {
        }

        protected override IModelLogs GetLogsFrom(ExperimentRunner aa)
        {
            return aa.ResultsWriter();
        }

        protected override string LogNamePrefix => "Interactive";

        /// <summary>
        /// DorvetecCommand for requesting list update GUI.
        /// </summary>
        public override DorvetecCommand LabelUpdateCommand => DorvetecCommand.InteractiveResultsStatus;

        /// <summary>
        /// String saying GUI is empty.
        /// </summary>
        public override string EmptyListNotification => LocalizedStrings.RuntimeLogInteractiveEmptyListNotification;
    }

    /// <summary>
    /// Planning counterpart of InteractiveLogPanel.
    /// </summary>
    class PlanningLogPanel : TaskStateLogView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PlanningLogPanel(ProjectController aa, ExperimentRunner ab) : base(aa, ab)
        {
        }
        protected override IModelLogs GetLogsFrom(ExperimentRunner aa)
        {
            return aa.PlanResultsWriter();
        }

        /// <summary>
        /// Must stay equal to PlanningLogView's prefix, since both read the same plan logs.
        /// </summary>
        protected override string LogNamePrefix => "Planning";

        /// <summary>
        /// DorvetecCommand for requesting list update GUI.
        /// </summary>
        public override DorvetecCommand LabelUpdateCommand => DorvetecCommand.PlanResultsStatus;

        /// <summary>
        /// String saying GUI is empty.
        /// </summary>
        public override string EmptyListNotification => LocalizedStrings.RuntimeLogPlanningEmptyListNotification;
    }
}
