/*
 * Runs a failure element during a simulation, letting one failure be active at a time. An arriving
 * fail token starts the failure, unless a failure is active or tokens are already queued; in that
 * case the token waits in a FIFO queue. A repair ends the active failure, records its duration,
 * and schedules resumeItem, which starts the failure for the next queued token. Both start and
 * repair can launch a configured process, and the triggering token can be made to wait for it.
 * Count, average, minimum and maximum failure durations include a failure still in progress.
 */
using System;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.FunctionBases;
using App.Support;
using App.Tokens;
using Parsing;
using Dorvetec.DorvetecEnums;

namespace App.Facility
{
    internal class TokenWaitBehavior : ElementRunSpace
    {
        /// <summary>
        /// Bound from the element definition in the constructor; Initialize resolves the failure
        /// and repair processes from it.
        /// </summary>
        private FailureElement failureElement;
        private LinkedQueue<PendingToken> pendingTokens;
        private ProcessFlow failureProcess;
        /// <summary>
        /// A single reusable scheduled item. It stays inactive until CompleteRepair schedules it,
        /// and Initialize and Clear cancel it.
        /// </summary>
        private ScheduledItem resumeItem;
        private ProcessFlow repairProcess;
        private bool isBusy;
        /// <summary>
        /// NaN after a state reset, until the first failure starts.
        /// </summary>
        private double busyStartTime;
        /// <summary>
        /// minWait starts at double.MaxValue and maxWait at double.MinValue after a statistics
        /// reset, so the first completed failure sets both.
        /// </summary>
        private double minWait;
        private double maxWait;
        private int entryCount;
        private double totalWait;
        /// <summary>
        /// Durations are measured from the later of busyStartTime and this time, so a failure that
        /// spans a statistics reset counts only its time after the reset.
        /// </summary>
        private double statisticsStartTime;

        /// <summary>
        /// The pending queue is built on the run space context's RouteSet, which also creates and
        /// releases the queue items.
        /// </summary>
        public TokenWaitBehavior(ObjectRunSpace parent, SimulationRun run, Element element) : base(parent, run, element)
        {
            failureElement = (FailureElement)Definition;
            pendingTokens = new LinkedQueue<PendingToken>(GetRunSpaceContext().RouteSet);
            resumeItem = GetRunSpaceContext().GetModelRecord().CreateScheduledItem();
            resumeItem.IsActive(false);
            resumeItem.Handler(new BreakpointHandler(OnResumeItemFired));
        }

