using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for a user Experiment Run Statuses
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetUserExperimentRunStatus : IQuery<UserExperimentRunStatusDTO>
    {
        /// <summary>
        /// (Optional) Filter the user experiment run statuses down to the run with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int ExperimentRunId { get; set; }

        /// <summary>
        /// (Optional) Filter the user experiment run statuses down to the run associated with this unique ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string UniqueId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryUserHasExperimenterOrSchedulerLicense; // Allow user to view their experiment run status'
    }
}
