using System;

namespace AldaLix
{
   /// <summary>
   /// Standard 2-dimensional vector.
   /// </summary>
   public struct Vector2 : IEquatable<Vector2>
   {
      public double x, y;

      public Vector2( double scaler )
      {
         x = scaler;
         y = scaler;
      }


      /** Constructor, pass the values in already normalized.
  @param fX X value.
  @param fY Y value.
  */

      public Vector2( double fX, double fY )
      {
         x = fX;
         y = fY;
      }

      /// <summary>
      /// Exact comparison with no tolerance; NaN never compares equal, and 0.0 equals -0.0.
      /// </summary>
      static public bool operator ==( Vector2 lvec, Vector2 rkVector )
      {
         return (lvec.x == rkVector.x && lvec.y == rkVector.y);
      }

      static public bool operator !=( Vector2 lvec, Vector2 rkVector )
      {
         if( lvec.x != rkVector.x || lvec.y != rkVector.y )
            return true;

         return false;
      }

      public bool Equals( Vector2 other )
      {
         return this == other;
      }

      public override bool Equals( object obj )
      {
         if( obj is Vector2 )
         {
            var other = (Vector2) obj;
            return this == other;
         }
         return false;
      }

      /// <summary>
      /// Combines the components with the 17/23 pattern so swapped values such as (1,2) and (2,1)
      /// usually hash differently.
      /// </summary>
      public override int GetHashCode()
      {
         unchecked
         {
            var result = 17;
            result = result * 23 + x.GetHashCode();
            result = result * 23 + y.GetHashCode();
            return result;
         }
      }


      /** Addition with scalar.
    */

      static public Vector2 operator +( double lhs, Vector2 rhs )
      {
         // Adds the scalar to every component: 1 + (2,3) gives (3,4).
         return new Vector2( lhs ) + rhs;
      }

      static public Vector2 operator +( Vector2 lhs, double rhs )
      {
         return new Vector2( rhs ) + lhs;
      }

      static public Vector2 operator +( Vector2 lvec, Vector2 rkVector )
      {
         var result = default( Vector2 );

         result.x = lvec.x + rkVector.x;
         result.y = lvec.y + rkVector.y;

         return result;
      }

      /** Subtraction scalar
    */

      static public Vector2 operator -( double lhs, Vector2 rhs )
      {
         // Subtracts each component from the scalar: 5 - (2,3) gives (3,2).
         return new Vector2( lhs ) - rhs;
      }

      static public Vector2 operator -( Vector2 lhs, double rhs )
      {
         var t = new Vector2( rhs );
         return lhs - t;
      }

      static public Vector2 operator -( Vector2 vec )
      {
         var result = default( Vector2 );

         result.x = -vec.x;
         result.y = -vec.y;

         return result;
      }

      static public Vector2 operator -( Vector2 lvec, Vector2 rkVector )
      {
         var result = default( Vector2 );

         result.x = lvec.x - rkVector.x;
         result.y = lvec.y - rkVector.y;

         return result;
      }

      /** Multiplication with a scalar.
      */

      static public Vector2 operator *( Vector2 lhs, Vector2 rhs )
      {
         // Component-wise product, not a dot product: (2,3) * (4,5) gives (8,15).
         var result = default( Vector2 );

         result.x = lhs.x * rhs.x;
         result.y = lhs.y * rhs.y;

         return result;
      }

      static public Vector2 operator *( double fScalar, Vector2 rvec )
      {
         var result = default( Vector2 );

         result.x = fScalar * rvec.x;
         result.y = fScalar * rvec.y;

         return result;
      }
      static public Vector2 operator *( Vector2 lvec, double fScalar )
      {
         var result = default( Vector2 );

         result.x = fScalar * lvec.x;
         result.y = fScalar * lvec.y;

         return result;
      }

      /** Division with a scalar.
      */

      static public Vector2 operator /( Vector2 lvec, double fScalar )
      {
         var result = default( Vector2 );

         // Multiplies by the reciprocal; dividing by zero gives infinities, or NaN for zero
         // components.
         double fInv = (double) (1.0 / (double) fScalar);

         result.x = lvec.x * fInv;
         result.y = lvec.y * fInv;

         return result;
      }

