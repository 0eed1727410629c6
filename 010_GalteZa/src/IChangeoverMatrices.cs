namespace GalteZa
{
    /// <summary>
    /// The changeover matrices of a model, found by name; new ones are created here.
    /// </summary>
    public interface IChangeoverMatrices : INamedDorvetecCollection<IChangeoverMatrix>, INamedMutableDorvetecCollection<IChangeoverMatrix>
    {
    }
}
