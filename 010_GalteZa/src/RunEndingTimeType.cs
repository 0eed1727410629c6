namespace GalteZa
{
   /// <summary>
   /// How the end of a run is set: none, a fixed time, or a run length.
   /// Unspecified is another name of Infinite, LimitedByRunLength of RunLength.
   /// </summary>
   public enum RunEndingTimeType
   {
      Infinite,
      Specific,
      RunLength,
      Unspecified = Infinite,
      LimitedByRunLength = RunLength
   }
}
