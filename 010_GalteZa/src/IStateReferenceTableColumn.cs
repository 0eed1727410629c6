namespace GalteZa
{
    /// <summary>
    /// A table column of state names.
    /// </summary>
    public interface IStateReferenceTableColumn : ITableColumn, IStateReferencePropertyDefinition
    {
    }
}
