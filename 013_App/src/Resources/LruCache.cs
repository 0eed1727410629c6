using System;
using System.Collections.Generic;

namespace Resources
{
    /// <summary>
    /// Keeps at most a fixed number of values by key; storing a new key when full drops the key
    /// used least recently. Reading or storing a key makes it the most recent. Safe to use from
    /// several threads.
    /// </summary>
    internal sealed class LruCache<TKey, TValue>
    {
        private readonly int capacity;
        private readonly object syncRoot = new object();
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> nodes = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        /// <summary>Least recent first, most recent last.</summary>
        private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new LinkedList<KeyValuePair<TKey, TValue>>();

        public LruCache(int capacity)
        {
            if (capacity < 1)
                throw new ArgumentOutOfRangeException(nameof(capacity));
            this.capacity = capacity;
        }

        /// <summary>Gets the value kept for the key, making it the most recent; false when there is none.</summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (syncRoot)
            {
                if (nodes.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> node))
                {
                    order.Remove(node);
                    order.AddLast(node);
                    value = node.Value.Value;
                    return true;
                }
                value = default(TValue);
                return false;
            }
        }

        /// <summary>Keeps the value for the key, replacing any kept before.</summary>
        public void Set(TKey key, TValue value)
        {
            lock (syncRoot)
            {
                Store(key, value);
            }
        }

        public void Add(TKey key, TValue value) => Set(key, value);

        /// <summary>Forgets the key.</summary>
        public void Remove(TKey key)
        {
            lock (syncRoot)
            {
                if (nodes.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> node))
                {
                    order.Remove(node);
                    nodes.Remove(key);
                }
            }
        }

        /// <summary>Forgets every key.</summary>
        public void Clear()
        {
            lock (syncRoot)
            {
                nodes.Clear();
                order.Clear();
            }
        }

        public int Count()
        {
            lock (syncRoot)
            {
                return nodes.Count;
            }
        }

        /// <summary>A copy of the kept entries, least recent first, so adding them in turn keeps their order.</summary>
        public IEnumerable<KeyValuePair<TKey, TValue>> Items()
        {
            lock (syncRoot)
            {
                return new List<KeyValuePair<TKey, TValue>>(order);
            }
        }

        /// <summary>
        /// The value kept for the key; otherwise the factory's value for the argument, which is kept
        /// unless <paramref name="doNotKeep"/> says not to (so a failed lookup is tried again next time).
        /// </summary>
        public TValue GetOrAdd<TArgument>(TKey key, Func<TArgument, TValue> factory, TArgument argument, Func<TValue, bool> doNotKeep)
        {
            if (TryGetValue(key, out TValue value))
                return value;
            value = factory(argument);
            if (doNotKeep == null || !doNotKeep(value))
                Set(key, value);
            return value;
        }

        private void Store(TKey key, TValue value)
        {
            if (nodes.TryGetValue(key, out LinkedListNode<KeyValuePair<TKey, TValue>> node))
            {
                order.Remove(node);
                nodes.Remove(key);
            }
            while (nodes.Count >= capacity)
            {
                LinkedListNode<KeyValuePair<TKey, TValue>> oldest = order.First;
                order.RemoveFirst();
                nodes.Remove(oldest.Value.Key);
            }
            nodes[key] = order.AddLast(new KeyValuePair<TKey, TValue>(key, value));
        }
    }
}
