namespace App.Model
{
    /// <summary>
    /// A category name with its position in the order the categories are listed.
    /// </summary>
    internal sealed class CategoryPair<TName, TIndex>
    {
        public CategoryPair(TName categoryStr, TIndex index)
        {
            CategoryStr = categoryStr;
            Index = index;
        }

        public TName CategoryStr { get; }

        public TIndex Index { get; }
    }
}
