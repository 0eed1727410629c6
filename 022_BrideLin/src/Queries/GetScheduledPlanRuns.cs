using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for the details of Scheduled Plan Runs
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetScheduledPlanRuns : IQuery<ScheduledPlanRunDTO>
    {
        /// <summary>
        /// (Optional) Filter the details down to the scheduled plan run with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? ScheduledPlanRunId { get; set; }

        /// <summary>
        /// (Optional) Filter the details down to the model with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? ModelId { get; set; }

        /// <summary>
        /// (Optional) Filter the details down to the experiment with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? ExperimentRunId { get; set; }

        /// <summary>
        /// (Optional) Filter the details down to the plans submitted by this user.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public bool? MyTasksOnly { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryScheduledPlanRuns; // This user can view scheduled plan runs
    }
}
