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
    public class GetStagedExperimentResultListByModel : IQuery<StagedExperimentResultListDTO>
    {
        /// <summary>
        /// (Optional) Filter the details down to the experiment with this unique ID.
        /// </summary>
        /// <remarks>
        /// If not specified, all experiments will be returned
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string UniqueID { get; set; }

        /// <summary>
        /// (Optional) Filter the details down to the model with this model name.
        /// </summary>
        /// <remarks>
        /// If not specified, all models will be returned
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string ModelName { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryStagedPlanResults; // This user can view staged plan results
    }
}
