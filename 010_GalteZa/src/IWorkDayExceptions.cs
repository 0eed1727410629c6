namespace GalteZa
{
    /// <summary>
    /// The work day exceptions of a work schedule.
    /// </summary>
    public interface IWorkDayExceptions : IDorvetecCollection<IWorkDayException>
    {
    }
}
