/*
 * Sets whether the current user acts as a viewer of the published plan named by PlanNameId.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    /// <summary>
    /// Marked Auditable(false); its permission is AlwaysAvailable.
    /// </summary>
    [Auditable(false)]
    public class EditUserActAsViewerForPublishedPlan : ICommand
    {
        public string PlanNameId { get; set; }

        public bool ActAsViewer { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Edited user owner act as viewer for published plans";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.AlwaysAvailable;
            }
        }
    }
}
