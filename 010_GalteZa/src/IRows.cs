namespace GalteZa
{
    /// <summary>
    /// The rows of a table, list or repeat group, in order.
    /// </summary>
    public interface IRows : IDorvetecCollection<IRow>, IMutableDorvetecCollection<IRow>
    {
    }
}
