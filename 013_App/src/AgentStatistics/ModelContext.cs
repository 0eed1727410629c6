namespace AgentStatistics
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The services of one open model (or of the program): values kept under a key, each built by
    /// its factory on first request (the model's list properties, step and steering definitions,
    /// caches, the UI synchronization context), and on/off flags that loading and running consult.
    /// Disposing it disposes the values it keeps that are disposable.
    /// </summary>
    internal sealed class ModelContext : IDisposable
    {
        private readonly Dictionary<ModelKeys, object> values = new Dictionary<ModelKeys, object>();
        private readonly HashSet<Switch> switches = new HashSet<Switch>();
        private readonly HashSet<Flag> flags = new HashSet<Flag>();
        private readonly HashSet<Options> options = new HashSet<Options>();
        private readonly object syncRoot = new object();

        /// <summary>The kinds of values a model context keeps.</summary>
        public enum ModelKeys
        {
            BuiltInFunctions,
            ExperimentationAddIns,
            Fixed,
            GridDataExporters,
            GridExporterHandles,
            GridProviders,
            Link,
            ModelViewStateKey,
            ModelsPhysicalHost,
            NodeList,
            ObjectList,
            PropertyGridMainThreadContext,
            ReplenishmentPolicyDefinitions,
            ReplenishmentPolicyFactories,
            SelectionRuleDefinitions,
            SelectionRuleTypes,
            StepDefinitionCache,
            StepDefinitions,
            StockQuant,
            StringList,
            SynchronizationContextKey,
            ThumbnailSourceKey,
            Token,
            TransporterList,
            TravelSteeringDefinitions,
            TravelSteeringTypes,
            dQB,
            dQD,
            dQE,
            dQI,
            dQJ,
            dQK,
            dQM,
            dQR,
            dQS,
            dQY,
            dQZ,
            dQb,
            dQc,
            dQd,
            dQf,
            dQj,
            dQk,
            dQl,
            dQm,
            dQr,
            dQt,
            dQw,
            dQy,
            dqB,
            dqd,
            /// <summary>The application's log, where a model's scripts write their messages (LogFactory).</summary>
            LogSink,
        }

        /// <summary>On/off switches of a model context.</summary>
        public enum Switch
        {
            dqF,
            dqe,
            dqg,
        }

        /// <summary>States that loading sets and its callers check.</summary>
        public enum Flag
        {
            LoadAborted,
        }

        /// <summary>Options that change how a model is read.</summary>
        public enum Options
        {
            AllowInvalidPropertyNames,
        }

        /// <summary>Where a model's scripts hash is handed when its scripts' network access is turned off.</summary>
        public ScriptsHashRecord ScriptsHash { get; } = new ScriptsHashRecord();

        /// <summary>Keeps the last scripts hash handed to it.</summary>
        public sealed class ScriptsHashRecord
        {
            private string hash;

            public void SetHash(string value)
            {
                hash = value;
            }
        }

        /// <summary>The value kept under the key, or the default of T when there is none (or it is of another type).</summary>
        public T A<T>(ModelKeys key)
        {
            lock (syncRoot)
            {
                return values.TryGetValue(key, out object value) && value is T typed ? typed : default(T);
            }
        }

        /// <summary>Keeps the value under the key, replacing what was there.</summary>
        public void A<T>(ModelKeys key, T value)
        {
            lock (syncRoot)
            {
                values[key] = value;
            }
        }

        /// <summary>The value kept under the key; on first request the factory builds it and it is kept.</summary>
        public T A<T>(ModelKeys key, Func<ModelContext, T> factory)
        {
            lock (syncRoot)
            {
                if (values.TryGetValue(key, out object value) && value is T typed)
                    return typed;
            }
            T created = factory(this);
            lock (syncRoot)
            {
                // A factory may itself have stored the value (a definition that registers itself).
                if (values.TryGetValue(key, out object value) && value is T typed)
                    return typed;
                values[key] = created;
            }
            return created;
        }

        /// <summary>Keeps the value under the key; a null value clears it, so the next request builds it anew.</summary>
        public void A(ModelKeys key, object value) => A<object>(key, value);

        public T Get<T>(ModelKeys key) => A<T>(key);

        public T Find<T>(ModelKeys key) => A<T>(key);

        public T GetValue<T>(ModelKeys key) => A<T>(key);

        public T GetExtraInfo<T>(ModelKeys key) => A<T>(key);

        public void Set<T>(ModelKeys key, T value) => A(key, value);

        public void SetValue<T>(ModelKeys key, T value) => A(key, value);

        public T GetOrCreate<T>(ModelKeys key, Func<ModelContext, T> factory) => A(key, factory);

        public T GetOrAdd<T>(ModelKeys key, Func<ModelContext, T> factory) => A(key, factory);

        public T GetLibraryElements<T>(ModelKeys key, Func<ModelContext, T> factory) => A(key, factory);

        public T FindOrCreateDefinition<T>(ModelKeys key, Func<ModelContext, T> factory) => A(key, factory);

        /// <summary>True when the switch is on.</summary>
        public bool IsOn(Switch key)
        {
            lock (syncRoot)
            {
                return switches.Contains(key);
            }
        }

        public void SetSwitch(Switch key, bool on)
        {
            lock (syncRoot)
            {
                if (on)
                    switches.Add(key);
                else
                    switches.Remove(key);
            }
        }

        public void SetFlag(Flag flag, bool on)
        {
            lock (syncRoot)
            {
                if (on)
                    flags.Add(flag);
                else
                    flags.Remove(flag);
            }
        }

        public bool IsFlagSet(Flag flag)
        {
            lock (syncRoot)
            {
                return flags.Contains(flag);
            }
        }

        public void SetFlag(Options option, bool on)
        {
            lock (syncRoot)
            {
                if (on)
                    options.Add(option);
                else
                    options.Remove(option);
            }
        }

        public bool IsFlagSet(Options option)
        {
            lock (syncRoot)
            {
                return options.Contains(option);
            }
        }

        public void Dispose()
        {
            List<IDisposable> disposables = new List<IDisposable>();
            lock (syncRoot)
            {
                foreach (object value in values.Values)
                {
                    if (value is IDisposable disposable)
                        disposables.Add(disposable);
                }
                values.Clear();
            }
            foreach (IDisposable disposable in disposables)
                disposable.Dispose();
        }
    }
}
