// Stand-in for the chart library's drawing helpers (DevExpress.XtraCharts.Native.DrawingUtils): the chart draws
// straight onto a GDI+ surface.
using System.Drawing;

namespace DevExpress.XtraCharts.Native
{
    public static class DrawingUtils
    {
        public static Graphics CreateDXGraphics(Graphics graphics) => graphics;
    }
}
