/*
 * Asks to duplicate the role with the given Id, with three flags choosing whether permissions,
 * user membership and user group membership are copied, under the CreateRole permission.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace BrideLin.Commands
{
    public class DuplicateRole : ICommand
    {
        public int Id { get; set; }

        /// <summary>
        /// Carries no Required attribute, so null or empty passes validation; the prompt says a
        /// blank name is then generated from the existing role's name.
        /// </summary>
        [Display(Name = "New Role Name", Prompt = "If left blank, a name will be generated from the existing role's name.")]
        public string NewName { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The three duplicate flags are independent, and each is false unless sent.
        /// </summary>
        [Display(Name = "Duplicate Permissions")]
        public bool DuplicatePermissions { get; set; }

        [Display(Name = "Duplicate User Membership")]
        public bool DuplicateUsers { get; set; }

        [Display(Name = "Duplicate User Group Membership")]
        public bool DuplicateUserGroups { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Duplicated role";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CreateRole;
            }
        }
    }
}
