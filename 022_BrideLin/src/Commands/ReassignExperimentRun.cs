/*
 * Requests reassigning one experiment run, by id, to the user given as the NewUserId string.
 */
namespace BrideLin.Commands
{
    public class ReassignExperimentRun : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string NewUserId { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.ReassignExperimentRun;
        public string CommandDescription => "Reassign Experiment Run";
    }
}
