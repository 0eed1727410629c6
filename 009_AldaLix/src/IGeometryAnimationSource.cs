using System;
using System.Collections.Generic;

namespace AldaLix
{
   /// <summary>
   /// Defines what a GeometryAnimationSource must be able to do
   /// </summary>
   public interface IGeometryAnimationSource
   {
      /// <summary>
      /// Name of the animation
      /// </summary>
      string Name { get; }
      /// <summary>
      /// Total length to play the animation
      /// </summary>
      double LengthInSeconds { get; }
      /// <summary>
      /// Opens a IGeometryAnimationSourceData which can be used to 
      /// access animation data
      /// </summary>
      IGeometryAnimationSourceData OpenData();
   }

   /// <summary>
   /// Contains data about a skeletal animation.
   /// Derives from IDisposable because opening the source may
   /// set up a lock on a file or consume data in memory.
   /// </summary>
   public interface IGeometryAnimationSourceData : IDisposable
   {
      /// <summary>
      /// Enumerates the animation frames. This should only be evaluated after this specific instance is created.
      /// When the GeometryAnimationSource is opened, time codes are ignored to return all frames in the order
      /// they occur.
      ///
      /// When the GeometryWorld creates a GeometryAnimationSource, it evaluates frames to setup default time
      /// codes and sorting order. These settings can be modified in the Dorvetec UI.
      ///
      /// After modifying any time settings, the animation source must be reopened to apply the updated times.
      /// When reopened, the frames will be returned in the specified order, and may include duplicated frames
      /// if the time codes are updated.
      /// </summary>
      IEnumerable<SkeletonAnimationFrame> Frames { get; }
   }
}
