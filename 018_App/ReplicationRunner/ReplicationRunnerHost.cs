namespace App.Caching
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.ServiceModel;
    using AddInRegistry;
    using AgentStatistics;
    using App.Diagnostics;
    using App.Expressions3;
    using FenleVio;

    /// <summary>
    /// The replication runner node's start: hosts the App's runner for the IExternalReplicationRunnerNode
    /// contract over net.tcp at the address it is given (net.tcp://127.0.0.1:port/...), and its statistics
    /// repository (IStatisticsRepository) at that address's /Statistics, and announces the runner's address on
    /// the discovery port, in answer to the App's discovery request, until a line is read.
    /// </summary>
    internal static class ReplicationRunnerHost
    {
        static void Main(string[] args)
        {
            TraceSetup.Register();
            Uri address = new Uri(args[0]);
            Uri statisticsAddress = new Uri(args[0] + "/Statistics");
            using (RunnerNode node = new RunnerNode(new ModelContext(), statisticsAddress.ToString()))
            using (ServiceHost host = new ServiceHost(node, address))
            {
                // One node answers every App that found it, each request on its own caller's channel.
                ServiceBehaviorAttribute behavior = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                behavior.InstanceContextMode = InstanceContextMode.Single;
                behavior.ConcurrencyMode = ConcurrencyMode.Multiple;
                NetTcpBinding binding = new NetTcpBinding();
                binding.MaxReceivedMessageSize = int.MaxValue;
                binding.Security.Mode = SecurityMode.None;
                host.AddServiceEndpoint(typeof(IExternalReplicationRunnerNode), binding, string.Empty);
                host.AddServiceEndpoint(typeof(IStatisticsRepository), binding, statisticsAddress);
                host.Open();
                using (new UdpDiscoveryBroadcaster(address))
                {
                    Console.ReadLine();
                }
            }
        }

        /// <summary>
        /// The App's runner, answering through the channel of the App whose request it is running, and the
        /// statistics repository its replications' statistics are posted to: its result names the posted
        /// statistics and this repository, from which the App reads them once (in the binary form its
        /// archives read). No plan or table target results are posted.
        /// </summary>
        private sealed class RunnerNode : ExternalReplicationRunner, IStatisticsRepository
        {
            private readonly string statisticsAddress;
            private readonly ConcurrentDictionary<string, byte[]> statistics = new ConcurrentDictionary<string, byte[]>();

            public RunnerNode(ModelContext context, string statisticsAddress)
                : base(context, null, new ZalviRio.ExternalStatisticsArchiveFactory(), 0, Console.Out, delegate { })
            {
                this.statisticsAddress = statisticsAddress;
            }

            protected override ReplicationResultIds PostResults(IStatisticsArchive archive, IRowFilter planResults, ResultsBody tableTargetResults)
            {
                ReplicationResultIds ids = base.PostResults(archive, planResults, tableTargetResults);
                StatisticsReturnValueCollection posted = new StatisticsReturnValueCollection(null);
                foreach (var value in ((ArchiveBase)archive).GetResults())
                    posted.GetReturnValues().Add(value);
                using (MemoryStream stream = new MemoryStream())
                {
                    posted.WriteBinary(stream);
                    statistics[ids.statisticsId] = stream.ToArray();
                }
                ids.statisticsRepositoryAddress = statisticsAddress;
                return ids;
            }

            public RecieveStatisticsMessage OpenStatisticsStream(GetStatisticsMessage getmessage)
            {
                statistics.TryRemove(getmessage.StatisticsID, out byte[] posted);
                posted = posted ?? new byte[0];
                return new RecieveStatisticsMessage { StreamLength = posted.Length, StatisticsStream = new MemoryStream(posted) };
            }

            public RecievePlanResultsMessage OpenPlanResultsStream(GetPlanResultsMessage getmessage) => new RecievePlanResultsMessage();

            public RecieveTableTargetResultsMessage OpenTableTargetResultsStream(GetTableTargetResultsMessage getmessage) => new RecieveTableTargetResultsMessage();

            protected override IExternalReplicationRunnerNodeClient GetCallback()
            {
                return OperationContext.Current.GetCallbackChannel<IExternalReplicationRunnerNodeClient>();
            }
        }
    }
}
