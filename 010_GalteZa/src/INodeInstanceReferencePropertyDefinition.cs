namespace GalteZa
{
    /// <summary>
    /// An object reference property definition limited to nodes.
    /// </summary>
    public interface INodeInstanceReferencePropertyDefinition : IObjectInstanceReferencePropertyDefinition
    {
    }
}
