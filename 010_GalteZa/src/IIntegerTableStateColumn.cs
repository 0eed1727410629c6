namespace GalteZa
{
    /// <summary>
    /// A table state column of whole number values.
    /// </summary>
    public interface IIntegerTableStateColumn : ITableStateColumn, IIntegerStateDefinition
    {
    }
}
