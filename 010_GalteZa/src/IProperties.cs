namespace GalteZa
{
    /// <summary>
    /// The property values of an object or row, found by name.
    /// </summary>
    public interface IProperties : INamedDorvetecCollection<IProperty>
    {
    }
}
