/*
 * Carries the ID and name of a published scenario plan result.
 */
namespace BrideLin.DTO
{
    public class ScenarioPlanResultsPublishedDTO
    {
        public string PublishedId { get; set; }
        public string PublishedName { get; set; }
    }
}
