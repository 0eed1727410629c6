// Stand-in for the gauge library's scale (DevExpress.XtraGauges.Core.Model.IScale): a value within a range.
namespace DevExpress.XtraGauges.Core.Model
{
    public interface IScale
    {
        float MinValue { get; set; }

        float MaxValue { get; set; }

        float Value { get; set; }
    }
}
