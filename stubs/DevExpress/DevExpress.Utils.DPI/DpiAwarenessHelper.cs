// Stand-in for DevExpress Utils.DPI: DpiAwarenessHelper, which asks the system to treat the process as aware of
// display scaling (through user32 on Windows; elsewhere the request is only recorded).
using System;
using System.Runtime.InteropServices;

namespace DevExpress.Utils.DPI
{
    public enum DpiAwarenessKind { Unaware, System, PerMonitor, PerMonitorV2 }

    public class DpiAwarenessHelper
    {
        public static DpiAwarenessHelper Default { get; } = new DpiAwarenessHelper();

        public DpiAwarenessKind Current { get; private set; } = DpiAwarenessKind.Unaware;

        public void SetDpiAware(DpiAwarenessKind kind)
        {
            Current = kind;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            try
            {
                SetProcessDPIAware();
            }
            catch (Exception)
            {
                // Older systems lack the call; the process then stays unaware.
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();
    }
}
