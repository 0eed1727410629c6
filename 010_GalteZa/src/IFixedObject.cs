/*
 * Fixed intelligent object element that exposes its node objects.
 */
namespace GalteZa
{
    public interface IFixedObject : IIntelligentObject, IElementObject
    {
        INodeObjects Nodes { get; }
    }
}
