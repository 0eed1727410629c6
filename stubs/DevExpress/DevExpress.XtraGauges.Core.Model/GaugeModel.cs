// Stand-in for the gauge library's gauge model (DevExpress.XtraGauges.Core.Model): the gauge's elements, each
// visited in drawing order.
using System;
using System.Collections.Generic;
using DevExpress.XtraGauges.Core.Base;
using DevExpress.XtraGauges.Core.Primitive;

namespace DevExpress.XtraGauges.Core.Model
{
    public class GaugeModel
    {
        private readonly Func<IEnumerable<IElement<IRenderableElement>>> elements;

        internal GaugeModel(Func<IEnumerable<IElement<IRenderableElement>>> elements)
        {
            this.elements = elements;
        }

        public void Accept(IVisitor<IElement<IRenderableElement>> visitor)
        {
            foreach (IElement<IRenderableElement> element in elements())
                visitor.Visit(element);
        }
    }
}
