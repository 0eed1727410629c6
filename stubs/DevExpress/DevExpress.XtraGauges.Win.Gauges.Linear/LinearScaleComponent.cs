// Stand-in for the gauge library's straight scale on a linear gauge (DevExpress.XtraGauges.Win.Gauges.Linear.LinearScaleComponent).
using DevExpress.XtraGauges.Core.Model;

namespace DevExpress.XtraGauges.Win.Gauges.Linear
{
    public class LinearScaleComponent : LinearScale
    {
    }
}
