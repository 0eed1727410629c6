using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using App.ResourceLocations;

namespace AgentStatistics
{
    /// <summary>
    /// The run's clock and event calendar. Time is kept in hours from the run's start date. Future
    /// events wait in a heap ordered by due time; events due at the current time wait in three
    /// lists that run in order: immediate, current and deferred. Each event runs its item's
    /// handler; a pooled item goes back to the item pool after its handler.
    /// </summary>
    internal class CalendarCore
    {
        /// <summary>
        /// What the queue holds: dpf every event, dpG an interactive run that bypasses display
        /// data, where idle items may be completed at once.
        /// </summary>
        public enum QueueContents
        {
            dpf = 0,
            dpG = 1,
        }

        /// <summary>
        /// Where an event due now is placed among the events of the current time.
        /// </summary>
        public enum EventPriority
        {
            Immediate = 0,
            Normal = 1,
            Deferred = 2,
            Late = 3,
        }

        public enum ClockMode
        {
            Run = 0,
            Step = 1,
            StepInto = 2,
        }

        /// <summary>
        /// Called between batches of events while the calendar runs.
        /// </summary>
        public delegate void Callback();

        private readonly DateTime startDateTime;
        private readonly DateTime endDateTime;
        private bool isInfinite;
        private double endTime;
        private readonly Func<bool> tryStartNext;
        private readonly QueueContents queueContents;

        private readonly ScheduledItemQueue futureEvents = new ScheduledItemQueue();
        private readonly LinkedList<ScheduledItem> immediateEvents = new LinkedList<ScheduledItem>();
        private readonly LinkedList<ScheduledItem> currentEvents = new LinkedList<ScheduledItem>();
        private readonly LinkedList<ScheduledItem> deferredEvents = new LinkedList<ScheduledItem>();
        private readonly Dictionary<ScheduledItem, LinkedListNode<ScheduledItem>> currentNodes = new Dictionary<ScheduledItem, LinkedListNode<ScheduledItem>>();
        private readonly Queue<Action> postedActions = new Queue<Action>();
        private readonly object postedLock = new object();
        private readonly ItemPool itemPool;

        private double now;
        private ulong sequence;
        private int generation;
        private bool started;
        private bool running;
        private bool finished;
        private bool pauseRequested;
        private bool stopRequested;
        private bool hasAgents;
        private Action haltContinuation;
        private object breakSource;
        private ClockMode mode = ClockMode.Run;
        private ModelingMode modelingMode = ModelingMode.Standard;
        private int eventsBetweenCallbacks = int.MaxValue;
        private int runThreadId = -1;
        private int scriptDepth;

        /// <summary>
        /// The item whose handler is running; the item pool never hands it out while it runs.
        /// </summary>
        public ScheduledItem RunningItem;

        /// <summary>
        /// The run's performance monitor, or null when the run is not profiled.
        /// </summary>
        public Resources.PerformanceMonitor HTx;

        /// <summary>
        /// Held while the run is reset or set up.
        /// </summary>
        public readonly UpdateLock SetupLock = new UpdateLock(null);

        public CalendarCore(DateTime startTime, DateTime endTime, bool isInfinite, Func<bool> tryStartNext, QueueContents queueContents)
        {
            startDateTime = startTime;
            endDateTime = endTime;
            this.isInfinite = isInfinite;
            this.endTime = isInfinite ? double.PositiveInfinity : (endTime - startTime).TotalHours;
            this.tryStartNext = tryStartNext;
            this.queueContents = queueContents;
            itemPool = new ItemPool(this);
        }

        #region Time

        /// <summary>
        /// The current time in hours from the run's start.
        /// </summary>
        public double d() => now;

        public double GetCurrentTime() => now;

        public double CurrentTime() => now;

        public double GetTime() => now;

        public double GetNow() => now;

        public double GetObjectTraceFormat() => now;

        public double GetTraceSink() => now;

        /// <summary>
        /// The current date and time.
        /// </summary>
        public DateTime e() => ToDateTime(now);

        public DateTime CurrentDateTime() => e();

        public DateTime GetCurrentDateTime() => e();

        /// <summary>
        /// The run's start date.
        /// </summary>
        public DateTime f() => startDateTime;

        public DateTime GetStartDateTime() => startDateTime;

        public DateTime GetRunStartTime() => startDateTime;

        /// <summary>
        /// True when the run has no ending time.
        /// </summary>
        public bool E() => isInfinite;

        public bool IsInfinite() => isInfinite;

        /// <summary>
        /// The ending time in hours from the start.
        /// </summary>
        public double g() => endTime;

