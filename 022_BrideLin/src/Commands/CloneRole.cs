/*
 * Asks for a copy of the role with the given Id under a new Name and an optional Description.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CloneRole : ICommand
    {
        public int Id { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only names; unlike CreateRole, no character
        /// filter applies.
        /// </summary>
        [Required(ErrorMessage = "Name is required")]
        public string Name { get; set; }
        public string Description { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Clone role";
            }
        }
        /// <summary>
        /// Checked against CreateRole, the same permission as creating a role from scratch.
        /// </summary>
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CreateRole;
            }
        }
    }
}
