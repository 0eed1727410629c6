using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the filtering parameters for retrieving TaskLog expression(s)
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 8/01/2023
    /// </remarks>
    public class GetPublishedPlanResultsTaskLogExpression : IQuery<TaskLogExpressionList>
    {
        /// <summary>
        /// (Optional) Filter task expression(s) down to the scenario with this Plan NameID. 
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 8/01/2023
        /// </remarks>
        public string PlanNameId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults; // Used by the User who wants to view a published plan
    }
}
