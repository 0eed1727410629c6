namespace GalteZa
{
    /// <summary>
    /// A table state column of real number values.
    /// </summary>
    public interface IRealTableStateColumn : ITableStateColumn, IRealStateDefinition
    {
    }
}
