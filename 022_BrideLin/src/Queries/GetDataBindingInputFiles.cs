/*
 * Query for the files of one data binding input, identified by its ID.
 */
using BrideLin.DTO;


namespace BrideLin.Queries
{
    public class GetDataBindingInputFiles : IQuery<DataBindingInputFilesDTO>
	{
		public int InputID { get; set; }

		public PermissionEnum RequiredPermission => PermissionEnum.ManageInputForDataBinding;
	}
}
