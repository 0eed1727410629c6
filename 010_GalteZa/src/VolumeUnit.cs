/*
 * Volume units for unit settings; CubicMeters comes first, so it is the zero default.
 */
namespace GalteZa
{
   public enum VolumeUnit
   {
      CubicMeters,
      CubicCentimeters,
      Liters,
      Gallons,
      CubicFeet,
      OilBarrels,
   }
}
