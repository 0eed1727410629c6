namespace GalteZa
{
    /// <summary>
    /// The common base of the unit settings (time, length, rate, …).
    /// </summary>
    public interface IUnitBase
    {
    }
}
