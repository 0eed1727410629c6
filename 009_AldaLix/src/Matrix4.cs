using System;

namespace AldaLix
{
   /// <summary>
   /// A 4x4 affine or projective transform; mRC is row R, column C, translation is in the last
   /// column, and it multiplies column vectors, so (A * B) * v applies B first. A default Matrix4
   /// is all zeros; MakeTransform or a constructor fills it.
   /// </summary>
   public struct Matrix4
   {
      public double m00, m01, m02, m03;
      public double m10, m11, m12, m13;
      public double m20, m21, m22, m23;
      public double m30, m31, m32, m33;

      /// <summary>
      /// The rotation (or any 3x3 part) with no translation.
      /// </summary>
      public Matrix4( Matrix3 m3x3 )
      {
         m00 = m3x3.m00; m01 = m3x3.m01; m02 = m3x3.m02; m03 = 0;
         m10 = m3x3.m10; m11 = m3x3.m11; m12 = m3x3.m12; m13 = 0;
         m20 = m3x3.m20; m21 = m3x3.m21; m22 = m3x3.m22; m23 = 0;
         m30 = 0; m31 = 0; m32 = 0; m33 = 1;
      }

      public Matrix4( Quaternion rot )
         : this( rot.ToRotationMatrix() )
      {
      }

      /// <summary>
      /// Sets this to scale, then rotate, then translate: M * v = orientation * (scale * v) +
      /// position.
      /// </summary>
      public void MakeTransform( Vector3 position, Vector3 scale, Quaternion orientation )
      {
         Matrix3 rot3x3 = orientation.ToRotationMatrix();

         m00 = scale.x * rot3x3.m00; m01 = scale.y * rot3x3.m01; m02 = scale.z * rot3x3.m02; m03 = position.x;
         m10 = scale.x * rot3x3.m10; m11 = scale.y * rot3x3.m11; m12 = scale.z * rot3x3.m12; m13 = position.y;
         m20 = scale.x * rot3x3.m20; m21 = scale.y * rot3x3.m21; m22 = scale.z * rot3x3.m22; m23 = position.z;
         m30 = 0; m31 = 0; m32 = 0; m33 = 1;
      }

      /// <summary>
      /// The upper-left 3x3 part: rotation and scale without the translation.
      /// </summary>
      public Matrix3 Extract3x3Matrix()
      {
         var m3x3 = new Matrix3();
         m3x3.m00 = m00; m3x3.m01 = m01; m3x3.m02 = m02;
         m3x3.m10 = m10; m3x3.m11 = m11; m3x3.m12 = m12;
         m3x3.m20 = m20; m3x3.m21 = m21; m3x3.m22 = m22;
         return m3x3;
      }

      /// <summary>
      /// The translation part (the last column).
      /// </summary>
      public Vector3 GetTrans()
      {
         return new Vector3( m03, m13, m23 );
      }

      /// <summary>
      /// The scale along each axis: the length of each of the first three columns.
      /// </summary>
      public Vector3 GetScale()
      {
         return new Vector3(
            System.Math.Sqrt( m00 * m00 + m10 * m10 + m20 * m20 ),
            System.Math.Sqrt( m01 * m01 + m11 * m11 + m21 * m21 ),
            System.Math.Sqrt( m02 * m02 + m12 * m12 + m22 * m22 ) );
      }

      /// <summary>
      /// A translation matrix.
      /// </summary>
      static public Matrix4 GetTrans( Vector3 v )
      {
         var r = new Matrix4( new Matrix3 { m00 = 1, m11 = 1, m22 = 1 } );
         r.m03 = v.x;
         r.m13 = v.y;
         r.m23 = v.z;
         return r;
      }

      /// <summary>
      /// A scale matrix.
      /// </summary>
      static public Matrix4 GetScale( Vector3 v )
      {
         return new Matrix4( new Matrix3 { m00 = v.x, m11 = v.y, m22 = v.z } );
      }

