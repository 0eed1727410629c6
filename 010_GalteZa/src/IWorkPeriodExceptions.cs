namespace GalteZa
{
    /// <summary>
    /// The work period exceptions of a work schedule.
    /// </summary>
    public interface IWorkPeriodExceptions : IDorvetecCollection<IWorkPeriodException>
    {
    }
}
