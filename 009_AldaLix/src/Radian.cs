using System;

namespace AldaLix
{
   /// <summary>
   /// An angle in radians. A plain number converts to a Radian without a cast, so a method that
   /// takes a Radian also takes an angle in radians written as a double.
   /// </summary>
   public struct Radian : IEquatable<Radian>
   {
      private double mRad;

      public Radian( double r )
      {
         mRad = r;
      }

      /// <summary>
      /// Converts the degrees: 180 degrees gives pi radians.
      /// </summary>
      public Radian( Degree d )
      {
         mRad = d.ValueRadians;
      }

      static public implicit operator Radian( double r )
      {
         return new Radian( r );
      }

      public double ValueRadians
      {
         get { return mRad; }
      }

      public double ValueDegrees
      {
         get { return mRad * 180.0 / System.Math.PI; }
      }

      /// <summary>
      /// Exact comparison with no tolerance, like the vector types.
      /// </summary>
      static public bool operator ==( Radian lhs, Radian rhs )
      {
         return lhs.mRad == rhs.mRad;
      }

      static public bool operator !=( Radian lhs, Radian rhs )
      {
         return lhs.mRad != rhs.mRad;
      }

      public bool Equals( Radian other )
      {
         return this == other;
      }

      public override bool Equals( object obj )
      {
         if( obj is Radian )
            return this == (Radian) obj;
         return false;
      }

      public override int GetHashCode()
      {
         return mRad.GetHashCode();
      }

      public override string ToString()
      {
         return string.Format( "Radian({0})", mRad );
      }
   }
}
