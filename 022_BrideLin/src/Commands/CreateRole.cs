/*
 * Carries the name and optional description for a new role under the CreateRole permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CreateRole : ICommand
    {
        /// <summary>
        /// Name must be non-blank and free of &lt; &gt; % ' [ ] !, so "Admin" passes but "Admin's"
        /// fails.
        /// </summary>
        [Required(ErrorMessage = "Name is required")]
        [RegularExpression(@"^[^<>%'\[\]!]+$")]
        public string Name { get; set; }
        public string Description { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Created role";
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
