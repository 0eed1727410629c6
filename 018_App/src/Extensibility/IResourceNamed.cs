/*
 * Marks a type that exposes a read-only resource name string.
 */
namespace Extensibility
{
    internal interface IResourceNamed
    {
        string ResourceName { get; }
    }
}
