using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for the details of Users in the server
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetUserSummaries : IQuery<UserSummaryDTO>
    {
        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryUsers; // This user can view users
    }
}
