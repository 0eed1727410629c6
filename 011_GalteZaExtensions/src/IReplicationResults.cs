using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The outcome of one replication.
	/// </summary>
	public interface IReplicationResults
	{
		ExperimentationStatus Status { get; }
		string ScenarioName { get; }
		int ReplicationNumber { get; }
	}
}
