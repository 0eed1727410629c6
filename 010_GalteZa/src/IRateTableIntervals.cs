namespace GalteZa
{
    /// <summary>
    /// The intervals of a rate table, in order.
    /// </summary>
    public interface IRateTableIntervals : IDorvetecCollection<IRateTableInterval>
    {
    }
}
