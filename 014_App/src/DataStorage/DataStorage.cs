/*
 * Declares contracts for running simulation replications and describing the project they belong
 * to. A runner accepts requests with a cancellation token and caller state and reports through a
 * completion callback. A discoverer has a start call and an observable stream of nodes, and a
 * factory builds discoverers from options, a client factory and a log callback. The project info
 * interface exposes run identity, timing and statistic settings.
 */
using System;
using System.Threading;
using ElementModel;
using ModelDefinitions;
using ObjectRuntime;
using Packaging2;
using FenleVio;
using ReplicationResult = AddInRegistry.ReplicationResult;
using Destination = App.Facility.ObjectRunSpace;

namespace DataStorage
{
    internal interface IReplicationRunner : IDisposable
    {
        /// <summary>
        /// The result comes through the completed callback rather than a return value; the state
        /// object is passed along for the caller's own use.
        /// </summary>
        void SubmitReplication(RunReplicationRequest request, CancellationToken cancellationToken, object state, Action<ReplicationResult> completed);
        int NumberOfSimultaneousReplications { get; }
        event Action<string> Message;
    }

    internal delegate void ReplicationCallback(Destination destination, object state);

    public interface IProjectInfo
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
        bool IsWarningSuppressed(WarningCode code);
        DateTime StartingTime { get; }
        double EndingTimeHours { get; }
        double WarmUpPeriod { get; }
        double UpdateIntervalHours { get; }
        UnitConversionTable UnitConversions { get; }
    }

    public interface IDiscovererFactory
    {
        IReplicationDiscoverer CreateDiscoverer(DiscovererOptions options, Func<IExternalReplicationRunnerNodeClient> createClient, Action<string> log);
    }

    /// <summary>
    /// The values are powers of two so they can be combined; for example, Queued | Running gives 3,
    /// and None is 0.
    /// </summary>
    [Flags]
    internal enum ReplicationFlags
    {
        None = 0,
        Queued = 1,
        Running = 2,
        Completed = 4,
    }

    public interface IReplicationDiscoverer : IDisposable
    {
        void StartDiscovery();
        IObservable<ReplicationNode> Nodes { get; }
    }

    public enum ReplicationMode
    {
        Sequential = 0,
        Parallel = 1,
    }

    internal static class RowKeys
    {
        public const string RowIndexColumnName = "__RowIndex";
    }
}
