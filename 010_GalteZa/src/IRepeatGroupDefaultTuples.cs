namespace GalteZa
{
    /// <summary>
    /// The default rows of a repeat group.
    /// </summary>
    public interface IRepeatGroupDefaultTuples : IDorvetecCollection<IRepeatGroupDefaultTuple>, IMutableDorvetecCollection<IRepeatGroupDefaultTuple>
    {
    }
}
