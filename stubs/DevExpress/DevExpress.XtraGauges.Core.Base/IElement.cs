// Stand-in for the gauge library's model element (DevExpress.XtraGauges.Core.Base.IElement<T>): an element of a gauge's model.
namespace DevExpress.XtraGauges.Core.Base
{
    public interface IElement<out T>
    {
        T Self { get; }
    }
}
