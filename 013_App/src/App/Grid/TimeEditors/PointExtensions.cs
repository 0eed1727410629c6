using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace App.Grid.TimeEditors;

/// <summary>
/// Screen point helpers the property editor windows place themselves with.
/// </summary>
internal static class PointExtensions
{
    /// <summary>The straight-line distance between two points, in pixels.</summary>
    public static double Distance(this Point point, Point other)
    {
        double dx = point.X - other.X;
        double dy = point.Y - other.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Whether a window of the given size placed at the point lies wholly on one screen's working
    /// area, its edges included.
    /// </summary>
    public static bool IsInRangeInclusive(this Point point, Size size)
    {
        Rectangle window = new Rectangle(point, size);
        return Screen.AllScreens.Any(screen => screen.WorkingArea.Contains(window));
    }
}
