/*
 * Groups the contracts for replication runs. IReplicationInfo exposes one replication's read-only
 * context: project and scenario names, replication number and count, result-set id and UTC
 * timestamp, confidence and percentile settings, warning suppression, timing and unit conversions.
 * A factory builds an IReplicationDiscoverer, which is started and then publishes ReplicationNode
 * values through an observable. DiscoveryState tells idle from discovering.
 */
using Dorvetec.DorvetecEnums;

using App.Diagnostics;

using AutoCompleteProviders;

using System;

using AddInRegistry;


namespace AddInLoader
{
	interface IReplicationInfo
	{
		string ProjectName { get; }
		string ProjectFolder { get; }
		string ModelName { get; }
		string ExperimentName { get; }
		string ScenarioName { get; }
		int ReplicationNumber { get; }
		int ReplicationsRequired { get; }
		Guid ResultSetId { get; }
		DateTime ResultSetTimeStampUtc { get; }

		StatisticConfidenceIntervalType ConfidenceLevel { get; }
		int UpperPercentile { get; }
		int LowerPercentile { get; }

		bool IsWarningSuppressed(RuntimeWarning warningId);

		DateTime StartingTime { get; }
		double EndingTimeHours { get; }
		double WarmUpPeriod { get; }

		double UpdateIntervalHours { get; }

		UnitConversionsSet UnitConversions { get; }
	}

	interface IReplicationDiscovererFactory
	{
		/// <summary>
		/// proxyFactory is a delegate, so the discoverer can ask for a client each time it needs
		/// one; downloadProgress receives progress text.
		/// </summary>
		IReplicationDiscoverer CreateDiscoverer(ReplicationDispatcher p0, Func<FenleVio.IExternalReplicationRunnerNodeClient> proxyFactory, Action<string> downloadProgress);
	}

	/// <summary>
	/// Disposable, so whoever gets a discoverer from the factory owns it and must dispose it.
	/// </summary>
	interface IReplicationDiscoverer : IDisposable
	{
		void StartDiscovery();
		IObservable<ReplicationNode> Nodes { get; }
	}

	enum DiscoveryState
	{
		Idle = 0,
		Discovering = 1
	}
}
