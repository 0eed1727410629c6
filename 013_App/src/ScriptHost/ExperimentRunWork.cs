/*
 * Holds the experiment-run values that ToExperimentRunWork reads out of an assigned compute work
 * DTO.
 */
namespace ScriptHost
{
    internal class ExperimentRunWork
    {
        public string AuthorizationToken { get; set; }

        public string QueryEndpoint { get; set; }

        public int ExperimentRunId { get; set; }

        public string ExperimentRunResultId { get; set; }
    }
}
