/*
 * Saves one user's settings for one model, carried as a DTO.ModelSettingsPerUser, under
 * EditModelSettings.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    /// <summary>
    /// Marked Auditable(false), unlike most commands here.
    /// </summary>
    [Auditable(false)]
    public class EditModelSettingsPerUser : ICommand
    {
        public DTO.ModelSettingsPerUser Settings { get; set; }

        public int ModelId { get; set; }

        public string UserName { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Edit Model settings for user";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditModelSettings;
            }
        }
    }
}
