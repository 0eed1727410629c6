namespace GalteZa
{
    /// <summary>
    /// The external nodes of a model, found by name; new ones are created here.
    /// </summary>
    public interface IExternalNodes : INamedDorvetecCollection<IExternalNode>, INamedMutableDorvetecCollection<IExternalNode>
    {
    }
}
