namespace BrideLin.Queries
{
    /// <summary>
    /// Valid options for ordering query output rows
    /// </summary>
    public enum ColumnSortOrder
    {
        /// <summary>
        /// Ascending is zero and thus the default sort order.
        /// </summary>
        Ascending = 0,
        Descending = 1
    }
}