        public double EndTime() => endTime;

        /// <summary>
        /// Sets the ending time in hours from the start; no event due after it runs.
        /// </summary>
        public void SetEndTime(double time)
        {
            endTime = time;
        }

        /// <summary>
        /// Sets whether the run has no ending time; a finite run ends at its ending time.
        /// </summary>
        public void SetInfinite(bool isInfinite)
        {
            this.isInfinite = isInfinite;
        }

        public DateTime ToDateTime(double time) => startDateTime.AddHours(time);

        /// <summary>
        /// The date of a time in hours, when it falls within the dates a DateTime can hold.
        /// </summary>
        public bool TryGetDateTime(double time, out DateTime result)
        {
            double maximum = (DateTime.MaxValue - startDateTime).TotalHours;
            double minimum = (DateTime.MinValue - startDateTime).TotalHours;
            if (double.IsNaN(time) || time > maximum || time < minimum)
            {
                result = DateTime.MinValue;
                return false;
            }
            result = ToDateTime(time);
            return true;
        }

        public DateTime GetDate() => e().Date;

        public double GetHourOfDay() => e().TimeOfDay.TotalHours;

        /// <summary>
        /// The due time of the next animation frame: the next event's time, or now when nothing is
        /// pending.
        /// </summary>
        public double NextFrameTime()
        {
            if (HasCurrentEvents() || futureEvents.Count == 0)
            {
                return now;
            }
            return Math.Min(futureEvents.Peek().DueTime(), endTime);
        }

        /// <summary>
        /// Counts the events run so far; views compare it to skip refreshes when nothing ran.
        /// </summary>
        public int H() => generation;

        public int GetGeneration() => generation;

        #endregion

        #region State

        public bool HasStarted() => started;

        /// <summary>
        /// True while the event loop runs.
        /// </summary>
        public bool IsRunning() => running;

        /// <summary>
        /// True once the run reached its ending time or ran out of events.
        /// </summary>
        public bool r() => finished;

        public bool IsFinished() => finished;

        /// <summary>
        /// True once a stop was requested; the run does not go on after it.
        /// </summary>
        public bool IsStopRequested() => stopRequested;

        public bool IsPauseRequested() => pauseRequested;

        public bool IsBreakRequested() => pauseRequested && breakSource != null;

        /// <summary>
        /// What asked for the pending break, a breakpoint or a step; null when none.
        /// </summary>
        public object BreakSource => breakSource;

        public ClockMode GetMode() => mode;

        public bool IsStepping() => mode != ClockMode.Run;

        public ModelingMode GetModelingMode() => modelingMode;

        public Resources.PerformanceMonitor Profiler => HTx;

        /// <summary>
        /// True when the calendar may be changed from this thread now: the loop is not running, or
        /// runs on this thread.
        /// </summary>
        public bool CanChangeFromThisThread() => !running || runThreadId == Thread.CurrentThread.ManagedThreadId;

        /// <summary>
        /// Throws TException when the calendar is reached from another thread while it runs,
        /// outside a script scope.
        /// </summary>
        public void l<TException>() where TException : Exception, new()
        {
            if (!CanChangeFromThisThread() && scriptDepth == 0)
            {
                throw new TException();
            }
        }

        public void ValidateAsyncPropertyAccessorUse<TException>() where TException : Exception, new()
        {
            l<TException>();
        }

        /// <summary>
        /// Allows reaching the calendar from a script's thread until the scope is disposed.
        /// </summary>
        public IDisposable BeginScriptScope()
        {
            Interlocked.Increment(ref scriptDepth);
            return new ScriptScope(this);
        }

        private sealed class ScriptScope : IDisposable
        {
            private CalendarCore owner;

