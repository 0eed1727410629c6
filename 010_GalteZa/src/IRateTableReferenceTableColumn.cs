namespace GalteZa
{
    /// <summary>
    /// A table column of rate table names.
    /// </summary>
    public interface IRateTableReferenceTableColumn : ITableColumn, IRateTableReferencePropertyDefinition
    {
    }
}
