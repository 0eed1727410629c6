using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the filtering parameters for retrieving Scenarios
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    [DoesNotWorkRemotely]
    public class GetScenarios : IQuery<ScenarioDTO>
    {
        /// <summary>
        /// (Optional) Filter the Scenarios down to the experiment with this ID.
        /// </summary>
        /// <remarks>
        /// If not specified, all scenarios (across experiments) will be returned
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? ExperimentId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryScenarios; // This user can view scenarios
    }
}
