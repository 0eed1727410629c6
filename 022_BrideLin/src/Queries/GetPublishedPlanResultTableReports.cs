using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the filtering parameters for retrieving report names/descriptions in a results plan
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetPublishedPlanResultTableReports : IQuery<PublishedPlanResultsViewableItemDTO>
    {
        /// <summary>
        /// (Required) Filter the reporting tables to the results viewer with this PublishedPlan NameID. 
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string ResultNameId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults; // Used by the User who wants to view a published plan
    }
}
