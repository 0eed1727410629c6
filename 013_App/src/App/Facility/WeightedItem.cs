namespace App.Facility
{
    /// <summary>
    /// An item paired with the limit it was given, which the regulator's distribution orders the
    /// items by before it grants each its share.
    /// </summary>
    internal sealed class WeightedItem<TItem, TConstraint>
    {
        public WeightedItem(TItem item, TConstraint originalConstraint)
        {
            Item = item;
            OriginalConstraint = originalConstraint;
        }

        public TItem Item { get; }

        public TConstraint OriginalConstraint { get; }
    }
}
