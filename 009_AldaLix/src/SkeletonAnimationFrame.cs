namespace AldaLix
{
   /// <summary>
   /// Contains full data about a single animation "frame"
   /// in skeletal animation
   /// </summary>
   public struct SkeletonAnimationFrame
   {
      /// <summary>
      /// A default frame has Time 0 and null Positions and PositionsUsed arrays.
      /// </summary>
      public double Time;
      public SkeletonBonePosition[] Positions;
      public bool[] PositionsUsed;
   }
}