            public ScriptScope(CalendarCore owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                if (owner != null)
                {
                    Interlocked.Decrement(ref owner.scriptDepth);
                    owner = null;
                }
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// The pool the run's items come from.
        /// </summary>
        public ItemPool a() => itemPool;

        public ItemPool GetItemPool() => itemPool;

        public ItemPool GetScheduledItemPool() => itemPool;

        #endregion

        #region Scheduling

        /// <summary>
        /// Queues an item at its due time. An item due now or earlier joins the current events.
        /// </summary>
        public void A(ScheduledItem item)
        {
            if (item.IsLinked())
            {
                return;
            }
            if (item.DueTime() <= now)
            {
                Enqueue(item, EventPriority.Normal);
                return;
            }
            item.IsCancelled(false);
            item.Sequence(++sequence);
            item.IsLinked(true);
            futureEvents.Add(item);
        }

        public void Schedule(ScheduledItem item) => A(item);

        public void ScheduleAt(ScheduledItem item) => A(item);

        public void b(ScheduledItem item) => A(item);

        /// <summary>
        /// Queues an item among the events of the current time.
        /// </summary>
        public void e(ScheduledItem item) => Enqueue(item, EventPriority.Normal);

        public void c(ScheduledItem item) => Enqueue(item, EventPriority.Normal);

        public void ScheduleNow(ScheduledItem item) => Enqueue(item, EventPriority.Normal);

        /// <summary>
        /// Queues an item ahead of every event of the current time.
        /// </summary>
        public void ScheduleImmediate(ScheduledItem item) => Enqueue(item, EventPriority.Immediate);

        public void EnqueueFirst(ScheduledItem item) => Enqueue(item, EventPriority.Immediate);

        /// <summary>
        /// Queues an item after the current time's other events, so it sees their outcome.
        /// </summary>
        public void D(ScheduledItem item) => Enqueue(item, EventPriority.Deferred);

        public void C(ScheduledItem item) => Enqueue(item, EventPriority.Deferred);

        public void E(ScheduledItem item) => Enqueue(item, EventPriority.Deferred);

        public void ScheduleDeferred(ScheduledItem item) => Enqueue(item, EventPriority.Deferred);

        public void ScheduleLast(ScheduledItem item) => Enqueue(item, EventPriority.Late);

        public void ScheduleEnd(ScheduledItem item) => Enqueue(item, EventPriority.Late);

        public void ScheduleAtEnd(ScheduledItem item, EventPriority priority) => Enqueue(item, priority);

        public void ScheduleWithPriority(ScheduledItem item, EventPriority priority) => Enqueue(item, priority);

        /// <summary>
        /// Queues the item unless it is queued already.
        /// </summary>
        public void ScheduleOnce(ScheduledItem item, EventPriority priority)
        {
            if (!item.IsLinked())
            {
                Enqueue(item, priority);
            }
        }

        /// <summary>
        /// Runs handler with state at the current time, through a pooled item.
        /// </summary>
        public void ScheduleCallback(object state, BreakpointHandler handler, EventPriority priority)
        {
            ScheduledItem item = itemPool.Rent();
            item.State(state);
            item.Handler(handler);
            item.IsPooled(true);
            Enqueue(item, priority);
        }

        /// <summary>
        /// Takes the item off the calendar and queues it again at its due time.
        /// </summary>
        public void Reschedule(ScheduledItem item)
        {
            F(item);
            A(item);
        }

        /// <summary>
        /// Takes the item off the calendar; an item not queued is left as it is.
        /// </summary>
        public void F(ScheduledItem item)
        {
            if (item == null || !item.IsLinked())
            {
                return;
            }
            if (currentNodes.TryGetValue(item, out LinkedListNode<ScheduledItem> node))
            {
                node.List.Remove(node);
                currentNodes.Remove(item);
            }
            else
            {
                futureEvents.Remove(item);
            }
            item.IsLinked(false);
            item.IsCancelled(true);
        }

        public void Cancel(ScheduledItem item) => F(item);

        public void Unschedule(ScheduledItem item) => F(item);

        public void Remove(ScheduledItem item) => F(item);

        private void Enqueue(ScheduledItem item, EventPriority priority)
        {
            if (item.IsLinked())
            {
                return;
            }
            item.DueTime(now);
            item.IsCancelled(false);
            item.Sequence(++sequence);
            item.IsLinked(true);
            LinkedListNode<ScheduledItem> node;
            switch (priority)
            {
                case EventPriority.Immediate:
                    node = immediateEvents.AddLast(item);
                    break;
                case EventPriority.Normal:
                    node = currentEvents.AddLast(item);
                    break;
                default:
                    node = deferredEvents.AddLast(item);
                    break;
            }
            currentNodes[item] = node;
        }

        private bool HasCurrentEvents()
        {
            return immediateEvents.Count > 0 || currentEvents.Count > 0 || deferredEvents.Count > 0;
        }

        #endregion

        #region Posted actions

        /// <summary>
        /// Runs the action at the current time from the calendar's loop; it runs at once when the
        /// calendar may be changed from this thread. Always accepted.
        /// </summary>
        public bool Post(Action action)
        {
            if (CanChangeFromThisThread())
            {
                action();
                return true;
            }
            lock (postedLock)
            {
                postedActions.Enqueue(action);
            }
            return true;
        }

        /// <summary>
        /// Hands the action to the calendar's loop, as Post does. Without an action the run is asked
        /// to pause at the current time.
        /// </summary>
        public void PostOrPause(Action action)
        {
            if (action == null)
            {
                pauseRequested = true;
                return;
            }
            Post(action);
        }

        /// <summary>
        /// Starts the action at the current time once the loop runs: the token start waits for the
        /// pause to be taken. Accepted only while a pause or break is pending.
        /// </summary>
        public bool TryDefer(Action action, object state)
        {
            if (!pauseRequested)
            {
                return false;
            }
            lock (postedLock)
            {
                postedActions.Enqueue(action);
            }
            return true;
        }

        private void RunPostedActions()
        {
            while (true)
            {
                Action action;
                lock (postedLock)
                {
                    if (postedActions.Count == 0)
                    {
                        return;
                    }
                    action = postedActions.Dequeue();
                }
                action();
            }
        }

        #endregion

        #region Run control

        /// <summary>
        /// Sets the modelling mode of the run.
        /// </summary>
        public void SetModelingMode(ModelingMode modelingMode)
        {
            this.modelingMode = modelingMode;
        }

        /// <summary>
        /// Sets how many events run between two callbacks.
        /// </summary>
        public void SetEventsBetweenCallbacks(int eventsBetweenCallbacks)
        {
            this.eventsBetweenCallbacks = eventsBetweenCallbacks <= 0 ? int.MaxValue : eventsBetweenCallbacks;
        }

        /// <summary>
        /// Empties every queue and puts the time back to zero.
        /// </summary>
        public void Reset()
        {
            foreach (ScheduledItem item in new List<ScheduledItem>(currentNodes.Keys))
            {
                F(item);
            }
            while (futureEvents.Count > 0)
            {
                F(futureEvents.Peek());
            }
            lock (postedLock)
            {
                postedActions.Clear();
            }
            now = 0d;
            generation = 0;
            started = false;
            finished = false;
            pauseRequested = false;
            stopRequested = false;
            haltContinuation = null;
            breakSource = null;
            mode = ClockMode.Run;
        }

        /// <summary>
        /// Tells the clock whether the run has agents. An infinite run without agents is over once
        /// its calendar is empty; one with agents waits for them.
        /// </summary>
        public void SetHasAgents(bool hasAgents)
        {
            this.hasAgents = hasAgents;
        }

        /// <summary>
        /// Asks the run to pause after the current event. The continuation, when given, runs when
        /// the run is resumed; the source is what asked for the break.
        /// </summary>
        public bool RequestHalt(Action continuation, object source = null)
        {
            pauseRequested = true;
            breakSource = source;
            haltContinuation += continuation;
            return true;
        }

        /// <summary>
        /// Asks the run to end after the current event.
        /// </summary>
        public void RequestStop(object source)
        {
            stopRequested = true;
            pauseRequested = true;
            breakSource = source;
        }

        /// <summary>
        /// Clears a pending pause so the run can go on.
        /// </summary>
        public void ClearPause()
        {
            pauseRequested = false;
            breakSource = null;
            Action continuation = haltContinuation;
            haltContinuation = null;
            continuation?.Invoke();
        }

        /// <summary>
        /// Runs one event, or all the events of the current time when none is due now, then pauses.
        /// </summary>
        public void StepOnce()
        {
            mode = ClockMode.Step;
            try
            {
                ClearPause();
                RunLoop(null, 1, CancellationToken.None, null, 1);
            }
            finally
            {
                mode = ClockMode.Run;
            }
        }

        /// <summary>
        /// Runs until the given time, then pauses there.
        /// </summary>
        public void RunUntil(double time)
        {
            ClearPause();
            RunLoop(null, int.MaxValue, CancellationToken.None, null, int.MaxValue, time);
        }

        /// <summary>
        /// Runs the calendar until the run ends, a pause is requested or the token is cancelled,
        /// calling back every eventsBetweenCallbacks events and at least once per interval.
        /// </summary>
        public void RunWithCallbacks(Callback callback, int eventsBetweenCallbacks, CancellationToken cancellationToken, TimeSpan? minimumCallbackInterval, ModelingMode modelingMode)
        {
            this.modelingMode = modelingMode;
            SetEventsBetweenCallbacks(eventsBetweenCallbacks);
            ClearPause();
            RunLoop(callback, this.eventsBetweenCallbacks, cancellationToken, minimumCallbackInterval, int.MaxValue);
        }

        /// <summary>
        /// Runs the calendar on the calling thread until the run ends, pauses or the token is
        /// cancelled.
        /// </summary>
        public void RunOnCurrentThread(CancellationToken cancellationToken)
        {
            RunLoop(null, eventsBetweenCallbacks, cancellationToken, null, int.MaxValue);
        }

        /// <summary>
        /// Runs the action with the clock held for set-up; no event runs during it.
        /// </summary>
        public void RunHeld(Action action)
        {
            using (SetupLock.b())
            {
                action();
            }
        }

        /// <summary>
        /// Ends the run: nothing further runs and the queues are emptied.
        /// </summary>
        public void EndRun()
        {
            stopRequested = true;
            finished = true;
            foreach (ScheduledItem item in new List<ScheduledItem>(currentNodes.Keys))
            {
                F(item);
            }
            while (futureEvents.Count > 0)
            {
                F(futureEvents.Peek());
            }
        }

        /// <summary>
        /// Gives the posted actions a chance to run during a long event.
        /// </summary>
        public void Yield()
        {
            if (CanChangeFromThisThread())
            {
                RunPostedActions();
            }
        }

        public void j() => Yield();

        public void CheckInterrupt() => Yield();

        private void RunLoop(Callback callback, int eventsPerCallback, CancellationToken cancellationToken, TimeSpan? minimumCallbackInterval, int maximumEvents, double untilTime = double.PositiveInfinity)
        {
            if (running || stopRequested)
            {
                return;
            }
            running = true;
            started = true;
            runThreadId = Thread.CurrentThread.ManagedThreadId;
            int sinceCallback = 0;
            int eventsRun = 0;
            Stopwatch sinceCallbackTime = Stopwatch.StartNew();
            try
            {
                while (!cancellationToken.IsCancellationRequested && !pauseRequested && !stopRequested && eventsRun < maximumEvents)
                {
                    RunPostedActions();
                    ScheduledItem item = NextItem(untilTime);
                    if (item == null)
                    {
                        break;
                    }
                    ExecuteItem(item);
                    eventsRun++;
                    if (callback != null && (++sinceCallback >= eventsPerCallback || (minimumCallbackInterval.HasValue && sinceCallbackTime.Elapsed >= minimumCallbackInterval.Value)))
                    {
                        sinceCallback = 0;
                        sinceCallbackTime.Restart();
                        callback();
                    }
                }
                RunPostedActions();
            }
            finally
            {
                running = false;
                runThreadId = -1;
            }
            callback?.Invoke();
        }

        /// <summary>
        /// The next item to run, moving the clock to its time; null when the run ended or the next
        /// event lies beyond untilTime, where the clock then stops.
        /// </summary>
        private ScheduledItem NextItem(double untilTime)
        {
            while (true)
            {
                LinkedList<ScheduledItem> list = immediateEvents.Count > 0 ? immediateEvents : currentEvents.Count > 0 ? currentEvents : deferredEvents.Count > 0 ? deferredEvents : null;
                if (list != null)
                {
                    ScheduledItem current = list.First.Value;
                    list.RemoveFirst();
                    currentNodes.Remove(current);
                    current.IsLinked(false);
                    return current;
                }
                // A run with no end is over, as with an empty calendar, once it holds only an item
                // of Temporary status: the animation frame, which schedules itself again each frame.
                if (futureEvents.Count == 0 || isInfinite && futureEvents.Count == 1 && futureEvents.Peek().Status() == BreakpointKind.Temporary)
                {
                    // An empty calendar may still start the next candidate run of a plan.
                    if (tryStartNext != null && tryStartNext() && (HasCurrentEvents() || futureEvents.Count > 0))
                    {
                        continue;
                    }
                    if (!isInfinite)
                    {
                        now = Math.Max(now, Math.Min(endTime, untilTime));
                        finished = now >= endTime;
                    }
                    else
                    {
                        finished = !hasAgents;
                    }
                    return null;
                }
                double due = futureEvents.Peek().DueTime();
                if (due > untilTime || due > endTime)
                {
                    now = Math.Max(now, Math.Min(untilTime, endTime));
                    finished = now >= endTime;
                    return null;
                }
                ScheduledItem next = futureEvents.Pop();
                next.IsLinked(false);
                now = Math.Max(now, due);
                return next;
            }
        }

        private void ExecuteItem(ScheduledItem item)
        {
            if (item.IsCancelled())
            {
                return;
            }
            ScheduledItem previous = RunningItem;
            RunningItem = item;
            try
            {
                generation++;
                Constraints.TaskDispatcher.CompleteIfIdle(queueContents, null, this, item);
                if (!item.IsCancelled())
                {
                    item.Handler()?.Invoke(item);
                }
            }
            finally
            {
                RunningItem = previous;
                if (item.IsPooled() && !item.IsLinked())
                {
                    itemPool.Return(item);
                }
            }
        }

        #endregion
    }
}
