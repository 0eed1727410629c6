using System.Collections;
using System.Collections.Generic;

using App.Storage;

namespace App.Collections
{
    /// <summary>
    /// The stock locations chosen in one storage for one put-away or removal, each with the
    /// quantity taken from it. Kept in a <see cref="SamplePool"/>: Initialize binds it to the
    /// storage that fills it, Reset empties it before it goes back.
    /// </summary>
    internal class PooledSample : IEnumerable<StockQuantSelection>
    {
        private readonly List<StockQuantSelection> selections = new List<StockQuantSelection>();
        private StorageRunSpaceBase owner;

        internal void Initialize(StorageRunSpaceBase storage)
        {
            owner = storage;
        }

        internal void Reset()
        {
            selections.Clear();
            owner = null;
        }

        /// <summary>The storage the selection was made in; null once it is back in the pool.</summary>
        public StorageRunSpaceBase GetOwner() => owner;

        public void Add(StockQuantSelection selection)
        {
            selections.Add(selection);
        }

        public IEnumerator<StockQuantSelection> GetEnumerator() => selections.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
