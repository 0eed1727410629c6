/*
 * Carries the name and optional description for a new trait under the CreateTrait permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CreateTrait : ICommand
    {
        /// <summary>
        /// Name must be non-blank and free of &lt; &gt; % ' [ ] !, so "Region" passes but "Region!"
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
                return "Created trait";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CreateTrait;
            }
        }
    }
}
