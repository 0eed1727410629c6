using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AddInLoader
{
    /// <summary>
    /// Keeps the task made for a key, so later requests for the same key share it instead of
    /// making another. The factory runs only when the key has no entry, or its entry has outlived
    /// the span it was added with. A task that failed stays cached like any other until its entry
    /// is dropped.
    /// </summary>
    internal class TaskCache<T> : IDisposable
        where T : Task
    {
        private readonly object lockObject = new object();
        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>(StringComparer.Ordinal);

        private sealed class Entry
        {
            public T Task;
            public DateTime ExpiresUtc;
        }

        /// <summary>
        /// Returns the cached task for the key, or the one the factory makes, which is then kept
        /// for the given span.
        /// </summary>
        public T GetOrAddAsync(string key, Func<T> factory, TimeSpan span)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

            lock (lockObject)
            {
                DateTime now = DateTime.UtcNow;
                if (entries.TryGetValue(key, out Entry entry) && entry.ExpiresUtc > now)
                    return entry.Task;

                T task = factory();
                entries[key] = new Entry { Task = task, ExpiresUtc = now + span };
                return task;
            }
        }

        public void Dispose()
        {
            lock (lockObject)
            {
                entries.Clear();
            }
        }
    }
}
