namespace BrideLin.DTO
{
    /// <summary>
    /// Scheduled Resource Conflicts DTO
    /// </summary>
    public class ResourceAllocationDependencyDTO
    {
        /// <summary>
        /// Resource or resource list name
        /// </summary>
        public string ResourceOrListName
        {
            // Holds either a single resource name or a list name; nothing here says which one it
            // is.
            get;
            set;
        }

        /// <summary>
        /// Candidate entity
        /// </summary>
        public string CandidateEntity
        {
            get;
            set;
        }

        /// <summary>
        /// Follows
        /// </summary>
        public string FollowsEntity
        {
            // Name of the entity that used the resource before the candidate did.
            get;
            set;
        }

        /// <summary>
        /// PriorUsageCount
        /// </summary>
        public int PriorUsageCount
        {
            // Number of times the resource was used before this allocation.
            get;
            set;
        }

        /// <summary>
        /// Acquire location
        /// </summary>
        public string SeizeLocation
        {
            // Where the resource is acquired, so that dependencies can be told apart by location.
            get;
            set;
        }
    }
}
