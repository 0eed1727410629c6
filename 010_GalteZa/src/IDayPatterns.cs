namespace GalteZa
{
    /// <summary>
    /// The day patterns of a model, found by name.
    /// </summary>
    public interface IDayPatterns : INamedDorvetecCollection<IDayPattern>
    {
    }
}
