/*
 * Asks to delete one external data-binding input of a model, picked by int Id, under
 * RemoveInputForDataBinding.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class DeleteDatabindingInput : ICommand
    {
        public int Id { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Deleted external input of model";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.RemoveInputForDataBinding;
            }
        }
    }
}
