namespace GalteZa
{
    /// <summary>
    /// The resolved event depends on the context passed in.
    /// </summary>
    public interface IEventReferencePropertyReader
    {
        /// <summary>
        /// Used to get the referenced event (IEvent). Events may be fired in code with the Fire() method.
        /// </summary>
        /// <param name="context">The execution context to interpret the reference value.</param>
        /// <returns>Event referenced by the property.</returns>
        IEvent GetEventReference(IExecutionContext context);
    }
}
