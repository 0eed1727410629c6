/*
 * Three add-in kinds, numbered 0 to 2 by declaration order.
 */
namespace AddInDefinitions
{
    public enum AddInKind
    {
        Kind0,
        Kind1,
        Kind2
    }
}
