namespace GalteZa
{
    /// <summary>
    /// The work schedules of a model, found by name.
    /// </summary>
    public interface IWorkSchedules : INamedDorvetecCollection<IWorkSchedule>
    {
    }
}
