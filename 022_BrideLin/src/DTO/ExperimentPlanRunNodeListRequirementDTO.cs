/*
 * Names a node list, a candidate entity, the node it requires and a routing group.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentPlanRunNodeListRequirementDTO
    {
        public string NodeList { get; set; }
        public string CandidateEntity { get; set; }
        public string RequiredNode { get; set; }
        public string RoutingGroup { get; set; }
    }
	#endregion
}
