using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetUserIdsForSharing : IQuery<UserIdForSharing>
    {
        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryUserIdsForSharing; // Allow user to view user ids for sharing
    }
}
