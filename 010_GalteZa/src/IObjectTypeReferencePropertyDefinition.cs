namespace GalteZa
{
    /// <summary>
    /// A property definition whose value names an object type.
    /// </summary>
    public interface IObjectTypeReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
