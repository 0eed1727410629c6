/*
 * Identifies a table in one experiment run scenario and the row index for the insert; RowIndex is
 * a plain int with no range constraint in this class.
 */
namespace BrideLin.Commands
{
    public class InsertExperimentRunScenarioTableRow : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public string TableName { get; set; }
        public int RowIndex { get; set; }
        public PermissionEnum RequiredPermission => PermissionEnum.InsertExperimentRunScenarioTableRow;

        public string CommandDescription => "Insert experiment run scenario table row";
    }
}
