namespace GalteZa
{
    /// <summary>
    /// A property definition whose value names an event.
    /// </summary>
    public interface IEventReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
