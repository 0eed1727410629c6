// Stand-in for the gauge library's range bar (DevExpress.XtraGauges.Core.Model): a coloured band along a scale;
// the App only removes those a gauge holds.
namespace DevExpress.XtraGauges.Core.Model
{
    public class RangeBar
    {
    }
}
