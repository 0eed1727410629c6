namespace GalteZa
{
    /// <summary>
    /// Design-time element with properties and a type name.
    /// </summary>
    public interface IElementObject : IPropertyObject
    {
        /// <summary>
        /// The type name of this element definition.
        /// </summary>
        string TypeName { get; }
    }
}
