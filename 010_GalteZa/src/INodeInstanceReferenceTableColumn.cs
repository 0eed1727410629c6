namespace GalteZa
{
    /// <summary>
    /// A table column of node references.
    /// </summary>
    public interface INodeInstanceReferenceTableColumn : IObjectInstanceReferenceTableColumn, INodeInstanceReferencePropertyDefinition
    {
    }
}
