using System;

namespace AldaLix
{
   /// <summary>
   /// An angle in degrees. Sums and differences stay in degrees, so an angle read back from a
   /// rotation can be moved by a number of degrees and clamped through ValueDegrees.
   /// </summary>
   public struct Degree : IEquatable<Degree>
   {
      private double mDeg;

      public Degree( double d )
      {
         mDeg = d;
      }

      /// <summary>
      /// Converts the radians: pi radians gives 180 degrees.
      /// </summary>
      public Degree( Radian r )
      {
         mDeg = r.ValueDegrees;
      }

      public double ValueDegrees
      {
         get { return mDeg; }
      }

      public double ValueRadians
      {
         get { return mDeg * System.Math.PI / 180.0; }
      }

      static public Degree operator +( Degree lhs, Degree rhs )
      {
         return new Degree( lhs.mDeg + rhs.mDeg );
      }

      static public Degree operator -( Degree lhs, Degree rhs )
      {
         return new Degree( lhs.mDeg - rhs.mDeg );
      }

      static public bool operator ==( Degree lhs, Degree rhs )
      {
         return lhs.mDeg == rhs.mDeg;
      }

      static public bool operator !=( Degree lhs, Degree rhs )
      {
         return lhs.mDeg != rhs.mDeg;
      }

      public bool Equals( Degree other )
      {
         return this == other;
      }

      public override bool Equals( object obj )
      {
         if( obj is Degree )
            return this == (Degree) obj;
         return false;
      }

      public override int GetHashCode()
      {
         return mDeg.GetHashCode();
      }

      public override string ToString()
      {
         return string.Format( "Degree({0})", mDeg );
      }
   }
}
