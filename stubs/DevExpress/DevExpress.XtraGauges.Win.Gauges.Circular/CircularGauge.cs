// Stand-in for the gauge library's dial gauge (DevExpress.XtraGauges.Win.Gauges.Circular.CircularGauge): round scales
// with a needle each.
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraGauges.Core.Base;
using DevExpress.XtraGauges.Core.Model;
using DevExpress.XtraGauges.Core.Primitive;

namespace DevExpress.XtraGauges.Win.Gauges.Circular
{
    public class CircularGauge : BaseGauge
    {
        internal CircularGauge(GaugeControlBase owner) : base(owner)
        {
            Scales = new GaugeElementCollection<ArcScaleComponent>(this);
            RangeBars = new GaugeElementCollection<RangeBar>(this);
        }

        public GaugeElementCollection<ArcScaleComponent> Scales { get; }

        public GaugeElementCollection<RangeBar> RangeBars { get; }

        public override void AddDefaultElements()
        {
            Scales.Add(new ArcScaleComponent());
        }

        protected override IEnumerable<IElement<IRenderableElement>> Elements()
        {
            return Scales.Cast<IElement<IRenderableElement>>();
        }
    }
}