      /** Returns the length (magnitude) of the vector.
       @warning
           This operation requires a square root and is expensive in
           terms of CPU operations.
       */

      public double Length
      {
         get
         {
            return (double) System.Math.Sqrt( x * x + y * y );
         }
      }

      /** Calculates the dot (scalar) product of this vector with another.
       @remarks
           The dot product can be used to calculate the angle between 2
           vectors. If both are unit vectors, the dot product is the
           cosine of the angle; otherwise the dot product must be
           divided by the product of the lengths of both vectors to get
           the cosine of the angle. This result can further be used to
           calculate the distance of a point from a plane.
       @param
           vec Vector with which to calculate the dot product (together
           with this one).
       @returns
           A double representing the dot product value.
       */

      public double DotProduct( Vector2 vec )
      {
         return x * vec.x + y * vec.y;
      }

      /** Normalizes the vector.
       @remarks
           This method normalizes the vector such that it's
           length / magnitude is 1. The result is called a unit vector.
       @warning
           This function will not crash for zero-sized vectors, but there
           will be no changes made to their components.
       @returns The previous length of the vector.
       */

      public double Normalise()
      {
         double fLength = (double) System.Math.Sqrt( x * x + y * y );

         // Will also work for zero-sized vectors, but will change nothing
         // We're not using epsilons because we don't need to.
         // Read http://www.ogre3d.org/forums/viewtopic.php?f=4&t=61259
         if( fLength > 1e-08 )
         {
            double fInvLength = (double) (1.0 / (double) fLength);
            x *= fInvLength;
            y *= fInvLength;
         }

         return fLength;
      }

      static public bool operator <( Vector2 lhs, Vector2 rhs )
      {
         // True only if every component is smaller, so this is not a total order: (0,1) and (1,0)
         // are neither <, > nor ==.
         return (lhs.x < rhs.x && lhs.y < rhs.y);
      }

      static public bool operator >( Vector2 lhs, Vector2 rhs )
      {
         return (lhs.x > rhs.x && lhs.y > rhs.y);
      }

      /** Calculates the 2 dimensional cross-product of 2 vectors, which results
      in a single double value which indicates their relative positions to
      one another.
      @param
      rkVector Vector to operate on.
      */
      public double CrossProduct(Vector2 rkVector)
      {
         // The z component of the 3D cross product; positive when rkVector lies counterclockwise
         // from this, so UNIT_X with UNIT_Y gives 1.
         return x * rkVector.y - y * rkVector.x;
      }

      /** Returns a vector with the same direction but with a unit length. */
      public Vector2 NormalisedCopy
      {
         get
         {
            // Works on a copy so this vector is unchanged; a zero vector comes back as zero.
            var ret = this;
            ret.Normalise();
            return ret;
         }
      }

      public override string ToString()
      {
         return string.Format( "Vector2({0}, {1})", x, y );
      }

      static public Vector2 ZERO = new Vector2( 0, 0 );
      static public Vector2 UNIT_X = new Vector2( 1, 0 );
      static public Vector2 UNIT_Y = new Vector2( 0, 1 );
      static public Vector2 NEGATIVE_UNIT_X = new Vector2( -1, 0 );
      static public Vector2 NEGATIVE_UNIT_Y = new Vector2( 0, -1 );
      static public Vector2 UNIT_SCALE = new Vector2( 1, 1 );
   }

   public struct Vector3 : IEquatable<Vector3>
   {
      public double x, y, z;

      public static Vector3 ZERO = new Vector3( 0, 0, 0 );
      public static Vector3 UNIT_X = new Vector3( 1, 0, 0 );
      public static Vector3 UNIT_Y = new Vector3( 0, 1, 0 );
      public static Vector3 UNIT_Z = new Vector3( 0, 0, 1 );
      public static Vector3 NEGATIVE_UNIT_X = new Vector3( -1, 0, 0 );
      public static Vector3 NEGATIVE_UNIT_Y = new Vector3( 0, -1, 0 );
      public static Vector3 NEGATIVE_UNIT_Z = new Vector3( 0, 0, -1 );
      public static Vector3 UNIT_SCALE = new Vector3( 1, 1, 1 );

      public Vector3( double scaler )
      {
         x = scaler;
         y = scaler;
         z = scaler;
      }

