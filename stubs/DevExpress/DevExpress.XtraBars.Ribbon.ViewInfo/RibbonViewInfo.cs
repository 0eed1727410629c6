// Stand-in for DevExpress XtraBars.Ribbon.ViewInfo: what a ribbon computes to draw itself (its control and bounds).
using System.Drawing;

namespace DevExpress.XtraBars.Ribbon.ViewInfo
{
    public class RibbonViewInfo
    {
        public RibbonViewInfo(RibbonControl ribbon)
        {
            Ribbon = ribbon;
        }

        public RibbonControl Ribbon { get; }
        public Rectangle Bounds => Ribbon.ClientRectangle;
        public bool IsReady => Ribbon.IsHandleCreated;
    }
}
