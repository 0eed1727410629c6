using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the summary level details for a given Staged Experiment Result on the server
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetStagedExperimentResultsByGuid : IQuery<StagedExperimentFileDTO>
    {
        /// <summary>
        /// (Optional) Filter the details down to the experiment with this unique ID.
        /// </summary>
        /// <remarks>
        /// If not specified, the experiments will not be found.
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string UniqueId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryStagedPlanResults; // This user can view staged plan results
    }
}
