namespace GalteZa
{
    /// <summary>
    /// A table state column of true or false values.
    /// </summary>
    public interface IBooleanTableStateColumn : ITableStateColumn, IBooleanStateDefinition
    {
    }
}
