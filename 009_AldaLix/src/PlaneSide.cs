namespace AldaLix
{
   /// <summary>
   /// Enumerates the sides a plane can be
   /// </summary>
   public enum PlaneSide
   {
      /// <summary>
      /// None is 0, so a default PlaneSide is None.
      /// </summary>
      None,
      Negative,
      Positive
   }
}
