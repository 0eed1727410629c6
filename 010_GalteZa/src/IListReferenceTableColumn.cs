namespace GalteZa
{
    /// <summary>
    /// A table column of list names.
    /// </summary>
    public interface IListReferenceTableColumn : ITableColumn, IListReferencePropertyDefinition
    {
    }
}
