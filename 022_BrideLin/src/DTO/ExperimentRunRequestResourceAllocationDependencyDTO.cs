/*
 * Ties a candidate entity's allocation from a resource or list to a preceding entity, a prior
 * usage count and a seize location.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunRequestResourceAllocationDependencyDTO
    {
        public string ResourceOrListName { get; set; }
        public string CandidateEntity { get; set; }
        public string FollowsEntity { get; set; }
        public int PriorUsageCount { get; set; }
        public string SeizeLocation { get; set; }
    }
}