      /// <summary>
      /// Only 0, 1 and 2 are valid; any other index returns NaN instead of throwing.
      /// </summary>
      public double this[ int index ]
      {
         get
         {
            switch( index )
            {
            case 0:
               return x;
            case 1:
               return y;
            case 2:
               return z;
            default:
               return double.NaN;
            }
         }
      }

      /** Constructor, pass the values in already normalized.
 @param fX X value.
 @param fY Y value.
 @param fZ Z value.
       */
      public Vector3( double fX, double fY, double fZ )
      {
         x = fX;
         y = fY;
         z = fZ;
      }

      static public bool operator ==( Vector3 lvec, Vector3 rvec )
      {
         // Exact comparison with no tolerance, as in Vector2; NaN never compares equal.
         return (lvec.x == rvec.x && lvec.y == rvec.y && lvec.z == rvec.z);
      }

      static public bool operator !=( Vector3 lvec, Vector3 rvec )
      {
         if( lvec.x != rvec.x || lvec.y != rvec.y || lvec.z != rvec.z )
            return true;

         return false;
      }

      public bool Equals( Vector3 other )
      {
         return this == other;
      }

      public override bool Equals( object obj )
      {
         if( obj is Vector3 )
         {
            var other = (Vector3) obj;
            return this == other;
         }
         return false;
      }

      public override int GetHashCode()
      {
         unchecked
         {
            var result = 17;
            result = result * 23 + x.GetHashCode();
            result = result * 23 + y.GetHashCode();
            result = result * 23 + z.GetHashCode();
            return result;
         }
      }

      /** Addition with scalar.
    */

      static public Vector3 operator +( double lhs, Vector3 rvec )
      {
         // Adds the scalar to every component: 1 + (1,2,3) gives (2,3,4).
         return new Vector3( lhs ) + rvec;
      }

      static public Vector3 operator +( Vector3 lvec, double rhs )
      {
         return new Vector3( rhs ) + lvec;
      }

      static public Vector3 operator +( Vector3 lvec, Vector3 rvec )
      {
         var result = default( Vector3 );

         result.x = lvec.x + rvec.x;
         result.y = lvec.y + rvec.y;
         result.z = lvec.z + rvec.z;

         return result;
      }

      /** Subtraction scalar
    */

      static public Vector3 operator -( double lhs, Vector3 rvec )
      {
         // Subtracts each component from the scalar: 5 - (1,2,3) gives (4,3,2).
         return new Vector3( lhs ) - rvec;
      }

      static public Vector3 operator -( Vector3 lvec, double rhs )
      {
         var t = new Vector3( rhs );
         return lvec - t;
      }

      static public Vector3 operator -( Vector3 vec )
      {
         var result = default( Vector3 );

         result.x = -vec.x;
         result.y = -vec.y;
         result.z = -vec.z;

         return result;
      }

      static public Vector3 operator -( Vector3 lvec, Vector3 rvec )
      {
         var result = default( Vector3 );

         result.x = lvec.x - rvec.x;
         result.y = lvec.y - rvec.y;
         result.z = lvec.z - rvec.z;

         return result;
      }

      /** Multiplication with a scalar.
      */

      static public Vector3 operator *( Vector3 lvec, Vector3 rvec )
      {
         // Component-wise product, not a dot or cross product: (1,2,3) * (4,5,6) gives (4,10,18).
         var result = default( Vector3 );

         result.x = lvec.x * rvec.x;
         result.y = lvec.y * rvec.y;
         result.z = lvec.z * rvec.z;

         return result;
      }

      static public Vector3 operator *( double fScalar, Vector3 rvec )
      {
         var result = default( Vector3 );

         result.x = fScalar * rvec.x;
         result.y = fScalar * rvec.y;
         result.z = fScalar * rvec.z;

         return result;
      }
      static public Vector3 operator *( Vector3 lvec, double fScalar )
      {
         var result = default( Vector3 );

         result.x = fScalar * lvec.x;
         result.y = fScalar * lvec.y;
         result.z = fScalar * lvec.z;

         return result;
      }

      /// <summary>
      /// Component-wise division; a zero component in rvec gives infinity or NaN in that place.
      /// </summary>
      static public Vector3 operator /( Vector3 lvec, Vector3 rvec )
      {
         var result = default( Vector3 );

         result.x = (double) lvec.x / (double) rvec.x;
         result.y = (double) lvec.y / (double) rvec.y;
         result.z = (double) lvec.z / (double) rvec.z;

         return result;
      }

