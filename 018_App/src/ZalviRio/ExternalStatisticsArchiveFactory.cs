using App.Diagnostics;
using App.Expressions3;

namespace ZalviRio
{
    internal class ExternalStatisticsArchiveFactory : IArchiveFactory
    {
        /// <summary>
        /// A new archive is created on every call, one per scenario and replication number.
        /// </summary>
        public IStatisticsArchive CreateArchive(string scenarioName, int replicationNumber)
        {
            return new ExternalStatisticsArchive(scenarioName, replicationNumber);
        }
    }

    /// <summary>
    /// The statistics one replication reports on a replication runner node, kept as the App's own
    /// archives keep them until the node posts them back with the replication's results.
    /// </summary>
    internal class ExternalStatisticsArchive : ArchiveBase
    {
        public ExternalStatisticsArchive(string scenarioName, int replicationNumber) : base(scenarioName, replicationNumber)
        {
        }
    }
}
