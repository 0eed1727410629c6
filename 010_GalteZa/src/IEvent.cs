/*
 * Named event that callers can fire with Fire.
 */
namespace GalteZa
{
    public interface IEvent
    {
        string Name { get; }

        void Fire();
    }
}