      /** Division with a scalar.
      */

      static public Vector3 operator /( Vector3 lvec, double fScalar )
      {
         var result = default( Vector3 );

         // Multiplies by the reciprocal; a zero divisor gives infinities, or NaN for zero
         // components.
         double fInv = 1.0f / fScalar;

         result.x = lvec.x * fInv;
         result.y = lvec.y * fInv;
         result.z = lvec.z * fInv;

         return result;
      }

      /** Returns the length (magnitude) of the vector.
       @warning
           This operation requires a square root and is expensive in
           terms of CPU operations.
       */

      public double Length
      {
         get
         {
            return (double) System.Math.Sqrt( x * x + y * y + z * z );
         }
      }

      /** Calculates the dot (scalar) product of this vector with another.
       @remarks
           The dot product can be used to calculate the angle between 2
           vectors. If both are unit vectors, the dot product is the
           cosine of the angle; otherwise the dot product must be
           divided by the product of the lengths of both vectors to get
           the cosine of the angle. This result can further be used to
           calculate the distance of a point from a plane.
       @param
           vec Vector with which to calculate the dot product (together
           with this one).
       @returns
           A double representing the dot product value.
       */

      public double DotProduct( Vector3 vec )
      {
         return x * vec.x + y * vec.y + z * vec.z;
      }

      /** Normalizes the vector.
       @remarks
           This method normalizes the vector such that it's
           length / magnitude is 1. The result is called a unit vector.
       @warning
           This function will not crash for zero-sized vectors, but there
           will be no changes made to their components.
       @returns The previous length of the vector.
       */

      public double Normalise()
      {
         double fLength = (double) System.Math.Sqrt( x * x + y * y + z * z );

         // Will also work for zero-sized vectors, but will change nothing
         // We're not using epsilons because we don't need to.
         // Read http://www.ogre3d.org/forums/viewtopic.php?f=4&t=61259
         if( fLength > 1e-08 )
         {
            double fInvLength = 1.0f / fLength;
            x *= fInvLength;
            y *= fInvLength;
            z *= fInvLength;
         }

         return fLength;
      }
      /** Calculates the cross-product of 2 vectors, i.e. the vector that
       lies perpendicular to them both.
       @remarks
           The cross-product is normally used to calculate the normal
           vector of a plane, by calculating the cross-product of 2
           non-equivalent vectors which lie on the plane (e.g. 2 edges
           of a triangle).
       @param
           vec Vector which, together with this one, will be used to
           calculate the cross-product.
       @returns
           A vector which is the result of the cross-product. This
           vector will <b>NOT</b> be normalised, to maximise efficiency
           - call Normalise on the result if you wish this to
           be done. As for which side the resultant vector will be on, the
           returned vector will be on the side from which the arc from 'this'
           to rkVector is anticlockwise, e.g. UNIT_Y.CrossProduct(UNIT_Z)
           = UNIT_X, whilst UNIT_Z.CrossProduct(UNIT_Y) = -UNIT_X.
       */

      public Vector3 CrossProduct( Vector3 rkVector )
      {
         return new Vector3
         {
            x = (y * rkVector.z) - (z * rkVector.y),
            y = (z * rkVector.x) - (x * rkVector.z),
            z = (x * rkVector.y) - (y * rkVector.x),
         };
      }

      static public bool operator <( Vector3 lvec, Vector3 rvec )
      {
         // True only if all three components are smaller, so two vectors can be neither <, > nor
         // ==.
         return (lvec.x < rvec.x && lvec.y < rvec.y && lvec.z < rvec.z);
      }

      static public bool operator >( Vector3 lvec, Vector3 rhs )
      {
         return (lvec.x > rhs.x && lvec.y > rhs.y && lvec.z > rhs.z);
      }

      /** Sets this vector's components to the minimum of its own and the
	ones of the passed in vector.
	@remarks
	'Minimum' in this case means the combination of the lowest
	value of x, y and z from both vectors. Lowest is taken just
	numerically, not magnitude, so -1 < 0.
	*/
      public void MakeFloor( Vector3 cmp )
      {
         // Comparisons with NaN are false, so a NaN in cmp is ignored and a NaN already here is
         // kept. MakeCeil behaves the same way.
         if( cmp.x < x ) x = cmp.x;
         if( cmp.y < y ) y = cmp.y;
         if( cmp.z < z ) z = cmp.z;
      }

