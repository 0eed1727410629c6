using System;
using BrideLin.DTO;

namespace BrideLin.Commands
{
    /// <summary>
    /// Skips a single occurrence of a recurring plan run schedule.
    /// </summary>
    public class AddPlanRunScheduleExclusion : ICommand
    {
        /// <summary>
        /// Id of the schedule
        /// </summary>
        public int ScheduledPlanRunId { get; set; }

        /// <summary>
        /// The time of the occurrence to exclude (in the time zone of the schedule)
        /// </summary>
        public DateTimeOffset OccurrenceStartTimeInUTC { get; set; }

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"Excluded a single occurrence in a recurring schedule";

        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.AddPlanRunScheduleExclusion;
    }
}
