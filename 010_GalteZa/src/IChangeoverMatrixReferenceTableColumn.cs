namespace GalteZa
{
    /// <summary>
    /// A table column of changeover matrix names.
    /// </summary>
    public interface IChangeoverMatrixReferenceTableColumn : ITableColumn, IChangeoverMatrixReferencePropertyDefinition
    {
    }
}
