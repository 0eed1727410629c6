using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SkiaSharp.Views.Desktop
{
    /// <summary>
    /// A WinForms control drawn with SkiaSharp: each paint renders into a raster surface of the
    /// control's size through PaintSurface and copies the pixels onto the control.
    /// </summary>
    internal class SKControl : Control
    {
        public SKControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Width <= 0 || Height <= 0)
            {
                return;
            }
            SKImageInfo info = new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using (Bitmap bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppPArgb))
            {
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                try
                {
                    using (SKSurface surface = SKSurface.Create(info, data.Scan0, data.Stride))
                    {
                        OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                        surface.Canvas.Flush();
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
                e.Graphics.DrawImage(bitmap, 0, 0);
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }
    }

    /// <summary>
    /// The surface a paint draws on and the size and pixel format of it.
    /// </summary>
    internal class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
