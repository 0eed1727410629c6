using BrideLin;
using BrideLin.DTO;
using System;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the summary level details for a given Staged Plan Result on the server
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetStagedPlanResultsByGuid : IQuery<StagedPlanResultDTO>
    {
        /// <summary>
        /// (Optional) Filter the details down to the plan with this unique ID.
        /// </summary>
        /// <remarks>
        /// If not specified, the plans will not be found.
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public Guid UniqueId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryStagedPlanResults; // This user can view staged plan results
    }
}
