using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the filtering parameters for retrieving Gantt data
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetScenarioPlanResultsGanttData : IQuery<GanttDataDTO>
    {
        /// <summary>
        /// These backing fields start as null and nothing in this class gives them a default. An
        /// unset grouping expression therefore reaches the handler as null, not as "object.name".
        /// </summary>
        private string _groupingExpression;
        private string _resourceUsageLogExpression;
        private string _taskLogExpression;

        /// <summary>
        /// (Optional) Filter the Gantt data down to the experiment with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int ExperimentRunId { get; set; }

        /// <summary>
        /// (Optional) Filter the Gantt data down to the scenario with this name.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string ScenarioName { get; set; }

        /// <summary>
        /// (Optional) Filter the Gantt data using a given grouping expression
        /// </summary>
        /// <remarks>
        /// If not specified, the expression groups by object.name
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string GroupingExpression
        {
            // This is a plain pass-through with no trimming or validation. An empty string is kept
            // as sent and stays distinct from null.
            get { return _groupingExpression; }
            set { _groupingExpression = value; }
        }

        /// <summary>
        /// (Optional) Filter the Gantt data using a string based expression on the resource usage log activities
        /// </summary>
        /// <remarks>
        /// If not specified, all resource usage records are returned
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string ResourceUsageLogExpression
        {
            // When unset this reads back null. The "all resource usage records" behaviour is not
            // applied by this class.
            get { return _resourceUsageLogExpression; }
            set { _resourceUsageLogExpression = value; }
        }

        /// <summary>
        /// (Optional) Filter the Gantt data using a string based expression on the task log activities
        /// </summary>
        /// <remarks>
        /// If not specified, all task records are returned
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string TaskLogExpression
        {
            // As with the resource usage expression, null or empty is stored as given. Any default
            // filtering happens after this object is read.
            get { return _taskLogExpression; }
            set { _taskLogExpression = value; }
        }

        /// <summary>
        /// (Optional) Configure what level of Risk Analysis information to include in the Gantt Response (eg. 95 for 95% confidence) 
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string RiskAnalysisConfidenceLevel { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryStagedPlanResults; // This user can view staged plan results
    }
}
