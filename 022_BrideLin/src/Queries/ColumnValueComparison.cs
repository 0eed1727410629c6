/*
 * Comparison operators for column value filters, covering equality, ordering and text matching;
 * Equal is 0 and the default.
 */
namespace BrideLin.Queries
{
    public enum ColumnValueComparison
    {
        Equal,
        NotEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
        Contains,
        DoesNotContain,
        StartsWith,
        EndsWith
    }
}
