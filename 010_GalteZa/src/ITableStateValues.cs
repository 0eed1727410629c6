namespace GalteZa
{
    /// <summary>
    /// The state values of one table row, one per state column, found by column name.
    /// </summary>
    public interface ITableStateValues : INamedDorvetecCollection<ITableStateValue>
    {
    }
}
