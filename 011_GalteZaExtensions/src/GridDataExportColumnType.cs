namespace GalteZa.Extensions
{
	/// <summary>
	/// What an exported column holds: table data, a state, a target's value or status, an experiment's
	/// state or target results, or a column an add-in object supplies.
	/// </summary>
	public enum GridDataExportColumnType
	{
		Data,
		State,
		TargetValue,
		TargetStatus,
		ExperimentState,
		ExperimentTargetValue,
		ExperimentTargetStatus,
		ExperimentTargetExpectedValue,
		ExperimentTargetWithinBoundsProbability,
		FromAddInObject
	}
}
