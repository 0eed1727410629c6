/*
 * Renames and redescribes the trait with the given Id under the EditTrait permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditTrait : ICommand
    {
        public int Id { get; set; }

        /// <summary>
        /// Required rejects null or blank names; unlike CreateTrait, no character filter applies.
        /// </summary>
        [Display(Name = "Trait Name")]
        [Required(ErrorMessage = "Name is required")]
        public string Name { get; set; }
        public string Description { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Edited trait";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditTrait;
            }
        }
    }
}
