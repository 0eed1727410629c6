/*
 * Query for work assigned to a compute resource, optionally narrowed to one work item; it needs
 * only AlwaysAvailable.
 */
using BrideLin.DTO;

namespace BrideLin.Queries
{
	[ComputeAPI]
	public class GetAssignedComputeWork : IQuery<AssignedComputeWorkDTO>
	{
		public string ComputeResourceId { get; set; }
		public int? WorkItemId { get; set; }

		public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable;
	}
}
