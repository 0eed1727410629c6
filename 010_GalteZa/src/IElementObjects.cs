namespace GalteZa
{
    /// <summary>
    /// Elements created here are transient until they are added to the mutable collection.
    /// </summary>
    public interface IElementObjects : INamedDorvetecCollection<IElementObject>, IMutableDorvetecCollection<IElementObject>
    {
        /// <summary>Creates a transient element instance for the element of the given type name.</summary>
        /// <param name="typeName">The type name of the element to create.</param>
        /// <returns>A new element instance.</returns>
        IElementObject CreateElement(string typeName);
    }
}
