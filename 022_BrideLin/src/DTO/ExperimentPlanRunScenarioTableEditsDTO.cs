/*
 * Pairs a table name with a table path.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class ExperimentPlanRunScenarioTableEditsDTO
    {
        public string TableName { get; set; }
        public string TablePath { get; set; }
    }
	#endregion
}
