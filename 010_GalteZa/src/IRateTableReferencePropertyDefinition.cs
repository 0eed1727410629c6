namespace GalteZa
{
    /// <summary>
    /// A property definition whose value names a rate table.
    /// </summary>
    public interface IRateTableReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
