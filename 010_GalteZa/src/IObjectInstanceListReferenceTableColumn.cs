namespace GalteZa
{
    /// <summary>
    /// A table column of lists of object instances.
    /// </summary>
    public interface IObjectInstanceListReferenceTableColumn : ITableColumn, IObjectInstanceListReferencePropertyDefinition
    {
    }
}
