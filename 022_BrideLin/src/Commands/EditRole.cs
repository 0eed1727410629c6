/*
 * Renames and redescribes the role with the given Id under the EditRole permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditRole : ICommand
    {
        public int Id { get; set; }

        /// <summary>
        /// Required rejects null or blank names; unlike CreateRole, no character filter applies.
        /// </summary>
        [Display(Name = "Role Name")]
        [Required(ErrorMessage = "Name is required")]
        public string Name { get; set; }
        public string Description { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Edited role";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditRole;
            }
        }
    }
}
