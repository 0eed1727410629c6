using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BrideLin.DTO;
using System.IO;

namespace BrideLin.Commands
{
    /// <summary>
    /// Uploads a version of a data binding input file.
    /// </summary>
    public class AddDataBindingInputFile : ICommand
    {

        public int InputId { get; set; }

        public string VersionName { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// Left out of the audit record.
        /// </summary>
        [Auditable(false)]
        public Stream Stream { get; set; }

        /// <summary>
        /// Asks for an existing version to be overwritten.
        /// </summary>
        public bool ReplaceExisting { get; set; }

        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.UploadInputFileForDataBinding;

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"External input file uploaded.";
    }
}
