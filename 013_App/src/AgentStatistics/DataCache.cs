using System;
using System.Collections.Generic;
using GalteZa.Extensions;

namespace AgentStatistics {
    /// <summary>
    /// Values the add-ins keep by name for one pass (an import of several tables, an export, a
    /// connection that has no run's cache). Disposing it disposes the kept values that are
    /// disposable and forgets them all.
    /// </summary>
    internal sealed class DataCache : IAddInDataCache, IGridDataOpenContext, IDisposable {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object GetNamedValue(string name) {
            lock (values) {
                return values.TryGetValue(name, out object value) ? value : null;
            }
        }

        public void SetNamedValue(string name, object value) {
            lock (values) {
                values[name] = value;
            }
        }

        public void Dispose() {
            List<object> kept;
            lock (values) {
                kept = new List<object>(values.Values);
                values.Clear();
            }
            foreach (object value in kept) {
                (value as IDisposable)?.Dispose();
            }
        }
    }
}
