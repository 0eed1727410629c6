/*
 * Batches ExperimentRunEvent records for one run together with a UniqueID string, is marked
 * Auditable(true,true) and is gated by StartExperimentRun.
 */
using BrideLin.DTO;

namespace BrideLin.Commands
{
    [Auditable(true,true)]
    public class SaveExperimentRunEvents : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string UniqueID { get; set; }
        public ExperimentRunEvent[] Events { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.StartExperimentRun;
        public string CommandDescription => "Capture events that happen during an experiment run";
    }
}
