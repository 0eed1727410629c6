namespace App.ResourceLocations
{
    using System;

    /// <summary>
    /// A stretch during which a setting of a list holds another value (its change events off, say):
    /// the value is set on entering, the previous one put back on leaving, and then the action given
    /// runs once (a single reset in place of a notice per change).
    /// </summary>
    internal static class ListChangeScope
    {
        public static IDisposable Enter<TTarget, TValue>(TTarget target, TValue value, TValue previous, Action<TTarget, TValue> setter, Action<TTarget> onLeave)
        {
            setter(target, value);
            return new Scope<TTarget, TValue>(target, previous, setter, onLeave);
        }

        private sealed class Scope<TTarget, TValue> : IDisposable
        {
            private readonly TTarget target;
            private readonly TValue previous;
            private readonly Action<TTarget, TValue> setter;
            private readonly Action<TTarget> onLeave;
            private bool left;

            public Scope(TTarget target, TValue previous, Action<TTarget, TValue> setter, Action<TTarget> onLeave)
            {
                this.target = target;
                this.previous = previous;
                this.setter = setter;
                this.onLeave = onLeave;
            }

            public void Dispose()
            {
                if (left)
                    return;
                left = true;
                setter(target, previous);
                onLeave?.Invoke(target);
            }
        }
    }
}
