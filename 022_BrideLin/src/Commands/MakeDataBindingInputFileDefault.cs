/*
 * Identifies a model, one of its inputs and the input file to make that input's default, with a
 * fixed description.
 */
namespace BrideLin.Commands
{
    public class MakeDataBindingInputFileDefault : ICommand
    {
        public int InputId { get; set; }
        public int InputFileId { get; set; }
        public int ModelId { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.MakeDataBindingInputFileDefault;
        public string CommandDescription => "External input file made as default.";
    }
}
