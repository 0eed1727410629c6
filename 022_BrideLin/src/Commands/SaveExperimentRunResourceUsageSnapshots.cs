/*
 * Batches ResourceUsageSnapshot records for one existing run together with a UniqueID string, is
 * marked Auditable(true,true) and is gated by StartExperimentRun.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    [Auditable(true,true)]
    public class SaveExperimentRunResourceUsageSnapshots : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string UniqueID { get; set; }
        public ResourceUsageSnapshot[] Snapshots { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.StartExperimentRun;
        public string CommandDescription => "Capture run time metrics for an existing experiment run";
    }
}
