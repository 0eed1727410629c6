namespace BrideLin.DTO
{
    /// <summary>
    /// Scheduled Resource Conflicts DTO
    /// </summary>
    public class ResourceListRequirementDTO
    {
        /// <summary>
        /// Candidate entity
        /// </summary>
        public string CandidateEntity
        {
            // One row of this DTO pairs a candidate entity with a single resource it requires from
            // the list.
            get;
            set;
        }

        /// <summary>
        /// Resource list
        /// </summary>
        public string ResourceList
        {
            get;
            set;
        }

        /// <summary>
        /// Required resource
        /// </summary>
        public string RequiredResource
        {
            // A resource from ResourceList that the candidate must get.
            get;
            set;
        }
        
        /// <summary>
        /// Acquire location
        /// </summary>
        public string SeizeLocation
        {
            get;
            set;
        }
    }
}
