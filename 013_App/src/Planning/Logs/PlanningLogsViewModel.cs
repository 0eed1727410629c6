using Logging;
using Hosting;
using Resources;
using Logs;
using Projects;

namespace Planning.Logs;

/// <summary>
/// Points the shared logs view at the planning logs.
/// </summary>
class PlanningLogsViewModel : LogsViewModelBase
{
    public PlanningLogsViewModel(ApplicationHost host, ProjectContext project) : base(host, project)
    {
    }

    protected override LogCollection GetLogsFrom(ProjectContext project)
    {
        return project.GetPlanningLogs();
    }

    protected override string LogNamePrefix => "Planning";

    /// <summary>
    /// The status label is refreshed from the plan-results status command rather than a logs
    /// command.
    /// </summary>
    public override Dorvetec.Subdermal.DorvetecCommand LabelUpdateCommand => Dorvetec.Subdermal.DorvetecCommand.PlanResultsStatus;
    
    public override string EmptyListNotification => Strings.NoPlanningLogs();
}