      /** Sets this vector's components to the maximum of its own and the
	ones of the passed in vector.
	@remarks
	'Maximum' in this case means the combination of the highest
	value of x, y and z from both vectors. Highest is taken just
	numerically, not magnitude, so 1 > -3.
	*/
      public void MakeCeil( Vector3 cmp )
      {
         if( cmp.x > x ) x = cmp.x;
         if( cmp.y > y ) y = cmp.y;
         if( cmp.z > z ) z = cmp.z;
      }


      /// <summary>
      /// Gets the shortest arc quaternion to rotate this vector to the destination vector.
      /// </summary>
      public Quaternion GetRotationTo( Vector3 dest )
      {
         return GetRotationTo( dest, Vector3.ZERO );
      }

      /** Gets the shortest arc quaternion to rotate this vector to the destination
	    vector.
	    @remarks
	        If you call this with a dest vector that is close to the inverse
	        of this vector, we will rotate 180 degrees around the 'fallbackAxis'
	        (if specified, or a generated axis if not) since in this case
	        ANY axis of rotation is valid.
	    */
      public Quaternion GetRotationTo( Vector3 dest, Vector3 fallbackAxis )
      {
         // Based on an article in Game Programming Gems
         var q = default( Quaternion );
         // These are copies since Vector3 is a struct, so normalising them leaves this and dest
         // unchanged.
         Vector3 fDest = dest;
         Vector3 fThis = this;

         // Normalise both vectors
         fThis.Normalise();
         fDest.Normalise();

         // Get dot product (gives us the angle between the vectors)
         double d = fThis.DotProduct( fDest );

         // Same direction needs no rotation; rounding can push d slightly above 1, hence >=.
         if( d >= 1.0f )
            return Quaternion.IDENTITY;

         // s = sqrt(2(1 + d)) is twice the cosine of half the angle and nears zero only for
         // opposite directions. Example: perpendicular vectors give d = 0, s = 1.414 and w =
         // 0.707, a 90 degree turn.
         double s = (double) System.Math.Sqrt( (1 + d) * 2 );

         // Below this the cross product is too short to give a reliable axis, so a half turn about
         // some perpendicular axis is used.
         if( s < 0.000001f )
         {
            if( fallbackAxis != Vector3.ZERO )
            {
               // rotate 180 degrees about the fallback axis
               Radian rRadian = new Radian( 3.141593f );
               q.FromAngleAxis( rRadian, fallbackAxis );
            }
            else
            {
               // Generate an axis
               Vector3 axis = Vector3.UNIT_X.CrossProduct( this );

               // When this lies along X the cross product is zero, so Y is crossed instead.
               if( axis.IsZeroLength ) // pick another if colinear
                  axis = Vector3.UNIT_Y.CrossProduct( this );

               axis.Normalise();
               Radian rRadian = new Radian( 3.141593f );
               q.FromAngleAxis( rRadian, axis );
            }
         }
         else
         {
            double invs = 1f / (double) s;

            // The cross product of unit vectors has length sin(angle); dividing by s turns it into
            // the sin(half angle) axis part of the quaternion.
            var axis = fThis.CrossProduct( fDest );

            q.x = axis.x * invs;
            q.y = axis.y * invs;
            q.z = axis.z * invs;
            q.w = s * 0.5f;
            q.Normalise();
         }

         return q;
      }

      public bool IsZeroLength
      {
         get
         {
            // A squared length below 1e-12 means a length below 1e-06, without taking a square
            // root.
            double sqlen = (x * x) + (y * y) + (z * z);
            return (sqlen < 1e-12);
         }
      }

      public Vector3 NormalisedCopy
      {
         get
         {
            var ret = this;
            ret.Normalise();
            return ret;
         }
      }

