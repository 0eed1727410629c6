using System;

namespace AldaLix
{
   /// <summary>
   /// A 3x3 matrix for rotations and axis frames; mRC is row R, column C, and it multiplies
   /// column vectors (M * v). A default Matrix3 is all zeros.
   /// </summary>
   public struct Matrix3
   {
      public double m00, m01, m02;
      public double m10, m11, m12;
      public double m20, m21, m22;

      /// <summary>
      /// Puts the three axes in the columns, so the matrix takes UNIT_X to xAxis, UNIT_Y to
      /// yAxis and UNIT_Z to zAxis.
      /// </summary>
      public void FromAxes( Vector3 xAxis, Vector3 yAxis, Vector3 zAxis )
      {
         m00 = xAxis.x; m10 = xAxis.y; m20 = xAxis.z;
         m01 = yAxis.x; m11 = yAxis.y; m21 = yAxis.z;
         m02 = zAxis.x; m12 = zAxis.y; m22 = zAxis.z;
      }

      /// <summary>
      /// The inverse through the adjugate. A singular matrix (determinant near zero) gives the
      /// zero matrix.
      /// </summary>
      public Matrix3 Inverse()
      {
         var inv = new Matrix3();
         inv.m00 = m11 * m22 - m12 * m21;
         inv.m01 = m02 * m21 - m01 * m22;
         inv.m02 = m01 * m12 - m02 * m11;
         inv.m10 = m12 * m20 - m10 * m22;
         inv.m11 = m00 * m22 - m02 * m20;
         inv.m12 = m02 * m10 - m00 * m12;
         inv.m20 = m10 * m21 - m11 * m20;
         inv.m21 = m01 * m20 - m00 * m21;
         inv.m22 = m00 * m11 - m01 * m10;

         double fDet = m00 * inv.m00 + m01 * inv.m10 + m02 * inv.m20;
         if( System.Math.Abs( fDet ) <= 1e-06 )
            return new Matrix3();

         double fInvDet = 1.0 / fDet;
         inv.m00 *= fInvDet; inv.m01 *= fInvDet; inv.m02 *= fInvDet;
         inv.m10 *= fInvDet; inv.m11 *= fInvDet; inv.m12 *= fInvDet;
         inv.m20 *= fInvDet; inv.m21 *= fInvDet; inv.m22 *= fInvDet;
         return inv;
      }

      static public Vector3 operator *( Matrix3 m, Vector3 v )
      {
         return new Vector3(
            m.m00 * v.x + m.m01 * v.y + m.m02 * v.z,
            m.m10 * v.x + m.m11 * v.y + m.m12 * v.z,
            m.m20 * v.x + m.m21 * v.y + m.m22 * v.z );
      }
   }
}
