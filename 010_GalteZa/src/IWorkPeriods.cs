namespace GalteZa
{
    /// <summary>
    /// The work periods of a day pattern, in order.
    /// </summary>
    public interface IWorkPeriods : IDorvetecCollection<IWorkPeriod>
    {
    }
}
