using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for a Response in one or all Experiments
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetResponses : IQuery<ResponseDTO>
    {
        /// <summary>
        /// (Optional) Filter the Responses down to the experiment with this ID.
        /// </summary>
        /// <remarks>
        /// If not specified, all responses that return from ClientApps.GetResponsesQuery are returned (across experiments).
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? ExperimentId { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryResponses; // This user can view responses
    }
}
