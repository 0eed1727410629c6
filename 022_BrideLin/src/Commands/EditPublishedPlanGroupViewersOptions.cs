/*
 * Sets the allowed views of one user group for a published plan, naming the plan by a string id
 * and the group by an int id.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditPublishedPlanGroupViewersOptions : ICommand
    {
        public string PublishedPlanNameId { get; set; }

        public int GroupId { get; set; }

        /// <summary>
        /// Sent as a whole array for this one group.
        /// </summary>
        public DTO.PublishedPlanView[] AllowedViews { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Edited Published Plan Group as Viewer's Options";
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
