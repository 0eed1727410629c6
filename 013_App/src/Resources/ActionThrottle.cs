using System;
using System.Threading;

namespace Resources
{
    /// <summary>
    /// Runs an action at most once per interval however often it is asked for: the first request
    /// starts the interval and later requests within it are folded into that one run, which is
    /// posted back to the synchronization context the request came from. While the throttle is
    /// held (BeginHold), requests only mark the action as wanted; the last release runs it then.
    /// </summary>
    internal sealed class ActionThrottle
    {
        private readonly Action action;
        private readonly TimeSpan interval;
        private readonly object sync = new object();
        private Timer timer;
        private SynchronizationContext context;
        private bool scheduled;
        private bool pending;
        private int holders;

        public ActionThrottle(Action action, TimeSpan interval)
        {
            this.action = action;
            this.interval = interval;
        }

        /// <summary>Asks for the action to run.</summary>
        public void Request()
        {
            lock (this.sync)
            {
                if (this.holders > 0)
                {
                    this.pending = true;
                    return;
                }
                this.Schedule();
            }
        }

        /// <summary>Holds back the action until the returned scope is disposed.</summary>
        public IDisposable BeginHold()
        {
            lock (this.sync)
            {
                this.holders++;
            }
            return new Hold(this);
        }

        private void Release()
        {
            lock (this.sync)
            {
                this.holders--;
                if (this.holders > 0 || !this.pending)
                    return;
                this.pending = false;
                this.Schedule();
            }
        }

        private void Schedule()
        {
            if (this.scheduled)
                return;
            this.scheduled = true;
            this.context = SynchronizationContext.Current;
            if (this.timer == null)
                this.timer = new Timer(_ => this.Elapsed(), null, Timeout.Infinite, Timeout.Infinite);
            this.timer.Change(this.interval, Timeout.InfiniteTimeSpan);
        }

        private void Elapsed()
        {
            SynchronizationContext target;
            lock (this.sync)
            {
                this.scheduled = false;
                target = this.context;
                this.context = null;
                if (this.holders > 0)
                {
                    this.pending = true;
                    return;
                }
            }
            if (target != null)
                target.Post(_ => this.action(), null);
            else
                this.action();
        }

        private sealed class Hold : IDisposable
        {
            private ActionThrottle owner;

            public Hold(ActionThrottle owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                ActionThrottle held = this.owner;
                this.owner = null;
                held?.Release();
            }
        }
    }
}
