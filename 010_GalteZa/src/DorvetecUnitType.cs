/*
 * Enumerates the kinds of unit a value can carry; Unspecified comes first, so it is the enum's
 * zero default.
 */
namespace GalteZa
{
   public enum DorvetecUnitType
   {
      Unspecified,
      Time,
      TravelRate,
      Length,
      Currency,
      CurrencyPerTimeUnit,
      Volume,
      Mass,
      VolumeFlowRate,
      MassFlowRate,
      TravelAcceleration,
      Area,
      AreaRate,
      PropertyReferenced

   }
}
