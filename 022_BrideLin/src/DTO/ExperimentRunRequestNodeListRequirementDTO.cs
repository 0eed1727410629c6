/*
 * States that a candidate entity requires one node, within a node list and routing group.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunRequestNodeListRequirementDTO
    {
        public string NodeList { get; set; }
        public string CandidateEntity { get; set; }
        public string RequiredNode { get; set; }
        public string RoutingGroup { get; set; }
    }
}
