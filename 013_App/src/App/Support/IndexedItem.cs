namespace App.Support
{
    /// <summary>
    /// Immutable pair of an index and the item at it; the slot list numbers the model's objects
    /// with it. A class, so a lookup that finds none gives null.
    /// </summary>
    internal sealed class IndexedItem<TIndex, THost>
    {
        public IndexedItem(TIndex index, THost host)
        {
            this.Index = index;
            this.Host = host;
        }

        public TIndex Index { get; }

        public THost Host { get; }
    }
}
