namespace GalteZa
{
    /// <summary>
    /// Resolves an intelligent object reference within a context.
    /// </summary>
    public interface IIntelligentObjectReferencePropertyReader : IPropertyReader
    {
        /// <summary>
        /// Used to get the referenced element object. Element objects are capable of accessing their properties, states, and events.
        /// </summary>
        /// <param name="context">The execution context to interpret the reference value.</param>
        /// <returns>RunTime element value.</returns>
        IIntelligentObjectRuntimeData GetIntelligentObjectReference(IExecutionContext context);
    }
}
