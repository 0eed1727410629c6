using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for the number of runs in progress statistics on the server
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetRunsInProgressStatisticsRequest : IQuery<RunsInProgressStatisticsDTO>
    {
        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable; // Always available
    }
}
