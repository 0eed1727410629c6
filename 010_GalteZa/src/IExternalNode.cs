namespace GalteZa
{
    /// <summary>
    /// Node supplied by an add-in.
    /// </summary>
    public interface IExternalNode
    {
        /// <summary>
        /// The name of the external node. Must be specified during addin definition time.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Allows progammatically setting the initial values of the actual instance properties.  This method needs to be implemented if any of the
        /// definition properties values have changed and the instance properties have subsequently been bound to.
        /// </summary>
        /// <param name="model">The owning model for the object.</param>
        /// <returns>The collection of element references for every property element type on this object instance.</returns>
        IElementReferenceInitialValuesCollection GetInitialPropertyValues(IModel model);
    }
}
