using BrideLin;
using BrideLin.DTO;
using System;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for the details of Scheduled Plan Run Executions
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetScheduledPlanRunExecutions : IQuery<ScheduledPlanRunExecutionDTO>
    {
        /// <summary>
        /// (Optional) Filter the details down to the Scheduled PLan Run with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? TaskId { get; set; }

        /// <summary>
        /// (Optional) Filter the details down to the model with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? ModelId { get; set; }

        /// <summary>
        /// (Optional) Filter the details down to the plan with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? PlanId { get; set; }

        /// <summary>
        /// (Optional) Filter the details down to the experiment with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? ExperimentRunId { get; set; }

        /// <summary>
        /// (Optional) Filter the details down to the tasks submitted by this user.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public bool? MyTasksOnly { get; set; }

        /// <summary>
        /// (Optional) Filter the details down to those after this UTC date
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? FromDateUtc { get; set; }

        /// <summary>
        /// (Optional) Filter the details down to those less than or equal this UTC date
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? ToDateUtc { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryScheduledPlanRunExecutions; // This user can view scheduled plan run executions
    }
}
