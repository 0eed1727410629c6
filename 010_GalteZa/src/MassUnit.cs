namespace GalteZa
{
   /// <summary>
   /// Enumerates the possible Mass units for input to Unit conversion.
   /// </summary>
   public enum MassUnit
   {
      Kilograms,
      Grams,
      Pounds,
      Tons,
      MetricTons,
      LongTons,
   }
}
