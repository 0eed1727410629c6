using System;

namespace AldaLix
{
   /// <summary>
   /// A rotation stored as a unit quaternion w + xi + yj + zk. Y is up and -Z is the default
   /// forward direction, as in Vector3.ComputeHeading and ComputePitch. A default Quaternion is
   /// all zeros, not the identity; the From methods fill it in place.
   /// </summary>
   public struct Quaternion : IEquatable<Quaternion>
   {
      public double w, x, y, z;

      static public Quaternion IDENTITY = new Quaternion( 1, 0, 0, 0 );

      /// <summary>
      /// A quarter turn about +Y that takes +X to -Z: geometry modelled facing +X, multiplied on
      /// the right of an orientation built by FromAngles, faces that orientation's heading.
      /// </summary>
      static public Quaternion ROTATEFROMXFORWARDTOZFORWARD = new Quaternion( new Radian( System.Math.PI / 2 ), Vector3.UNIT_Y );

      public Quaternion( double fW, double fX, double fY, double fZ )
      {
         w = fW;
         x = fX;
         y = fY;
         z = fZ;
      }

      /// <summary>
      /// Rotation by angle about axis; the axis must have unit length.
      /// </summary>
      public Quaternion( Radian angle, Vector3 axis )
      {
         w = x = y = z = 0;
         FromAngleAxis( angle, axis );
      }

      /// <summary>
      /// Sets this to a rotation by rfAngle about rkAxis (counterclockwise looking down the axis
      /// toward the origin); the axis must have unit length.
      /// </summary>
      public void FromAngleAxis( Radian rfAngle, Vector3 rkAxis )
      {
         double fHalfAngle = 0.5 * rfAngle.ValueRadians;
         double fSin = System.Math.Sin( fHalfAngle );
         w = System.Math.Cos( fHalfAngle );
         x = fSin * rkAxis.x;
         y = fSin * rkAxis.y;
         z = fSin * rkAxis.z;
      }

      /// <summary>
      /// Reads back the angle (0 to 360 degrees) and unit axis of a unit quaternion. A rotation
      /// near zero gives angle 0 about +X.
      /// </summary>
      public void ToAngleAxis( out Degree dAngle, out Vector3 rkAxis )
      {
         double fSqrLength = x * x + y * y + z * z;
         if( fSqrLength > 0.0 )
         {
            double fW = System.Math.Max( -1.0, System.Math.Min( 1.0, w ) );
            dAngle = new Degree( new Radian( 2.0 * System.Math.Acos( fW ) ) );
            double fInvLength = 1.0 / System.Math.Sqrt( fSqrLength );
            rkAxis = new Vector3( x * fInvLength, y * fInvLength, z * fInvLength );
         }
         else
         {
            // Any axis will do for a zero angle.
            dAngle = new Degree( 0.0 );
            rkAxis = Vector3.UNIT_X;
         }
      }

      /// <summary>
      /// Builds an orientation from heading, pitch and roll in degrees. Heading turns clockwise
      /// seen from above, so heading 90 points -Z at +X; pitch raises the forward direction
      /// toward +Y; roll turns about the forward direction. Together they take -Z to the
      /// direction whose ComputeHeading and ComputePitch give the same heading and pitch.
      /// </summary>
      static public Quaternion FromAngles( double heading, double pitch, double roll )
      {
         return FromRadians( heading * System.Math.PI / 180.0, pitch * System.Math.PI / 180.0, roll * System.Math.PI / 180.0 );
      }

      /// <summary>
      /// FromAngles with the three angles in radians.
      /// </summary>
      static public Quaternion FromRadians( double heading, double pitch, double roll )
      {
         // Roll about the forward axis first, then pitch about X, then heading about Y.
         var qHeading = new Quaternion( new Radian( -heading ), Vector3.UNIT_Y );
         var qPitch = new Quaternion( new Radian( pitch ), Vector3.UNIT_X );
         var qRoll = new Quaternion( new Radian( roll ), Vector3.NEGATIVE_UNIT_Z );
         return qHeading * qPitch * qRoll;
      }

      /// <summary>
      /// The upright orientation that turns +X to face direction: a heading and a pitch, never a
      /// roll. A zero direction gives the identity.
      /// </summary>
      static public Quaternion UprightOrientationFromDirection( Vector3 direction )
      {
         if( direction.IsZeroLength )
            return IDENTITY;

         Vector3 d = direction.NormalisedCopy;
         double heading = System.Math.Atan2( d.x, -d.z );
         double pitch = System.Math.Asin( System.Math.Max( -1.0, System.Math.Min( 1.0, d.y ) ) );
         if( d.x == 0.0 && d.z == 0.0 )
            heading = 0.0;
         return FromRadians( heading, pitch, 0.0 ) * ROTATEFROMXFORWARDTOZFORWARD;
      }

