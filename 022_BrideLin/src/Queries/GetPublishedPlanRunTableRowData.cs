using BrideLin;
using BrideLin.DTO;


namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the filtering parameters for retrieving record(s) on a report table
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// Revised: 8/2/2023
    /// </remarks>
    public class GetPublishedPlanRunTableRowData : IQuery<TableRowDataDTO>
    {
        /// <summary>
        /// (Required) PublishedResultsId of the report table
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string PublishedResultsId { get; set; }

        /// <summary>
        /// (Required) Table name of the report table
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string TableName { get; set; }

        /// <summary>
        /// (Required) Range of row-positions to retrieve (start at and number of rows)
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public TableRowRange RowRange { get; set; }

        /// <summary>
        /// (Optional) Filter the returned rows using string based expressions
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public ColumnFilterExpression Filter { get; set; }

        /// <summary>
        /// (Optional) Order the retrieved rows by one or more columns
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public ColumnSort[] ColumnSorts { get; set; }

        /// <summary>
        /// (Optional) True to include detail rows (e.g. Output Statistics that has STAGE/RUNNING/STOP records)
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public bool IncludeDetailRows { get; set; }

        /// <summary>
        /// (Optional) True to include foreign keys from related tables (e.g. Output Statistics table has foreign key to Periodic Output Statistics). Allows the caller to JOIN DB tables together
        /// </summary>
        /// <remarks>
        /// If not specified, only the columns of the specific report table are returned. Normally DoSummary = false in the Dorvetec UI and is false by default here.
        /// For example, if you have a PeriodicOutputStatistic report table with Group1Name and Group5Name columns and a ReplicationOutputStatistic report table with
        /// ObjectGroup2Name column, the user will need to JOIN the 2 SQL tables together to get a complete report of Periodic Output Statistics
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public bool IncludeInnerJoinData { get; set; }

        /// <summary>
        /// (Optional) True to exclude Execution Errors (where Group1 = "Errors")
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public bool ExcludeErrors { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults; // Used by the User who wants to view a published plan
    }
}
