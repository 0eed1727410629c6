using System.Collections.Generic;

namespace AldaLix
{
   /// <summary>
   /// Defines a geometry source that can contain multiple pieces used to
   /// construct and render a model.
   /// </summary>
   public interface IGeometrySource
   {
      /// <summary>
      /// Gets the pieces this geometry is made up of
      /// </summary>
      IEnumerable<IGeometryPieceSource> Pieces { get; }
      /// <summary>
      /// Gets the animations (if any) that may be used to render skeletal
      /// animations.
      /// </summary>
      IEnumerable<IGeometryAnimationSource> Animations { get; }
      /// <summary>
      /// Bone hierarchy (how bones relate to each other)
      /// </summary>
      ushort[] BoneHierarchy { get; }
      /// <summary>
      /// Bone binding poses for animation resetting. This also 
      /// indicates the number of bones used in animation
      /// </summary>
      SkeletonBonePosition[] BoneBindingPose { get; }
   }
}
