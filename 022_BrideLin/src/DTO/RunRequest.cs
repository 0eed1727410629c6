/*
 * Carries a user, an experiment name and a status as plain strings.
 */
namespace BrideLin.DTO
{
    public class RunRequest
    {
        public string User { get; set; }
        public string ExperimentName { get; set; }
        public string Status { get; set; }
    }
}
