/*
 * Replaces the tenant help content with the given string under EditTenantHelpContent.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditTenantHelpContent : ICommand
    {
        /// <summary>
        /// No length or content attribute applies.
        /// </summary>
        public string HelpContent { get; set; }

        public string CommandDescription 
        {
            get
            {
                return "Edited tenant help content";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditTenantHelpContent;
            }
        }
    }
}
