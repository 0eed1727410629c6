namespace App.ResourceLocations
{
    using System;

    /// <summary>
    /// A counted lock that marks a stretch of updates. While it is held, callers ask it whether an
    /// update is under way and skip their own refreshes; when the last holder lets go, the action
    /// given at construction runs once (the deferred refresh).
    /// </summary>
    internal sealed class UpdateLock
    {
        private readonly Action onReleased;
        private int count;

        public UpdateLock(Action onReleased)
        {
            this.onReleased = onReleased;
        }

        /// <summary>True while at least one holder holds the lock.</summary>
        public bool A() => count > 0;

        public bool IsLocked() => A();

        public bool IsUpdating() => A();

        public bool IsActive() => A();

        public bool IsHeld() => A();

        public bool IsNested() => A();

        /// <summary>Takes the lock; the release action runs when the matching B() brings the count back to zero.</summary>
        public void Take()
        {
            count++;
        }

        /// <summary>Lets go of the lock taken with Take(); the last release runs the release action.</summary>
        public void B()
        {
            if (count == 0)
                return;
            count--;
            if (count == 0)
                onReleased?.Invoke();
        }

        public void Release() => B();

        public void Exit() => B();

        /// <summary>Takes the lock for the life of the returned scope (use it in a using block).</summary>
        public UpdateScope b()
        {
            Take();
            return new UpdateScope(this);
        }

        public UpdateScope Acquire() => b();

        public UpdateScope BeginUpdate() => b();

        public UpdateScope Enter() => b();

        public UpdateScope Begin() => b();

        public UpdateScope Lock() => b();

        public UpdateScope CreateNest() => b();

        /// <summary>Holds an <see cref="UpdateLock"/> until disposed (a value: callers keep an optional one as UpdateScope?).</summary>
        public struct UpdateScope : IDisposable
        {
            private UpdateLock owner;

            internal UpdateScope(UpdateLock owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                UpdateLock held = owner;
                owner = null;
                held?.B();
            }
        }
    }
}
