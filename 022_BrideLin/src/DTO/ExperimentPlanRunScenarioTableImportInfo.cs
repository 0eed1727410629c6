/*
 * Records a table name with the time of its last automatic import; Time is nullable and expected
 * with Unspecified DateTimeKind.
 */
using System;

namespace BrideLin.DTO
{

	#region DATAOBJECTS
    public class ExperimentPlanRunScenarioTableImportInfo
    {
        public string TableName { get; set; }
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? Time { get; set; }
    }
	#endregion
}
