/*
 * Parameterless query listing available experimentation add-ins, gated by its matching permission.
 */
using BrideLin.DTO;


namespace BrideLin.Queries
{
    public class GetAvailableExperimentationAddIns : IQuery<AvailableExperimentationAddInsDTO>
	{
		public PermissionEnum RequiredPermission => PermissionEnum.QueryAvailableExperimentationAddIns;
	}
}
