namespace GalteZa
{
    /// <summary>
    /// The same reference can resolve to different elements in different contexts.
    /// </summary>
    public interface IElementReferencePropertyReader
    {
        /// <summary>
        /// Used to get the referenced element object. Element objects are capable of accessing their properties, states, and events.
        /// </summary>
        /// <param name="context">The execution context to interpret the reference value.</param>
        /// <returns>RunTime element value.</returns>
        IElementData GetElementReference(IExecutionContext context);
    }
}
