using System.Drawing;

namespace Presentation
{
    /// <summary>
    /// Gives the bitmaps the breakpoint markers draw with. The art is missing, so each is a blank
    /// placeholder; the enabled icon is the breakpoint image the flow diagram shows.
    /// </summary>
    internal static class BitmapFactory
    {
        /// <summary>
        /// The icon of an enabled breakpoint; each call gives a new bitmap the caller may keep.
        /// </summary>
        internal static Bitmap D()
        {
            return new Bitmap(UiStrings.BreakpointSmallImage);
        }

        /// <summary>
        /// The icon of a disabled breakpoint: a blank bitmap the size of the enabled icon.
        /// </summary>
        internal static Bitmap d()
        {
            Bitmap enabled = UiStrings.BreakpointSmallImage;
            return new Bitmap(enabled.Width, enabled.Height);
        }

        /// <summary>
        /// The units caption of an expression row, the one other property rows take from
        /// ResourceStrings.UnitsLabel.
        /// </summary>
        internal static string ExpressionImageKey() => AddInContexts.ResourceStrings.UnitsLabel();

        /// <summary>
        /// The units description of an expression row, as ResourceStrings.UnitsDescription gives it.
        /// </summary>
        internal static string ExpressionSelectedImageKey() => AddInContexts.ResourceStrings.UnitsDescription();
    }
}