      /** Gets the 'heading' (y-axis rotation in degrees) of this
		    vector.
	    @remarks
		    This method assumes that the z axis is 'forward', so the
		    return value of this function is an angle around the y axis.
		    You can call this with a zero-length vector but it will not
		    give a sensible result.
	    */
      public double ComputeHeading()
      {
         // A vector straight up or down, or zero, has no heading, so 0 is returned.
         if( x == 0.0f && z == 0.0f )
            return 0.0f;

         // Angle from -z toward +x in degrees: (0,0,-1) gives 0, (1,0,0) gives 90 and (0,0,1)
         // gives 180.
         return System.Math.Atan2( x, -z ) * 180.0 / 3.141592653589793;
      }

      /** Gets the 'pitch' (x-axis rotation in degrees) of this
		    vector.
	    @remarks
		    This method returns the pitch of this vector, assuming
		    that its y axis is 'up' and default heading is -z. You
		    can call this with a zero-length vector but it will not
		    give a sensible result.
	    */
      public double ComputePitch()
      {
         // Uses y directly, so the vector must be unit length: y = 0.5 gives 30, and |y| > 1 gives
         // NaN.
         return System.Math.Asin( y ) * 180.0 / 3.141592653589793;
      }


      /** Gets whether a vector is within a certain range of a direction
		    @param rhs vector to compare with
		    @param tolerance an angular tolerance.
	    */
      public bool DirectionEquals( Vector3 rhs, Radian tolerance )
      {
         // Both sides are normalised so lengths are ignored; a zero vector gives a dot of 0 and
         // therefore an angle of 90 degrees.
         var angle = new Radian( System.Math.Acos( System.Math.Max( -1.0, System.Math.Min( 1.0, NormalisedCopy.DotProduct( rhs.NormalisedCopy ) ) ) ) );

         return System.Math.Abs( angle.ValueRadians ) <= tolerance.ValueRadians;
      }

      /**
	    * Returns true if all three components are finite. If a component is NaN or
	    * an infinite, false will be returned.
	    */
      public bool IsRational
      {
         get
         {
            if( double.IsNaN( x ) || double.IsInfinity( x ) )
               return false;

            if( double.IsNaN( y ) || double.IsInfinity( y ) )
               return false;

            if( double.IsNaN( z ) || double.IsInfinity( z ) )
               return false;

            return true;
         }
      }

      /// <summary>
      /// Replaces each NaN or infinite component with 0 and keeps finite ones: (NaN, 2, +inf) gives
      /// (0, 2, 0).
      /// </summary>
      public Vector3 ToRationalVector()
      {
         double xx = x;
         double yy = y;
         double zz = z;

         if( double.IsNaN( xx ) || double.IsInfinity( xx ) )
            xx = 0.0;

         if( double.IsNaN( yy ) || double.IsInfinity( yy ) )
            yy = 0.0;

         if( double.IsNaN( zz ) || double.IsInfinity( zz ) )
            zz = 0.0;

         return new Vector3( xx, yy, zz );
      }

      public override string ToString()
      {
         return string.Format( "Vector3({0}, {1}, {2})", x, y, z );
      }
   }

   public struct Vector4 : IEquatable<Vector4>
   {
      public double x, y, z, w;

      public static Vector4 ZERO = new Vector4( 0, 0, 0, 0 );

      public Vector4( double scaler )
      {
         x = scaler;
         y = scaler;
         z = scaler;
         w = scaler;
      }

      /** Constructor, pass the values in already normalized.
     @param fX X value.
     @param fY Y value.
     @param fZ Z value.
     @param fW W value.
      */

      public Vector4( double fX, double fY, double fZ, double fW )
      {
         x = fX;
         y = fY;
         z = fZ;
         w = fW;
      }

      static public bool operator ==( Vector4 lvec, Vector4 rkVector )
      {
         return (lvec.x == rkVector.x && lvec.y == rkVector.y && lvec.z == rkVector.z && lvec.w == rkVector.w);
      }

      static public bool operator !=( Vector4 lvec, Vector4 rkVector )
      {
         if( lvec.x != rkVector.x || lvec.y != rkVector.y || lvec.z != rkVector.z || lvec.w != rkVector.w )
            return true;

         return false;
      }

      public bool Equals( Vector4 other )
      {
         return this == other;
      }

      public override bool Equals( object obj )
      {
         if( obj is Vector4 )
         {
            var other = (Vector4) obj;
            return this == other;
         }
         return false;
      }

