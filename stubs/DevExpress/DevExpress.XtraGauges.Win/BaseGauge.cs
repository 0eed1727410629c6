// Stand-in for the gauge library's gauge (DevExpress.XtraGauges.Win.Base.BaseGauge): a gauge on a GaugeControl,
// drawn in the control's client area through its model's elements.
using System.Collections.Generic;
using System.Drawing;
using DevExpress.XtraGauges.Core.Base;
using DevExpress.XtraGauges.Core.Model;
using DevExpress.XtraGauges.Core.Primitive;

namespace DevExpress.XtraGauges.Win
{
    public abstract class BaseGauge
    {
        protected BaseGauge(GaugeControlBase owner)
        {
            Owner = owner;
            Model = new GaugeModel(Elements);
        }

        internal GaugeControlBase Owner { get; }

        public GaugeModel Model { get; }

        internal Rectangle Bounds => Owner == null ? Rectangle.Empty : new Rectangle(0, 0, Owner.Width, Owner.Height);

        /// <summary>The elements in drawing order, read each time the model is visited.</summary>
        protected abstract IEnumerable<IElement<IRenderableElement>> Elements();

        /// <summary>Adds the scale a new gauge shows.</summary>
        public abstract void AddDefaultElements();
    }
}
