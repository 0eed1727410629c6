namespace GalteZa
{
    /// <summary>
    /// An object list reference property definition limited to nodes.
    /// </summary>
    public interface INodeInstanceListReferencePropertyDefinition : IObjectInstanceListReferencePropertyDefinition
    {
    }
}
