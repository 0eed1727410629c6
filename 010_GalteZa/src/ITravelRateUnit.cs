/*
 * Unit that holds one value from the TravelRateUnit enumeration.
 */
namespace GalteZa
{
   public interface ITravelRateUnit : IUnitBase
    {
      TravelRateUnit TravelRate { get; set; }
    }
}
