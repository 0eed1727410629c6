/*
 * Pairs a read-only name with a read-only integer index.
 */
namespace Notifications
{
    public interface INamedIndex
    {
        string Name { get; }

        int Index { get; }
    }
}
