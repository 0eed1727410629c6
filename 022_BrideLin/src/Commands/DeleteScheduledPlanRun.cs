/*
 * Asks to delete a scheduled plan run or whole series by int Id under the DeleteScheduledPlanRun
 * permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteScheduledPlanRun : ICommand
    {
        public int Id { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Delete a scheduled plan run or series";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.DeleteScheduledPlanRun;
            }
        }

    }
}
