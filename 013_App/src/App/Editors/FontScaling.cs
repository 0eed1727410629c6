using System.Drawing;
using System.Windows.Forms;

namespace App.Editors
{
    /// <summary>
    /// The user's text scale (the FontScalePercent setting as a factor, 1 for unscaled) and the
    /// program's default font at that scale, which the start-up hands to the skins and menus.
    /// </summary>
    internal static class FontScaling
    {
        private static float scaleFactor = 1f;
        private static Font font;

        /// <summary>
        /// Sets the factor; a font made for an earlier factor is made again on the next GetFont.
        /// </summary>
        public static void SetScaleFactor(float factor)
        {
            scaleFactor = factor;
            font = null;
        }

        public static float GetScaleFactor()
        {
            return scaleFactor;
        }

        /// <summary>
        /// The WinForms default font with its size multiplied by the factor.
        /// </summary>
        public static Font GetFont()
        {
            if (font == null)
            {
                Font baseFont = Control.DefaultFont;
                font = new Font(baseFont.FontFamily, baseFont.Size * scaleFactor, baseFont.Style, baseFont.Unit);
            }
            return font;
        }

        /// <summary>
        /// The line height, in pixels, of the scaled font.
        /// </summary>
        public static float GetTextHeight()
        {
            return GetFont().Height;
        }

        /// <summary>
        /// True when the scaled font has a usable line height (a factor of zero or below gives none).
        /// </summary>
        public static bool IsTextHeightValid()
        {
            return scaleFactor > 0f && GetTextHeight() > 0f;
        }
    }
}
