/*
 * Holds a bone pose as separate position, orientation and scale, converts it to and from Matrix4,
 * and compares poses by their parts. The * operator places a local pose inside a parent's space,
 * and / reverses those steps to get a pose relative to its parent.
 */
using System;

namespace AldaLix
{
   public struct SkeletonBonePosition : IEquatable<SkeletonBonePosition>
   {
      public Vector3 Position;
      public Quaternion Orientation;
      public Vector3 Scale;

      public Matrix4 ToMatrixTransform()
      {
         var result = new Matrix4();
         result.MakeTransform( Position, Scale, Orientation );
         return result;
      }

      /// <summary>
      /// Takes the rotation from the upper 3x3 block, and the translation and scale through Matrix4
      /// helpers.
      /// </summary>
      static public SkeletonBonePosition FromMatrixTransform( Matrix4 transform )
      {
         return new SkeletonBonePosition
         {
            Orientation = Quaternion.FromRotationMatrix( transform.Extract3x3Matrix() ),
            Position = transform.GetTrans(),
            Scale = transform.GetScale()
         };
      }

      public override bool Equals( object obj )
      {
         if( obj is SkeletonBonePosition )
         {
            var other = (SkeletonBonePosition) obj;
            return Equals( other );
         }
         return false;
      }

      public override int GetHashCode()
      {
         return ((Position.GetHashCode()) ^ (Orientation.GetHashCode()) ^ (Scale.GetHashCode()));
      }

      /// <summary>
      /// Relies on each part's == operator, which for Position and Scale compares components
      /// exactly, with no tolerance.
      /// </summary>
      public bool Equals( SkeletonBonePosition other )
      {
         return (Position == other.Position) && (Orientation == other.Orientation) && (Scale == other.Scale);
      }

      static public bool operator ==( SkeletonBonePosition a, SkeletonBonePosition b )
      {
         return a.Equals( b );
      }

      static public bool operator !=( SkeletonBonePosition a, SkeletonBonePosition b )
      {
         return !a.Equals( b );
      }

      /// <summary>
      /// Scales the local position by the parent's scale, rotates it by the parent's orientation,
      /// then adds the parent's position. For example, a parent at (1,0,0) with unit scale and no
      /// rotation moves a local (0,2,0) to (1,2,0).
      /// </summary>
      static public SkeletonBonePosition operator *( SkeletonBonePosition parent, SkeletonBonePosition local )
      {
         var orientation = parent.Orientation * local.Orientation;
         var scale = parent.Scale * local.Scale;
         var position = parent.Orientation * (parent.Scale * local.Position);
         position += parent.Position;
         return new SkeletonBonePosition
         {
            Orientation = orientation,
            Scale = scale,
            Position = position
         };
      }

      /// <summary>
      /// Reverses the steps of *: subtracts the parent's position, applies the inverse parent
      /// rotation, then divides per axis by the parent's scale.
      /// </summary>
      static public SkeletonBonePosition operator /( SkeletonBonePosition derived, SkeletonBonePosition parent )
      {
         var orientation = parent.Orientation.Inverse() * derived.Orientation;
         var scale = derived.Scale / parent.Scale;
         var position = parent.Orientation.Inverse() * (derived.Position - parent.Position) / parent.Scale;
         return new SkeletonBonePosition
         {
            Orientation = orientation,
            Scale = scale,
            Position = position
         };
      }
   }
}
