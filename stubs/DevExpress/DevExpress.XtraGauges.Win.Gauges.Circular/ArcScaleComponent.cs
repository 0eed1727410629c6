// Stand-in for the gauge library's round scale on a circular gauge (DevExpress.XtraGauges.Win.Gauges.Circular.ArcScaleComponent).
using DevExpress.XtraGauges.Core.Model;

namespace DevExpress.XtraGauges.Win.Gauges.Circular
{
    public class ArcScaleComponent : ArcScale
    {
    }
}
