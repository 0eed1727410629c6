using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for the scheduler explorer details
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetSchedulerExplorerItems : IQuery<SchedulerExplorerDTO>
    {
        /// <summary>
        /// (Optional) Filter the details down to the specified model ID. Use this value later when editing a request to save changes.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? ModelId { get; set; }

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
