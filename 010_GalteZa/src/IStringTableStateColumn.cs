namespace GalteZa
{
    /// <summary>
    /// A table state column of string values.
    /// </summary>
    public interface IStringTableStateColumn : ITableStateColumn, IStringStateDefinition
    {
    }
}
