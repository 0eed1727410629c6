// Stand-in for the gauge library's gauge host (DevExpress.XtraGauges.Base.IGaugeContainer): draws its gauges into an image.
using System.Drawing;

namespace DevExpress.XtraGauges.Base
{
    public interface IGaugeContainer
    {
        Image GetImage(int width, int height);
    }
}
