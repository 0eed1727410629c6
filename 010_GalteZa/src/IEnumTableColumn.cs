namespace GalteZa
{
    /// <summary>
    /// A table column of enum values.
    /// </summary>
    public interface IEnumTableColumn : ITableColumn, IEnumPropertyDefinition
    {
    }
}
