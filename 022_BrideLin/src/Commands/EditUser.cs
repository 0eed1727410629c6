/*
 * Carries a user's name with optional changes to active and scheduler status, roles, groups and
 * trait values, and declares the EditUserTrait pair.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditUser : ICommand
    {
        public string Name { get; set; }
        /// <summary>
        /// Both flags are nullable, so a request may carry no value for either.
        /// </summary>
        public bool? IsActive { get; set; }
        public bool? IsScheduler { get; set; }
        public int[] RoleIds { get; set; }
        public int[] UserGroupIds { get; set; }
        public EditUserTrait[] Traits { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Edited user";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditUser;
            }
        }
    }

    /// <summary>
    /// Pairs an int trait id with its string value.
    /// </summary>
    public class EditUserTrait
    {
        public int TraitId { get; set; }
        public string Value { get; set; }
    }
}
