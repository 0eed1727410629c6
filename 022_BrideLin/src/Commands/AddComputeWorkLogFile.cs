/*
 * Carries a compute work log upload as a command: the work item id, the work type, its values and
 * the log file as a stream, with AlwaysAvailable as its required permission.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text.Json.Serialization;
using BrideLin.DTO;

namespace BrideLin.Commands
{
    [ComputeAPI]
    public class AddComputeWorkLogFile : ICommand
    {
        public int WorkItemId { get; set; }
        public AssignedComputeWorkType ComputeWorkType { get; set; }

        public AssignedComputeWorkValueDTO[] ComputeWorkValues { get; set; }

        public Stream Stream { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable;

        public string CommandDescription => "Add compute work log";
    }
}
