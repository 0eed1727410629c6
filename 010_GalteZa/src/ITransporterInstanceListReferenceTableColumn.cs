namespace GalteZa
{
    /// <summary>
    /// A table column of lists of transporters.
    /// </summary>
    public interface ITransporterInstanceListReferenceTableColumn : ITableColumn, ITransporterInstanceListReferencePropertyDefinition
    {
    }
}
