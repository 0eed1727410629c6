using System.ComponentModel.DataAnnotations;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Query for the table exports of one experiment run, narrowed by table name and correlation
    /// ID; it yields ExperimentRunScenarioTableExportDTO records.
    /// </summary>
    public class GetExperimentRunScenarioTableExports : IQuery<ExperimentRunScenarioTableExportDTO>
    {
        /// <summary>
        /// Selects the experiment run object to filter by
        /// </summary>
        public int ExperimentRunId { get; set; }

        /// <summary>
        /// Selects the table name to filter by
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Selects the correlation ID to filter by
        /// </summary>
        public string CorrelationId { get; set; }

        /// <summary>
        /// The permission is fixed per query type, so callers cannot set it.
        /// </summary>
        public PermissionEnum RequiredPermission { get { return PermissionEnum.GetExperimentRunScenarioTableExports; } }
    }
}
