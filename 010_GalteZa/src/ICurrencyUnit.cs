/*
 * Unit setting that holds a currency as a string.
 */
namespace GalteZa
{
    public interface ICurrencyUnit : IUnitBase
    {
        string Currency { get; set; }
    }
}
