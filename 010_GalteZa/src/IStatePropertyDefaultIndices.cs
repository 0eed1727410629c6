namespace GalteZa
{
    /// <summary>
    /// The default indices of a state reference property.
    /// </summary>
    public interface IStatePropertyDefaultIndices : IDorvetecCollection<IStatePropertyDefaultIndex>, IMutableDorvetecCollection<IStatePropertyDefaultIndex>
    {
    }
}
