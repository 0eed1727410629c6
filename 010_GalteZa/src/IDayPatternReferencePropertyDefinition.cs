namespace GalteZa
{
    /// <summary>
    /// A property definition whose value names a day pattern.
    /// </summary>
    public interface IDayPatternReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
