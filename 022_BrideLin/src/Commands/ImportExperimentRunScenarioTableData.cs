/*
 * Names the target of a table import by run id, scenario name and table name, with an active
 * binding name and a correlation id; the class holds no data payload.
 */
namespace BrideLin.Commands
{
    public class ImportExperimentRunScenarioTableData : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public string TableName { get; set; }
        public string MatchActiveBindingName { get; set; }
        public string CorrelationId { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.ImportExperimentRunScenarioTableData;

        public string CommandDescription => "Imports new data into a specific table";
    }
}
