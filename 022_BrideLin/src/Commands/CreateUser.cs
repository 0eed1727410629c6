/*
 * Carries a new user's filtered name, initial role ids and login information under the CreateUser
 * permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CreateUser : ICommand
    {
        /// <summary>
        /// Name must be non-blank and free of &lt; &gt; % ' [ ] !; "Pat" passes, "&lt;Pat&gt;"
        /// fails.
        /// </summary>
        [Required(ErrorMessage = "Name is required")]
        [RegularExpression(@"^[^<>%'\[\]!]+$")]
        public string Name { get; set; }
        public int[] RoleIds { get; set; }

        public string LoginInfo { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Created user";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CreateUser;
            }
        }
    }
}
