/*
 * Describes how a candidate entity's use of a node list depends on a preceding entity and a prior
 * usage count.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunRequestNodeListRoutingDependencyDTO
    {
        public string NodeList { get; set; }
        public string CandidateEntity { get; set; }
        public string FollowsEntity { get; set; }
        public int PriorUsageCount { get; set; }
        public string RoutingGroup { get; set; }
    }
}
