/*
 * Schedules a plan run or series for one experiment run by extending SchedulePlanRunBase with
 * ExperimentRunId; it checks SchedulePlanRun, the same permission EditScheduledPlanRun uses.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CreateSchedulePlanRun : SchedulePlanRunBase, ICommand
    {
        public int ExperimentRunId { get; set; }

        public string CommandDescription 
        {
            get
            {
                return "Schedule a plan run or series";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.SchedulePlanRun;
            }
        }

    }
}
