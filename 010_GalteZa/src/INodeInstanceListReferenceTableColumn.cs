namespace GalteZa
{
    /// <summary>
    /// A table column of lists of nodes.
    /// </summary>
    public interface INodeInstanceListReferenceTableColumn : ITableColumn, INodeInstanceListReferencePropertyDefinition
    {
    }
}
