using System;

namespace AldaLix
{
   /// <summary>
   /// A colour with red, green, blue and alpha channels from 0 to 1. ARGB packing clamps each
   /// channel to 0..1 and scales it to a byte.
   /// </summary>
   public struct ColourValue : IEquatable<ColourValue>
   {
      public double r, g, b, a;

      static public ColourValue ZERO = new ColourValue( 0, 0, 0, 0 );
      static public ColourValue Black = new ColourValue( 0, 0, 0 );
      static public ColourValue White = new ColourValue( 1, 1, 1 );
      static public ColourValue Blue = new ColourValue( 0, 0, 1 );

      public ColourValue( double red, double green, double blue, double alpha = 1.0 )
      {
         r = red;
         g = green;
         b = blue;
         a = alpha;
      }

      /// <summary>
      /// Packs as 0xAARRGGBB, the layout of System.Drawing.Color.ToArgb.
      /// </summary>
      public uint GetAsARGB()
      {
         return (uint) ToByte( a ) << 24 | (uint) ToByte( r ) << 16 | (uint) ToByte( g ) << 8 | ToByte( b );
      }

      /// <summary>
      /// Unpacks 0xAARRGGBB: 0xFF0000FF gives opaque blue (0, 0, 1, 1).
      /// </summary>
      public void SetAsARGB( uint val )
      {
         a = ((val >> 24) & 0xFF) / 255.0;
         r = ((val >> 16) & 0xFF) / 255.0;
         g = ((val >> 8) & 0xFF) / 255.0;
         b = (val & 0xFF) / 255.0;
      }

      static private byte ToByte( double channel )
      {
         // NaN counts as 0.
         if( !(channel > 0.0) )
            return 0;
         if( channel >= 1.0 )
            return 255;
         return (byte) (channel * 255.0);
      }

      static public ColourValue operator +( ColourValue lhs, ColourValue rhs )
      {
         return new ColourValue( lhs.r + rhs.r, lhs.g + rhs.g, lhs.b + rhs.b, lhs.a + rhs.a );
      }

      static public ColourValue operator -( ColourValue lhs, ColourValue rhs )
      {
         return new ColourValue( lhs.r - rhs.r, lhs.g - rhs.g, lhs.b - rhs.b, lhs.a - rhs.a );
      }

      static public ColourValue operator *( ColourValue lhs, double fScalar )
      {
         return new ColourValue( lhs.r * fScalar, lhs.g * fScalar, lhs.b * fScalar, lhs.a * fScalar );
      }

      static public bool operator ==( ColourValue lhs, ColourValue rhs )
      {
         return lhs.r == rhs.r && lhs.g == rhs.g && lhs.b == rhs.b && lhs.a == rhs.a;
      }

      static public bool operator !=( ColourValue lhs, ColourValue rhs )
      {
         return !(lhs == rhs);
      }

      public bool Equals( ColourValue other )
      {
         return this == other;
      }

      public override bool Equals( object obj )
      {
         if( obj is ColourValue )
            return this == (ColourValue) obj;
         return false;
      }

      public override int GetHashCode()
      {
         unchecked
         {
            var result = 17;
            result = result * 23 + r.GetHashCode();
            result = result * 23 + g.GetHashCode();
            result = result * 23 + b.GetHashCode();
            result = result * 23 + a.GetHashCode();
            return result;
         }
      }

      public override string ToString()
      {
         return string.Format( "ColourValue({0}, {1}, {2}, {3})", r, g, b, a );
      }
   }
}
