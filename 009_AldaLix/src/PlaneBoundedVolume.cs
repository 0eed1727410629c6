using System.Collections.Generic;

namespace AldaLix
{
   /// <summary>
   /// A convex volume bounded by planes, such as the part of the view that a selection rectangle
   /// covers. A point is outside when it lies on the Outside side of any plane.
   /// </summary>
   public class PlaneBoundedVolume
   {
      /// <summary>
      /// The bounding planes.
      /// </summary>
      public List<Plane> Planes = new List<Plane>();

      /// <summary>
      /// The side of each plane that is outside the volume; Negative unless set, so the normals
      /// point inward.
      /// </summary>
      public PlaneSide Outside = PlaneSide.Negative;
   }
}
