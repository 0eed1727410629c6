namespace App.Caching
{
    using System;
    using System.ServiceModel;
    using AddInRegistry;
    using AgentStatistics;
    using FenleVio;

    /// <summary>
    /// The replication runner node's start: hosts the App's runner for the IExternalReplicationRunnerNode
    /// contract over net.tcp at the address it is given (net.tcp://127.0.0.1:port/...), and announces that
    /// address on the discovery port, in answer to the App's discovery request, until a line is read.
    /// </summary>
    internal static class ReplicationRunnerHost
    {
        static void Main(string[] args)
        {
            TraceSetup.Register();
            Uri address = new Uri(args[0]);
            using (RunnerNode node = new RunnerNode(new ModelContext()))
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
                host.Open();
                using (new UdpDiscoveryBroadcaster(address))
                {
                    Console.ReadLine();
                }
            }
        }

        /// <summary>
        /// The App's runner, answering through the channel of the App whose request it is running. No
        /// statistics repository is hosted, so a replication's statistics stay here; its responses go
        /// back in its result.
        /// </summary>
        private sealed class RunnerNode : ExternalReplicationRunner
        {
            public RunnerNode(ModelContext context)
                : base(context, null, new ZalviRio.ExternalStatisticsArchiveFactory(), 0, Console.Out, delegate { })
            {
            }

            protected override IExternalReplicationRunnerNodeClient GetCallback()
            {
                return OperationContext.Current.GetCallbackChannel<IExternalReplicationRunnerNodeClient>();
            }
        }
    }
}
