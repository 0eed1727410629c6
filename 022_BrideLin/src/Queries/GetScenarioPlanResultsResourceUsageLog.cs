using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the filtering parameters for retrieving resource usage record(s)
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetScenarioPlanResultsResourceUsageLog : IQuery<ResourceUsageRecordDTO>
    {
        /// <summary>
        /// (Optional) Filter the resource usage record(s) down to the experiment with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int ExperimentRunId { get; set; }

        /// <summary>
        /// (Optional) Filter the resource usage record(s) down to the scenario with this name.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string ScenarioName { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryStagedPlanResults; // This user can view staged plan results
    }
}