      /// <summary>
      /// The rotation matrix of this unit quaternion.
      /// </summary>
      public Matrix3 ToRotationMatrix()
      {
         double fTx = x + x;
         double fTy = y + y;
         double fTz = z + z;
         double fTwx = fTx * w;
         double fTwy = fTy * w;
         double fTwz = fTz * w;
         double fTxx = fTx * x;
         double fTxy = fTy * x;
         double fTxz = fTz * x;
         double fTyy = fTy * y;
         double fTyz = fTz * y;
         double fTzz = fTz * z;

         var kRot = new Matrix3();
         kRot.m00 = 1.0 - (fTyy + fTzz);
         kRot.m01 = fTxy - fTwz;
         kRot.m02 = fTxz + fTwy;
         kRot.m10 = fTxy + fTwz;
         kRot.m11 = 1.0 - (fTxx + fTzz);
         kRot.m12 = fTyz - fTwx;
         kRot.m20 = fTxz - fTwy;
         kRot.m21 = fTyz + fTwx;
         kRot.m22 = 1.0 - (fTxx + fTyy);
         return kRot;
      }

      /// <summary>
      /// The quaternion of a rotation matrix. Each column is scaled to unit length first, so the
      /// 3x3 part of a transform that also scales (as Matrix4.MakeTransform builds) gives its
      /// rotation. It picks the largest of w, x, y, z to divide by, so no rotation loses
      /// precision.
      /// </summary>
      static public Quaternion FromRotationMatrix( Matrix3 kRot )
      {
         var q = default( Quaternion );
         kRot.FromAxes(
            new Vector3( kRot.m00, kRot.m10, kRot.m20 ).NormalisedCopy,
            new Vector3( kRot.m01, kRot.m11, kRot.m21 ).NormalisedCopy,
            new Vector3( kRot.m02, kRot.m12, kRot.m22 ).NormalisedCopy );
         double fTrace = kRot.m00 + kRot.m11 + kRot.m22;
         if( fTrace > 0.0 )
         {
            double fRoot = System.Math.Sqrt( fTrace + 1.0 );
            q.w = 0.5 * fRoot;
            fRoot = 0.5 / fRoot;
            q.x = (kRot.m21 - kRot.m12) * fRoot;
            q.y = (kRot.m02 - kRot.m20) * fRoot;
            q.z = (kRot.m10 - kRot.m01) * fRoot;
         }
         else if( kRot.m00 >= kRot.m11 && kRot.m00 >= kRot.m22 )
         {
            double fRoot = System.Math.Sqrt( kRot.m00 - kRot.m11 - kRot.m22 + 1.0 );
            q.x = 0.5 * fRoot;
            fRoot = 0.5 / fRoot;
            q.w = (kRot.m21 - kRot.m12) * fRoot;
            q.y = (kRot.m10 + kRot.m01) * fRoot;
            q.z = (kRot.m20 + kRot.m02) * fRoot;
         }
         else if( kRot.m11 >= kRot.m22 )
         {
            double fRoot = System.Math.Sqrt( kRot.m11 - kRot.m00 - kRot.m22 + 1.0 );
            q.y = 0.5 * fRoot;
            fRoot = 0.5 / fRoot;
            q.w = (kRot.m02 - kRot.m20) * fRoot;
            q.x = (kRot.m10 + kRot.m01) * fRoot;
            q.z = (kRot.m21 + kRot.m12) * fRoot;
         }
         else
         {
            double fRoot = System.Math.Sqrt( kRot.m22 - kRot.m00 - kRot.m11 + 1.0 );
            q.z = 0.5 * fRoot;
            fRoot = 0.5 / fRoot;
            q.w = (kRot.m10 - kRot.m01) * fRoot;
            q.x = (kRot.m20 + kRot.m02) * fRoot;
            q.y = (kRot.m21 + kRot.m12) * fRoot;
         }
         return q;
      }

      private double Dot( Quaternion rkQ )
      {
         return w * rkQ.w + x * rkQ.x + y * rkQ.y + z * rkQ.z;
      }

