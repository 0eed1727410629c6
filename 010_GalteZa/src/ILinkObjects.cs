namespace GalteZa
{
    /// <summary>
    /// Links into or out of a node, found by name.
    /// </summary>
    public interface ILinkObjects : INamedDorvetecCollection<ILinkObject>
    {
    }
}
