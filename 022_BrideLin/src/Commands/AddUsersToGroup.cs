using System.Text.Json.Serialization;
using BrideLin.DTO;


namespace BrideLin.Commands
{
    /// <summary>
    /// Adds users, given by string id, to one group.
    /// </summary>
    public class AddUsersToGroup : ICommand
    {
        public int GroupId { get; set; }
        public string[] UserIds { get; set; }

        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.AddUsersToGroup;

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"Added users to group.";
    }
}
