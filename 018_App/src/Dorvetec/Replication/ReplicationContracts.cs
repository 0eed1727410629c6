/*
 * Declares replication contracts. A disposable discoverer, built by a factory, starts discovery
 * and pushes found nodes through an observable. A disposable runner takes a request with a
 * cancellation token, a caller state object and a completion callback. IReplicationProjectInfo
 * reports the project, run and statistics settings of one replication.
 */
using System;
using System.Threading;
using FenleVio;

namespace Dorvetec.Replication
{
    /// <summary>
    /// Each value is its own bit, so options combine: Local | Cloud is 1 + 4 = 5, and None, 0,
    /// means no bit set.
    /// </summary>
    [Flags]
    internal enum DiscoveryOptions
    {
        None = 0,
        Local = 1,
        Network = 2,
        Cloud = 4
    }

    public interface IReplicationDiscoverer : IDisposable
    {
        void StartDiscovery();

        /// <summary>
        /// Nodes are pushed to subscribers through IObservable rather than fetched by the caller.
        /// </summary>
        IObservable<cr> Nodes { get; }
    }

    public enum ReplicationMode
    {
        Local,
        Distributed
    }

    internal static class ReplicationColumnNames
    {
        public const string RowIndexColumn = "__RowIndex";
    }

    internal interface IReplicationRunner : IDisposable
    {
        /// <summary>
        /// Returns void, so the outcome reaches the caller only through the completed callback.
        /// </summary>
        void SubmitReplication(RunReplicationRequest request, CancellationToken cancellationToken, object state, Action<cK> completed);

        int NumberOfSimultaneousReplications { get; }

        event Action<string> Message;
    }

    internal delegate void ReplicationEventHandler(global::App.Facility.ObjectRunSpace objectRunSpace, object data);

    public interface IReplicationProjectInfo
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

        Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel { get; }

        int UpperPercentile { get; }

        int LowerPercentile { get; }

        bool IsWarningSuppressed(Extensibility.Ct warning);

        DateTime StartingTime { get; }

        /// <summary>
        /// EndingTimeHours and UpdateIntervalHours are plain doubles counted in hours, whereas
        /// StartingTime is a DateTime.
        /// </summary>
        double EndingTimeHours { get; }

        double WarmUpPeriod { get; }

        double UpdateIntervalHours { get; }

        Grids.mM UnitConversions { get; }
    }

    public interface IReplicationDiscovererFactory
    {
        IReplicationDiscoverer CreateDiscoverer(ResourceSeizing.NC settings, Func<IExternalReplicationRunnerNodeClient> clientFactory, Action<string> log);
    }
}
