/*
 * Hands out one TempDirectory per file name ID from a dictionary supplied by the caller, and
 * reports requests and tracker removal to a shared ReplicationSessionHost. RequestToResolver,
 * exposed as RequestToResolverFunc, does a get-or-add that copes with concurrent callers and
 * registers the request on every call. ReplicationSessionHost keeps requests and trackers in
 * concurrent dictionaries used as sets.
 */
using AgentStatistics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ReplicationResolution
{
    using App.Caching;
    using FenleVio;

    internal class ReplicationResolverCache : IResolverHost, IDisposable
    {
        private readonly ReplicationSessionHost EndpointStat;
        private readonly ConcurrentDictionary<string, TempDirectory> Resolvers;
        private readonly ModelContext applicationContext;
        private readonly Func<RunReplicationRequest, TempDirectory> requestToResolverFunc;

        public ModelContext ApplicationContext => applicationContext;
        public Func<RunReplicationRequest, TempDirectory> RequestToResolverFunc => requestToResolverFunc;

        /// <summary>
        /// The resolver dictionary is kept by reference, so caches built over the same dictionary
        /// share their directories.
        /// </summary>
        public ReplicationResolverCache(ReplicationSessionHost replicationRunnerApplication, ConcurrentDictionary<string, TempDirectory> fileNameResolvers, ModelContext applicationContext)
        {
            this.EndpointStat = replicationRunnerApplication;
            this.Resolvers = fileNameResolvers;
            this.applicationContext = applicationContext;
            this.requestToResolverFunc = RequestToResolver;
        }

        private TempDirectory RequestToResolver(RunReplicationRequest requestHandle)
        {
            if (!this.Resolvers.TryGetValue(requestHandle.FileNameID, out var replicationResolver))
            {
                replicationResolver = new TempDirectory();

                // If another thread added the same ID after the lookup, TryAdd fails. The fresh
                // directory is then disposed and the existing one is returned, so each ID keeps a
                // single directory.
                if (!this.Resolvers.TryAdd(requestHandle.FileNameID, replicationResolver))
                {
                    // couldn't add because a value already exists
                    replicationResolver.Dispose();

                    replicationResolver = Resolvers[requestHandle.FileNameID]; // get existing
                }
            }

            // Runs on both hits and misses. An equal request registered again is stored once by
            // the host.
            EndpointStat.RegisterRequest(requestHandle);

            return replicationResolver;
        }

        public void NotifyNodeFinished()
        {
            // Removing a tracker that is absent does nothing, so calling both this method and
            // Dispose is harmless.
            EndpointStat.RemoveClientTracker(this);
        }

        public void Dispose()
        {
            EndpointStat.RemoveClientTracker(this);
        }
    }
}

namespace ReplicationResolution
{
    using App.Caching;
    using FenleVio;

    /// <summary>
    /// The session side the resolver caches report to: it keeps the run requests registered with
    /// it and the client trackers still attached.
    /// </summary>
    internal class ReplicationSessionHost
    {
        /// <summary>
        /// The byte values are never read; only the keys matter.
        /// </summary>
        private readonly ConcurrentDictionary<RunReplicationRequest, byte> registeredRequests = new ConcurrentDictionary<RunReplicationRequest, byte>();
        private readonly ConcurrentDictionary<IResolverHost, byte> clientTrackers = new ConcurrentDictionary<IResolverHost, byte>();

        public void RegisterRequest(RunReplicationRequest request)
        {
            registeredRequests.TryAdd(request, 0);
        }

        public void RemoveClientTracker(IResolverHost tracker)
        {
            clientTrackers.TryRemove(tracker, out _);
        }
    }
}
