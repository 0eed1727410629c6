/*
 * Summarises one experiment plan run: ids, description, status and message, scenario count,
 * project, model and author names, and two times.
 */
using System;

namespace BrideLin.DTO
{
    #region DATAOBJECTS
    public class ExperimentPlanRunSummaryDTO
    {
        #region All Properties
        public int ExperimentRunId { get; set; }
        public int ExperimentId { get; set; }
        public string Description { get; set; }
        public ExperimentRunStatus Status { get; set; }
        /// <summary>
        /// SubmissionTime is expected as Utc while StartTime below is Unspecified, so the two must
        /// not be compared without converting.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime SubmissionTime { get; set; }
        public int ScenarioCount { get; set; }
        public string ProjectName { get; set; }
        public string ModelName { get; set; }
        public string AuthorName { get; set; }
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartTime { get; set; }
        public string StatusMessage { get; set; }
        #endregion
    }
    #endregion
}
