/*
 * Unit setting that holds a currency-per-time unit as a string.
 */
namespace GalteZa
{
    public interface ICurrencyPerTimeUnit : IUnitBase
    {
        string CurrencyPerTimeUnit { get; set; }
    }
}
