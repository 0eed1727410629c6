namespace GalteZa
{
    /// <summary>
    /// A table column of table names.
    /// </summary>
    public interface ITableReferenceTableColumn : ITableColumn, ITableReferencePropertyDefinition
    {
    }
}
