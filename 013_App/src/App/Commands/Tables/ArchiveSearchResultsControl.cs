/*
 * Two result lists over a designated archive that differ only in the values they plug into
 * GroupingExpressionView. Each passes its constructor arguments unchanged to the base, then
 * overrides the log source taken from the ExperimentRunner, a name prefix, the status-label
 * command and the empty-list message.
 */
using App.ViewStates;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Dorvetec.Subdermal;
using App.Support2;
using IModelLogs = App.Diagnostics.IModelLogs;
namespace App.Commands.Tables
{
/// <summary>
/// Displays search results corresponding to interactive experiments within the designated archive
/// </summary>
internal class InteractiveResultsList : GroupingExpressionView
{
public InteractiveResultsList(ProjectController controller, ExperimentRunner commands)
: base(controller, commands)
{
}
/// <summary>
/// Takes the interactive results writer from the runner as this list's log source.
/// </summary>
protected override IModelLogs GetLogsFrom(ExperimentRunner commands)
{
return commands.ResultsWriter();
}
/// <summary>
/// Fixed prefix that sets these logs apart from the planning list's "Planning".
/// </summary>
protected override string LogNamePrefix
{
get { return "Interactive"; }
}
public override DorvetecCommand LabelUpdateCommand
{
get { return DorvetecCommand.InteractiveResultsStatus; }
}
public override string EmptyListNotification
{
get { return LocalizedStrings.RuntimeLogInteractiveEmptyListNotification; }
}
}
/// <summary>
/// Displays search results corresponding to planning experiments within the designated archive
/// </summary>
internal class PlanningResultsList : GroupingExpressionView
{
public PlanningResultsList(ProjectController controller, ExperimentRunner commands)
: base(controller, commands)
{
}
/// <summary>
/// Uses the planning writer, so this list shows planning results rather than interactive ones.
/// </summary>
protected override IModelLogs GetLogsFrom(ExperimentRunner commands)
{
return commands.PlanResultsWriter();
}
protected override string LogNamePrefix
{
get { return "Planning"; }
}
public override DorvetecCommand LabelUpdateCommand
{
get { return DorvetecCommand.PlanResultsStatus; }
}
/// <summary>
/// Localized message specific to planning results when the list is empty.
/// </summary>
public override string EmptyListNotification
{
get { return LocalizedStrings.RuntimeLogPlanningEmptyListNotification; }
}
}
}
