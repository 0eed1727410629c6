/*
 * Changes an existing scheduled plan run by id, reusing SchedulePlanRunBase and the
 * SchedulePlanRun permission shared with CreateSchedulePlanRun.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditScheduledPlanRun : SchedulePlanRunBase, ICommand
    {
        public int ScheduledPlanRunId { get; set; }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.SchedulePlanRun;
            }
        }

        public string CommandDescription 
        {
            get
            {
                return "Edit scheduled plan run";
            }
        }
    }
}
