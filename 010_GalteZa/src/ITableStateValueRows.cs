namespace GalteZa
{
    /// <summary>
    /// The rows of table state values, in table order.
    /// </summary>
    public interface ITableStateValueRows : IDorvetecCollection<ITableStateValueRow>
    {
    }
}
