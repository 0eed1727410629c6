namespace GalteZa
{
    /// <summary>
    /// A table state column of date and time values.
    /// </summary>
    public interface IDateTimeTableStateColumn : ITableStateColumn, IDateTimeStateDefinition
    {
    }
}
