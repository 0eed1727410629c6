// Stand-in for the gauge library's element visitor (DevExpress.XtraGauges.Core.Base.IVisitor<T>).
namespace DevExpress.XtraGauges.Core.Base
{
    public interface IVisitor<T>
    {
        void Visit(T element);
    }
}
