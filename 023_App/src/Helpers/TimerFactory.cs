/*
 * Creates a one-shot timer that runs a callback once after a timeout. Each Touch restarts the
 * countdown, and Dispose stops it.
 */
using System;
using System.Threading;

namespace Helpers
{
    /// <summary>
    /// Set lazy timer, one which will fire after a period of time
    /// passes, but otherwise can be reset to put off its execution.
    /// </summary>
    internal static class TimerFactory
    {
        public static Csv.ITouchable Create(TimeSpan timeout, Action cont)
        {
            return new ResettableTimer(timeout, cont);
        }

        private class ResettableTimer : Csv.ITouchable
        {
            private readonly Action callback;
            private readonly TimeSpan timeout;
            private readonly Timer timer;
            private readonly object sync = new object();
            private volatile bool disposed;
            private volatile bool fired;

            public ResettableTimer(TimeSpan timeout, Action cont)
            {
                this.timeout = timeout;
                this.callback = cont;
                // A period of -1 ms disables repeating, so the timer elapses at most once per due
                // time.
                this.timer = new Timer(this.OnElapsed, null, this.timeout, TimeSpan.FromMilliseconds(-1));
            }

            private void OnElapsed(object _)
            {
                // The fired flag limits the callback to a single run. The timer then disposes
                // itself, so later Touch calls do nothing.
                if (!this.disposed && !this.fired)
                {
                    this.fired = true;
                    this.callback();
                }
                this.Dispose();
            }

            public void Touch()
            {
                // Touch and Dispose share the lock, so Change is never called after Dispose has
                // released the timer.
                lock (this.sync)
                {
                    if (!this.disposed)
                        this.timer.Change(this.timeout, TimeSpan.FromMilliseconds(-1));
                }
            }

            public void Dispose()
            {
                lock (this.sync)
                {
                    this.disposed = true;
                    this.timer.Dispose();
                }
            }
        }
    }
}
