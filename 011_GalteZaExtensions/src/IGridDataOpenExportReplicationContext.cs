namespace GalteZa.Extensions
{
	/// <summary>
	/// The experiment replication exported records come from.
	/// </summary>
	public interface IGridDataOpenExportReplicationContext
	{
		int ReplicationNumber { get; }
		string ScenarioName { get; }
		string ExperimentName { get; }
	}
}
