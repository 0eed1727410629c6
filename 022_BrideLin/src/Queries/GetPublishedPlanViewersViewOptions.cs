using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// The parameter that represents the view options associate with a published plan's result viewer.
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetPublishedPlanViewersViewOptions : IQuery<PublishedPlanViewersViewOptionDTO>
    {
        /// <summary>
        /// (Required) Filter the view options to the results viewer with this PublishedPlan NameID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string PublishedPlanNameId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanViewersViewOptions;
    }
}
