using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    /// <summary>
    /// Carries a user group's new name, description, role ids and trait entries under the
    /// EditUserGroup permission.
    /// </summary>
    public class EditUserGroup : ICommand
    {
        public int Id { get; set; }

        /// <summary>
        /// No Required or pattern attribute, so null passes validation here.
        /// </summary>
        [Display(Name = "User Group Name")]
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Roles are int ids, and traits come as EditUserGroupTrait entries.
        /// </summary>
        public int[] RoleIds { get; set; }
        public EditUserGroupTrait[] Traits { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Edited user group";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditUserGroup;
            }
        }
    }
}
