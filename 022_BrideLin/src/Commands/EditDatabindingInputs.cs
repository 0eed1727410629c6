/*
 * Changes the display name and file name of the external data-binding input with the given ID.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditDatabindingInputs : ICommand
    {
        public int ID { get; set; }
        /// <summary>
        /// Neither string carries an attribute, so either may arrive null.
        /// </summary>
        public string DisplayName { get; set; }
        public string FileName { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Edited external input for model";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditInputForDataBinding;
            }
        }
    }
}
