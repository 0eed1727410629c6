namespace GalteZa
{
    /// <summary>
    /// The nodes of a fixed object, found by name.
    /// </summary>
    public interface INodeObjects : INamedDorvetecCollection<INodeObject>
    {
    }
}
