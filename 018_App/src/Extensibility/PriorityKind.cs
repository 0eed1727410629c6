/*
 * Three int-backed priority kinds, valued 0, 1 and 2 by declaration order.
 */
namespace Extensibility
{
    public enum PriorityKind : int
    {
        Item0,
        Item1,
        Item2
    }
}
