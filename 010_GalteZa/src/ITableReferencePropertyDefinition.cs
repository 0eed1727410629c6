namespace GalteZa
{
    /// <summary>
    /// A property definition whose value names a table.
    /// </summary>
    public interface ITableReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
