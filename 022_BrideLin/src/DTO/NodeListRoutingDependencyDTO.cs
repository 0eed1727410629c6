namespace BrideLin.DTO
{
    /// <summary>
    /// NodeListRoutingDependencyDTO
    /// </summary>
    public class NodeListRoutingDependencyDTO
    {
        /// <summary>
        /// Node List Name
        /// </summary>
        public string NodeList
        {
            // Routing counterpart of ResourceAllocationDependencyDTO, keyed by node list instead
            // of resource.
            get;
            set;
        }

        /// <summary>
        /// CandidateEntity
        /// </summary>
        public string CandidateEntity
        {
            get;
            set;
        }

        /// <summary>
        /// FollowsEntity
        /// </summary>
        public string FollowsEntity
        {
            get;
            set;
        }

        /// <summary>
        /// PriorUsageCount
        /// </summary>
        public int PriorUsageCount
        {
            // Number of times the node was used before this routing decision.
            get;
            set;
        }

        /// <summary>
        /// Routing group
        /// </summary>
        public string RoutingGroup
        {
            // The routing group sets the scope in which the dependency applies.
            get;
            set;
        }
    }
}
