/*
 * Carries a new user group's filtered name, optional description and the role ids it starts with.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CreateUserGroup : ICommand
    {
        /// <summary>
        /// Name must be non-blank and free of &lt; &gt; % ' [ ] !, so "Planners" passes but
        /// "Planners%" fails.
        /// </summary>
        [Required(ErrorMessage = "Name is required")]
        [RegularExpression(@"^[^<>%'\[\]!]+$")]
        public string Name { get; set; }
        public string Description { get; set; }
        public int[] RoleIds { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Created user group";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CreateUserGroup;
            }
        }
    }
}
