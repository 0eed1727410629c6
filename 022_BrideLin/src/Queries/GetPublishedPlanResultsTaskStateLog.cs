using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the filtering parameters for retrieving task state record(s)
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetPublishedPlanResultsTaskStateLog : IQuery<TaskStateRecordDTO>
    {
        /// <summary>
        /// (Optional) Filter task state records down to the scenario with this Plan NameID. 
        /// </summary>
        /// <remarks>
        /// If not specified, all task state logs (for all scenarios in the plan) will be returned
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
