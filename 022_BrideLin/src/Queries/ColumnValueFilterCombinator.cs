/*
 * Logical combinator for column value filters; And is 0 and the default, and Or is 1.
 */
namespace BrideLin.Queries
{
    public enum ColumnValueFilterCombinator
    {
        And = 0,
        Or
    }
}
