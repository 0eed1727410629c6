namespace GalteZa
{
    /// <summary>
    /// A table column of work schedule names.
    /// </summary>
    public interface IScheduleReferenceTableColumn : ITableColumn, IScheduleReferencePropertyDefinition
    {
    }
}
