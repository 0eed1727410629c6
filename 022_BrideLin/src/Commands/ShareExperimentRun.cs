/*
 * Names one experiment run to share, gated by the QueryExperimentRuns permission.
 */
namespace BrideLin.Commands
{
    public class ShareExperimentRun : ICommand
    {
        public int ExperimentRunId { get; set; }

        public string CommandDescription => "Shared Experiment Run";
        public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRuns;
    }
}
