// Stand-in for the gauge library's linear scale orientation (DevExpress.XtraGauges.Core.Model.ScaleOrientation).
namespace DevExpress.XtraGauges.Core.Model
{
    public enum ScaleOrientation
    {
        Vertical,
        Horizontal
    }
}
