using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Dorvetec
{
    /// <summary>
    /// Where windows can be seen on the screens.
    /// </summary>
    internal static class ScreenBounds
    {
        /// <summary>
        /// True when a window at this location and size would show on some screen's working area.
        /// </summary>
        public static bool IsVisible(Point location, Size size)
        {
            var bounds = new Rectangle(location, size);
            return Screen.AllScreens.Any(screen => screen.WorkingArea.IntersectsWith(bounds));
        }
    }
}
