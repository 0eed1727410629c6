// Stand-in for the gauge library's gauge control (DevExpress.XtraGauges.Win.GaugeControl).
namespace DevExpress.XtraGauges.Win
{
    public class GaugeControl : GaugeControlBase
    {
    }
}
