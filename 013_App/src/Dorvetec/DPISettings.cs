using System;
using System.Drawing;

namespace Dorvetec
{
    /// <summary>
    /// The screen's resolution in dots per inch, read once.
    /// </summary>
    internal static class DPISettings
    {
        private static readonly Lazy<float> dpiY = new Lazy<float>(() =>
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return graphics.DpiY;
            }
        });

        /// <summary>
        /// The vertical resolution; 96 is 100%.
        /// </summary>
        public static float DpiY => dpiY.Value;
    }
}
