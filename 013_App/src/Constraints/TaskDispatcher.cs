/*
 * Lets the calendar run on a worker task while the thread that built the dispatcher, the owner,
 * services the commands the worker sends. Handoff goes through two one-slot collections:
 * SendCommand adds a command and blocks until the owner adds a reply, so the worker waits while
 * the owner acts. ProcessCommands is the owner's loop; when it must return to its caller, it parks
 * the command in pendingCommand, and ResumeProcessing later releases the worker by replying with
 * it. On the owner thread, Post runs the action inline, while RequestReset, Dispatch and Flush
 * send nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using App.ResourceLocations;
using App.OwnerGantt;

namespace Constraints {
   internal class TaskDispatcher : IDisposable {
  readonly  AgentStatistics.CalendarCore calendar;
   readonly  int ownerThreadId;

   readonly  BlockingCollection<Command2> commands = new BlockingCollection<Command2>(1);
   readonly  BlockingCollection<Command2> replies = new BlockingCollection<Command2>(1);
   CancellationTokenSource cancellationSource;
   Task workerTask;
   int workerThreadId = -1;
   /// <summary>
   /// Set when the owner returns without replying; the worker stays blocked in SendCommand until
   /// ResumeProcessing adds this command to replies.
   /// </summary>
   Command2? pendingCommand;
   Action startAction;
   bool isRegistered;
  CancellationTokenRegistration cancellationRegistration;
   public TaskDispatcher(AgentStatistics.CalendarCore calendar) {
         this.calendar = calendar;
         ownerThreadId = Thread.CurrentThread.ManagedThreadId;
      }

      private bool IsOwnerThread() {
         return Thread.CurrentThread.ManagedThreadId == ownerThreadId;
      }
      public bool IsWorkerThread() {
         return Thread.CurrentThread.ManagedThreadId == workerThreadId;
      }

      /// <summary>
      /// Returns at once if cancellation was already requested; otherwise both the reply wait and
      /// the final check throw OperationCanceledException when the token is cancelled meanwhile.
      /// </summary>
      private void SendCommand(Command2 command) {
         var source = cancellationSource;
         if (source?.Token.IsCancellationRequested == true) {
            return;
         }

         commands.Add(command);
         replies.Take(source?.Token ?? default);
         source?.Token.ThrowIfCancellationRequested();
      }

      public bool RunOnWorker(Action action) {
         startAction = action;
         StartWorker();

         return ProcessCommands(true);
      }

      private void StartWorker() {
         // The worker waits on started, so workerTask and cancellationSource are published before
         // startAction runs.
         var started = new TaskCompletionSource<bool>();
         var cancellation = new CancellationTokenSource();
         Interlocked.Exchange(ref cancellationSource, cancellation);

         var task = TaskRunner.A(() => {
            try {
               _ = Interlocked.Exchange(ref workerThreadId, Thread.CurrentThread.ManagedThreadId);
               started.Task.Wait();
               startAction?.Invoke();
               // Blocks the worker after startAction until the owner replies, which RunOnWorker
               // leaves to a later ResumeProcessing.
               SendCommand(new Command2(CommandKind.Resume));
               calendar.RunOnCurrentThread(cancellation.Token);
            } finally {
               // Exit ends the owner's loop, which then waits on the task and rethrows its
               // failure.
               commands.Add(new Command2(CommandKind.Exit), cancellation.Token);
            }
         }, cancellation.Token);

         Interlocked.Exchange(ref workerTask, task);
         started.SetResult(true);
      }
      /// <summary>
      /// Exit waits on the worker and rethrows its first inner exception with its original stack
      /// trace.
      /// </summary>
      private bool ProcessCommands(bool stopOnResume = false) {
         while (true) {
            var command = commands.Take();
            switch (command.Kind()) {
               case CommandKind.Exit:
                  try {
                     workerTask?.Wait();
                  } catch (AggregateException ade) {
                     ExceptionDispatchInfo.Capture(ade.InnerException ?? ade).Throw();
                  }

                  break;
               case CommandKind.Execute:
                  command.Node().Handler().Invoke(command.Node());

                  break;
               case CommandKind.Reset:
                  calendar.Reset();

                  break;
               case CommandKind.RunAction:
                  command.Callback()();

                  break;
               default:
                  break;
            }

            if (command.Kind() is CommandKind.Exit) {
               break;
            }

            // && binds tighter than ||, so stopOnResume only qualifies Resume; a stopped calendar
            // or a Flush parks any command.
            if (!calendar.IsRunning() || command.Kind() is CommandKind.Flush || command.Kind() is CommandKind.Resume && stopOnResume) {
               pendingCommand = command;

               break;
            } else {
               replies.Add(command);
            }
         }
         // A true result means the calendar stopped with calendar.r() true and the worker was
         // stopped; false leaves the worker blocked or finished.
         if (!calendar.IsRunning() && calendar.r()) {
            StopWorker();

            return true;
         }

         return false;
      }
      /// <summary>
      /// The first call's token is registered once, and later tokens are ignored. Without a parked
      /// command this starts a new worker, which reruns any stored startAction.
      /// </summary>
      public bool ResumeProcessing(CancellationToken cancellationToken = default) {
         if (!isRegistered) {
            isRegistered = true;
            cancellationRegistration = cancellationToken.Register(OnCancellationRequested);
         }

         if (workerTask != null && pendingCommand != null) {
            calendar.ClearPause();
            var command = pendingCommand.Value;
            pendingCommand = null;

            replies.Add(command);
         } else {
            StartWorker();
         }

         return ProcessCommands(false);
      }

      /// <summary>
      /// Off the owner thread this throws OperationCanceledException right after cancelling. On the
      /// owner thread it waits, swallowing cancellation and the given error, while other failures
      /// propagate.
      /// </summary>
      private void StopWorker(Exception error = null) {
         if (workerTask == null) {
            return;
         }

         cancellationSource?.Cancel();

         if (!IsOwnerThread()) {
            cancellationSource?.Token.ThrowIfCancellationRequested();
         }

         try {
            workerTask?.Wait();
         } catch (OperationCanceledException) {
         } catch (AggregateException ade) when ((ade.InnerException is OperationCanceledException) || (ade.InnerException == error)) {
         }
      }

      public bool RequestReset() {
         if (!IsOwnerThread()) {
            SendCommand(new Command2(CommandKind.Reset));

            return true;
         }

         return false;
      }
      public void Shutdown(Exception error = null) {
         if (IsOwnerThread()) {
            StopWorker(error);
         }
      }
      /// <summary>
      /// On other threads this blocks until the owner has run the action; the using statement
      /// allows HTx to be null.
      /// </summary>
      public void Post(Action action) {
         if (IsOwnerThread()) {
            action();
         } else {
            using (calendar.HTx?.StartRunThreadWait()) {
               SendCommand(new Command2(CommandKind.RunAction, action));
            }
         }
      }
      public bool Dispatch(AgentStatistics.ScheduledItem item) {
         if (!item.IsCancelled() && !IsOwnerThread()) {
            SendCommand(new Command2(CommandKind.Execute, item));
            return true;
         }

         return false;
      }
      public bool IsOnOwnerThread() {
         return IsOwnerThread();
      }
      /// <summary>
      /// The owner parks Flush and returns from its loop, so this call blocks until
      /// ResumeProcessing replies.
      /// </summary>
      public void Flush() {
         if (!IsOwnerThread()) {
            using (calendar.HTx?.StartRunThreadWait()) {
               SendCommand(new Command2(CommandKind.Flush));
            }
         }
      }
      /// <summary>
      /// With support null, the null-conditional comparison gives false, so only
      /// calendar.SetupLock.A() decides; Dispatch then refuses the cancelled item.
      /// </summary>
      public static void CompleteIfIdle(AgentStatistics.CalendarCore.QueueContents kind, TaskDispatcher support, AgentStatistics.CalendarCore calendar, AgentStatistics.ScheduledItem item) {
         if (kind == AgentStatistics.CalendarCore.QueueContents.dpG && (support?.IsOwnerThread() == false || calendar.SetupLock.A())) {
            item.IsCancelled(true);
         }
      }

      /// <summary>
      /// Calls from other threads do nothing; Task.Dispose throws unless the worker task has
      /// completed.
      /// </summary>
      public void Dispose() {
         if (IsOwnerThread()) {
            if (isRegistered) { cancellationRegistration.Dispose(); }
            workerTask?.Dispose();
            cancellationSource?.Dispose();
            workerTask = null;
            cancellationSource = null;
            commands.Dispose();
            replies.Dispose();
         }
      }
      private void OnCancellationRequested() {
         cancellationSource.Cancel();
      }

      readonly struct Command2 {
        readonly CommandKind kind;
        readonly AgentStatistics.ScheduledItem node;
        readonly Action callback;
        public Command2(CommandKind kind, AgentStatistics.ScheduledItem node = null) {
            this.kind = kind;
            this.node = node;
            callback = null;
         }
         public Command2(CommandKind kind, Action callback) {
            this.kind = kind;
            node = null;
            this.callback = callback;
         }
         public readonly CommandKind Kind() {
            return kind;
         }
         public readonly AgentStatistics.ScheduledItem Node() {
            return node;
         }
         public readonly Action Callback() {
            return callback;
         }
      }

      /// <summary>
      /// Flush and Resume have no case in the switch; they only decide whether ProcessCommands
      /// parks the command.
      /// </summary>
      enum CommandKind {
         Reset, Execute, Flush, RunAction, Resume, Exit
      }

   }
}