      /// <summary>
      /// Scales this to unit length and returns the previous length; a zero quaternion stays
      /// zero.
      /// </summary>
      public double Normalise()
      {
         double len = System.Math.Sqrt( w * w + x * x + y * y + z * z );
         if( len > 1e-08 )
         {
            double factor = 1.0 / len;
            w *= factor;
            x *= factor;
            y *= factor;
            z *= factor;
         }
         return len;
      }

      /// <summary>
      /// The reverse rotation; for a unit quaternion this is the conjugate. A zero quaternion
      /// gives zero.
      /// </summary>
      public Quaternion Inverse()
      {
         double fNorm = w * w + x * x + y * y + z * z;
         if( fNorm > 0.0 )
         {
            double fInvNorm = 1.0 / fNorm;
            return new Quaternion( w * fInvNorm, -x * fInvNorm, -y * fInvNorm, -z * fInvNorm );
         }
         return new Quaternion( 0, 0, 0, 0 );
      }

      /// <summary>
      /// Spherical interpolation: fT 0 gives rkP, 1 gives rkQ, at constant angular speed. With
      /// shortestPath the turn goes the short way round (q and -q are the same rotation).
      /// </summary>
      static public Quaternion Slerp( double fT, Quaternion rkP, Quaternion rkQ, bool shortestPath )
      {
         double fCos = rkP.Dot( rkQ );
         Quaternion rkT;

         if( fCos < 0.0 && shortestPath )
         {
            fCos = -fCos;
            rkT = -rkQ;
         }
         else
         {
            rkT = rkQ;
         }

         if( System.Math.Abs( fCos ) < 1 - 1e-03 )
         {
            double fSin = System.Math.Sqrt( 1 - fCos * fCos );
            double fAngle = System.Math.Atan2( fSin, fCos );
            double fInvSin = 1.0 / fSin;
            double fCoeff0 = System.Math.Sin( (1.0 - fT) * fAngle ) * fInvSin;
            double fCoeff1 = System.Math.Sin( fT * fAngle ) * fInvSin;
            return fCoeff0 * rkP + fCoeff1 * rkT;
         }
         else
         {
            // The two are nearly the same (or opposite): a straight blend, normalised, avoids
            // dividing by a sine near zero.
            Quaternion t = (1.0 - fT) * rkP + fT * rkT;
            t.Normalise();
            return t;
         }
      }

      /// <summary>
      /// Composes rotations: (lhs * rhs) * v rotates v by rhs first, then by lhs.
      /// </summary>
      static public Quaternion operator *( Quaternion lhs, Quaternion rhs )
      {
         return new Quaternion(
            lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z,
            lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
            lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
            lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x );
      }

      /// <summary>
      /// Rotates the vector by this unit quaternion.
      /// </summary>
      static public Vector3 operator *( Quaternion q, Vector3 v )
      {
         // v + 2w(u x v) + 2u x (u x v), with u the vector part.
         var qvec = new Vector3( q.x, q.y, q.z );
         Vector3 uv = qvec.CrossProduct( v );
         Vector3 uuv = qvec.CrossProduct( uv );
         uv = uv * (2.0 * q.w);
         uuv = uuv * 2.0;
         return v + uv + uuv;
      }

      static public Quaternion operator *( double fScalar, Quaternion q )
      {
         return new Quaternion( fScalar * q.w, fScalar * q.x, fScalar * q.y, fScalar * q.z );
      }

      static public Quaternion operator +( Quaternion lhs, Quaternion rhs )
      {
         return new Quaternion( lhs.w + rhs.w, lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z );
      }

      static public Quaternion operator -( Quaternion q )
      {
         return new Quaternion( -q.w, -q.x, -q.y, -q.z );
      }

      /// <summary>
      /// Exact comparison with no tolerance; q and -q are the same rotation but compare unequal.
      /// </summary>
      static public bool operator ==( Quaternion lhs, Quaternion rhs )
      {
         return lhs.w == rhs.w && lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
      }

      static public bool operator !=( Quaternion lhs, Quaternion rhs )
      {
         return !(lhs == rhs);
      }

      public bool Equals( Quaternion other )
      {
         return this == other;
      }

      public override bool Equals( object obj )
      {
         if( obj is Quaternion )
            return this == (Quaternion) obj;
         return false;
      }

      public override int GetHashCode()
      {
         unchecked
         {
            var result = 17;
            result = result * 23 + w.GetHashCode();
            result = result * 23 + x.GetHashCode();
            result = result * 23 + y.GetHashCode();
            result = result * 23 + z.GetHashCode();
            return result;
         }
      }

      public override string ToString()
      {
         return string.Format( "Quaternion({0}, {1}, {2}, {3})", w, x, y, z );
      }
   }
}
