/*
 * Saves one user's Gantt filter and settings for a plan, carried as a
 * DTO.BigboardFilterAndSettings.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    /// <summary>
    /// Marked Auditable(false), so it differs from most commands here.
    /// </summary>
    [Auditable(false)]
    public class EditUserBigboardGanttSettings : ICommand
    {
        public string UserName { get; set; }
        public string PlanNameId { get; set; }
        public DTO.BigboardFilterAndSettings BigboardGanttSettings { get; set; }
 
        public string CommandDescription
        {
            get
            {
                return "Edited user bigboard Gantt settings";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditUserBigboardGanttSettings;
            }
        }
    }
}
