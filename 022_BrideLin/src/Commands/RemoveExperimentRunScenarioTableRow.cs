/*
 * Identifies a table in one experiment run scenario and the index of the row to remove; RowIndex
 * is a plain int with no range constraint here.
 */
namespace BrideLin.Commands
{
    public class RemoveExperimentRunScenarioTableRow : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public string TableName { get; set; }
        public int RowIndex { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.RemoveExperimentRunScenarioTableRow;

        public string CommandDescription => "Remove experiment run scenario table row";
    }
}
