/*
 * States which resource a candidate entity requires from a resource list at a seize location.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunRequestResourceListRequirementDTO
    {
        public string CandidateEntity { get; set; }
        public string ResourceList { get; set; }
        public string RequiredResource { get; set; }
        public string SeizeLocation { get; set; }
    }
}
