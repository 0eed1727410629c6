/*
 * Tests whether a WinForms control is really showing on screen by asking Windows which window lies
 * under five sample points: its four corners and its center. It returns true as soon as any point
 * falls on the control itself or on a control it contains. Points are converted to a two-int
 * struct, laid out sequentially by default, so the native WindowFromPoint call receives them by
 * value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace App.Editors
{
    internal static class ControlScreenExtensions
    {
        /// <summary>
        /// Determines whether the specified control, or one of its children, is the window found on screen at its corners or its center.
        /// </summary>
        public static bool IsTopmostOnScreen(this Control control)
        {
            // Screen position of the control's client origin. The other four points are offset
            // from it.
            System.Drawing.Point origin = control.PointToScreen(System.Drawing.Point.Empty);

            foreach (System.Drawing.Point point in new List<System.Drawing.Point>()
            {
                (ScreenPoint)origin,
                (ScreenPoint)new System.Drawing.Point(origin.X + control.Width - 1, origin.Y),
                (ScreenPoint)new System.Drawing.Point(origin.X, origin.Y + control.Height - 1),
                (ScreenPoint)new System.Drawing.Point(origin.X + control.Width - 1, origin.Y + control.Height - 1),
                (ScreenPoint)new System.Drawing.Point(origin.X + (control.Width / 2), origin.Y + (control.Height / 2)),
            })
            {
                // FromChildHandle maps the native handle to the .NET control that owns it. A point
                // over a window that no managed control owns gives null and is skipped.
                if (Control.FromChildHandle(WindowFromPoint(point)) is Control found)
                {
                    // The first matching point ends the search. False is returned only when all
                    // five points miss.
                    if (control == found || control.Contains(found))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "WindowFromPoint")]
        private static extern System.IntPtr WindowFromPoint(ScreenPoint p);

        private struct ScreenPoint
        {
            public int X;
            public int Y;
            public ScreenPoint(int x, int y)
            {
                X = x;
                Y = y;
            }

            public static implicit operator System.Drawing.Point(ScreenPoint p)
            {
                return new System.Drawing.Point(p.X, p.Y);
            }

            public static implicit operator ScreenPoint(System.Drawing.Point p)
            {
                return new ScreenPoint(p.X, p.Y);
            }
        }
    }
}
