using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the experimentRunId to be requested for retrieving staged plan results for scheduler ui.
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetSchedulerExperimentRunResultScenarioPlans : IQuery<SchedulerExperimentRunResultScenarioPlans>
    {
        /// <summary>
        /// (Optional) Filter the details down to the experiment with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? ExperimentRunId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.SchedulerMode;

        /// <summary>
        /// (Optional) Set this to true to indicate that the client is polling to refresh and that server should use it's cache
        /// if the cache has not exceeded its configured duration (invalidated after x seconds).
        /// </summary>
        /// <remarks>
        /// Defaults to false, meaning that the client is not polling
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public bool? IsBackgroundPolling { get; set; } = false;
    }
}
