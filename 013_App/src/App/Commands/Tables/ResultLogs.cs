/*
 * Defines two log views built on ExpressionLogViewBase that differ only in four overrides: which
 * writer of the ExperimentRunner supplies the logs, the log name prefix, the command used for
 * label updates, and the localized message shown for an empty list. Both constructors pass their
 * arguments straight to the base class.
 */
using System.Windows.Forms;
using DevExpress.XtraCharts;
using Dorvetec.Subdermal;
using App.ViewStates;
using App.Diagnostics;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using App.Support2;

namespace App.Commands.Tables;

internal class InteractiveResultLog : ExpressionLogViewBase
{
    public InteractiveResultLog(ProjectController experimentUIContext, ExperimentRunner scenarioForm) : base(experimentUIContext, scenarioForm) { }

    /// <summary>
    /// Logs come from the runner's ResultsWriter, while PlanningResultLog reads PlanResultsWriter
    /// instead.
    /// </summary>
    protected override IModelLogs GetLogsFrom(ExperimentRunner planForm) => planForm.ResultsWriter();

    protected override string LogNamePrefix => "Interactive";

    public override DorvetecCommand LabelUpdateCommand => DorvetecCommand.InteractiveResultsStatus;

    public override string EmptyListNotification => LocalizedStrings.TallyObservationLogInteractiveEmptyListNotification();
}

internal class PlanningResultLog : ExpressionLogViewBase
{
    public PlanningResultLog(ProjectController experimentUIContext, ExperimentRunner scenarioForm) : base(experimentUIContext, scenarioForm) { }

    /// <summary>
    /// Uses the same kind of runner as the interactive view but takes its logs from
    /// PlanResultsWriter.
    /// </summary>
    protected override IModelLogs GetLogsFrom(ExperimentRunner planForm) => planForm.PlanResultsWriter();

    protected override string LogNamePrefix => "Planning";

    public override DorvetecCommand LabelUpdateCommand => DorvetecCommand.PlanResultsStatus;

    public override string EmptyListNotification => LocalizedStrings.TallyObservationLogPlanningEmptyListNotification();
}
