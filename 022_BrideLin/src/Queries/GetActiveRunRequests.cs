/*
 * Parameterless query for RunRequest results, gated by the QueryActiveRunRequests permission.
 */
using BrideLin.DTO;


namespace BrideLin.Queries
{
    public class GetActiveRunRequests : IQuery<RunRequest>
	{
		public PermissionEnum RequiredPermission => PermissionEnum.QueryActiveRunRequests;
	}
}
