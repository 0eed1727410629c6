/*
 * Sets the allowed views of one user for a published plan, naming both the plan and the user by
 * string ids.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditPublishedPlanUserViewersOptions : ICommand
    {
        public string PublishedPlanNameId { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// Sent as a whole array for this one user.
        /// </summary>
        public DTO.PublishedPlanView[] AllowedViews { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Edited Published Plan Viewer's Options";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditViewersViewOptionsForPublishedPlan;
            }
        }
    }
}
