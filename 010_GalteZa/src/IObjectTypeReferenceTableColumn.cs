namespace GalteZa
{
    /// <summary>
    /// A table column of object type names.
    /// </summary>
    public interface IObjectTypeReferenceTableColumn : ITableColumn, IObjectTypeReferencePropertyDefinition
    {
    }
}
