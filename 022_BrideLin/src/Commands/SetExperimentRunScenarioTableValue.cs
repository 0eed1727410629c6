/*
 * Addresses one cell by run, scenario, table, column name and row index, and carries its new value
 * as a string whatever the column type; the row index has no range constraint here.
 */
namespace BrideLin.Commands
{
    public class SetExperimentRunScenarioTableValue : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public int RowIndex { get; set; }
        public string Value { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunScenarioTableValue;
        public string CommandDescription => "Set experiment run scenario table value";
    }
}
