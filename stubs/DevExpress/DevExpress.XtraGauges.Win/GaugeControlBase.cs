// Stand-in for the gauge library's gauge control (DevExpress.XtraGauges.Win.GaugeControlBase): a WinForms
// control holding gauges and painting each of them, and drawing them into an image on request.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraGauges.Base;
using DevExpress.XtraGauges.Core.Base;
using DevExpress.XtraGauges.Core.Primitive;
using DevExpress.XtraGauges.Win.Gauges.Circular;
using DevExpress.XtraGauges.Win.Gauges.Linear;

namespace DevExpress.XtraGauges.Win
{
    public class GaugeControlBase : Control, IGaugeContainer
    {
        public GaugeControlBase()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
        }

        public Collection<BaseGauge> Gauges { get; } = new Collection<BaseGauge>();

        public CircularGauge AddCircularGauge()
        {
            var gauge = new CircularGauge(this);
            Gauges.Add(gauge);
            Invalidate();
            return gauge;
        }

        public LinearGauge AddLinearGauge()
        {
            var gauge = new LinearGauge(this);
            Gauges.Add(gauge);
            Invalidate();
            return gauge;
        }

        /// <summary>
        /// Reads a saved gauge layout. The stand-in reads no layout format: the gauges stay as
        /// they are.
        /// </summary>
        public void RestoreLayoutFromStream(System.IO.Stream stream)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawGauges(e.Graphics);
        }

        private void DrawGauges(Graphics graphics)
        {
            var visitor = new RenderVisitor(graphics);
            foreach (BaseGauge gauge in Gauges)
                gauge.Model.Accept(visitor);
        }

        /// <summary>Draws the gauges at the given size on a white image.</summary>
        Image IGaugeContainer.GetImage(int width, int height)
        {
            Size previous = Size;
            Size = new Size(width, height);
            var image = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(BackColor);
                DrawGauges(graphics);
            }
            Size = previous;
            return image;
        }

        private class RenderVisitor : IVisitor<IElement<IRenderableElement>>
        {
            private readonly Graphics graphics;

            public RenderVisitor(Graphics graphics)
            {
                this.graphics = graphics;
            }

            public void Visit(IElement<IRenderableElement> element)
            {
                element.Self.Render(graphics);
            }
        }
    }
}
