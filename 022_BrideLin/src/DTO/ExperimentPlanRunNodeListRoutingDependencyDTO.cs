/*
 * Names a node list, a candidate entity, the entity it follows, a prior usage count and a routing
 * group.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentPlanRunNodeListRoutingDependencyDTO
    {
        public string NodeList { get; set; }
        public string CandidateEntity { get; set; }
        public string FollowsEntity { get; set; }
        public int PriorUsageCount { get; set; }
        public string RoutingGroup { get; set; }
    }
	#endregion
}
