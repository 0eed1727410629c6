using Statistics;

namespace ZalviRio
{
    public class ExternalStatisticsArchiveFactory : IArchiveFactory
    {
        /// <summary>
        /// A new archive is created on every call, one per scenario and replication number.
        /// </summary>
        public IStatisticsArchive CreateArchive(string scenarioName, int replicationNumber)
        {
            return new ExternalStatisticsArchive(scenarioName, replicationNumber);
        }
    }
}
