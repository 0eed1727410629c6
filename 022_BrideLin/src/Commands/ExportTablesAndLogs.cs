/*
 * Describes an export from one experiment run scenario. Two flags ask for all tables and all logs,
 * and the nullable TableId can name a single table. An active binding name and a correlation id
 * travel with the request.
 */
namespace BrideLin.Commands
{
    public class ExportTablesAndLogs : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public bool ExportAllTables { get; set; }
        public bool ExportAllLogs { get; set; }
        public int? TableId { get; set; }
        public string MatchActiveBindingName { get; set; }
        public string CorrelationId { get; set; }

        public string CommandDescription => "Export Tables and Logs";
        public PermissionEnum RequiredPermission => PermissionEnum.ExportExperimentRunScenarioTableAndLogData;
    }
}
