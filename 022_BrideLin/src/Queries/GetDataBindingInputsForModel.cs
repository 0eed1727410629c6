/*
 * Query for a model's data binding inputs, optionally narrowed to a single input ID.
 */
using BrideLin.DTO;


namespace BrideLin.Queries
{
    public class GetDataBindingInputsForModel : IQuery<DataBindingInputsDTO>
	{
		public int ModelID { get; set; }
		public int? ID { get; set; }

		public PermissionEnum RequiredPermission => PermissionEnum.QueryInputForDataBinding;
	}
}
