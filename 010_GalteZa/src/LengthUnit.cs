/*
 * Length units from meters to nautical miles; Meters comes first, so it is the zero default.
 */
namespace GalteZa
{
   public enum LengthUnit
   {
      Meters,
      Kilometers,
      Centimeters,
      Inches,
      Feet,
      Yards,
      Miles,
      NauticalMiles,
   }
}
