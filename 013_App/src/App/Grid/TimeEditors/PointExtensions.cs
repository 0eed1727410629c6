using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace App.Grid.TimeEditors;

/// <summary>
/// Placement checks for windows opened at a saved location.
/// </summary>
internal static class PointExtensions
{
    /// <summary>
    /// The straight-line distance between two points, in pixels.
    /// </summary>
    public static double Distance(this Point point, Point other)
    {
        double dx = point.X - other.X;
        double dy = point.Y - other.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// True when a window of the given size placed at the point lies wholly, edges included, in
    /// the working area of one of the screens.
    /// </summary>
    public static bool IsInRangeInclusive(this Point point, Size size)
    {
        Rectangle bounds = new Rectangle(point, size);
        return Screen.AllScreens.Any(screen => screen.WorkingArea.Contains(bounds));
    }
}
