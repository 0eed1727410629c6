/*
 * Removes one excluded occurrence from a recurring plan-run schedule, named by the schedule's id
 * and the occurrence start time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeletePlanRunScheduleExclusion : ICommand
    {
        public int ScheduledPlanRunId { get; set; }

        /// <summary>
        /// DateTimeOffset keeps its offset with the value, so the instant stays fixed whatever
        /// offset the caller sends.
        /// </summary>
        public DateTimeOffset OccurrenceStartTimeInUTC { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted an exclusion of single occurrence in a recurring schedule";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeletePlanRunScheduleExclusion;
            }
        }

    }
}
