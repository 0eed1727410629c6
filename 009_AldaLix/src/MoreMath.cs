using System;

namespace AldaLix
{
   /// <summary>
   /// Intersection tests that Ray forwards to. Each returns (hit, t) with the hit at
   /// ray.GetPoint(t).
   /// </summary>
   static public class MoreMath
   {
      /// <summary>
      /// A ray parallel to the plane misses with t = 0. Otherwise t is where the ray's line
      /// crosses the plane, returned even when it lies behind the origin (t &lt; 0), which
      /// counts as a miss.
      /// </summary>
      static public Pair<bool, double> Intersects( Ray ray, Plane plane )
      {
         double denom = plane.normal.DotProduct( ray.Direction );
         if( System.Math.Abs( denom ) < double.Epsilon )
         {
            // Parallel
            return new Pair<bool, double>( false, 0 );
         }

         double nom = plane.normal.DotProduct( ray.Origin ) + plane.d;
         double t = -(nom / denom);
         return new Pair<bool, double>( t >= 0, t );
      }

      /// <summary>
      /// A null box is never hit, an infinite one always at t = 0, and so is a box that holds
      /// the origin. Otherwise t is where the ray enters the box. Flat boxes (zero size on an
      /// axis) can be hit.
      /// </summary>
      static public Pair<bool, double> Intersects( Ray ray, AxisAlignedBox box )
      {
         if( box.IsNull )
            return new Pair<bool, double>( false, 0 );
         if( !box.IsFinite )
            return new Pair<bool, double>( true, 0 );

         Vector3 min = box.Minimum;
         Vector3 max = box.Maximum;
         Vector3 origin = ray.Origin;
         Vector3 dir = ray.Direction;

         if( box.Contains( origin ) )
            return new Pair<bool, double>( true, 0 );

         // Slabs: the ray is inside the box between the last entry and the first exit.
         double tNear = double.NegativeInfinity;
         double tFar = double.PositiveInfinity;
         for( int axis = 0; axis < 3; axis++ )
         {
            double o = origin[ axis ];
            double d = dir[ axis ];
            double lo = min[ axis ];
            double hi = max[ axis ];

            if( d == 0.0 )
            {
               // Parallel to this slab: it misses unless it runs within it.
               if( o < lo || o > hi )
                  return new Pair<bool, double>( false, 0 );
               continue;
            }

            double t1 = (lo - o) / d;
            double t2 = (hi - o) / d;
            if( t1 > t2 )
            {
               double swap = t1;
               t1 = t2;
               t2 = swap;
            }
            if( t1 > tNear )
               tNear = t1;
            if( t2 < tFar )
               tFar = t2;
            if( tNear > tFar || tFar < 0 )
               return new Pair<bool, double>( false, 0 );
         }

         return new Pair<bool, double>( true, tNear );
      }
   }
}
