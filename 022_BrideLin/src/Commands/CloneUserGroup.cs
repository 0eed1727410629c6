/*
 * Asks for a copy of a user group under a new Name, with two flags choosing whether its users and
 * its traits come along.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CloneUserGroup : ICommand
    {
        public int UserGroupId { get; set; }

        [Required(ErrorMessage = "Name is required")]
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Independent flags; each is false unless sent, so a bare request copies neither.
        /// </summary>
        public bool IsCloneUsers { get; set; }
        public bool IsCloneTraits { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Clone user group";
            }
        }
        /// <summary>
        /// Checked against CreateUserGroup, the same permission as creating a new group.
        /// </summary>
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CreateUserGroup;
            }
        }
    }
}
