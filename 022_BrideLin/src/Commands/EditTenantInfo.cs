/*
 * Carries tenant options as a single string under EditTenantInfo.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditTenantInfo : ICommand
    {
        public string Options { get; set; }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditTenantInfo;
            }
        }

        public string CommandDescription 
        {
            get
            {
                return "Edit tenant info";
            }
        }

    }
}
