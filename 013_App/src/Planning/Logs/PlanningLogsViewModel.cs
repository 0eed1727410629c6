/*
 * Adapts the shared constraint log grid to planning logs: it reads entries from the runner's
 * planning logs, prefixes log names with "Planning", links label updates to the plan-results
 * status command, and supplies a localized empty-list message.
 */
using Resources;
using Logs;
using AddInRegistry;
using App.Diagnostics;
using App.Support2;
using Commands;

namespace Planning.Logs;

class PlanningLogsViewModel : ConstraintLogGrid
{
    public PlanningLogsViewModel(ProjectController host, ExperimentRunner project) : base(host, project)
    {
    }

    protected override IModelLogs GetLogsFrom(ExperimentRunner project)
    {
        return project.GetPlanningLogs();
    }

    protected override string LogNamePrefix => "Planning";

    public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.PlanResultsStatus;
    
    public override string EmptyListNotification => LocalizedStrings.RuntimeLogPlanningEmptyListNotification;
}
