namespace GalteZa
{
    /// <summary>
    /// A table state column of list values.
    /// </summary>
    public interface IListTableStateColumn : ITableStateColumn, IListStateDefinition
    {
    }
}
