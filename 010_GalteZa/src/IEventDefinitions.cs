namespace GalteZa
{
    /// <summary>
    /// Event names must be unique within the element.
    /// </summary>
    public interface IEventDefinitions : INamedDorvetecCollection<IEventDefinition>
    {
        /// <summary>
        /// Adds an event to the element. If the element name already exists or is not unique within the element, an exception is thrown.
        /// </summary>
        /// <param name="Name">The name of the event.</param>
        /// <returns>The event definition.</returns>
        IEventDefinition AddEvent(string Name);
    }
}
