/*
 * Holds one compile-time string constant named GridCode.
 */
namespace Configuration;
internal static class GridDefaults
{
    public const string GridCode = "G6";
}
