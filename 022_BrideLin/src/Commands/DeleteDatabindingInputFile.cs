/*
 * Asks to delete one external data-binding input file, picked by int Id, under
 * RemoveInputFileForDataBinding.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteDatabindingInputFile : ICommand
    {
        public int Id { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted external input file";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.RemoveInputFileForDataBinding;
            }
        }
    }
}
