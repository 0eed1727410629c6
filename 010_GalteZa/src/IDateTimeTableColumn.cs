namespace GalteZa
{
    /// <summary>
    /// A table column of dates and times.
    /// </summary>
    public interface IDateTimeTableColumn : ITableColumn, IDateTimePropertyDefinition
    {
    }
}
