using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetUserProfile : IQuery<UserProfile>
    {
        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable;
    }
}
