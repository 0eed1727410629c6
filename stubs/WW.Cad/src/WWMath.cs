// Stand-in for the WW.Math part of the WW.Cad CAD file library, which no registry serves: the
// vector, point and matrix types that drawing hands to a graphics factory.
namespace WW.Math
{
   /// <summary>
   /// A homogeneous point (W is 1 for points read from a drawing).
   /// </summary>
   public struct Vector4D
   {
      public double X, Y, Z, W;

      public static readonly Vector4D Zero = new Vector4D( 0, 0, 0, 0 );

      public Vector4D( double x, double y, double z, double w )
      {
         X = x;
         Y = y;
         Z = z;
         W = w;
      }

      public static Vector4D operator -( Vector4D a, Vector4D b )
      {
         return new Vector4D( a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W );
      }

      public static Vector4D operator *( Vector4D v, double s )
      {
         return new Vector4D( v.X * s, v.Y * s, v.Z * s, v.W * s );
      }

      public override string ToString()
      {
         return string.Format( "({0}, {1}, {2}, {3})", X, Y, Z, W );
      }
   }

   public struct Vector3D
   {
      public double X, Y, Z;

      public Vector3D( double x, double y, double z )
      {
         X = x;
         Y = y;
         Z = z;
      }
   }

   public struct Point2D
   {
      public double X, Y;

      public Point2D( double x, double y )
      {
         X = x;
         Y = y;
      }

      public static bool operator ==( Point2D a, Point2D b )
      {
         return a.X == b.X && a.Y == b.Y;
      }

      public static bool operator !=( Point2D a, Point2D b )
      {
         return !(a == b);
      }

      public override bool Equals( object obj )
      {
         return obj is Point2D && this == (Point2D) obj;
      }

      public override int GetHashCode()
      {
         return X.GetHashCode() * 31 + Y.GetHashCode();
      }
   }

   /// <summary>
   /// A 4x4 transform of column vectors, row R column C in MRC.
   /// </summary>
   public struct Matrix4D
   {
      public double M00, M01, M02, M03;
      public double M10, M11, M12, M13;
      public double M20, M21, M22, M23;
      public double M30, M31, M32, M33;

      public static readonly Matrix4D Identity = new Matrix4D { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };

      public Vector4D Transform( Vector4D v )
      {
         return new Vector4D(
            M00 * v.X + M01 * v.Y + M02 * v.Z + M03 * v.W,
            M10 * v.X + M11 * v.Y + M12 * v.Z + M13 * v.W,
            M20 * v.X + M21 * v.Y + M22 * v.Z + M23 * v.W,
            M30 * v.X + M31 * v.Y + M32 * v.Z + M33 * v.W );
      }
   }
}

namespace WW.Math.Geometry
{
   /// <summary>
   /// Triangulation results: each triangle indexes three points of a list.
   /// </summary>
   public static class Triangulator2D
   {
      public struct Triangle
      {
         public int I0, I1, I2;

         public Triangle( int i0, int i1, int i2 )
         {
            I0 = i0;
            I1 = i1;
            I2 = i2;
         }
      }
   }
}

namespace WW.Drawing
{
   /// <summary>
   /// A colour as alpha, red, green and blue bytes.
   /// </summary>
   public struct ArgbColor
   {
      public ArgbColor( int r, int g, int b )
         : this( 255, r, g, b )
      {
      }

      public ArgbColor( int a, int r, int g, int b )
      {
         A = (byte) a;
         R = (byte) r;
         G = (byte) g;
         B = (byte) b;
      }

      public byte A { get; }
      public byte R { get; }
      public byte G { get; }
      public byte B { get; }

      /// <summary>0xAARRGGBB.</summary>
      public uint ArgbUInt32
      {
         get { return (uint) A << 24 | (uint) R << 16 | (uint) G << 8 | B; }
      }
   }

   /// <summary>
   /// An image in a drawing: its size and its pixels as RGBA bytes.
   /// </summary>
   public interface IBitmap
   {
      int Width { get; }
      int Height { get; }
      byte[] GetRgbaBytes();
   }
}

namespace WW
{
   /// <summary>
   /// The CAD library's licence. The stand-in has no licence to give: every key is refused and
   /// the call changes nothing.
   /// </summary>
   public static class WWLicense
   {
      public static void SetLicense( string licenseKey )
      {
      }
   }
}
