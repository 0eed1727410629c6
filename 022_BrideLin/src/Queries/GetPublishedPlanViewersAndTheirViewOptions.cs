using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// The parameter for retrieving all the viewers and their viewing options for a published plan name.
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetPublishedPlanViewersAndTheirViewOptions : IQuery<PublishedPlanViewersAndTheirOptionsDTO>
    {
        /// <summary>
        /// (Required) Filter the viewers and their options down to the published plan with this NameID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string PublishedNameId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanViewersViewOptions;
    }
}
