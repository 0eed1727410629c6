/*
 * Names a compute resource for work assignment; it carries the ComputeAPI and
 * Auditable(true,false,true) attributes and reports the AlwaysAvailable permission.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    [ComputeAPI]
    [Auditable(true,false,true)]
    public class AssignComputeWork : ICommand
    {
        /// <summary>
        /// StringLength caps the id at 250 characters, so a 251-character id fails validation,
        /// while null passes this check.
        /// </summary>
        [StringLength(250)]
        public string ComputeResourceId { get; set; }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.AlwaysAvailable;
            }
        }

        public string CommandDescription 
        {
            get
            {
                return "Assign compute work";
            }
        }

    }
}
