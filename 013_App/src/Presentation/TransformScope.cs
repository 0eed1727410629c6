/*
 * Saves a Graphics transform, applies a change through the callback, and restores the saved
 * transform on Dispose.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace Presentation;
internal class TransformScope : IDisposable
{
   Graphics graphics;
   Matrix savedTransform;

   public TransformScope(Graphics graphics, Action<Graphics> apply)
   {
      this.graphics = graphics;
      savedTransform = graphics.Transform;
      apply.Invoke(graphics);
   }
   public void Dispose()
   {
      graphics.Transform = savedTransform;
   }
}