        public void ArriveFailToken(TokenRunSpace token, FailTokenWaitAction waitAction)
        {
            // A token queues even while the behavior is idle if others are already waiting.
            // Between a repair and the resume item firing, IsBusy is false but the queue is not
            // empty, and starting at once would jump ahead of those tokens.
            if (IsBusy || pendingTokens.Count() > 0)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.FailTokenWaitingTrace, HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                QueueItem<PendingToken> item = GetRunSpaceContext().RouteSet.CreateItem(new PendingToken(token, waitAction));
                // The enqueue time is the token's current simulation time.
                pendingTokens.Enqueue(item, token.GetTimeSource().GetCurrentTime());
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.FailTokenQueueLengthTrace, HierarchicalName, pendingTokens.Count);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
            }
            else
            {
                StartFailure(token, waitAction, false);
            }
        }

        private void StartFailure(TokenRunSpace token, FailTokenWaitAction waitAction, bool resumed)
        {
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.FailureStartedTrace, HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            // The entry is counted and the start time stored before IsBusy is set, so the
            // statistics getters see a consistent in-progress failure.
            SetEntryCount(GetEntryCount() + 1);
            SetBusyStartTime(GetTimeSource().GetCurrentTime());
            IsBusy = true;
            // The parent's resource state, when it has one, is told that a failure has begun;
            // CompleteRepair ends it.
            if (ParentObjectRunSpace2.GetResourceState() != null)
            {
                ParentObjectRunSpace2.GetResourceState().BeginFailure();
            }
            if (failureProcess != null)
            {
                // The process token inherits the triggering token's parent link, entity, active
                // resource and table rows.
                TokenRunSpace processToken = failureProcess.CreateToken(token, null, token.ParentLink, token.Parent, token.GetEntity(), token.ActiveResource, token.TableRows);
                if (waitAction == FailTokenWaitAction.WaitUntilOnFailedProcessCompleted)
                {
                    // Subscribing makes the triggering token wait until the failure process token
                    // completes; otherwise both go on independently.
                    token.Subscribe(processToken, null);
                }
                failureProcess.ExecuteToken(processToken);
            }
            // The triggering token leaves through the primary exit; resumed tells the exit whether
            // the token had been queued.
            token.simulationHost.PrimaryExit.Proceed(token, resumed);
        }

        private void OnResumeItemFired(ScheduledItem item)
        {
            // Scheduled only when the queue was not empty. Initialize cancels the item whenever it
            // drains the queue, so a dequeue always finds a token.
            QueueItem<PendingToken> next = pendingTokens.Dequeue();
            TokenRunSpace token = next.GetValue().Token;
            FailTokenWaitAction waitAction = next.GetValue().WaitAction;
            // The queue item goes back to the RouteSet before the failure starts; only the token
            // and its wait action are kept.
            GetRunSpaceContext().RouteSet.ReleaseItem(next);
            StartFailure(token, waitAction, true);
        }

        public void CompleteRepair(TokenRunSpace token, RepairTokenWaitAction waitAction)
        {
            // A repair counts only while a failure is active. Otherwise the token is traced and
            // passed on without any change of state.
            if (IsBusy)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.RepairStartedTrace, HierarchicalName);
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                IsBusy = false;
                // Example: a failure started at 40 and statistics were reset at 50; a repair at 70
                // records 70 - max(40, 50) = 20.
                double waitTime = GetTimeSource().GetCurrentTime() - Math.Max(GetBusyStartTime(), statisticsStartTime);
                if (waitTime < minWait)
                {
                    minWait = waitTime;
                }
                if (waitTime > maxWait)
                {
                    maxWait = waitTime;
                }
                totalWait += waitTime;
                if (ParentObjectRunSpace2.GetResourceState() != null)
                {
                    ParentObjectRunSpace2.GetResourceState().EndFailure();
                }
                if (pendingTokens.Count() > 0)
                {
                    // The next queued failure is started by resumeItem through the time source
                    // rather than inside this call, so this repair finishes first.
                    GetTimeSource().Schedule(resumeItem);
                }
                if (repairProcess != null)
                {
                    TokenRunSpace processToken = repairProcess.CreateToken(token, null, token.ParentLink, token.Parent, token.GetEntity(), token.ActiveResource, token.TableRows);
                    if (waitAction == RepairTokenWaitAction.WaitUntilOnRepairedProcessCompleted)
                    {
                        token.Subscribe(processToken, null);
                    }
                    repairProcess.ExecuteToken(processToken);
                }
                // The repair token passes on with resumed false, whether or not it subscribed to
                // the repair process.
                token.simulationHost.PrimaryExit.Proceed(token, false);
                return;
            }
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.RepairNotFailedTrace, HierarchicalName);
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            token.simulationHost.PrimaryExit.Proceed(token, false);
        }

        public bool IsBusy
        {
            get { return isBusy; }
            private set { isBusy = value; }
        }

        public double GetBusyStartTime()
        {
            return busyStartTime;
        }

        private void SetBusyStartTime(double value)
        {
            busyStartTime = value;
        }

        public override void GetReportedStatistics(IStatisticsArchive archive)
        {
            if (IsReportable())
            {
                // Statistics are flagged by whether any failure has been counted since the last
                // statistics reset.
                StatisticFlag flag = GetEntryCount() > 0 ? StatisticFlag.Member1 : StatisticFlag.Member0;
                string subject = StatisticSubject.Failure;
                string category = QueueStatisticNames.FailureTime;
                archive.ReportStatistic(category, StatisticGroup.NumberEntered, subject, this, (double)GetEntryCount(), null, flag, UnitType.Unspecified);
                archive.ReportStatistic(category, StatisticGroup.AverageTime, subject, this, GetAverageWait(), null, flag, UnitType.Time);
                archive.ReportStatistic(category, StatisticGroup.MinimumTime, subject, this, GetMinWait(), null, flag, UnitType.Time);
                archive.ReportStatistic(category, StatisticGroup.MaximumTime, subject, this, GetMaxWait(), null, flag, UnitType.Time);
            }
        }

        public double GetMinWait()
        {
            // Minimum over completed failures, also compared with the running failure's elapsed
            // time; NaN when nothing has been counted.
            double result = minWait;
            if (IsBusy)
            {
                double current = GetTimeSource().GetCurrentTime() - Math.Max(GetBusyStartTime(), statisticsStartTime);
                if (current < result)
                {
                    result = current;
                }
            }
            if (GetEntryCount() > 0)
            {
                return result;
            }
            return double.NaN;
        }

        public double GetMaxWait()
        {
            // Maximum counterpart of GetMinWait, also taking the running failure into account.
            double result = maxWait;
            if (IsBusy)
            {
                double current = GetTimeSource().GetCurrentTime() - Math.Max(GetBusyStartTime(), statisticsStartTime);
                if (current > result)
                {
                    result = current;
                }
            }
            if (GetEntryCount() > 0)
            {
                return result;
            }
            return double.NaN;
        }

        public int GetEntryCount()
        {
            return entryCount;
        }

        private void SetEntryCount(int value)
        {
            entryCount = value;
        }

        public double GetAverageWait()
        {
            // Example: completed failures total 10, the current one has run 5, and the entry count
            // is 3, which includes the current one; the average is (10 + 5) / 3 = 5.
            double total = totalWait;
            if (IsBusy)
            {
                double current = GetTimeSource().GetCurrentTime() - Math.Max(GetBusyStartTime(), statisticsStartTime);
                total += current;
            }
            if (GetEntryCount() > 0)
            {
                return total / GetEntryCount();
            }
            return double.NaN;
        }

        public override void Initialize(bool resetState, bool resetStatistics)
        {
            base.Initialize(resetState, resetStatistics);
            if (resetState)
            {
                // A state reset makes the behavior idle and forgets when the last failure began.
                IsBusy = false;
                SetBusyStartTime(double.NaN);
                // The queue is drained on a state reset, and a resume item already scheduled is
                // cancelled as well, as Clear does.
                GetTimeSource().Cancel(resumeItem);
                pendingTokens.Drain(QueueRanking.FirstInFirstOut);
                // The processes are resolved again on every state reset; an element that does not
                // resolve leaves the field null, and that step is then skipped.
                failureProcess = ElementResolver.ResolveSpecificElement<ProcessFlow>(this, failureElement.GetFailureProcess(), false, false);
                repairProcess = ElementResolver.ResolveSpecificElement<ProcessFlow>(this, failureElement.GetRepairProcess(), false, false);
            }
            if (resetStatistics)
            {
                // A failure still active when statistics reset is counted as the first entry,
                // since its post-reset duration will be recorded at repair.
                SetEntryCount(IsBusy ? 1 : 0);
                minWait = double.MaxValue;
                maxWait = double.MinValue;
                totalWait = 0d;
                statisticsStartTime = GetTimeSource().GetCurrentTime();
            }
        }

        public override void Clear(ResultKind kind)
        {
            // Clearing cancels the pending resume and drops the resolved processes; a later state
            // reset resolves them again.
            GetTimeSource().Cancel(resumeItem);
            failureProcess = null;
            repairProcess = null;
            base.Clear(kind);
        }
    }
}
