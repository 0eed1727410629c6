using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the filtering parameters for retrieving transporter usage record(s)
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetPublishedPlanResultsTransporterUsageLog : IQuery<TransporterUsageRecordDTO>
    {
        /// <summary>
        /// (Optional) Filter transporter usage records down to the scenario with this Plan NameID. 
        /// </summary>
        /// <remarks>
        /// If not specified, all transporter usage record(s) (for all scenarios in the plan) will be returned
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string PlanNameId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults; // Used by the User who wants to view a published plan
    }
}
