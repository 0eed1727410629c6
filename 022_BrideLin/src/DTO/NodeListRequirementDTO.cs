namespace BrideLin.DTO
{
    /// <summary>
    /// NodeListRequirementDTO
    /// </summary>
    public class NodeListRequirementDTO
    {
        /// <summary>
        /// Node List
        /// </summary>
        public string NodeList
        {
            // Routing counterpart of ResourceListRequirementDTO, with one required node per row.
            get;
            set;
        }

        /// <summary>
        /// Candidate Entity Name
        /// </summary>
        public string CandidateEntity
        {
            get;
            set;
        }

        /// <summary>
        /// Required Node
        /// </summary>
        public string RequiredNode
        {
            get;
            set;
        }

        /// <summary>
        /// Routing group
        /// </summary>
        public string RoutingGroup
        {
            // Routing group in which the requirement applies.
            get;
            set;
        }
    }
}
