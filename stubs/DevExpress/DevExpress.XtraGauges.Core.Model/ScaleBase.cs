// Stand-in for the gauge library's scale element (DevExpress.XtraGauges.Core.Model): a range, a value within it,
// major ticks, and the drawing they share; the gauge it belongs to gives the bounds it draws in.
using System;
using System.Drawing;
using DevExpress.XtraGauges.Core.Base;
using DevExpress.XtraGauges.Core.Primitive;

namespace DevExpress.XtraGauges.Core.Model
{
    public abstract class ScaleBase : IScale, IElement<IRenderableElement>, IRenderableElement
    {
        public float MinValue { get; set; }

        public float MaxValue { get; set; } = 100;

        public float Value { get; set; }

        public int MajorTickCount { get; set; } = 5;

        public MajorTickmark MajorTickmark { get; } = new MajorTickmark();

        IRenderableElement IElement<IRenderableElement>.Self => this;

        /// <summary>Where the owning gauge is drawn.</summary>
        internal Func<Rectangle> Bounds { get; set; } = () => Rectangle.Empty;

        /// <summary>The value's place in the range, 0 to 1 (clamped); 0 for an empty range.</summary>
        protected float Fraction(float value)
        {
            float span = MaxValue - MinValue;
            if (span <= 0)
                return 0;
            return Math.Max(0, Math.Min(1, (value - MinValue) / span));
        }

        protected float TickValue(int tick)
        {
            int count = Math.Max(2, MajorTickCount);
            return MinValue + (MaxValue - MinValue) * tick / (count - 1);
        }

        public abstract void Render(Graphics graphics);
    }
}
