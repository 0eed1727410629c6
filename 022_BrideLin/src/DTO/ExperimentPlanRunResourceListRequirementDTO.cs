/*
 * Names a candidate entity, a resource list, the resource it requires and a seize location.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentPlanRunResourceListRequirementDTO
    {
        public string CandidateEntity { get; set; }
        public string ResourceList { get; set; }
        public string RequiredResource { get; set; }
        public string SeizeLocation { get; set; }
    }
	#endregion
}
