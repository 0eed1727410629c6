/*
 * Resizes an image by the DPI ratio from DpiHelper.A, and returns it unchanged when the ratio is
 * exactly 1.
 */
namespace App.Resources
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using App.ListViews;

    internal static class ImageScaler
    {
        /// <summary>
        /// The output size always comes from img, while overlay, when given, is the picture drawn
        /// into it. For example, ratio 1.25 with a 16×16 img gives 20×20; casts truncate, so a side
        /// of 15 becomes 18. A new bitmap is returned on each scaled call, but at ratio 1 the
        /// caller gets img itself and overlay is ignored.
        /// </summary>
        public static Image Scale(Image img, Image overlay)
        {
            double ratio = DpiHelper.A();
            if (ratio != 1d)
            {
                var bitmap = new Bitmap((int)(img.Width * ratio), (int)(img.Height * ratio));
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(overlay ?? img, 0, 0, bitmap.Width, bitmap.Height);
                }
                return bitmap;
            }

            return img;
        }
    }
}
