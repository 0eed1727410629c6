namespace AldaLix
{
   /// <summary>
   /// Represents a ray in space, i.e. a line with an origin and direction
   /// </summary>
   public struct Ray
   {
      private Vector3 mOrigin;
      private Vector3 mDirection;

      public Ray( Vector3 origin, Vector3 direction )
      {
         mOrigin = origin;
         mDirection = direction;
      }

      /// Gets or sets the origin of the ray.
      public Vector3 Origin
      {
         get{return mOrigin;}
         set{mOrigin = value;}
      }

      /// Gets or sets the direction of the ray.
      public Vector3 Direction
      {
         get { return mDirection; }
         set { mDirection = value; }
      }

      /// Gets the position of a point t units along the ray.
      /// <remarks>
      ///	This method computes a position along the ray, i.e. Origin + t * Direction,
      ///	which is useful for things such as ray-casting.
      /// </remarks>
      /// <param name="t">Parametric value</param>
      /// <returns>A vector where the parametric value is the current point along this ray.</returns>
      public Vector3 GetPoint( double t )
      {
         // t counts multiples of Direction, so it equals a distance only when Direction has unit
         // length.
         Vector3 v = mDirection * t;
         return mOrigin + v;
      }

      static public Vector3 operator * ( Ray r, double t )
      {
         return r.GetPoint( t );
      }

      public Pair<bool, double> Intersects( AxisAlignedBox box )
      {
         return MoreMath.Intersects( this, box );
      }

      public Pair<bool, double> Intersects( Plane p )
      {
         return MoreMath.Intersects( this, p );
      }

      /// <summary>
      /// Returns (true, t) with the hit at GetPoint(t), or (false, 0) on a miss. The normal need
      /// not be unit length, and its sign decides which side is positive. Example: triangle
      /// (0,0,0), (1,0,0), (0,1,0) with normal (0,0,1), and a ray from (0.25,0.25,1) along
      /// (0,0,-1), gives t = 1.
      /// </summary>
      public Pair<bool, double> Intersects( Vector3 a, Vector3 b, Vector3 c, Vector3 normal, bool positiveSide = true, bool negativeSide = true )
      {
         //
         // Calculate intersection with plane.
         //
         double t;
         {
            double denom = normal.DotProduct( Direction );

            // Check intersect side
            if( denom > +double.Epsilon )
            {
               if( !negativeSide )
                  return new Pair<bool, double>( false, 0f );
            }
            else if( denom < -double.Epsilon )
            {
               if( !positiveSide )
                  return new Pair<bool, double>( false, 0f );
            }
            else
            {
               // Parallel or triangle area is close to zero when
               // the plane normal not normalised.
               return new Pair<bool, double>( false, 0f );
            }

            t = normal.DotProduct( a - Origin ) / denom;

            // Hits exactly at the origin, t = 0, are kept.
            if( t < 0 )
            {
               // Intersection is behind origin
               return new Pair<bool, double>( false, 0f );
            }
         }


         //
         // Calculate the largest area projection plane in X, Y or Z.
         //
         int i0, i1;
         {
            double n0 = System.Math.Abs( normal[ 0 ] );
            double n1 = System.Math.Abs( normal[ 1 ] );
            double n2 = System.Math.Abs( normal[ 2 ] );

            // Drops the axis where the normal is largest, so the projected triangle keeps the
            // biggest area and does not collapse to a line. The pair can come out as (1,0), which
            // only flips the sign of area.
            i0 = 1;
            i1 = 2;
            if( n1 > n2 )
            {
               if( n1 > n0 )
                  i0 = 0;
            }
            else
            {
               if( n2 > n0 )
                  i1 = 0;
            }
         }


         //
         // Check the intersection point is inside the triangle.
         //
         {
            double u1 = b[ i0 ] - a[ i0 ];
            double v1 = b[ i1 ] - a[ i1 ];
            double u2 = c[ i0 ] - a[ i0 ];
            double v2 = c[ i1 ] - a[ i1 ];
            double u0 = t * Direction[ i0 ] + Origin[ i0 ] - a[ i0 ];
            double v0 = t * Direction[ i1 ] + Origin[ i1 ] - a[ i1 ];

            // alpha and beta are the barycentric weights of b and c multiplied by area; the point
            // is inside when both are at least 0 and their sum is at most area.
            double alpha = u0 * v2 - u2 * v0;
            double beta = u1 * v0 - u0 * v1;
            double area = u1 * v2 - u2 * v1;

            // epsilon to avoid float precision error
            const double EPSILON = 1e-3f;

            // Scaled by area so each edge test widens by 0.1% of the triangle's own area, letting
            // points on a shared edge still hit.
            double tolerance = -EPSILON * area;

            // area is negative when the projected winding is clockwise, so every inequality flips.
            if( area > 0 )
            {
               if( alpha < tolerance || beta < tolerance || alpha + beta > area - tolerance )
                  return new Pair<bool, double>( false, 0f );
            }
            else
            {
               if( alpha > tolerance || beta > tolerance || alpha + beta < area - tolerance )
                  return new Pair<bool, double>( false, 0 );
            }
         }

         return new Pair<bool, double>( true, t );

      }

      /// <summary>
      /// The normal is (b - a) x (c - a), so the side from which a, b, c appear counterclockwise is
      /// the positive side.
      /// </summary>
      public Pair<bool, double> Intersects(Vector3 a, Vector3 b, Vector3 c, bool positiveSide = true, bool negativeSide = true)
      {
         Vector3 normal = CalculateBasicFaceNormalWithoutNormalize(a, b, c);
         return Intersects(a, b, c, normal, positiveSide, negativeSide);
      }

      private Vector3 CalculateBasicFaceNormalWithoutNormalize(Vector3 v1, Vector3 v2, Vector3 v3)
      {
         return (v2 - v1).CrossProduct(v3 - v1);
      }
   }
}
