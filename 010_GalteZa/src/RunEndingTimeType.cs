namespace GalteZa
{
   /// <summary>
   /// How the end of a run is set: none, a fixed time, or a run length.
   /// </summary>
   public enum RunEndingTimeType
   {
      Infinite,
      Specific,
      RunLength
   }
}
