using SkiaSharp;
namespace App.Editors
{
    internal partial class ChartAxis
    {
        /// <summary>
        /// The value axis is scaled to fit the plot's height: the range becomes the scale's padded
        /// range and the ticks its interior multiples (null when fewer than three labels fit).
        /// </summary>
        private void CalculateTicks() {
            this.fontHeight = this.canvas.MeasureString("0", this.typeface).Height;
            var length = (int)this.bounds.Height - TopMargin - this.GetCategoryAxisSize();
            var scale = this.CalculateScale(length, this.minimum, this.maximum, this.fontHeight);
            this.minimum = scale.Minimum;
            this.maximum = scale.Maximum;
            this.ticks = scale.Ticks;
        }
        /// <summary>
        /// The plot runs from the top margin down to the category axis; the minimum sits on the
        /// plot's bottom and the maximum on its top. Each category gets an equal slot, and a box
        /// takes half of its slot.
        /// </summary>
        private void CalculateLayout() {
            this.valueAxisWidth = this.GetValueAxisSize();
            this.categoryAxisHeight = this.GetCategoryAxisSize();
            this.plotBottom = (int)this.bounds.Height - this.categoryAxisHeight;
            this.pixelsPerUnit = (this.plotBottom - TopMargin) / (this.maximum - this.minimum);
            this.slotWidth = this.categoryCount > 0 ? this.GetPlotWidth() / this.categoryCount : this.GetPlotWidth();
            this.boxWidth = this.slotWidth / 2;
        }
        /// <summary>
        /// The vertical pixel of a value; ToValue reverses it.
        /// </summary>
        public float ToPixel( double value ) {
            return (float)(this.plotBottom - (value - this.minimum) * this.pixelsPerUnit);
        }
        private int GetPlotBottom() {
            return this.plotBottom;
        }
        private int GetPlotRight() {
            if (this.valueAxisOnRight) {
                return (int)this.bounds.Width - LeftMargin - this.valueAxisWidth;
            }
            return (int)this.bounds.Width - LeftMargin;
        }
        private int GetPlotWidth() {
            return this.GetPlotRight() - this.GetPlotLeft();
        }
        private void DrawBackground() {
            this.canvas.FillRectangle(SKColors.White, this.bounds);
        }
        private void ClipToPlotArea() {
            this.canvas.Clip = new SKRect(this.GetPlotLeft(), TopMargin, this.GetPlotRight(), this.GetPlotBottom());
        }
        private SKPaint CreateTextPaint() {
            return new SKPaint()
            {
                IsAntialias = true,
                Color = SKColors.Black,
                Typeface = this.typeface,
                TextSize = FontSize
            };
        }
        /// <summary>
        /// The axis line with a tick and a label at each tick value; without ticks the two ends of
        /// the range are labelled. Labels sit outside the plot, on the side the axis is on, and
        /// the title runs upward along the outer edge.
        /// </summary>
        private void DrawValueAxis() {
            var x = this.GetValueAxisPosition();
            var direction = this.valueAxisOnRight ? 1 : -1;
            var axisPaint = CreateAxisPaint(this.typeface);
            this.canvas.DrawLine(axisPaint, new SKPoint(x, TopMargin), new SKPoint(x, this.GetPlotBottom()));
            var textPaint = this.CreateTextPaint();
            var values = this.ticks ?? new[] { this.minimum, this.maximum };
            foreach (var value in values) {
                var y = this.ToPixel(value);
                this.canvas.DrawLine(axisPaint, new SKPoint(x, y), new SKPoint(x + direction * TickLength, y));
                var text = this.FormatValue(value);
                var width = this.canvas.MeasureString(text, this.typeface).Width;
                var left = this.valueAxisOnRight ? x + TickLength + LabelGap : x - TickLength - LabelGap - width;
                this.canvas.DrawString(text, textPaint, new SKPoint(left, y));
            }
            if (this.GetTitleSize() > 0) {
                var titleWidth = this.canvas.MeasureString(this.valueAxisTitle, this.typeface).Width;
                var titleX = this.valueAxisOnRight ? (int)this.bounds.Width - LeftMargin - this.fontHeight : LeftMargin;
                var titleY = TopMargin + (this.GetPlotBottom() - TopMargin + titleWidth) / 2f;
                using (BeginTransform(this.canvas)) {
                    this.canvas.TranslateTransform(titleX, titleY, TransformSpace.World);
                    this.canvas.RotateTransform(-90, TransformSpace.Parent);
                    this.canvas.DrawString(this.valueAxisTitle, textPaint, new SKPoint(0, this.fontHeight / 2f));
                }
            }
        }
        /// <summary>
        /// A tick under the slot's centre and the category's name below it. A name that would
        /// overlap the previous one (whose far edge is lastExtent) is left out; the returned
        /// extent is the far edge of the last name drawn. With the value axis on the right the
        /// names run upward, so each takes only a line's height along the axis.
        /// </summary>
        private float DrawCategoryLabel( int x, string text, float lastExtent ) {
            var bottom = this.GetPlotBottom();
            this.canvas.DrawLine(CreateAxisPaint(this.typeface), new SKPoint(x, bottom), new SKPoint(x, bottom + TickLength));
            if (string.IsNullOrEmpty(text)) {
                return lastExtent;
            }
            var size = this.canvas.MeasureString(text, this.typeface);
            var extent = this.valueAxisOnRight ? this.fontHeight : size.Width;
            var start = x - extent / 2f;
            if (start < lastExtent + LabelGap) {
                return lastExtent;
            }
            var top = bottom + TickLength + LabelGap;
            var textPaint = this.CreateTextPaint();
            if (this.valueAxisOnRight) {
                using (BeginTransform(this.canvas)) {
                    this.canvas.TranslateTransform(start, top + size.Width, TransformSpace.World);
                    this.canvas.RotateTransform(-90, TransformSpace.Parent);
                    this.canvas.DrawString(text, textPaint, new SKPoint(0, this.fontHeight / 2f));
                }
            } else {
                this.canvas.DrawString(text, textPaint, new SKPoint(start, top + this.fontHeight / 2f));
            }
            return start + extent;
        }
    }
}
