namespace GalteZa
{
    /// <summary>
    /// Initial property values of the element that an element reference property creates.
    /// </summary>
    public interface IElementReferenceInitialValuesCollection
    {
    }
}
