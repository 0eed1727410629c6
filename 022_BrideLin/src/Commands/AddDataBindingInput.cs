using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BrideLin.DTO;

namespace BrideLin.Commands
{
    /// <summary>
    /// Creates a data binding input for a model.
    /// </summary>
    public class AddDataBindingInput : ICommand
    {
        public int ModelId { get; set; }

        /// <summary>
        /// Must be non-empty and may not contain &lt; &gt; % ' [ ] or !.
        /// </summary>
        [RegularExpression(@"^[^<>%'\[\]!]+$")]
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string FileName { get; set; }
        
        /// <summary> Permission the current user must have to execute the command</summary>
        public PermissionEnum RequiredPermission => PermissionEnum.AddInputForDataBinding;

        /// <summary>
        /// Command description for audit logging.
        /// </summary>
        public string CommandDescription => $"External input created.";
    }
}
