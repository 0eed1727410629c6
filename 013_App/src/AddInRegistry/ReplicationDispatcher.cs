/*
 * Runs simulation replications on computation nodes that pluggable discoverers find, queues
 * requests while no slot is free, and turns each node's callbacks into result events for the
 * request that caused them. Create picks the discoverer factories. The constructor builds a
 * NodePool, which starts discovery and adds one RunNode slot for each replication a found node
 * runs at once, raising an availability event per slot. SubmitReplication takes a free slot or
 * queues the request, and each availability event starts one queued request. The node's callback
 * client forwards every runner answer to the dispatcher and frees the slot on a final answer,
 * which raises availability again. A 30-second acknowledgement timer, a lost node or a failed
 * result download put a running request back in the queue, and each request's FinalResult makes
 * sure only one final result reaches its callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.CompilerServices;
using System.Threading;
using AddInLoader;
using AgentStatistics;
using App.Diagnostics;
using App.Experimentation;
using App.Expressions3;
using App.Model;
using Csv;
using Engine;
using Parsing;
using GalteZa;
using FenleVio;
using App.Elements;
using App.FunctionBases;
using Helpers;

namespace AddInRegistry
{
    /// <summary>
    /// Shared state is the queue of waiting requests (guarded by queueLock), the concurrent map of
    /// running requests keyed by request ID, and the in-process result sinks keyed by statistics
    /// ID. Each node callback looks the request up in the running map by ID, so a request must be
    /// in that map before its runner can answer.
    /// </summary>
    internal sealed class ReplicationDispatcher : IReplicationRunner, IDisposable
    {
        /// <summary>
        /// Holds only a reference to a locked cell, so copies of the struct read and write the same
        /// value. Instances must come from Create: a default instance has no cell, and Get or Set
        /// on it throws NullReferenceException.
        /// </summary>
        internal struct SynchronizedValue<T0>
        {
            private readonly ValueCell<T0> cell;

            private SynchronizedValue(ValueCell<T0> impl)
            {
                cell = impl;
            }

            /// <summary>
            /// Each call makes a new cell, so every PendingReplication field gets its own lock.
            /// </summary>
            public static SynchronizedValue<T0> Create()
            {
                return new SynchronizedValue<T0>(new ValueCell<T0>());
            }

            public void Set(T0 value)
            {
                cell.Set(value);
            }

            public T0 Get()
            {
                return cell.Get();
            }
            /// <summary>
            /// Every single Get or Set takes the cell's lock, so a value wider than a machine word,
            /// such as a DateTime, is never read half written.
            /// </summary>
            private class ValueCell<TValue>
            {
                private TValue value;

            	private readonly object sync = new object();

                public void Set(TValue newValue)
                {
                    lock (sync)
                    {
                        value = newValue;
                    }
                }

                public TValue Get()
                {
                    lock (sync)
                    {
                        return value;
                    }
                }
            }
        }

        /// <summary>
        /// One of these follows a submitted request from SubmitReplication through the queue and
        /// the running map until its final result. The readonly fields are fixed at construction;
        /// the SynchronizedValue fields change on callback threads, the ack timer and the
        /// cancellation registration, which is why each is locked.
        /// </summary>
        internal class PendingReplication
        {
            public readonly RunReplicationRequest Request;
            public readonly object UserState;
            public readonly CancellationToken CancellationToken;
            public readonly Action<RunnerEvent> ResultCallback;
            /// <summary>
            /// Set when a slot is taken and set again on each restart after a requeue. Until then
            /// it holds default(DateTime), which GetAverageReplicationTime skips.
            /// </summary>
            public readonly SynchronizedValue<DateTime> StartTime = SynchronizedValue<DateTime>.Create();
            /// <summary>
            /// The slot running the request; RemoveRunningRequest clears it, and CancelRequest
            /// reads null as "not on a node".
            /// </summary>
            public readonly SynchronizedValue<RunNode> Node = SynchronizedValue<RunNode>.Create();
            /// <summary>
            /// Disposed and cleared by the first callback for the request (GetInfoForCallback) or
            /// by RequeueRequest.
            /// </summary>
            public readonly SynchronizedValue<ITouchable> AckTimer = SynchronizedValue<ITouchable>.Create();
            /// <summary>
            /// Set by FailRequest, CompleteCancelled and OnReplicationCompleted; CancelRequest does
            /// nothing once it is true.
            /// </summary>
            public readonly SynchronizedValue<bool> IsCompleted = SynchronizedValue<bool>.Create();
            /// <summary>
            /// Non-null once a final result has gone to ResultCallback. Every final path checks it
            /// first, so a second failure, cancellation or completion for the same request sends
            /// nothing.
            /// </summary>
            public readonly SynchronizedValue<ReplicationResult> FinalResult = SynchronizedValue<ReplicationResult>.Create();

            public PendingReplication(RunReplicationRequest request, object s, CancellationToken cancellationToken, Action<RunnerEvent> resultCallback)
            {
                this.Request = request;
                this.UserState = s;
                this.CancellationToken = cancellationToken;
                this.ResultCallback = resultCallback;
            }
        }

        #region Private Members

        /// <summary>
        /// Returned by GetAverageReplicationTime when no replication has completed and none running
        /// has a start time.
        /// </summary>
        private static readonly TimeSpan DefaultReplicationTime = TimeSpan.FromSeconds(5);
        private readonly NodePool nodePool;
        private bool verboseLogging;
        /// <summary>
        /// Messages written while no handler is attached wait in pendingMessages until the first
        /// handler is added.
        /// </summary>
        private event Action<string> messageHandlers;
        private readonly List<string> pendingMessages = new List<string>();
        /// <summary>
        /// Together with totalReplicationTime, incremented only in OnReplicationCompleted and used
        /// for the average replication time.
        /// </summary>
        private int completedCount;
        private TimeSpan totalReplicationTime;
        /// <summary>
        /// Guards queuedRequests; EnqueueRequest's no-node check and the queueing happen under it
        /// as one step.
        /// </summary>
        private readonly object queueLock = new object();
        private readonly Queue<PendingReplication> queuedRequests = new Queue<PendingReplication>();
        /// <summary>
        /// Keyed by request ID. Removal from this map decides which caller finishes or requeues a
        /// request, so only one of several concurrent paths acts.
        /// </summary>
        private ConcurrentDictionary<string, PendingReplication> runningRequests = new();
        /// <summary>
        /// Filled through RegisterStatisticsSinks by the in-process runner and emptied entry by
        /// entry in OnReplicationCompleted when a result has no repository address.
        /// </summary>
        private ConcurrentDictionary<string, ResultSinkSet> resultSinks = new();

        #endregion

        /// <summary>
        /// The availability handlers are added before discovery starts, because the in-process
        /// discoverer delivers its node inside StartDiscovery; without them the first slots would
        /// be announced to nobody.
        /// </summary>
        private ReplicationDispatcher(IEnumerable<IReplicationDiscovererFactory> factories, DiscoveryState discoveryState, ModelContext modelContext)
        {
            nodePool = new NodePool(this, factories, discoveryState, modelContext);
            nodePool.AddNodeAvailable(new EventHandler(OnNodeAvailable));
            nodePool.AddNodesUnavailable(new EventHandler(OnNodesUnavailable));
            nodePool.StartDiscovery();
        }
        
        private bool IsVerboseLogging()
        {
            return verboseLogging;
        }

        private void SetVerboseLogging(bool value)
        {
            verboseLogging = value;
        }

        /// <summary>
        /// The three in-process result holders registered for one statistics ID. As a struct, the
        /// out value of a missed TryRemove is default with all three fields null, which the null
        /// checks in OnReplicationCompleted skip.
        /// </summary>
        private struct ResultSinkSet
        {
            public readonly IStatisticsArchive Statistics;

            public readonly IRowFilter PlanResultsSink;

            public readonly ResultsBody TableTargetResultsSink;

            public ResultSinkSet(IStatisticsArchive statistics, IRowFilter planResultsSink, ResultsBody tableTargetResultsSink)
            {
                Statistics = statistics;
                PlanResultsSink = planResultsSink;
                TableTargetResultsSink = tableTargetResultsSink;
            }
        }

        /// <summary>
        /// Builds the factory list in order: one by run type (in-process, external, or none for
        /// other run types), then an in-process factory when allowLocalRunner is set and the
        /// ExportSettings check passes, then any additional factories. For example, External with
        /// allowLocalRunner and a passing check gives an external factory followed by an in-process
        /// one; InProcess with the same settings gives two in-process factories, so two in-process
        /// nodes.
        /// </summary>
        public static ReplicationDispatcher Create(ModelContext modelContext, Experiment2.ReplicationRunType runType, bool allowLocalRunner, IArchiveFactory archiveFactory, int maxConcurrentReplications, bool runnerOption = false, TextWriter output = null, DiscoveryState discoveryState = DiscoveryState.Idle, bool verbose = false, params IReplicationDiscovererFactory[] additionalFactories)
        {
            List<IReplicationDiscovererFactory> factories = new List<IReplicationDiscovererFactory>();
            switch (runType)
            {
                case Experiment2.ReplicationRunType.InProcess:
                    factories.Add(new InProcessNodeFactory(modelContext, archiveFactory, maxConcurrentReplications, output));
                    break;
                case Experiment2.ReplicationRunType.External:
                    factories.Add(new ExternalNodeFactory(modelContext, maxConcurrentReplications, runnerOption, verbose));
                    break;
            }
            if (allowLocalRunner && ExportSettings.A(modelContext).BB())
            {
                factories.Add(new InProcessNodeFactory(modelContext, archiveFactory, maxConcurrentReplications, output));
            }
            // A null params array is skipped; null entries inside it are added as they are.
            if (additionalFactories != null)
            {
                foreach (IReplicationDiscovererFactory factory in additionalFactories)
                {
                    factories.Add(factory);
                }
            }
            ReplicationDispatcher dispatcher = new ReplicationDispatcher(factories, discoveryState, modelContext);
            // Verbose logging is set only after the constructor has started discovery.
            dispatcher.SetVerboseLogging(verbose);
            return dispatcher;
        }

        /// <summary>
        /// Adding a handler flushes every buffered message to all attached handlers and empties the
        /// buffer, so the first subscriber sees messages written during discovery. Removing a
        /// handler does not start buffering again unless no handler is left.
        /// </summary>
        public event Action<string> Message
        {
            add
            {
                messageHandlers += value;
                // Adding a null handler to an empty event leaves it null, so the buffer is kept
                // for a later subscriber.
                if (messageHandlers != null)
                {
                    foreach (string pendingMessage in pendingMessages)
                    {
                        messageHandlers(pendingMessage);
                    }
                    pendingMessages.Clear();
                }
            }
            remove
            {
                messageHandlers -= value;
            }
        }

        /// <summary>
        /// With no handler attached, messages build up in pendingMessages until the first add.
        /// </summary>
        internal void WriteMessage(string message)
        {
            if (messageHandlers != null)
            {
                messageHandlers(message);
            }
            else
            {
                pendingMessages.Add(message);
            }
        }

        /// <summary>
        /// Returns false when the token is already cancelled (the request is then completed as
        /// cancelled) or no slot is free. Returns true once a slot has been taken, even if sending
        /// the request then threw, because the failure path has already put the request back in the
        /// queue and the caller must not queue it again.
        /// </summary>
        private bool TryStartReplication(PendingReplication request)
        {
            if (request.CancellationToken.IsCancellationRequested)
            {
                CompleteCancelled(request);
                return false;
            }
            // TakeFreeSlot writes this request ID into the slot, which is how the pool later finds
            // the slot to free.
            RunNode node = nodePool.TakeFreeSlot(request.Request.ID);
            if (node != null)
            {
                // The slot is stored and the request enters the running map before the runner is
                // called, so an answer that comes back at once finds it through FindRequest.
                request.Node.Set(node);
                AddRunningRequest(request);
                request.StartTime.Set(DateTime.Now);
                string text = request.Request.ScenarioName;
                int numberOfReplications = request.Request.ReplicationNumber;
                // If the timer's delegate runs before any callback disposes it, the node is
                // removed, which raises the slot's lost handler and requeues the request; the
                // direct RequeueRequest call that follows then finds nothing in the running map
                // and does nothing, so the request is queued once.
                request.AckTimer.Set(TimerFactory.Create(TimeSpan.FromSeconds(30.0), delegate
                {
                    nodePool.RemoveNode(node.A(), $"Runner failed to start replication request for scenario '{text}' replication {numberOfReplications} within 30 seconds.");
                    RequeueRequest(request);
                }));

                // RemoveNode raises this handler for each slot of a removed node. Free clears it
                // when the slot is returned, so it never requeues this request after the slot has
                // moved on to another.
                node.AddLost((sender, e) => RequeueRequest(request));
                if (IsVerboseLogging())
                {
                    WriteMessage($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] Calling RunReplication() for scenario '{text}' replication {numberOfReplications}");
                }
                // If the send throws, the node is removed (its lost handler requeues the request)
                // and RequeueRequest runs again, finding the request already gone from the running
                // map.
                try
                {
                    node.A().A().RunReplication(request.Request);
                }
                catch (Exception ex)
                {
                    nodePool.RemoveNode(node.A(), OperationResultFactory.GetFailureText(ex));
                    this.RequeueRequest(request);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the caller that takes the request out of the running map requeues it, so the timer,
        /// the lost handler and a send failure racing each other give one requeue. The ack timer is
        /// disposed so it cannot fire for the queued request, and EnqueueRequest may fail or cancel
        /// the request instead of queueing it.
        /// </summary>
        private void RequeueRequest(PendingReplication request)
        {
            PendingReplication removed = RemoveRunningRequest(request.Request.ID);
            if (removed != null)
            {
                if (request.AckTimer.Get() != null)
                {
                    request.AckTimer.Get().Dispose();
                    request.AckTimer.Set(null);
                }
                EnqueueRequest(removed);
            }
        }

        /// <summary>
        /// Raised once per new or freed slot, so each event starts at most one queued request. If
        /// the start fails because another thread took the slot first, the request goes to the back
        /// of the queue; for example, a queue of r1 then r2 becomes r2 then r1.
        /// </summary>
        private void OnNodeAvailable(object sender, EventArgs e)
        {
            PendingReplication request = null;
            lock (queueLock)
            {
                if (queuedRequests.Count > 0)
                {
                    request = queuedRequests.Dequeue();
                }
            }
            if (request != null)
            {
                if (TryStartReplication(request))
                {
                    return;
                }
                // A false result for a cancelled request has already completed it as cancelled, so
                // it must not be queued again.
                if (request.CancellationToken.IsCancellationRequested)
                {
                    return;
                }
                this.EnqueueRequest(request);
            }
        }

        /// <summary>
        /// Fails every queued request while holding queueLock, so no request can be queued between
        /// the pool's "none left" decision and the emptying of the queue.
        /// </summary>
        private void OnNodesUnavailable(object sender, EventArgs e)
        {
            lock (queueLock)
            {
                while (queuedRequests.Count > 0)
                {
                    PendingReplication request = queuedRequests.Dequeue();
                    this.FailNoNodes(request);
                }
            }
        }

        /// <summary>
        /// The no-node check comes before the cancellation check, so a cancelled request with no
        /// usable node left gets a Failed result rather than a Cancelled one.
        /// </summary>
        private void EnqueueRequest(PendingReplication request)
        {
            lock (queueLock)
            {
                if (nodePool.NoUsableNodeLeft())
                {
                    FailNoNodes(request);
                }
                else if (request.CancellationToken.IsCancellationRequested)
                {
                    CompleteCancelled(request);
                }
                else
                {
                    queuedRequests.Enqueue(request);
                }
            }
        }

        private void FailNoNodes(PendingReplication request)
        {
            FailRequest(request, "No computation nodes available to run replication");
        }

        /// <summary>
        /// Runs from the token's registration. A queued request (no Node) is completed as cancelled
        /// now; its stale queue entry is later dequeued, seen as cancelled in TryStartReplication,
        /// and completed again with no second callback because FinalResult is set.
        /// </summary>
        private void CancelRequest(PendingReplication request)
        {
            if (request.IsCompleted.Get())
            {
                return;
            }
            if (request.Node.Get() != null)
            {
                RunNode node = request.Node.Get();
                RunReplicationRequest replicationRequest = request.Request;
                if (node != null)
                {
                    // When the slot's node has b() false and the pool still has a usable node, the
                    // cancel is sent to the runner and the request finishes only when it answers
                    // with ReplicationCancelled; otherwise it is completed as cancelled here.
                    if (!node.A().b() && !nodePool.NoUsableNodeLeft())
                    {
                        node.A().A().CancelReplication(replicationRequest);
                        return;
                    }
                    CompleteCancelled(request);
                    return;
                }
            }
            else
            {
                CompleteCancelled(request);
            }
        }

        /// <summary>
        /// Searches only the running map, so a callback for a queued or finished request resolves
        /// to null and is ignored.
        /// </summary>
        internal PendingReplication FindRequest(string requestId)
        {
            if (runningRequests.TryGetValue(requestId, out var value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Request IDs must be unique; TryAdd keeps the first entry for an ID and drops the new
        /// one.
        /// </summary>
        private void AddRunningRequest(PendingReplication request)
        {
            runningRequests.TryAdd(request.Request.ID, request);
        }

        /// <summary>
        /// Clearing Node after removal makes CancelRequest treat the request as no longer on a
        /// node.
        /// </summary>
        private PendingReplication RemoveRunningRequest(string requestId)
        {
            if (runningRequests.TryRemove(requestId, out var value))
            {
                value.Node.Set(null);
                return value;
            }

            return null;
        }

        /// <summary>
        /// The cancellation handler is registered before the first start attempt. With an already
        /// cancelled token, Register runs CancelRequest at once, completing the request;
        /// TryStartReplication and EnqueueRequest then meet the set FinalResult, so ResultCallback
        /// is called once.
        /// </summary>
        public void SubmitReplication(RunReplicationRequest request, CancellationToken cancellationToken, object userState, Action<RunnerEvent> resultCallback)
        {
            PendingReplication pending = new PendingReplication(request, userState, cancellationToken, resultCallback);
            cancellationToken.Register(delegate
            {
                CancelRequest(pending);
            });
            if (!TryStartReplication(pending))
            {
                EnqueueRequest(pending);
            }
        }

        /// <summary>
        /// Never below 1: with no slots, or no pool, it reports 1; with three slots whose nodes
        /// have b() false it reports 3.
        /// </summary>
        public int NumberOfSimultaneousReplications => Math.Max(1, nodePool?.GetUsableSlotCount() ?? 0);

        /// <summary>
        /// Disposes the pool, which disposes its discoverers and their subscriptions.
        /// </summary>
        public void Dispose()
        {
            nodePool.Dispose();
        }

        /// <summary>
        /// Any callback for a running request counts as the acknowledgement: the ack timer is
        /// disposed and cleared, so the node is no longer removed for silence. Callers pass their
        /// own name instead of relying on CallerMemberName, which the verbose log shows.
        /// </summary>
        private PendingReplication GetInfoForCallback(string requestId, [CallerMemberName] string callerName = "")
        { 
            if(IsVerboseLogging())
                WriteMessage($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] [{callerName}] Getting info for callback for '{requestId}'");
            PendingReplication request = this.FindRequest(requestId);
            if (request != null)
            {
                if (request.AckTimer.Get() != null)
                {
                    if (IsVerboseLogging())
                        WriteMessage($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] Disposing timer waiting for replication acknowledgement for request '{requestId}', scenario '{request.Request.ScenarioName}', rep {request.Request.ReplicationNumber}");
                    request.AckTimer.Get().Dispose();
                    request.AckTimer.Set(null);
                }
            }else if (IsVerboseLogging())
                WriteMessage($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] Failed to find '{requestId}' when getting information for callback");
            return request;
        }

        /// <summary>
        /// Only acknowledges the request and logs; no event reaches the request's callback.
        /// </summary>
        public void OnReplicationReceived(string requestId)
        {
            PendingReplication infoForCallback = this.GetInfoForCallback(requestId, "ReplicationReceived");
            if (IsVerboseLogging())
            {
                if (infoForCallback == null)
                {
                    WriteMessage($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] Got Replication Received for '{requestId}', but could not resolve request info!");
                }
                else
                {
                    WriteMessage($"[{DateTime.UtcNow.ToString("HH:mm:ss.fff")}] Got Replication Received for '{requestId}', scenario '{infoForCallback.Request.ScenarioName}', rep {infoForCallback.Request.ReplicationNumber}");
                }
            }
        }

        /// <summary>
        /// Sends a non-final Running result carrying the request's user state; FinalResult is
        /// untouched.
        /// </summary>
        public void OnReplicationRunning(string requestId)
        {
            PendingReplication infoForCallback = this.GetInfoForCallback(requestId, "ReplicationRunning");
            if (infoForCallback != null)
            {
                RunReplicationRequest request = infoForCallback.Request;
                ReplicationResult result = new ReplicationResult(request.ExperimentName, request.ScenarioName, request.ReplicationNumber);
                result.SetStatus(ExperimentationStatus.Running);
                result.SetUserState(infoForCallback.UserState);
                infoForCallback.ResultCallback(result);
            }
        }

        /// <summary>
        /// Each status also calls IsStillAlive on the node; an exception there is only traced, and
        /// the node stays in the pool.
        /// </summary>
        public void OnReplicationStatus(RunReplicationStatus status)
        {
            PendingReplication infoForCallback = GetInfoForCallback(status.RequestID, "ReplicationStatus");
            if (infoForCallback == null)
            {
                return;
            }
            // Every link in the chain to the runner is checked for null first, as the slot can be
            // cleared by RemoveRunningRequest at any time.
            if (infoForCallback.Node.Get() != null && infoForCallback.Node.Get().A() != null && infoForCallback.Node.Get().A().A() != null)
            {
                try
                {
                    infoForCallback.Node.Get().A().A().IsStillAlive();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception asking a run node if its still alive. Message: " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }

            // With replication 3 of scenario S, TimeNow 1234.567, EndTime 2469.134 and 40
            // entities, the text reads "Replication 3 of Scenario 'S' is at time 1,234.57 hours,
            // 50.00% complete. 40 active agents in system.", with the percent sign placed as the
            // current culture formats it.
            string text = "Replication " + infoForCallback.Request.ReplicationNumber + " of Scenario '" + infoForCallback.Request.ScenarioName + "' is at time " + string.Format("{0:#,0.##}", status.TimeNow) + " hours";
            if (status.IsInitializing)
            {
                text += " running initialization processes";
            }
            // An infinite end time has no meaningful fraction, so only a full stop closes the
            // sentence.
            if (!double.IsInfinity(status.EndTime))
            {
                text += string.Format(", {0:P} complete.", status.TimeNow / status.EndTime);
            }
            else
            {
                text += ".";
            }
            text = text + " " + status.NumberEntitiesInSystem + " active agents in system.";
            WriteMessage(text);
        }

        /// <summary>
        /// Sends a non-final Warning result carrying the parsed warning.
        /// </summary>
        public void OnReplicationWarning(string requestId, string warningText)
        {
            PendingReplication infoForCallback = GetInfoForCallback(requestId, "ReplicationWarning");
            if (infoForCallback != null)
            {
                RunReplicationRequest request = infoForCallback.Request;
                ReplicationResult result = new ReplicationResult(request.ExperimentName, request.ScenarioName, request.ReplicationNumber);
                result.SetStatus(ExperimentationStatus.Warning);
                result.SetUserState(infoForCallback.UserState);
                // When Parse gives null, the raw text becomes the fourth argument of a new warning
                // at time 0.0, with empty or null values elsewhere.
                WarningEventArgs warning = WarningEventArgs.Parse(warningText) ?? new WarningEventArgs(0.0, null, string.Empty, warningText, string.Empty);
                result.SetWarning(warning);
                infoForCallback.ResultCallback(result);
            }
        }

        /// <summary>
        /// Reached from NodeCallback before the slot is released; ignored for requests no longer
        /// running.
        /// </summary>
        public void OnReplicationFailed(string requestId, string errorMessage)
        {
            PendingReplication infoForCallback = GetInfoForCallback(requestId, "ReplicationFailed");
            if (infoForCallback != null)
            {
                this.FailRequest(infoForCallback, errorMessage);
            }
        }

        /// <summary>
        /// IsCompleted is set before removal so a CancelRequest racing with it returns early. This
        /// also serves queued requests failed for lack of nodes, for which RemoveRunningRequest
        /// finds nothing and returns null.
        /// </summary>
        private void FailRequest(PendingReplication pending, string errorMessage)
        {
            pending.IsCompleted.Set(true);
            RemoveRunningRequest(pending.Request.ID);
            if (pending.FinalResult.Get() == null)
            {
                RunReplicationRequest request = pending.Request;
                ReplicationResult result = new ReplicationResult(request.ExperimentName, request.ScenarioName, request.ReplicationNumber);
                result.SetStatus(ExperimentationStatus.Failed);
                result.SetUserState(pending.UserState);
                result.FaultMessage = errorMessage;
                pending.FinalResult.Set(result);
                pending.ResultCallback(result);
            }
        }

        /// <summary>
        /// The final answer to a cancel sent by CancelRequest; ignored for requests no longer
        /// running.
        /// </summary>
        public void OnReplicationCancelled(string requestId)
        {
            PendingReplication infoForCallback = GetInfoForCallback(requestId, "ReplicationCancelled");
            if (infoForCallback != null)
            {
                CompleteCancelled(infoForCallback);
            }
        }

        /// <summary>
        /// Same steps as FailRequest with a Cancelled status and no fault message; called from the
        /// token handler, the queue paths and the runner's answer, with FinalResult keeping it to
        /// one callback.
        /// </summary>
        private void CompleteCancelled(PendingReplication pending)
        {
            pending.IsCompleted.Set(true);
            RemoveRunningRequest(pending.Request.ID);
            if (pending.FinalResult.Get() == null)
            {
                RunReplicationRequest request = pending.Request;
                ReplicationResult result = new ReplicationResult(request.ExperimentName, request.ScenarioName, request.ReplicationNumber);
                result.SetStatus(ExperimentationStatus.Cancelled);
                result.SetUserState(pending.UserState);
                pending.FinalResult.Set(result);
                pending.ResultCallback(result);
            }
        }

        /// <summary>
        /// The four data import and export handlers only forward a non-final event naming the
        /// experiment, scenario, replication and data item; they leave the request running.
        /// </summary>
        public void OnDataImportStarted(string requestId, string dataName)
        {
            PendingReplication infoForCallback = GetInfoForCallback(requestId, "DataImportStarted");
            if (infoForCallback != null)
            {
                RunReplicationRequest request = infoForCallback.Request;
                DataImportStartedEvent startedEvent = new DataImportStartedEvent(request.ExperimentName, request.ScenarioName, request.ReplicationNumber, dataName);
                infoForCallback.ResultCallback(startedEvent);
            }
        }

        public void OnDataImportCompleted(string requestId, string dataName, OperationResult operationResult)
        {
            PendingReplication infoForCallback = GetInfoForCallback(requestId, "DataImportCompleted");
            if (infoForCallback != null)
            {
                RunReplicationRequest request = infoForCallback.Request;
                DataImportCompletedEvent completedEvent = new DataImportCompletedEvent(request.ExperimentName, request.ScenarioName, request.ReplicationNumber, dataName, operationResult);
                infoForCallback.ResultCallback(completedEvent);
            }
        }

        public void OnDataExportStarted(string requestId, string dataName)
        {
            PendingReplication infoForCallback = GetInfoForCallback(requestId, "DataExportStarted");
            if (infoForCallback != null)
            {
                RunReplicationRequest request = infoForCallback.Request;
                DataExportStartedEvent startedEvent = new DataExportStartedEvent(request.ExperimentName, request.ScenarioName, request.ReplicationNumber, dataName);
                infoForCallback.ResultCallback(startedEvent);
            }
        }

        public void OnDataExportCompleted(string requestId, string dataName, OperationResult operationResult)
        {
            PendingReplication infoForCallback = GetInfoForCallback(requestId, "DataExportCompleted");
            if (infoForCallback != null)
            {
                RunReplicationRequest request = infoForCallback.Request;
                DataExportCompletedEvent completedEvent = new DataExportCompletedEvent(request.ExperimentName, request.ScenarioName, request.ReplicationNumber, dataName, operationResult);
                infoForCallback.ResultCallback(completedEvent);
            }
        }

        /// <summary>
        /// The forwarded event carries only the message text, not the experiment, scenario or
        /// replication.
        /// </summary>
        public void OnOutputWindowExportMessage(string requestId, string message)
        {
            PendingReplication infoForCallback = GetInfoForCallback(requestId, "OutputWindowExportMessage");
            if (infoForCallback != null)
            {
                OutputWindowExportEvent exportEvent = new OutputWindowExportEvent(message);
                infoForCallback.ResultCallback(exportEvent);
            }
        }

        /// <summary>
        /// Given to the in-process runner as a delegate; TryAdd keeps the first set registered for
        /// a statistics ID.
        /// </summary>
        public void RegisterStatisticsSinks(string statisticsId, IStatisticsArchive statistics, IRowFilter planResultsSink, ResultsBody tableTargetResultsSink)
        {
            resultSinks.TryAdd(statisticsId, new ResultSinkSet(statistics, planResultsSink, tableTargetResultsSink));
        }

        /// <summary>
        /// Returns false only when the repository reports a stream length of zero. A blank ID, or a
        /// null stream with a non-zero length, returns true with nothing added to the result. If
        /// the token is cancelled while collector.A reads the stream, the result is marked
        /// Cancelled instead of receiving the statistics.
        /// </summary>
        private bool DownloadStatistics(string statisticsID, IStatisticsRepository repository, PendingReplication pending, ReplicationResult result)
        {
            RunReplicationRequest request = pending.Request;
            if (!string.IsNullOrWhiteSpace(statisticsID))
            {
                RecieveStatisticsMessage recieveStatisticsMessage = repository.OpenStatisticsStream(new GetStatisticsMessage
                {
                    StatisticsID = statisticsID
                });
                if (recieveStatisticsMessage.StatisticsStream != null && recieveStatisticsMessage.StreamLength != 0L)
                {
                    ArchiveBase collector = new ArchiveBase(request.ScenarioName, request.ReplicationNumber);
                    collector.A(recieveStatisticsMessage.StatisticsStream, pending.CancellationToken);
                    if (pending.CancellationToken.IsCancellationRequested)
                    {
                        result.SetStatus(ExperimentationStatus.Cancelled);
                    }
                    else
                    {
                        result.SetStatistics(collector);
                    }

                    // The stream is disposed only after a read that does not throw.
                    recieveStatisticsMessage.StatisticsStream.Dispose();
                }
                else if (recieveStatisticsMessage.StreamLength == 0L)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Follows the same rules as DownloadStatistics for the plan results stream: false only for
        /// a zero length, Cancelled status if the token fires while reading.
        /// </summary>
        private bool DownloadPlanResults(string planResultsID, IStatisticsRepository repository, PendingReplication pending, ReplicationResult result)
        {
            if (!string.IsNullOrWhiteSpace(planResultsID))
            {
                RecievePlanResultsMessage recievePlanResultsMessage = repository.OpenPlanResultsStream(new GetPlanResultsMessage
                {
                    PlanResultsID = planResultsID
                });
                if (recievePlanResultsMessage.PlanResultsStream != null && recievePlanResultsMessage.StreamLength != 0L)
                {
                    IRowFilter planResults = new IRowFilter();
                    planResults.A(recievePlanResultsMessage.PlanResultsStream, pending.CancellationToken);
                    if (pending.CancellationToken.IsCancellationRequested)
                    {
                        result.SetStatus(ExperimentationStatus.Cancelled);
                    }
                    else
                    {
                        result.PlanResults = planResults;
                    }

                    recievePlanResultsMessage.PlanResultsStream.Dispose();
                }
                else if (recievePlanResultsMessage.StreamLength == 0L)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Follows the same rules as DownloadStatistics for the table target results stream.
        /// </summary>
        private bool DownloadTableTargetResults(string tableTargetResultsID, IStatisticsRepository repository, PendingReplication pending, ReplicationResult result)
        {
            if (!string.IsNullOrWhiteSpace(tableTargetResultsID))
            {
                RecieveTableTargetResultsMessage recieveTableTargetResultsMessage = repository.OpenTableTargetResultsStream(new GetTableTargetResultsMessage
                {
                    TableTargetResultsID = tableTargetResultsID
                });
                if (recieveTableTargetResultsMessage.TableTargetResultsStream != null && recieveTableTargetResultsMessage.StreamLength != 0L)
                {
                    ResultsBody tableTargetResults = new ResultsBody();
                    tableTargetResults.A(recieveTableTargetResultsMessage.TableTargetResultsStream, pending.CancellationToken);
                    if (pending.CancellationToken.IsCancellationRequested)
                    {
                        result.SetStatus(ExperimentationStatus.Cancelled);
                    }
                    else
                    {
                        result.TableTargetResults = tableTargetResults;
                    }

                    recieveTableTargetResultsMessage.TableTargetResultsStream.Dispose();
                }
                else if (recieveTableTargetResultsMessage.StreamLength == 0L)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only net.tcp addresses get a binding; any other scheme returns false with no requeue and
        /// no exception message. The three downloads run in order on one channel, and the first
        /// that returns false stops the rest. Only CommunicationException and TimeoutException are
        /// caught; any other exception leaves the method after the channel is closed.
        /// </summary>
        private bool DownloadResults(ReplicationResult result, string repositoryAddress, string statisticsID, string planResultsID, string tableTargetResultsID, PendingReplication pending, bool requeueOnFailure, out string exceptionMessage)
        {
            exceptionMessage = null;
            System.ServiceModel.EndpointAddress address = new System.ServiceModel.EndpointAddress(repositoryAddress);
            System.ServiceModel.Channels.Binding binding = null;
            if (address.Uri.Scheme == Uri.UriSchemeNetTcp)
            {
                NetTcpBinding netTcpBinding = new NetTcpBinding();
                // Result streams can be large, so the receive limit is raised to the maximum a
                // message can have, and so is the length of text read from it (Mono's WCF reads a
                // stream body as one base64 text).
                netTcpBinding.MaxReceivedMessageSize = int.MaxValue;
                netTcpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                // No transport security, the same setting AddNode uses for runner channels.
                netTcpBinding.Security.Mode = SecurityMode.None;
                binding = netTcpBinding;
            }
            if (binding != null)
            {
                IStatisticsRepository statisticsRepository = new ChannelFactory<IStatisticsRepository>(binding, address).CreateChannel();
                try
                {
                    if (!this.DownloadStatistics(statisticsID, statisticsRepository, pending, result))
                    {
                        if (requeueOnFailure)
                        {
                            // The request has already left the running map in
                            // OnReplicationCompleted, so queueing it here makes it run again on
                            // the next free slot.
                            this.EnqueueRequest(pending);
                        }

                        return false;
                    }

                    if (!this.DownloadPlanResults(planResultsID, statisticsRepository, pending, result))
                    {
                        if (requeueOnFailure)
                        {
                            this.EnqueueRequest(pending);
                        }

                        return false;
                    }

                    if (!this.DownloadTableTargetResults(tableTargetResultsID, statisticsRepository, pending, result))
                    {
                        if (requeueOnFailure)
                        {
                            this.EnqueueRequest(pending);
                        }

                        return false;
                    }

                    return true;
                }
                catch (CommunicationException ex)
                {
                    exceptionMessage = ex.Message;
                    if (requeueOnFailure)
                    {
                        this.EnqueueRequest(pending);
                    }
                    return false;
                }
                catch (TimeoutException ex2)
                {
                    exceptionMessage = ex2.Message;
                    if (requeueOnFailure)
                    {
                        this.EnqueueRequest(pending);
                    }
                    return false;
                }
                finally
                {
                    // Runs on every path out of the try, success included.
                    CommunicationObjectCloser.CloseCommunicationObject(statisticsRepository);
                }
            }

            return false;
        }

        /// <summary>
        /// GetInfoForCallback is called only to dispose the ack timer and log; the request is taken
        /// by removing it from the running map, so only the first completion for an ID goes on.
        /// </summary>
        public void OnReplicationCompleted(RunReplicationResult replicationResult)
        {
            string requestID = replicationResult.RequestID;
            GetInfoForCallback(requestID, "ReplicationCompleted");
            PendingReplication pending = RemoveRunningRequest(requestID);
            if (pending != null)
            {
                RunReplicationRequest request = pending.Request;
                if (pending.FinalResult.Get() == null)
                {
                    ReplicationResult result = new ReplicationResult(request.ExperimentName, request.ScenarioName, request.ReplicationNumber);
                    result.SetStatus(ExperimentationStatus.Completed);
                    result.SetUserState(pending.UserState);
                    result.SetStartTime(pending.StartTime.Get());
                    result.SetEndSimulationTime(replicationResult.EndSimulationTime);
                    result.SetResponseResults(replicationResult.Responses.ToList());
                    result.SetInputParameterResults(replicationResult.InputParameters.ToList());
                    result.SetInputParameterSamplesIndex(replicationResult.InputParameterSamplesIndex);
                    result.WrittenFiles = replicationResult.WrittenFiles;
                    // With no statistics ID the result carries none of the three result sets.
                    if (replicationResult.StatisticsID != null)
                    {
                        if (replicationResult.StatisticsRepositoryAddress == null)
                        {
                            // Taking the sinks out of the map means each set goes to exactly one
                            // result; a missing entry yields an all-null set and nothing is
                            // attached.
                            resultSinks.TryRemove(replicationResult.StatisticsID, out var sinks);
                            if (sinks.Statistics != null)
                            {
                                result.SetStatistics(sinks.Statistics);
                            }

                            if (sinks.PlanResultsSink != null)
                            {
                                result.PlanResults = sinks.PlanResultsSink;
                            }

                            if (sinks.TableTargetResultsSink != null)
                            {
                                result.TableTargetResults = sinks.TableTargetResultsSink;
                            }
                        }
                        else if (replicationResult.StatisticsRepositoryAddress != null)
                        {
                            string exceptionMessage; 
                            // On failure the request has been queued again and no final result is
                            // sent. NodeCallback then releases the slot, and the availability
                            // event can start the same request at once.
                            if (!DownloadResults(result, replicationResult.StatisticsRepositoryAddress, replicationResult.StatisticsID, replicationResult.PlanResultsID, replicationResult.TableTargetResultsID, pending, requeueOnFailure: true, out exceptionMessage))
                            {
                                return;
                            }
                        }
                    }

                    // Completion is marked and the counters updated before the callback, so
                    // GetCompletedCount already includes this result inside the callback.
                    pending.IsCompleted.Set(true);
                    result.SetEndTime(DateTime.Now);
                    completedCount++;
                    // Both ends are local DateTime.Now values; after a requeue the start is the
                    // last start, not the first submission.
                    totalReplicationTime += result.GetEndTime() - result.GetStartTime();
                    pending.FinalResult.Set(result);
                    pending.ResultCallback(result);
                }
            }
        }

        /// <summary>
        /// With completions, this is the mean of their durations: three replications totalling 90
        /// seconds give 30 seconds. With none, it is the time since the earliest start among
        /// running requests: two started 40 and 20 seconds ago give 40 seconds.
        /// </summary>
        public TimeSpan GetAverageReplicationTime()
        {
            if (completedCount == 0)
            {
                // A snapshot of the concurrent map, so requests added or removed while it is read
                // do not disturb the LINQ query.
                KeyValuePair<string, PendingReplication>[] array = runningRequests.ToArray();
                if (array.Length != 0)
                {
                    DateTime earliestStart = array.Select((KeyValuePair<string, PendingReplication> entry) => entry.Value.StartTime.Get())
                        .Where((DateTime time) => time != default(DateTime))
                        .OrderBy((DateTime time) => time)
                        .FirstOrDefault();
                    // Running requests whose StartTime is still default are skipped; if none has a
                    // start time, the fixed default is returned.
                    if (earliestStart != default(DateTime))
                    {
                        return DateTime.Now - earliestStart;
                    }
                }

                return DefaultReplicationTime;
            }
            return TimeSpan.FromSeconds(totalReplicationTime.TotalSeconds / (double)completedCount);
        }

        public int GetCompletedCount()
        {
            return completedCount;
        }

        /// <summary>
        /// Counts only requests waiting in the queue, not the running ones.
        /// </summary>
        public int GetQueuedCount()
        {
            return queuedRequests.Count;
        }
    }
}

namespace AddInRegistry
{
    /// <summary>
    /// One replication slot on a found node: the pool hands it out for one request at a time and
    /// takes it back when the node reports the request ended. Handlers added through A(EventHandler)
    /// run once if the node is lost while the slot is handed out.
    /// </summary>
    internal sealed class RunNode
    {
        /// <summary>
        /// Handlers for the current handout only; both RaiseLost and Free clear them.
        /// </summary>
        private EventHandler lost;

        /// <summary>
        /// A node reporting four replications at once gets four RunNode objects sharing one
        /// ReplicationNode; RemoveNode finds them all by that reference.
        /// </summary>
        public RunNode(ReplicationNode node)
        {
            Node = node;
        }

        public ReplicationNode Node { get; }

        /// <summary>The request the slot runs; null while the slot is free.</summary>
        public string RequestId { get; internal set; }

        /// <summary>The node (Node).</summary>
        public ReplicationNode A() => Node;

        /// <summary>Adds a handler raised when the node is lost while running the slot's request.</summary>
        public void AddLost(EventHandler handler) => lost += handler;

        /// <summary>
        /// The field is read and cleared before invoking, so a second RaiseLost on the same slot
        /// finds nothing to run.
        /// </summary>
        internal void RaiseLost()
        {
            EventHandler handler = lost;
            lost = null;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clearing the request ID lets TakeFreeSlot hand the slot out again, and clearing the
        /// handlers keeps a later node loss from requeueing the request that just ended.
        /// </summary>
        internal void Free()
        {
            RequestId = null;
            lost = null;
        }
    }

    /// <summary>
    /// Keeps the nodes the discoverers find, as one slot per replication each node runs at once;
    /// hands out a free slot for a request and takes it back when the node reports the request
    /// received a final answer (ended, failed or cancelled). The node clients call back through a
    /// client the pool makes for the discoverers, which passes every callback on to the
    /// dispatcher.
    /// </summary>
    internal sealed class NodePool : IDisposable
    {
        /// <summary>
        /// The dispatcher gets every callback and message; the pool also reads its WriteMessage for
        /// discoverer logging.
        /// </summary>
        private readonly ReplicationDispatcher dispatcher;
        private readonly List<IReplicationDiscovererFactory> factories;
        private readonly DiscoveryState discoveryState;
        private readonly ModelContext modelContext;
        private readonly object nodesLock = new object();
        /// <summary>
        /// One entry per replication a node runs at once; all reads and changes of slots,
        /// discoverers and completedDiscoverers happen under nodesLock.
        /// </summary>
        private readonly List<RunNode> slots = new List<RunNode>();
        private readonly List<IReplicationDiscoverer> discoverers = new List<IReplicationDiscoverer>();
        private readonly List<IDisposable> subscriptions = new List<IDisposable>();
        /// <summary>
        /// Counts discoverers that completed or reported an error; once it reaches
        /// discoverers.Count, discovery can add no more nodes.
        /// </summary>
        private int completedDiscoverers;
        /// <summary>
        /// Both events are raised outside nodesLock, so handlers may call back into the pool.
        /// </summary>
        private event EventHandler nodeAvailable;
        private event EventHandler nodesUnavailable;

        /// <summary>
        /// Copies the factory list; nothing is discovered until StartDiscovery.
        /// </summary>
        public NodePool(ReplicationDispatcher dispatcher, IEnumerable<IReplicationDiscovererFactory> factories, DiscoveryState discoveryState, ModelContext modelContext)
        {
            this.dispatcher = dispatcher;
            this.factories = new List<IReplicationDiscovererFactory>(factories);
            this.discoveryState = discoveryState;
            this.modelContext = modelContext;
        }

        /// <summary>Adds a handler raised once for each slot that becomes free.</summary>
        public void AddNodeAvailable(EventHandler handler) => nodeAvailable += handler;

        /// <summary>Adds a handler raised when no usable node is left.</summary>
        public void AddNodesUnavailable(EventHandler handler) => nodesUnavailable += handler;

        /// <summary>Starts discovery on every factory's discoverer.</summary>
        public void StartDiscovery()
        {
            // Each discoverer is recorded before it is subscribed and started, so a discoverer
            // that completes inside StartDiscovery is already counted in discoverers.Count.
            // Subscribing before StartDiscovery lets nodes delivered synchronously reach the pool.
            foreach (IReplicationDiscovererFactory factory in factories)
            {
                // The discoverer gets the pool's client factory for node callbacks and the
                // dispatcher's WriteMessage for progress text.
                IReplicationDiscoverer discoverer = factory.CreateDiscoverer(dispatcher, CreateClient, dispatcher.WriteMessage);
                lock (nodesLock)
                {
                    discoverers.Add(discoverer);
                }
                IDisposable subscription = discoverer.Nodes.Subscribe(new NodeObserver(this));
                lock (nodesLock)
                {
                    subscriptions.Add(subscription);
                }
                discoverer.StartDiscovery();
            }
        }

        /// <summary>Hands out a free slot on a usable node for the request; null when none is free.</summary>
        public RunNode TakeFreeSlot(string requestId)
        {
            // Scans in list order and takes the first free slot whose node has b() false, so
            // earlier-found nodes fill first: with nodes A and B of two slots each, the first two
            // requests go to A.
            lock (nodesLock)
            {
                foreach (RunNode slot in slots)
                {
                    if (slot.RequestId == null && !slot.Node.b())
                    {
                        slot.RequestId = requestId;
                        return slot;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The node did not answer: it is marked failed, its slots leave the pool and the requests
        /// they ran are told the node is lost.
        /// </summary>
        public void RemoveNode(ReplicationNode node, string reason)
        {
            // The node is marked failed and its slots removed under the lock; the loop runs
            // backwards so RemoveAt does not skip the next slot. The message, the lost handlers
            // and the unavailable event run after the lock is released, since the handlers requeue
            // requests and take queueLock. Lost handlers run first, so requests they requeue meet
            // an empty pool in EnqueueRequest and fail there.
            if (node == null)
                return;
            List<RunNode> removed = new List<RunNode>();
            bool noneLeft;
            lock (nodesLock)
            {
                node.MarkFailed(reason);
                for (int i = slots.Count - 1; i >= 0; i--)
                {
                    if (ReferenceEquals(slots[i].Node, node))
                    {
                        removed.Add(slots[i]);
                        slots.RemoveAt(i);
                    }
                }
                // NoUsableNodeLeft takes nodesLock again; Monitor locks are reentrant, so calling
                // it while holding the lock is allowed.
                noneLeft = NoUsableNodeLeft();
            }
            dispatcher.WriteMessage($"Runner at '{node.Address}' removed: {reason}");
            foreach (RunNode slot in removed)
                slot.RaiseLost();
            if (noneLeft)
                nodesUnavailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// True when no usable node is held and discovery can find no more, so a queued request
        /// would never start.
        /// </summary>
        public bool NoUsableNodeLeft()
        {
            // True only when every held slot's node has b() true (or no slot is held) and every
            // discoverer has completed or failed. The UDP discoverer never completes unless it
            // fails, so while it runs this stays false and requests wait in the queue.
            lock (nodesLock)
            {
                foreach (RunNode slot in slots)
                {
                    if (!slot.Node.b())
                        return false;
                }
                return completedDiscoverers >= discoverers.Count;
            }
        }

        /// <summary>The number of slots on usable nodes, the replications that can run at once.</summary>
        public int GetUsableSlotCount()
        {
            // Counts slots whose node has b() false; the dispatcher reports at least 1 from this.
            lock (nodesLock)
            {
                int count = 0;
                foreach (RunNode slot in slots)
                {
                    if (!slot.Node.b())
                        count++;
                }
                return count;
            }
        }

        /// <summary>Takes back the slot that ran the request and raises the availability event.</summary>
        private void Release(string requestId)
        {
            // Frees the first slot holding the request ID. If the node was removed earlier, its
            // slot is gone, nothing is freed and no event is raised.
            bool freed = false;
            lock (nodesLock)
            {
                foreach (RunNode slot in slots)
                {
                    if (slot.RequestId == requestId)
                    {
                        slot.Free();
                        freed = true;
                        break;
                    }
                }
            }
            if (freed)
                nodeAvailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A found node joins with as many slots as it says it runs at once (at least one); a node
        /// that does not answer is not added.
        /// </summary>
        private void OnNodeFound(ReplicationNode node)
        {
            // The count is asked outside nodesLock, as it is a call to the node. A reply of 0
            // gives one slot; a reply of 4 gives four slots and four availability events, each
            // able to start one queued request. A node whose call throws is marked failed and
            // never added, and discovery goes on.
            int count;
            try
            {
                count = Math.Max(1, node.A().NumberOfSimultaneousReplications());
            }
            catch (Exception ex)
            {
                node.MarkFailed(ex.Message);
                dispatcher.WriteMessage($"Runner at '{node.Address}' did not answer: {ex.Message}");
                return;
            }
            lock (nodesLock)
            {
                for (int i = 0; i < count; i++)
                    slots.Add(new RunNode(node));
            }
            for (int i = 0; i < count; i++)
                nodeAvailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// When the last discoverer finishes and no slot with b() false is held, the unavailable
        /// event fails every queued request.
        /// </summary>
        private void OnDiscoveryCompleted()
        {
            bool noneLeft;
            lock (nodesLock)
            {
                completedDiscoverers++;
                noneLeft = NoUsableNodeLeft();
            }
            if (noneLeft)
                nodesUnavailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each call gives a new callback client; all of them forward to this pool and its
        /// dispatcher.
        /// </summary>
        private FenleVio.IExternalReplicationRunnerNodeClient CreateClient() => new NodeCallback(this);

        /// <summary>
        /// Lists are copied and cleared under the lock and disposed outside it, subscriptions
        /// before discoverers. Slots are dropped without RaiseLost, so running requests are not
        /// requeued.
        /// </summary>
        public void Dispose()
        {
            List<IDisposable> toDispose;
            lock (nodesLock)
            {
                toDispose = new List<IDisposable>(subscriptions);
                toDispose.AddRange(discoverers);
                subscriptions.Clear();
                discoverers.Clear();
                slots.Clear();
            }
            foreach (IDisposable item in toDispose)
                item.Dispose();
        }

        /// <summary>
        /// Turns discoverer notifications into pool calls; an error is logged and counted as
        /// completion so a failed discoverer does not hold back NoUsableNodeLeft.
        /// </summary>
        private sealed class NodeObserver : IObserver<ReplicationNode>
        {
            private readonly NodePool pool;

            public NodeObserver(NodePool pool)
            {
                this.pool = pool;
            }

            public void OnNext(ReplicationNode value) => pool.OnNodeFound(value);

            public void OnError(Exception error)
            {
                pool.dispatcher.WriteMessage("Runner discovery failed: " + error.Message);
                pool.OnDiscoveryCompleted();
            }

            public void OnCompleted() => pool.OnDiscoveryCompleted();
        }

        /// <summary>
        /// The callback a node's runner answers through: each call goes on to the dispatcher, and
        /// a final answer for a request also frees the slot that ran it.
        /// </summary>
        private sealed class NodeCallback : FenleVio.IExternalReplicationRunnerNodeClient
        {
            private readonly NodePool pool;

            public NodeCallback(NodePool pool)
            {
                this.pool = pool;
            }

            public void ReplicationReceived(string reqID) => pool.dispatcher.OnReplicationReceived(reqID);

            public void ReplicationRunning(string reqID) => pool.dispatcher.OnReplicationRunning(reqID);

            // The dispatcher asks the node whether it is still alive on each status, a call the node
            // answers on the channel this status came on, so it is handled once the status is taken.
            public void ReplicationStatus(RunReplicationStatus status) => System.Threading.Tasks.Task.Run(() => pool.dispatcher.OnReplicationStatus(status));

            public void ReplicationWarning(string reqID, string warningMessage) => pool.dispatcher.OnReplicationWarning(reqID, warningMessage);

            public void ReplicationFailed(string reqID, string exceptionMessage)
            {
                pool.dispatcher.OnReplicationFailed(reqID, exceptionMessage);
                pool.Release(reqID);
            }

            public void ReplicationCancelled(string reqID)
            {
                pool.dispatcher.OnReplicationCancelled(reqID);
                pool.Release(reqID);
            }

            public void ReplicationEnded(RunReplicationResult result)
            {
                pool.dispatcher.OnReplicationCompleted(result);
                pool.Release(result.RequestID);
            }

            // The dispatcher serves no model or file repository, so these requests are not
            // answered here.
            public void InitiateModelRequest(string filename, string fileNameID, string projectPath, string directoryID, string modelRepositoryUri)
            {
            }

            public void InitiateFileRequest(string filename, string fileNameID, string projectPath, string directoryID, string modelRepositoryUri)
            {
            }

            public void DataImportStarted(string reqID, string itemName) => pool.dispatcher.OnDataImportStarted(reqID, itemName);

            public void DataImportCompleted(string reqID, string itemName, OperationResult result) => pool.dispatcher.OnDataImportCompleted(reqID, itemName, result);

            public void DataExportStarted(string reqID, string itemName) => pool.dispatcher.OnDataExportStarted(reqID, itemName);

            public void DataExportCompleted(string reqID, string itemName, OperationResult result) => pool.dispatcher.OnDataExportCompleted(reqID, itemName, result);

            public void OutputWindowExportMessage(string reqID, string message) => pool.dispatcher.OnOutputWindowExportMessage(reqID, message);
        }
    }

    /// <summary>The failure text a node failure is reported with, made from the exception the call threw.</summary>
    internal static class OperationResultFactory
    {
        /// <summary>
        /// Uses only the exception's message, without its type or stack trace.
        /// </summary>
        public static string GetFailureText(Exception ex) => ex.Message;
    }
}

namespace AddInRegistry
{
    /// <summary>
    /// The factory for running replications inside this process: its discoverer finds one node,
    /// an ExternalReplicationRunner on the model's context that calls back through the pool's
    /// client and hands the statistics it collects to the dispatcher's in-process sinks
    /// (RegisterStatisticsSinks), and then ends discovery.
    /// </summary>
    internal sealed class InProcessNodeFactory : IReplicationDiscovererFactory
    {
        /// <summary>
        /// Passed unchanged to each ExternalReplicationRunner this factory creates.
        /// </summary>
        private readonly ModelContext modelContext;
        private readonly IArchiveFactory archiveFactory;
        private readonly int maxConcurrentReplications;
        private readonly TextWriter output;

        public InProcessNodeFactory(ModelContext modelContext, IArchiveFactory archiveFactory, int maxConcurrentReplications, TextWriter output)
        {
            this.modelContext = modelContext;
            this.archiveFactory = archiveFactory;
            this.maxConcurrentReplications = maxConcurrentReplications;
            this.output = output;
        }

        /// <summary>
        /// The client factory is called once, so this runner's callbacks all go through one client.
        /// Its statistics sinks go to the dispatcher through RegisterStatisticsSinks, which lets
        /// OnReplicationCompleted take them by statistics ID when no repository address comes back.
        /// Each call makes a new runner and node.
        /// </summary>
        public IReplicationDiscoverer CreateDiscoverer(ReplicationDispatcher dispatcher, Func<IExternalReplicationRunnerNodeClient> proxyFactory, Action<string> downloadProgress)
        {
            ExternalReplicationRunner runner = new ExternalReplicationRunner(modelContext, proxyFactory(), archiveFactory, maxConcurrentReplications, output, dispatcher.RegisterStatisticsSinks);
            return new InProcessDiscoverer(new ReplicationNode("in-process", runner), runner);
        }

        /// <summary>Delivers its one node to each subscriber when discovery starts, then completes.</summary>
        private sealed class InProcessDiscoverer : IReplicationDiscoverer, IObservable<ReplicationNode>
        {
            private readonly ReplicationNode node;
            private readonly IDisposable runner;
            private readonly List<IObserver<ReplicationNode>> observers = new List<IObserver<ReplicationNode>>();

            public InProcessDiscoverer(ReplicationNode node, IDisposable runner)
            {
                this.node = node;
                this.runner = runner;
            }

            public IObservable<ReplicationNode> Nodes => this;

            /// <summary>
            /// Observers added after StartDiscovery has run receive nothing.
            /// </summary>
            public IDisposable Subscribe(IObserver<ReplicationNode> observer)
            {
                lock (observers)
                {
                    observers.Add(observer);
                }
                return new Unsubscriber(this, observer);
            }

            /// <summary>
            /// Observers are copied under the lock and notified outside it; each gets the node and
            /// then completion, which the pool counts toward NoUsableNodeLeft.
            /// </summary>
            public void StartDiscovery()
            {
                IObserver<ReplicationNode>[] current;
                lock (observers)
                {
                    current = observers.ToArray();
                }
                foreach (IObserver<ReplicationNode> observer in current)
                {
                    observer.OnNext(node);
                    observer.OnCompleted();
                }
            }

            /// <summary>
            /// Disposing the discoverer also disposes the runner it was given.
            /// </summary>
            public void Dispose()
            {
                lock (observers)
                {
                    observers.Clear();
                }
                runner.Dispose();
            }

            /// <summary>
            /// Removing the observer stops later StartDiscovery calls from reaching it.
            /// </summary>
            private sealed class Unsubscriber : IDisposable
            {
                private readonly InProcessDiscoverer owner;
                private readonly IObserver<ReplicationNode> observer;

                public Unsubscriber(InProcessDiscoverer owner, IObserver<ReplicationNode> observer)
                {
                    this.owner = owner;
                    this.observer = observer;
                }

                public void Dispose()
                {
                    lock (owner.observers)
                    {
                        owner.observers.Remove(observer);
                    }
                }
            }
        }
    }
}

namespace AddInRegistry
{
    /// <summary>
    /// The factory for running replications on runners elsewhere on the local network: its
    /// discoverer listens on the discovery port and broadcasts the discovery request there
    /// (FenleVio.UdpDiscovery); each runner that announces its address, in answer or as it starts,
    /// joins once as a node reached over net.tcp with the pool's callback client. Discovery goes on
    /// until the discoverer is disposed.
    /// </summary>
    internal sealed class ExternalNodeFactory : IReplicationDiscovererFactory
    {
        private readonly bool verbose;

        public ExternalNodeFactory(ModelContext modelContext, int maxConcurrentReplications, bool runnerOption, bool verbose)
        {
            this.verbose = verbose;
        }

        /// <summary>With verbose logging each runner found is reported through downloadProgress.</summary>
        public IReplicationDiscoverer CreateDiscoverer(ReplicationDispatcher dispatcher, Func<IExternalReplicationRunnerNodeClient> proxyFactory, Action<string> downloadProgress)
        {
            return new UdpDiscoverer(proxyFactory, verbose ? downloadProgress : null);
        }

        private sealed class UdpDiscoverer : IReplicationDiscoverer, IObservable<ReplicationNode>
        {
            /// <summary>
            /// Called once per runner found, so each runner channel gets its own callback client.
            /// </summary>
            private readonly Func<IExternalReplicationRunnerNodeClient> proxyFactory;
            private readonly Action<string> log;
            private readonly List<IObserver<ReplicationNode>> observers = new List<IObserver<ReplicationNode>>();
            /// <summary>
            /// Case-insensitive, so addresses differing only in letter case join as one node.
            /// </summary>
            private readonly HashSet<string> foundAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Created in StartDiscovery and closed in Dispose; OnReceived reads it on the receive
            /// callback's thread.
            /// </summary>
            private System.Net.Sockets.UdpClient listener;

            public UdpDiscoverer(Func<IExternalReplicationRunnerNodeClient> proxyFactory, Action<string> log)
            {
                this.proxyFactory = proxyFactory;
                this.log = log;
            }

            public IObservable<ReplicationNode> Nodes => this;

            public IDisposable Subscribe(IObserver<ReplicationNode> observer)
            {
                lock (observers)
                {
                    observers.Add(observer);
                }
                return new Unsubscriber(this, observer);
            }

            /// <summary>
            /// The port is shared, as the runners on this machine bind it too; the request is sent
            /// once the listener is up, so no answer is missed. A network that can't be reached
            /// ends discovery with the error told to the observers.
            /// </summary>
            public void StartDiscovery()
            {
                try
                {
                    listener = new System.Net.Sockets.UdpClient();
                    // ReuseAddress must be set before Bind for the port to be shared.
                    listener.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
                    listener.Client.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, UdpDiscovery.BroadcastPort));
                    // The receive is started before the broadcast is sent, so answers that arrive
                    // at once are read.
                    listener.BeginReceive(OnReceived, null);

                    byte[] request = System.Text.Encoding.ASCII.GetBytes(UdpDiscovery.DiscoverReplicationRunnersRequest);
                    using (System.Net.Sockets.UdpClient sender = new System.Net.Sockets.UdpClient())
                    {
                        sender.EnableBroadcast = true;
                        // One broadcast is sent; runners that start later are found by their own
                        // announcements.
                        sender.Send(request, request.Length, new System.Net.IPEndPoint(UdpDiscovery.BroadcastAddress, UdpDiscovery.BroadcastPort));
                    }
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    // Only socket errors are caught here; reporting them to the observers makes
                    // the pool count this discoverer as finished.
                    foreach (IObserver<ReplicationNode> observer in Observers())
                    {
                        observer.OnError(ex);
                    }
                }
            }

            /// <summary>
            /// Packets that are not a runner's address (the discovery request itself among them) are
            /// passed over; packets of 2048 bytes or more are not decoded, as the runners ignore them.
            /// Listening ends when the discoverer is disposed; a failure ends it with the error told
            /// to the observers.
            /// </summary>
            private void OnReceived(IAsyncResult result)
            {
                // Each packet is handled before the next receive is started, so packets are
                // processed one at a time. AddNode reaches the pool's OnNodeFound, which calls the
                // new node, so a slow node delays reading the next packet.
                try
                {
                    System.Net.IPEndPoint sender = null;
                    byte[] packet = listener.EndReceive(result, ref sender);
                    if (packet != null && packet.Length < 2048 && UdpDiscovery.TryParseReplicationRunnerUriPayload(System.Text.Encoding.ASCII.GetString(packet), out Uri address))
                    {
                        AddNode(address);
                    }
                    // Re-armed only after a packet is handled without an exception; an error stops
                    // listening for good.
                    listener.BeginReceive(OnReceived, null);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    foreach (IObserver<ReplicationNode> observer in Observers())
                    {
                        observer.OnError(ex);
                    }
                }
            }

            /// <summary>
            /// The address check and insert are one step under the lock, so concurrent
            /// announcements of one runner add it once.
            /// </summary>
            private void AddNode(Uri address)
            {
                lock (foundAddresses)
                {
                    if (!foundAddresses.Add(address.ToString()))
                    {
                        return;
                    }
                }
                log?.Invoke("Found replication runner at " + address);

                NetTcpBinding binding = new NetTcpBinding();
                binding.MaxReceivedMessageSize = int.MaxValue;
                binding.Security.Mode = SecurityMode.None;
                // A duplex channel with a new callback client for each node, using the same
                // binding settings as the result downloads but without the reader quota change.
                IExternalReplicationRunnerNode client = new DuplexChannelFactory<IExternalReplicationRunnerNode>(new InstanceContext(proxyFactory()), binding, new EndpointAddress(address)).CreateChannel();
                ReplicationNode node = new ReplicationNode(address.ToString(), client);
                foreach (IObserver<ReplicationNode> observer in Observers())
                {
                    observer.OnNext(node);
                }
            }

            /// <summary>
            /// Returns a copy so observers are called outside the lock and may unsubscribe while
            /// being notified.
            /// </summary>
            private IObserver<ReplicationNode>[] Observers()
            {
                lock (observers)
                {
                    return observers.ToArray();
                }
            }

            /// <summary>
            /// Observers are cleared first, so a receive ending during close notifies no one;
            /// closing the listener makes the pending receive end in OnReceived's
            /// ObjectDisposedException branch.
            /// </summary>
            public void Dispose()
            {
                lock (observers)
                {
                    observers.Clear();
                }
                listener?.Close();
            }

            /// <summary>
            /// Removes its observer under the owner's lock; disposing it twice does nothing the
            /// second time.
            /// </summary>
            private sealed class Unsubscriber : IDisposable
            {
                private readonly UdpDiscoverer owner;
                private readonly IObserver<ReplicationNode> observer;

                public Unsubscriber(UdpDiscoverer owner, IObserver<ReplicationNode> observer)
                {
                    this.owner = owner;
                    this.observer = observer;
                }

                public void Dispose()
                {
                    lock (owner.observers)
                    {
                        owner.observers.Remove(observer);
                    }
                }
            }
        }
    }
}
