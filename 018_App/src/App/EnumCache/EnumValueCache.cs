/*
 * Caches the int values of each enum type, filling an entry on first request. A single lock covers
 * both the lookup and the insert, so concurrent callers for a type share one array.
 */
using System;
using System.Collections.Generic;

namespace App.EnumCache
{
    internal class EnumValueCache
    {
        private readonly Dictionary<Type, int[]> typeValueCache = new Dictionary<Type, int[]>();
        private readonly object syncRoot = new object();

        public Dictionary<Type, int[]> TypeValueCache() => this.typeValueCache;

        public object SyncRoot() => this.syncRoot;

        public int[] GetEnumValues(Type v)
        {
            lock (this.SyncRoot())
            {
                int[] numArray;
                if (!this.TypeValueCache().TryGetValue(v, out numArray))
                {
                    // The cast to int[] only works for enums whose underlying type is int. The
                    // cached array is handed to every caller, so callers must not modify it.
                    numArray = (int[]) Enum.GetValues(v);
                    this.TypeValueCache()[v] = numArray;
                }
                return numArray;
            }
        }
    }
}
