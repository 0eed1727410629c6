using GalteZa;
using BrideLin.Enum;

namespace BrideLin.DTO
{
    /// <summary>
    /// Scheduler Explorer
    /// </summary>
    public class SchedulerExplorerDTO
    {
        /// <summary>
        /// ModelID
        /// </summary>
        public int ModelID
        {
            get;
            set;
        }

        /// <summary>
        /// ModelName
        /// </summary>
        public string ModelName
        {
            get;
            set;
        }

        /// <summary>
        /// ModelDate
        /// </summary>
        public string ModelDate
        {
            // Kept as a preformatted string, not a DateTime, so no time-kind conversion is done on
            // it.
            get;
            set;
        }

        /// <summary>
        /// HasBoundTables
        /// </summary>
        public bool HasBoundTables
        {
            get;
            set;
        }

        /// <summary>
        /// Result confidence level percent for the entire model. This may be overridden on a per plan basis
        /// </summary>
        public ExperimentConfidenceLevelType ModelRiskAnalysisConfidenceLevel
        {
            // Model-wide default; a plan may override it with its own RiskAnalysisConfidenceLevel.
            get;
            set;
        }

        /// <summary>
        /// Number of runs to minimize the run half-width so it is at most RiskAnalysisConfidenceLevel times the maximum observed standard deviation for any statistic in UtilityFunction items  in the model tree
        /// </summary>
        public int? ModelReplicationRequired
        {
            // Null when the required replication count is not available for the model.
            get;
            set;
        }

        /// <summary>
        /// Current users
        /// </summary>
        public SchedulerExperimentRunResultScenarioPlans[] PlansForCurrentUsers
        {
            // Plans owned by the requesting user, kept apart from other users' plans so the view
            // can group them.
            get;
            set;
        }

        /// <summary>
        /// Other users
        /// </summary>
        public SchedulerExperimentRunResultScenarioPlans[] PlansForOtherUsers
        {
            get;
            set;
        }

        /// <summary>
        /// Published plans
        /// </summary>
        public SchedulerPublishedPlans[] PublishedPlans
        {
            get;
            set;
        }

        /// <summary>
        /// LastRunExpID
        /// </summary>
        public int LastRunExpID
        {
            // Id of the most recently run experiment, for preselecting it in the explorer.
            get;
            set;
        }
    }
}
