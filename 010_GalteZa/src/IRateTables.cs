namespace GalteZa
{
    /// <summary>
    /// The rate tables of a model, found by name.
    /// </summary>
    public interface IRateTables : INamedDorvetecCollection<IRateTable>
    {
    }
}
