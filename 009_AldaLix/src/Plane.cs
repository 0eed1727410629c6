using System;

namespace AldaLix
{
   /// <summary>
   /// A plane as normal and d, holding the points p with normal.DotProduct(p) + d = 0. The side
   /// the normal points to is positive.
   /// </summary>
   public struct Plane
   {
      public Vector3 normal;
      public double d;

      /// <summary>
      /// The plane normal.DotProduct(p) = constant: with a unit normal, constant is the plane's
      /// distance from the origin along the normal, so (UNIT_Y, 2) is the plane y = 2.
      /// </summary>
      public Plane( Vector3 rkNormal, double fConstant )
      {
         normal = rkNormal;
         d = -fConstant;
      }

      /// <summary>
      /// The plane through rkPoint with the given normal.
      /// </summary>
      public Plane( Vector3 rkNormal, Vector3 rkPoint )
      {
         normal = rkNormal;
         d = -rkNormal.DotProduct( rkPoint );
      }

      /// <summary>
      /// Signed distance of the point, in units of the normal's length.
      /// </summary>
      public double GetDistance( Vector3 rkPoint )
      {
         return normal.DotProduct( rkPoint ) + d;
      }

      /// <summary>
      /// Positive where the normal points, Negative behind, None exactly on the plane.
      /// </summary>
      public PlaneSide GetSide( Vector3 rkPoint )
      {
         double fDistance = GetDistance( rkPoint );

         if( fDistance < 0.0 )
            return PlaneSide.Negative;

         if( fDistance > 0.0 )
            return PlaneSide.Positive;

         return PlaneSide.None;
      }

      public override string ToString()
      {
         return string.Format( "Plane(n={0}, d={1})", normal, d );
      }
   }
}