      public override int GetHashCode()
      {
         unchecked
         {
            var result = 17;
            result = result * 23 + x.GetHashCode();
            result = result * 23 + y.GetHashCode();
            result = result * 23 + z.GetHashCode();
            result = result * 23 + w.GetHashCode();
            return result;
         }
      }

      /** Converts a Vector3 to a Vector4 with w set to 1.
    @param
    rhs The vector to convert
    */

      static public implicit operator Vector4( Vector3 rhs )
      {
         // w = 1 marks a position, so a 4x4 transform's translation applies to the result.
         var result = default( Vector4 );

         result.x = rhs.x;
         result.y = rhs.y;
         result.z = rhs.z;
         result.w = 1.0f;

         return result;
      }

      /** Addition with scalar.
    */

      static public Vector4 operator +( double lhs, Vector4 rhs )
      {
         // The scalar is added to all four components, w included.
         return new Vector4( lhs ) + rhs;
      }

      static public Vector4 operator +( Vector4 lhs, double rhs )
      {
         return new Vector4( rhs ) + lhs;
      }

      static public Vector4 operator +( Vector4 lvec, Vector4 rkVector )
      {
         var result = default( Vector4 );

         result.x = lvec.x + rkVector.x;
         result.y = lvec.y + rkVector.y;
         result.z = lvec.z + rkVector.z;
         result.w = lvec.w + rkVector.w;

         return result;
      }

      /** Subtraction scalar
    */

      static public Vector4 operator -( double lhs, Vector4 rhs )
      {
         return new Vector4( lhs ) - rhs;
      }

      static public Vector4 operator -( Vector4 lhs, double rhs )
      {
         var t = new Vector4( rhs );
         return lhs - t;
      }

      static public Vector4 operator -( Vector4 vec )
      {
         var result = default( Vector4 );

         result.x = -vec.x;
         result.y = -vec.y;
         result.z = -vec.z;
         result.w = -vec.w;

         return result;
      }
      static public Vector4 operator -( Vector4 lvec, Vector4 rkVector )
      {
         var result = default( Vector4 );

         result.x = lvec.x - rkVector.x;
         result.y = lvec.y - rkVector.y;
         result.z = lvec.z - rkVector.z;
         result.w = lvec.w - rkVector.w;

         return result;
      }

      /** Multiplication with a scalar.
    */

      static public Vector4 operator *( Vector4 lvec, Vector4 rhs )
      {
         var result = default( Vector4 );

         // Component-wise product, w included; not a dot product.
         result.x = lvec.x * rhs.x;
         result.y = lvec.y * rhs.y;
         result.z = lvec.z * rhs.z;
         result.w = lvec.w * rhs.w;

         return result;
      }

      static public Vector4 operator *( double fScalar, Vector4 rvec )
      {
         var result = default( Vector4 );

         result.x = fScalar * rvec.x;
         result.y = fScalar * rvec.y;
         result.z = fScalar * rvec.z;
         result.w = fScalar * rvec.w;

         return result;
      }
      static public Vector4 operator *( Vector4 lvec, double fScalar )
      {
         var result = default( Vector4 );

         result.x = fScalar * lvec.x;
         result.y = fScalar * lvec.y;
         result.z = fScalar * lvec.z;
         result.w = fScalar * lvec.w;

         return result;
      }

      /** Division with a vector.
      */

      static public Vector4 operator /( Vector4 lvec, Vector4 rhs )
      {
         var result = default( Vector4 );

         // Component-wise division; a zero component in rhs gives infinity or NaN in that place.
         result.x = (double) lvec.x / (double) rhs.x;
         result.y = (double) lvec.y / (double) rhs.y;
         result.z = (double) lvec.z / (double) rhs.z;
         result.w = (double) lvec.w / (double) rhs.w;

         return result;
      }

      /** Division with a scalar.
    */

      static public Vector4 operator /( Vector4 lvec, double fScalar )
      {
         var result = default( Vector4 );

         double fInv = (double) (1.0 / (double) fScalar);

         result.x = lvec.x * fInv;
         result.y = lvec.y * fInv;
         result.z = lvec.z * fInv;
         result.w = lvec.w * fInv;

         return result;
      }

      public override string ToString()
      {
         return string.Format( "Vector4({0}, {1}, {2}, {3})", x, y, z, w );
      }
   }
}
