namespace GalteZa
{
    /// <summary>
    /// A property definition whose value names a work schedule.
    /// </summary>
    public interface IScheduleReferencePropertyDefinition : IPropertyDefinition
    {
    }
}
