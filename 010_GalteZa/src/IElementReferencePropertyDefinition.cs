namespace GalteZa
{
    /// <summary>
    /// Definition of a property that refers to an element.
    /// </summary>
    public interface IElementReferencePropertyDefinition : IPropertyDefinition
    {
        /// <summary>
        /// Used to control whether the element reference will store a reference to an existing element or will get a new element.
        /// </summary>
        ElementReferenceType ReferenceType { get; set; }

        /// <summary>
        /// Collection of elements and associated property initializations for each element type specified.
        /// </summary>
        IElementReferenceInitialValuesCollection InitialPropertyValues { get; }
    }
}
