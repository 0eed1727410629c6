// Stand-in for the gauge library's bar gauge (DevExpress.XtraGauges.Win.Gauges.Linear.LinearGauge): straight scales
// with a level bar each, upright or across.
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraGauges.Core.Base;
using DevExpress.XtraGauges.Core.Model;
using DevExpress.XtraGauges.Core.Primitive;

namespace DevExpress.XtraGauges.Win.Gauges.Linear
{
    public class LinearGauge : BaseGauge
    {
        private ScaleOrientation orientation = ScaleOrientation.Vertical;

        internal LinearGauge(GaugeControlBase owner) : base(owner)
        {
            Scales = new GaugeElementCollection<LinearScaleComponent>(this);
            RangeBars = new GaugeElementCollection<RangeBar>(this);
        }

        public GaugeElementCollection<LinearScaleComponent> Scales { get; }

        public GaugeElementCollection<RangeBar> RangeBars { get; }

        public ScaleOrientation Orientation
        {
            get => orientation;
            set
            {
                orientation = value;
                foreach (LinearScaleComponent scale in Scales)
                    scale.Orientation = value;
                Owner?.Invalidate();
            }
        }

        public override void AddDefaultElements()
        {
            Scales.Add(new LinearScaleComponent { Orientation = orientation });
        }

        protected override IEnumerable<IElement<IRenderableElement>> Elements()
        {
            return Scales.Cast<IElement<IRenderableElement>>();
        }
    }
}
