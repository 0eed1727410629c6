/*
 * Query for the active table export bindings of one experiment run, selected by run ID and table
 * name.
 */
using BrideLin.DTO;


namespace BrideLin.Queries
{
    public class GetExperimentRunActiveTableExportBindings : IQuery<ExperimentRunActiveTableBindingDTO>
	{
		public int ExperimentRunId { get; set; }
		public string TableName { get; set; }

		public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunActiveTableExportBindings;
	}
}