      /// <summary>
      /// The full 4x4 inverse by cofactors. A singular matrix gives non-finite values.
      /// </summary>
      public Matrix4 Inverse()
      {
         double v0 = m20 * m31 - m21 * m30;
         double v1 = m20 * m32 - m22 * m30;
         double v2 = m20 * m33 - m23 * m30;
         double v3 = m21 * m32 - m22 * m31;
         double v4 = m21 * m33 - m23 * m31;
         double v5 = m22 * m33 - m23 * m32;

         double t00 = +(v5 * m11 - v4 * m12 + v3 * m13);
         double t10 = -(v5 * m10 - v2 * m12 + v1 * m13);
         double t20 = +(v4 * m10 - v2 * m11 + v0 * m13);
         double t30 = -(v3 * m10 - v1 * m11 + v0 * m12);

         double invDet = 1 / (t00 * m00 + t10 * m01 + t20 * m02 + t30 * m03);

         var r = new Matrix4();
         r.m00 = t00 * invDet;
         r.m10 = t10 * invDet;
         r.m20 = t20 * invDet;
         r.m30 = t30 * invDet;

         r.m01 = -(v5 * m01 - v4 * m02 + v3 * m03) * invDet;
         r.m11 = +(v5 * m00 - v2 * m02 + v1 * m03) * invDet;
         r.m21 = -(v4 * m00 - v2 * m01 + v0 * m03) * invDet;
         r.m31 = +(v3 * m00 - v1 * m01 + v0 * m02) * invDet;

         v0 = m10 * m31 - m11 * m30;
         v1 = m10 * m32 - m12 * m30;
         v2 = m10 * m33 - m13 * m30;
         v3 = m11 * m32 - m12 * m31;
         v4 = m11 * m33 - m13 * m31;
         v5 = m12 * m33 - m13 * m32;

         r.m02 = +(v5 * m01 - v4 * m02 + v3 * m03) * invDet;
         r.m12 = -(v5 * m00 - v2 * m02 + v1 * m03) * invDet;
         r.m22 = +(v4 * m00 - v2 * m01 + v0 * m03) * invDet;
         r.m32 = -(v3 * m00 - v1 * m01 + v0 * m02) * invDet;

         v0 = m21 * m10 - m20 * m11;
         v1 = m22 * m10 - m20 * m12;
         v2 = m23 * m10 - m20 * m13;
         v3 = m22 * m11 - m21 * m12;
         v4 = m23 * m11 - m21 * m13;
         v5 = m23 * m12 - m22 * m13;

         r.m03 = -(v5 * m01 - v4 * m02 + v3 * m03) * invDet;
         r.m13 = +(v5 * m00 - v2 * m02 + v1 * m03) * invDet;
         r.m23 = -(v4 * m00 - v2 * m01 + v0 * m03) * invDet;
         r.m33 = +(v3 * m00 - v1 * m01 + v0 * m02) * invDet;

         return r;
      }

      /// <summary>
      /// Transforms a point by the affine part only, with no divide by w.
      /// </summary>
      public Vector3 TransformAffine( Vector3 v )
      {
         return new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z + m03,
            m10 * v.x + m11 * v.y + m12 * v.z + m13,
            m20 * v.x + m21 * v.y + m22 * v.z + m23 );
      }

      static public Matrix4 operator *( Matrix4 a, Matrix4 b )
      {
         var r = new Matrix4();
         r.m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20 + a.m03 * b.m30;
         r.m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21 + a.m03 * b.m31;
         r.m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22 + a.m03 * b.m32;
         r.m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03 * b.m33;

         r.m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20 + a.m13 * b.m30;
         r.m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21 + a.m13 * b.m31;
         r.m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22 + a.m13 * b.m32;
         r.m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13 * b.m33;

         r.m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20 + a.m23 * b.m30;
         r.m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21 + a.m23 * b.m31;
         r.m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22 + a.m23 * b.m32;
         r.m23 = a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23 * b.m33;

         r.m30 = a.m30 * b.m00 + a.m31 * b.m10 + a.m32 * b.m20 + a.m33 * b.m30;
         r.m31 = a.m30 * b.m01 + a.m31 * b.m11 + a.m32 * b.m21 + a.m33 * b.m31;
         r.m32 = a.m30 * b.m02 + a.m31 * b.m12 + a.m32 * b.m22 + a.m33 * b.m32;
         r.m33 = a.m30 * b.m03 + a.m31 * b.m13 + a.m32 * b.m23 + a.m33 * b.m33;
         return r;
      }

      /// <summary>
      /// Transforms a point (w = 1) and divides by the resulting w, so projection matrices work
      /// too; for an affine matrix w stays 1.
      /// </summary>
      static public Vector3 operator *( Matrix4 m, Vector3 v )
      {
         double fInvW = 1.0 / (m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33);
         return new Vector3(
            (m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03) * fInvW,
            (m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13) * fInvW,
            (m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23) * fInvW );
      }
   }
}
