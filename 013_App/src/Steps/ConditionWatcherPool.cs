/*
 * Recycles condition watchers through a singly linked free list threaded through NextWatcher.
 * Acquire reuses the most recently released watcher before it allocates a new one.
 */
using App.Storage;
using App.Tokens;

namespace Steps
{
    internal class ConditionWatcherPool
    {
        private ConditionWatcher freeWatchers;

        public ConditionWatcher Acquire(TokenRunSpace token, ExpressionProperty condition)
        {
            ConditionWatcher watcher;
            if (freeWatchers == null)
            {
                watcher = new ConditionWatcher();
            }
            else
            {
                watcher = freeWatchers;
                freeWatchers = watcher.NextWatcher;
                // Cleared so the watcher handed out no longer points into the free list.
                watcher.NextWatcher = null;
            }
            watcher.Attach(token, condition);
            return watcher;
        }

        public void Release(ConditionWatcher watcher)
        {
            watcher.Release();
            watcher.NextWatcher = freeWatchers;
            freeWatchers = watcher;
        }
    }
}
