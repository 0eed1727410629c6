/*
 * Query for the summary of one named data connector within the model given by ModelId.
 */
using BrideLin.DTO;


namespace BrideLin.Queries
{
    public class GetDataConnectorSummary : IQuery<DataConnectorSummaryDTO>
	{
		public int ModelId { get; set; }

		public string DataConnectorName { get; set; }

		public PermissionEnum RequiredPermission => PermissionEnum.QueryDataConnectorSummary;
	}
}
