namespace App.ListViews
{
    /// <summary>
    /// The screen's scaling factor against the 96 DPI baseline, set once at start-up and read by
    /// the views that size images, item margins and diagram text to it.
    /// </summary>
    internal static class DpiHelper
    {
        private static double scale = 1.0;

        public static double ScreenScalingFactor() => scale;

        public static double A() => ScreenScalingFactor();

        public static void SetScale(double value)
        {
            scale = value;
        }
    }
}
