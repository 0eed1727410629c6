using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for a Response Replication Result Summary in an experiment
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetResponseReplicationResultsSummaryForExperiment : IQuery<ResponseReplicationResultSummaryDTO>
    {
        /// <summary>
        /// (Required) Filter the Response Replication Result Summary down to the experiment run with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int ExperimentRunId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentResults; // This user can view Experiment Results (all responses are included)
    }
}
