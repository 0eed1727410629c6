/*
 * Travel rate units in metric, imperial and nautical forms; MetersPerHour comes first, so it is
 * the zero default.
 */
namespace GalteZa
{
   public enum TravelRateUnit
   {
      MetersPerHour,
      MetersPerSecond,
      KilometersPerHour,
      FeetPerSecond,
      FeetPerMinute,
      MilesPerHour,
      MetersPerMinute,
      FeetPerHour,
      NauticalMilesPerHour,
   }
}
