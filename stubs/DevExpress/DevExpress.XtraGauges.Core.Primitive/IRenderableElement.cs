// Stand-in for the gauge library's drawable element (DevExpress.XtraGauges.Core.Primitive.IRenderableElement).
using System.Drawing;

namespace DevExpress.XtraGauges.Core.Primitive
{
    public interface IRenderableElement
    {
        void Render(Graphics graphics);
    }
}
