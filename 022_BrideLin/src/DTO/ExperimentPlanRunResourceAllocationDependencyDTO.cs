/*
 * Names a resource or list, a candidate entity, the entity it follows, a prior usage count and a
 * seize location.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentPlanRunResourceAllocationDependencyDTO
    {
        public string ResourceOrListName { get; set; }
        public string CandidateEntity { get; set; }
        public string FollowsEntity { get; set; }
        public int PriorUsageCount { get; set; }
        public string SeizeLocation { get; set; }
    }
	#endregion
}
