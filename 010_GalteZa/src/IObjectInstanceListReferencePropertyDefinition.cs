namespace GalteZa
{
    /// <summary>
    /// A property definition whose value names a list of object instances.
    /// </summary>
    public interface IObjectInstanceListReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
