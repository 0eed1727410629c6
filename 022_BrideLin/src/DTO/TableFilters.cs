namespace BrideLin.DTO
{
    /// <summary>
    /// Plan Table Filters
    /// </summary>
    public class PlanTableFilters
    {
        /// <summary>
        /// Table name
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// FilterExpression, such as row.Value = 10
        /// </summary>
        public string FilterExpression
        {
            // Evaluated per row against the table named in TableName.
            get;
            set;
        }

        /// <summary>
        /// True if the filtering is enabled.
        /// </summary>
        public bool FilterEnabled
        {
            get;
            // Defaults to true, so a filter that leaves the flag out is applied.
            set;
        } = true;
    }

    /// <summary>
    /// Table Filters
    /// </summary>
    public class TableFilters
    {
        /// <summary>
        /// Experiment Run ID
        /// </summary>
        public int ExperimentRunId
        {
            get;
            set;
        }

        /// <summary>
        /// List of user table filters required for the plan to run
        /// </summary>
        public PlanTableFilters[] PlanTableFilters
        {
            // These filters must hold for the plan run given by ExperimentRunId.
            get;
            set;
        }
    }
}
