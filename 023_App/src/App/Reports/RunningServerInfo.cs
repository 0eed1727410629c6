using System;
using System.Linq;
using BrideLin.DTO;

namespace App.Reports
{
    /// <summary>
    /// Experiment run information taken from assigned compute work
    /// </summary>
    internal class ExperimentRunRequest
    {
        private string authorizationToken;
        private string queryEndpoint;
        private int runId;

        public string GetAuthorizationToken()
        {
            return authorizationToken;
        }

        public void SetAuthorizationToken(string value)
        {
            authorizationToken = value;
        }

        public string GetQueryEndpoint()
        {
            return queryEndpoint;
        }

        public void SetQueryEndpoint(string value)
        {
            queryEndpoint = value;
        }

        public int GetRunId()
        {
            return runId;
        }

        public void SetRunId(int value)
        {
            runId = value;
        }

        public string ResultId { get; set; }
    }

    /// <summary>
    /// Extension methods for assigned compute work
    /// </summary>
    internal static class ComputeWorkExtensions
    {
        /// <summary>
        /// Returns null for any work type other than ExperimentRun, so callers must check before
        /// use. A null work throws when its type is read.
        /// </summary>
        public static ExperimentRunRequest ToRunRequest(this AssignedComputeWorkDTO work)
        {
            if (work.ComputeWorkType == AssignedComputeWorkType.ExperimentRun)
            {
                var request = new ExperimentRunRequest();
                request.SetAuthorizationToken(work.AuthorizationToken);
                // Coerce a missing value list or QueryEndpoint entry to an empty string so callers
                // never see null here. Names match exactly and by case; with duplicates the first
                // entry wins.
                request.SetQueryEndpoint(work.ComputeWorkValues?.FirstOrDefault(v => v.Name == "QueryEndpoint")?.Value ?? string.Empty);
                // A missing, non-numeric or out-of-range ExperimentRunId gives run id 0, so 0
                // cannot be told apart from an absent value.
                request.SetRunId(int.TryParse(work.ComputeWorkValues?.FirstOrDefault(v => v.Name == "ExperimentRunId")?.Value ?? string.Empty, out int runId) ? runId : 0);
                // Unlike the endpoint, ResultId stays null when the value or the whole value list
                // is missing.
                request.ResultId = work.ComputeWorkValues?.FirstOrDefault(v => v.Name == "ExperimentRunResultId")?.Value;
                return request;
            }
            else
            {
                return null;
            }
        }

        /// <param name="work">Work to parse to determine if the server is a "Running Experiment" server.</param>
        /// <returns>Running Experiment server outcome</returns>
        /// <remarks>
        /// In the case of <paramref name="work"/> not being an <see cref="AssignedComputeWorkType.ExperimentRun"/> we return the "Not Set" outcome.</remarks>
        public static ComputeWorkOutcome ToComputeWorkOutcome(this AssignedComputeWorkDTO work)
        {
            // The NotSet outcome depends only on the work type, never on whether RunningExperiment
            // is present.
            if (work.ComputeWorkType == AssignedComputeWorkType.ExperimentRun)
            {
                // Coerce NULL to an empty string; the comparison ignores case
                string runningExperimentStr = work.ComputeWorkValues?.FirstOrDefault(v => v.Name == "RunningExperiment")?.Value ?? string.Empty;

                // Only "true" in any case counts as yes; "1", "yes", " true" or an absent value
                // all give No.
                if (string.Compare(runningExperimentStr, "true", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // TRUE is set for RunningExperiment
                    return ComputeWorkOutcome.ServerIsRunningExperimentYes;
                }
                else 
                {
                    return ComputeWorkOutcome.ServerIsRunningExperimentNo;
                }
            }
            else
            {
                // No "Running Experiment" server information
                return ComputeWorkOutcome.ServerIsRunningExperimentNotSet;
            }
        }
    }
}
