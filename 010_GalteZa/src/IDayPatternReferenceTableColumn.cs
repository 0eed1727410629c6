namespace GalteZa
{
    /// <summary>
    /// A table column of day pattern names.
    /// </summary>
    public interface IDayPatternReferenceTableColumn : ITableColumn, IDayPatternReferencePropertyDefinition
    {
    }
}
