/*
 * Runs a background listener that keeps asking a command/query backend for compute work assigned
 * to one resource id, and runs each item it gets on the thread pool. The constructor starts
 * LaunchWorkItemListenerAsync. That method first waits on any tasks supplied by
 * GetInitialRunTasks, then loops: TryToGetMoreWorkAsync sends an AssignComputeWork command,
 * queries the assigned item and starts DispatchAssignedWork for it. Single-core work is kept in a
 * list capped at the worker size, while multi-core work is awaited on its own before the next
 * request. When no work comes back, the loop waits for the retry delay or until Wake completes the
 * shared signal. StopAsync and Dispose cancel the base token, and a registered callback then also
 * cancels the token given to running work while IsRunning is true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.Commands;
using BrideLin.DTO;
using BrideLin.Queries;
#pragma warning disable 1591

namespace App.Reports
{
    /// <summary>
    /// Base class for all worker listeners.
    /// </summary>
    internal abstract class WorkDispatcherBase : IDisposable
    { 
        /// <summary>
        /// Cancelled by StopAsync and Dispose; this ends the main loop and, through the callback
        /// registered in the constructor, can also cancel the internal source.
        /// </summary>
        private readonly CancellationTokenSource _baseCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Its token is passed to TryToGetMoreWorkAsync, Task.Run and DispatchAssignedWork, so
        /// cancelling it reaches work in flight; only ActualStopListening cancels it.
        /// </summary>
        private readonly CancellationTokenSource _internalCancellationTokenSource = new CancellationTokenSource();
        private readonly string _computeResourceId;
        private readonly TimeSpan _delayBetweenRetries;
        private readonly Task _workItemTask;
        /// <summary>
        /// Limit on tracked single-core tasks: WaitForAnyAsync blocks only once the running list
        /// holds this many.
        /// </summary>
        private readonly int _workerSize;
        /// <summary>
        /// Static, so IsTracingEnabled turns Log output on or off for every dispatcher in the
        /// process at once.
        /// </summary>
        private static bool _enableLogging;
        private bool _isDisposed;
        /// <summary>
        /// Read through IsRunning by ActualStopListening; when false, stopping still ends the loop
        /// but leaves the token of running work uncancelled.
        /// </summary>
        private bool _stopOnCancellationRequested = true;
        private bool _continueListening = true;

        /// <summary>
        /// Used by TryToGetMoreWorkAsync; the result's Data array is scanned for the first item
        /// with a non-default work type.
        /// </summary>
        protected abstract Task<QueryResult<TResult>> DoQuery<TResult>(IQuery<TResult> query);

        /// <summary>
        /// The result must report Succeeded and a CreatedId, which becomes the WorkItemId of the
        /// follow-up query.
        /// </summary>
        protected abstract Task<ICommandResult> DoCommand<T>(T command) where T : ICommand;

        /// <summary>
        /// Picks the branch in the main loop: MultiCore is awaited on its own, and any other value
        /// joins the single-core pool.
        /// </summary>
        protected abstract ComputeWorkOutcome GetWorkCoreUsage(AssignedComputeWorkDTO work);

        /// <summary>
        /// Runs inside Task.Run and receives the internal token, so it sees cancellation from
        /// ActualStopListening.
        /// </summary>
        protected abstract Task DispatchAssignedWork(AssignedComputeWorkDTO work, CancellationToken externalCancellationToken);

        /// <summary>
        /// Nested holder class that simply contains the task to play as an initial task and also the tasks that are currently running.
        /// </summary>
        public class InitialRunTasks : IEquatable<InitialRunTasks>
        {
            /// <summary>
            /// Awaited to completion before the listener requests any new work.
            /// </summary>
            private Task _multiCoreTask;

            /// <summary>
            /// Each entry is added to the running list, so these tasks count against the worker
            /// size.
            /// </summary>
            private Task[] _singleCoreTasks;

            public InitialRunTasks(Task task, Task[] SingleCoreTasks)
            {
                _multiCoreTask = task;
                _singleCoreTasks = SingleCoreTasks;
            }

            /// <summary>
            /// Compared in Equals and mixed into the hash, so a derived type that overrides it
            /// never equals a base instance holding the same tasks.
            /// </summary>
            protected virtual Type EqualityType
            {
                get { return typeof(InitialRunTasks); }
            }

            public Task MultiCoreTask
            {
                get { return _multiCoreTask; }
                set { _multiCoreTask = value; }
            }

            public Task[] SingleCoreTasks
            {
                get { return _singleCoreTasks; }
                set { _singleCoreTasks = value; }
            }

            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.Append("InitialRunTasks");
                sb.Append(" { ");
                if (AppendMembers(sb))
                {
                    sb.Append(' ');
                }

                sb.Append('}');
                return sb.ToString();
            }

            protected virtual bool AppendMembers(StringBuilder builder)
            {
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append("MultiCoreTask = ");
                builder.Append((object) MultiCoreTask);
                builder.Append(", SingleCoreTasks = ");
                // The array goes through the object overload, so its type name is printed rather
                // than its elements.
                builder.Append(SingleCoreTasks);
                return true;
            }

            public static bool operator ==(InitialRunTasks left, InitialRunTasks right)
            {
                // The reference check comes first so that two nulls compare equal; otherwise the
                // left side must be non-null before Equals is called on it.
                return object.ReferenceEquals(left, right) || left is object && left.Equals(right);
            }

            public static bool operator !=(InitialRunTasks left, InitialRunTasks right)
            {
                return !(left == right);
            }

            public override int GetHashCode()
            {
                // Hash combine: the type hash times -1521134295 plus the multi-core task hash,
                // times the same constant again, plus the array hash; arrays hash by reference, so
                // two arrays holding the same tasks give different hashes.
                return (((EqualityComparer<Type>.Default.GetHashCode(EqualityType) * -1521134295) + EqualityComparer<Task>.Default.GetHashCode(_multiCoreTask)) * -1521134295) + EqualityComparer<Task[]>.Default.GetHashCode(_singleCoreTasks);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as InitialRunTasks);
            }

            public virtual bool Equals(InitialRunTasks other)
            {
                // Equal when the reference is the same, or when EqualityType, the multi-core task
                // and the very same array instance all match, since arrays compare by reference.
                return !(other is null) && object.ReferenceEquals(this, other) || (!(other is null) && EqualityType == other.EqualityType && EqualityComparer<Task>.Default.Equals(_multiCoreTask, other._multiCoreTask) && EqualityComparer<Task[]>.Default.Equals(_singleCoreTasks, other._singleCoreTasks));
            }

            public virtual InitialRunTasks Clone()
            {
                // Shallow copy: the clone shares the same Task and the same array object.
                return new InitialRunTasks(this);
            }

            protected InitialRunTasks(InitialRunTasks original)
            {
                _multiCoreTask = original._multiCoreTask;
                _singleCoreTasks = original._singleCoreTasks;
            }

            public void Deconstruct(out Task task, out Task[] SingleCoreTasks)
            {
                task = MultiCoreTask;
                SingleCoreTasks = this.SingleCoreTasks;
            }
        }

        protected WorkDispatcherBase(string computeResourceId, TimeSpan retryDelay, int workerSize)
        {
            _computeResourceId = computeResourceId;
            _delayBetweenRetries = retryDelay;
            _workerSize = workerSize;
            // The signal must exist before the listener starts, because the loop can reach the
            // idle wait during this constructor call.
            _workSignal = CreateTaskCompletionSource();
            // The callback runs synchronously on whichever thread calls Cancel on the base source.
            _baseCancellationTokenSource.Token.Register(ActualStopListening);
            // Started from the base constructor, so GetInitialRunTasks and the abstract members
            // can run before a derived constructor body has finished; the task is kept so
            // StopAsync can await it.
            _workItemTask = LaunchWorkItemListenerAsync(_baseCancellationTokenSource.Token, _internalCancellationTokenSource.Token);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to stop on cancellation requests.
        /// </summary>
        public bool IsRunning
        {
            // Despite the name, this returns the stop-on-cancellation flag, which defaults to
            // true.
            get { return _stopOnCancellationRequested; }
            set { _stopOnCancellationRequested = value; }
        }

        private void ActualStopListening()
        {
            if (IsRunning)
            {
                _internalCancellationTokenSource.Cancel();
            }
        }

        protected virtual Task<InitialRunTasks> GetInitialRunTasks()
        {
            // The default of null is read by the listener as nothing to wait for.
            return Task.FromResult<InitialRunTasks>(null);
        }

        public static bool IsTracingEnabled
        {
            get { return _enableLogging; }
            set { _enableLogging = value; }
        }

        public static void Log(string message)
        {
            if (IsTracingEnabled)
            {
                // Prefixes a UTC time with milliseconds, for example "[14:03:07.125] message".
                Console.WriteLine($"[{DateTime.UtcNow:HH:mm:ss.fff}] {message}");
            }
        }

        /// <summary>
        /// Main processing thread. Will wait for signals, then actually do the processing.
        /// </summary>
        /// <param name="baseToken">The base cancellation token. We'll register to allow us to clean up our task.</param>
        /// <param name="internalToken">The internal cancellation token. Will be handled by the internal source.</param>
        /// <returns>The equivalent task.</returns>
        private async Task LaunchWorkItemListenerAsync(CancellationToken baseToken, CancellationToken internalToken)
        {
            // Get our initial run tasks
            var initialRunTasks = await GetInitialRunTasks();
            // Only a capacity hint; WaitForAnyAsync is what enforces the limit.
            var listOfTasksRunning = new List<Task>(_workerSize);

            if (initialRunTasks?.MultiCoreTask != null)
            {
                Log("Waiting for existing multi-core task to finish...");
                // This await is outside the loop's try, so a fault here ends the listener and is
                // rethrown from StopAsync's await.
                await initialRunTasks.MultiCoreTask;
                Log("Existing multi-core task finished");
            }

            if (initialRunTasks?.SingleCoreTasks != null)
            {
                foreach (var singleCoreTask in initialRunTasks.SingleCoreTasks)
                {
                    listOfTasksRunning.Add(singleCoreTask);
                }
            }

            Log($"Waiting for {listOfTasksRunning.Count} existing single core tasks to finish...");
            // Removes at most one finished task, and only at capacity: with a worker size of 2 and
            // 3 initial tasks, it waits for one and leaves 2 in the list.
            await WaitForAnyAsync(listOfTasksRunning).ConfigureAwait(false);
            Log("Existing single core tasks finished");

            // Run the main loop
            while (!baseToken.IsCancellationRequested)
            {
                try
                {
                    // Never returns a null result; when no work is available it returns NoWork
                    // with a null task, which selects the idle wait below.
                    var assignResult = await TryToGetMoreWorkAsync(internalToken).ConfigureAwait(false);
                    if (assignResult.RunTask != null)
                    {
                        // Any outcome other than MultiCore is handled as single-core.
                        if (assignResult.CoreUsage != ComputeWorkOutcome.MultiCore)
                        {
                            // Add, then wait: with a worker size of 4, the first three adds return
                            // at once, and the fourth waits for one task to finish and drops it,
                            // so at most 4 single-core tasks run together.
                            listOfTasksRunning.Add(assignResult.RunTask);
                            Log("Waiting for single core task to finish...");
                            await WaitForAnyAsync(listOfTasksRunning).ConfigureAwait(false);
                            Log("Single core task finished");
                        }
                        else
                        {
                            // Single-core tasks already in the list keep running while the loop
                            // waits here.
                            Log("Waiting for multi-core task to finish...");
                            // A failure other than cancellation is traced and the loop carries on.
                            await assignResult.RunTask.ConfigureAwait(false);
                            Log("Multi-core task finished");
                        }
                    }
                    else
                    {
                        // Wait for either the completion event to be true (e.g. Task Completion Source has a result)
                        // or for a certain amount of time
                        await Task.WhenAny(
                            _workSignal.Task,
                            Task.Delay(_delayBetweenRetries, baseToken)).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // After a failure, the loop retries the assignment immediately, without the
                    // retry delay.
                    Trace.WriteLine($"Exception while running compute work. Message: {ex.Message}. Stack: {ex.StackTrace}");
                }
            }
        }

        private async Task WaitForAnyAsync(List<Task> listOfTasksRunning)
        {
            // When _workerSize is zero or less, an empty list reaches Task.WhenAny, which throws
            // ArgumentException.
            if (listOfTasksRunning.Count >= _workerSize)
            {
                var taskFinished = await Task.WhenAny(listOfTasksRunning).ConfigureAwait(false);
                // Only the finished task is removed; if it faulted, its exception is not observed
                // here.
                listOfTasksRunning.Remove(taskFinished);
            }
        }

        /// <summary>
        /// Checks to see if there is work to get, and tries to take it. If successful, starts a new task
        /// to carry out the work, otherwise returns null as the work task.
        /// </summary>
        /// <returns></returns>
        private async Task<AssignAndStartWorkResult> TryToGetMoreWorkAsync(CancellationToken internalToken)
        {
            try
            {
                // Each attempt first asks the backend to assign work to this resource, then reads
                // that work back by the created id.
                var commandResult = await DoCommand(new AssignComputeWork
                {
                    ComputeResourceId = _computeResourceId
                }).ConfigureAwait(false);

                if (commandResult.Succeeded)
                {
                    var queryResult = await DoQuery(new GetAssignedComputeWork
                    {
                        ComputeResourceId = _computeResourceId,
                        WorkItemId = commandResult.CreatedId
                    }).ConfigureAwait(false);

                    // A null or empty result is only traced, and the method falls through to
                    // return NoWork.
                    if (queryResult.Data is null || queryResult.Data.Length == 0)
                    {
                        Trace.WriteLine($"Attempting to get work for '{commandResult.CreatedId} and {_computeResourceId}, but got nothing back");
                    }

                    if (queryResult.Data != null)
                    {
                        foreach (var assignedComputeWorkDto in queryResult.Data)
                        {
                            // Items whose work type is the default value are skipped; the first
                            // remaining item is started and returned, so each call dispatches at
                            // most one item.
                            if (assignedComputeWorkDto.ComputeWorkType == default)
                            {
                                continue;
                            }

                            var assignedWorkCoreUsage = GetWorkCoreUsage(assignedComputeWorkDto);

                            async Task localTask()
                            {
                                Log("Calling DispatchAssignedWork()...");
                                await DispatchAssignedWork(assignedComputeWorkDto, internalToken).ConfigureAwait(false);
                                Log("Finished DispatchAssignedWork()");
                            }

                            // If the internal token is already cancelled, Task.Run returns a
                            // cancelled task; awaiting it in the multi-core branch throws
                            // OperationCanceledException, which the loop swallows.
                            var localWorkTask = Task.Run(() => localTask(), internalToken);
                            return new AssignAndStartWorkResult(localWorkTask, assignedWorkCoreUsage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the command, the query or GetWorkCoreUsage yields NoWork, so the
                // loop falls back to the idle wait.
                Trace.WriteLine($"Exception when attempting to assign compute work. Message: {ex.Message}. Stack: {ex.StackTrace}");
            }

            // If we get here, we have no work to do.
            return new AssignAndStartWorkResult(null, ComputeWorkOutcome.NoWork);
        }

        /// <summary>
        /// Result of one assignment attempt: a null RunTask means nothing was started, and
        /// CoreUsage is then NoWork.
        /// </summary>
        private struct AssignAndStartWorkResult : IEquatable<AssignAndStartWorkResult>
        {
            private Task _runTask;

            private ComputeWorkOutcome _computeWorkCoreUsage;

            public AssignAndStartWorkResult(Task task, ComputeWorkOutcome computeWorkCoreUsage)
            {
                _runTask = task;
                _computeWorkCoreUsage = computeWorkCoreUsage;
            }

            public Task RunTask
            {
                get { return _runTask; }
                set { _runTask = value; }
            }

            public ComputeWorkOutcome CoreUsage
            {
                get { return _computeWorkCoreUsage; }
                set { _computeWorkCoreUsage = value; }
            }

            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.Append("AssignAndStartWorkResult");
                sb.Append(" { ");
                if (PrintMembers(sb))
                {
                    sb.Append(' ');
                }

                sb.Append('}');
                return sb.ToString();
            }

            private bool PrintMembers(StringBuilder builder)
            {
                builder.Append("RunTask = ");
                builder.Append((object) RunTask);
                builder.Append(", CoreUsage = ");
                builder.Append(CoreUsage.ToString());
                return true;
            }

            public static bool operator ==(AssignAndStartWorkResult left, AssignAndStartWorkResult right)
            {
                return (left.Equals(right));
            }

            public static bool operator !=(AssignAndStartWorkResult left, AssignAndStartWorkResult right)
            {
                return !(left == right);
            }

            public override int GetHashCode()
            {
                // Same combine as InitialRunTasks: the task hash times -1521134295 plus the
                // outcome's hash.
                return (EqualityComparer<Task>.Default.GetHashCode(_runTask) * -1521134295) + EqualityComparer<ComputeWorkOutcome>.Default.GetHashCode(_computeWorkCoreUsage);
            }

            public override bool Equals(object obj)
            {
                return obj is AssignAndStartWorkResult result && Equals(result);
            }

            public bool Equals(AssignAndStartWorkResult other)
            {
                return EqualityComparer<Task>.Default.Equals(_runTask, other._runTask) && EqualityComparer<ComputeWorkOutcome>.Default.Equals(_computeWorkCoreUsage, other._computeWorkCoreUsage);
            }

            public void Deconstruct(out Task task, out ComputeWorkOutcome computeWorkCoreUsage)
            {
                task = RunTask;
                computeWorkCoreUsage = CoreUsage;
            }
        }

        /// <summary>
        /// Allowed to subclasses to say that there was some work to do so we should try to get some work
        /// </summary>
        public void Wake()
        {
            // Exchange atomically installs a fresh uncompleted source and hands the old one to
            // exactly one caller, so each source gets SetResult once. The source was created with
            // RunContinuationsAsynchronously, so the listener's continuation does not run inside
            // Wake's caller.
            var tcs = Interlocked.Exchange(ref _workSignal, CreateTaskCompletionSource());
            tcs.SetResult(null);
        }

        // This operates as a signal that is initially clear
        private TaskCompletionSource<object> _workSignal;

        // PRIVATE
        private static TaskCompletionSource<object> CreateTaskCompletionSource() =>
            new TaskCompletionSource<object>(
                TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Calling this method stops listening to receive work.
        /// </summary>
        /// <returns></returns>
        public async Task StopAsync()
        {
            // Once disposed, this returns without awaiting the listener.
            if (_isDisposed)
            {
                return;
            }

            // Cancel runs ActualStopListening synchronously through the registration.
            _baseCancellationTokenSource?.Cancel();
            // The listener ends only after its current await returns, for example a running
            // multi-core task that ignores the token.
            await _workItemTask;
        }

        /// <summary>
        /// Returns a boolean indicating if we are disposed
        /// </summary>
        protected bool IsDisposed => _isDisposed;

        /// <summary>
        /// Gets or sets a value indicating whether to continue listening.
        /// </summary>
        public bool IsListening
        {
            get { return _continueListening; }
            set { _continueListening = value; }
        }

        /// <summary>
        /// Disposes off the object.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Set before cancelling, so a repeated call returns at once.
            _isDisposed = true;

            // Written straight to the console, whatever IsTracingEnabled is set to.
            Console.WriteLine("Disposing ComputeWorkListenerBase...");

            // Cancel comes before Dispose so the registered callback runs and the loop sees
            // cancellation; the listener task is not awaited here.
            _baseCancellationTokenSource?.Cancel();
            _baseCancellationTokenSource?.Dispose();
        }
    }
}
