/*
 * Four thin view models configure two base log views for two kinds of run results. Each passes the
 * controller and runner unchanged to its base and overrides the same four members: where to read
 * logs from the runner, a name prefix, the command tied to label updates, and the empty-list text.
 * Within each kind, the two classes differ only in their base class.
 */
namespace App.Caching;

/// <summary>
/// Interactive results shown through the expression-based log view.
/// </summary>
internal class InteractiveLogView2 : App.ResourceLogs.ExpressionLogViewModel
{
	public InteractiveLogView2(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner)
		: base(controller, runner)
	{
	}

	protected override App.Diagnostics.IModelLogs GetLogsFrom(AddInRegistry.ExperimentRunner studyData)
	{
		// Interactive classes read ResultsWriter while Planning classes read PlanResultsWriter, so
		// swapping these would show one kind's results under the other's labels.
		return studyData.ResultsWriter();
	}

	/// <summary>
	/// Both Interactive classes use this prefix, matching the InteractiveResultsStatus command and
	/// the interactive notification.
	/// </summary>
	protected override string LogNamePrefix => "Interactive";

	public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.InteractiveResultsStatus;

	public override string EmptyListNotification => App.Support2.LocalizedStrings.RuntimeLogInteractiveEmptyListNotification;
}

internal class PlanningLogView : App.ResourceLogs.ExpressionLogViewModel
{
	public PlanningLogView(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner)
		: base(controller, runner)
	{
	}

	protected override App.Diagnostics.IModelLogs GetLogsFrom(AddInRegistry.ExperimentRunner studyData)
	{
		return studyData.PlanResultsWriter();
	}

	protected override string LogNamePrefix => "Planning";

	public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.PlanResultsStatus;

	public override string EmptyListNotification => App.Support2.LocalizedStrings.RuntimeLogPlanningEmptyListNotification;
}

/// <summary>
/// Same settings as InteractiveLogView2, but built on the state-based log view.
/// </summary>
internal class InteractiveLogPanel2 : App.ResourceLogs.StateLogViewModel
{
	public InteractiveLogPanel2(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner)
		: base(controller, runner)
	{
	}

	protected override App.Diagnostics.IModelLogs GetLogsFrom(AddInRegistry.ExperimentRunner studyData)
	{
		return studyData.ResultsWriter();
	}

	protected override string LogNamePrefix => "Interactive";

	public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.InteractiveResultsStatus;

	public override string EmptyListNotification => App.Support2.LocalizedStrings.RuntimeLogInteractiveEmptyListNotification;
}

/// <summary>
/// Same settings as PlanningLogView, but built on the state-based log view.
/// </summary>
internal class PlanningLogPanel : App.ResourceLogs.StateLogViewModel
{
	public PlanningLogPanel(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner runner)
		: base(controller, runner)
	{
	}

	protected override App.Diagnostics.IModelLogs GetLogsFrom(AddInRegistry.ExperimentRunner studyData)
	{
		return studyData.PlanResultsWriter();
	}

	protected override string LogNamePrefix => "Planning";

	public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.PlanResultsStatus;

	public override string EmptyListNotification => App.Support2.LocalizedStrings.RuntimeLogPlanningEmptyListNotification;
}
