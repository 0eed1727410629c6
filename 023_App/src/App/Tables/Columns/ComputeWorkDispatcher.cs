/*
 * Runs compute work assignments through the base dispatcher, which is configured with a name,
 * interval and batch size. The core-usage rule and the actual dispatch are supplied as delegates.
 * Queries go to ListenerUri and commands to CallbackUri, both on QueueName. Each call uses a new
 * command client that is disposed afterwards. The endpoint properties are set after construction;
 * until they are, queries yield empty results and commands fail.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.DTO;
using App.Reports;
using RecordExport;

namespace App.Tables.Columns
{
    internal class ComputeWorkDispatcher : WorkDispatcherBase
    {
        private readonly Func<AssignedComputeWorkDTO, ComputeWorkOutcome> GetWorkCoreUsageFunc;
        private readonly Func<AssignedComputeWorkDTO, CancellationToken, Func<ICommand, Task<ICommandResult>>, Task> DispatchAssignedWorkFunc;
        private readonly ServerClient ServerClient;

        public ComputeWorkDispatcher(
            string name,
            ServerClient serverClient,
            TimeSpan interval,
            int batchSize,
            Func<AssignedComputeWorkDTO, ComputeWorkOutcome> getWorkCoreUsageFunc,
            Func<AssignedComputeWorkDTO, CancellationToken, Func<ICommand, Task<ICommandResult>>, Task> dispatchAssignedWorkFunc)
            : base(name, interval, batchSize)
        {
            this.GetWorkCoreUsageFunc = getWorkCoreUsageFunc;
            this.DispatchAssignedWorkFunc = dispatchAssignedWorkFunc;
            this.ServerClient = serverClient;
        }

        private ServerClient Publisher
        {
            get { return ServerClient; }
        }

        public Uri ListenerUri { get; set; }

        public Uri CallbackUri { get; set; }

        public string QueueName { get; set; }

        protected override async Task<QueryResult<TResult>> DoQuery<TResult>(IQuery<TResult> query)
        {
            // An unconfigured listener yields a result with null items instead of an exception.
            if (this.ListenerUri == null || this.QueueName == null)
            {
                return new QueryResult<TResult>((TResult[])null, null, null);
            }

            using (var connection = this.Publisher.CreateCommandClient(this.ListenerUri, this.QueueName, null))
            {
                var result = await connection.ExecuteAsync(query);
                return new QueryResult<TResult>(result.GetItems(), null, null);
            }
        }

        protected override async Task<ICommandResult> DoCommand<T>(T command)
        {
            if (this.CallbackUri == null || this.QueueName == null)
            {
                // Returned, not thrown, so callers get a failed result they can inspect.
                return new FailedCommandResult("Work listener is not configured correctly");
            }

            using (var connection = this.Publisher.CreateCommandClient(this.CallbackUri, this.QueueName, null, null))
            {
                // With CancellationToken.None, a command already sent is not cut short by the
                // dispatch's cancellation token.
                var result = await connection.ExecuteAsync(command, CancellationToken.None);
                return result;
            }
        }

        protected override ComputeWorkOutcome GetWorkCoreUsage(AssignedComputeWorkDTO workAssignment)
        {
            return this.GetWorkCoreUsageFunc(workAssignment);
        }

        protected override Task DispatchAssignedWork(AssignedComputeWorkDTO workAssignment, CancellationToken cancel)
        {
            // Passes DoCommand as the command sender, so dispatched work reports back through
            // CallbackUri and QueueName and is subject to the same configuration check.
            return this.DispatchAssignedWorkFunc(workAssignment, cancel, this.DoCommand<ICommand>);
        }
    }
}
