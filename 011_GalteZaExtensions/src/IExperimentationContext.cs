using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The running experiment as its runner sees it: replications are submitted, their results waited for and recorded.
	/// </summary>
	public interface IExperimentationContext
	{
		IExperiment Experiment { get; }
		/// <summary>How many replications run at the same time.</summary>
		int NumberOfSimultaneousReplications { get; }
		/// <summary>Queues one replication of the scenario; replication numbers start at 1.</summary>
		void SubmitReplication(IScenario scenario, int replicationNumber, object userState = null);
		/// <summary>Waits for the next replication to end; null when the experiment is cancelled.</summary>
		IReplicationResults WaitForResults();
		void RecordReplicationResults(IReplicationResults results);
		void ReportProgress(int percentComplete, string message = null);
		void WriteLogMessage(string message);
	}
}
