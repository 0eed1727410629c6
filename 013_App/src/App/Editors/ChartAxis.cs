/*
 * ChartAxis lays out and paints a box-plot chart on an ISkiaCanvas, with one slot per category
 * holding a box, whiskers, optional intervals, median, mean, label, outlier ticks and histogram.
 * The constructor must run three steps in order: it derives the value range from the points, then
 * the ticks, then the layout, because each step reads what the one before it produced. Draw then
 * paints the background, the axes and every point inside a clip. GetPoints gives each point a slot
 * index, and painting, median collection and hit testing all use that index. DrawElements is
 * shared by MarkerPainter and FindHits, so the areas that can be hit always match the drawn
 * geometry.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using App.ResourceLocations;
namespace App.Editors
{
    internal partial class ChartAxis
    {
        private const int Margin = 10;
        private const int TickLength = 5;
        private const int LabelGap = 5;
        private const int AxisGap = 10;
        private const int FontSize = 12;
        private const int MarkerSize = 8;
        private const int TopMargin = 16;
        private const int LineWidth = 1;
        private const int MarkerRadius = 4;
        private const int LeftMargin = 16;
        /// <summary>
        /// Sets the size of the bins array in DrawHistogram.
        /// </summary>
        private const int BinCount = 15;
        private readonly SKRect bounds;
        private readonly ISkiaCanvas canvas;
        /// <summary>
        /// Lazy sequence that is enumerated again by every pass (range, labels, drawing, hit
        /// testing), so it should give the same points each time.
        /// </summary>
        private readonly IEnumerable<DataPoint2> points;
        /// <summary>
        /// When null, each point gets its own slot in enumeration order. When set, a point's slot
        /// is the position of its Category in this list.
        /// </summary>
        private readonly IEnumerable<string> categories;
        private readonly SKTypeface typeface;
        private readonly bool showIntervals;
        private readonly bool connectMedians;
        private readonly bool showOutliers;
        private readonly bool showLimits;
        private readonly bool showHistogram;
        private readonly bool showMean;
        private readonly bool showLabels;
        /// <summary>
        /// Limit values that are NaN or infinite are skipped by DrawLimits.
        /// </summary>
        private readonly double lowerLimit;
        private readonly double upperLimit;
        private readonly string valueAxisTitle;
        private readonly bool valueAxisOnRight;
        /// <summary>
        /// May be null. A blank result also falls back to value.ToString().
        /// </summary>
        private readonly Func<double, string> valueFormatter;
        /// <summary>
        /// The number of slots across the category axis, set in Initialize.
        /// </summary>
        private int categoryCount;
        private int valueAxisWidth;
        private int categoryAxisHeight;
        /// <summary>
        /// The value-axis range, first widened by IncludeValue and then narrowed by ApplyRange.
        /// ToValue and the limit bars read it.
        /// </summary>
        private double minimum;
        private double maximum;
        private double[] ticks;
        private int slotWidth;
        private int boxWidth;
        private int plotBottom;
        /// <summary>
        /// The vertical scale that ToValue uses with plotBottom to map pixels back to values.
        /// </summary>
        private double pixelsPerUnit;
        private float fontHeight;
        /// <summary>
        /// The fractions select part of the data range for display (see ApplyRange). The
        /// constructor does all the layout work, so the instance is ready for Draw or FindHits as
        /// soon as it exists.
        /// </summary>
        public ChartAxis( SKRect bounds, ISkiaCanvas canvas, IEnumerable<DataPoint2> points, IEnumerable<string> categories, double lowerFraction, double  upperFraction, SKTypeface typeface, bool showIntervals, bool connectMedians, bool showOutliers, bool showLimits, bool showHistogram, bool showMean, bool showLabels , double lowerLimit, double upperLimit, string valueAxisTitle, bool valueAxisOnRight, Func<double, string> valueFormatter) {
            this.bounds = bounds;
            this.canvas = canvas;
            this.points = points;
            this.categories = categories;
            this.typeface = typeface;
            this.showIntervals = showIntervals;
            this.connectMedians = connectMedians;
            this.showOutliers = showOutliers;
            this.showLimits = showLimits;
            this.showHistogram = showHistogram;
            this.showMean = showMean;
            this.showLabels = showLabels;
            this.lowerLimit = lowerLimit;
            this.upperLimit = upperLimit;
            this.valueAxisTitle = valueAxisTitle;
            this.valueAxisOnRight = valueAxisOnRight;
            this.valueFormatter = valueFormatter;
            Initialize(lowerFraction, upperFraction);
        }
        /// <summary>
        /// The order matters: ticks need the final minimum and maximum, and the layout needs the
        /// ticks.
        /// </summary>
        private void Initialize( double lowerFraction, double upperFraction ) {           
            // With categories, the slot count is the number of categories even if some have no
            // point. Without them there is one slot per point.
            this.categoryCount = (this.categories == null ? this.points.Count() : this.categories.Count());
            this.minimum = double.MaxValue;
            this.maximum = double.MinValue;
            // The range starts inverted (MaxValue, MinValue) so that the first valid value sets
            // both ends.
            this.ForEachPoint(this.IncludePointInRange);        
            // IncludeValue moves both ends on the first valid value, so they stay at their
            // sentinels only when no point had a single finite Minimum, Maximum, Median or Mean.
            // The range then defaults to 0..1.
            if (this.maximum == double.MinValue || this.minimum == double.MaxValue) {
                this.minimum = 0;
                this.maximum = 1;
            }
            this.ApplyRange(lowerFraction, upperFraction);
            this.CalculateTicks();
            this.CalculateLayout();
        }
        /// <summary>
        /// NaN and infinite statistics are ignored so that missing values cannot stretch the axis.
        /// </summary>
        private void IncludeValue( double value ) {           
            if (!IsValid(value)) {
                return;
            }
            if (value < this.minimum) {
                this.minimum = value;
            }
            if (value > this.maximum) {
                this.maximum = value;
            }
        }
        /// <summary>
        /// The lower fraction moves the minimum up by part of the range. The upper fraction is
        /// measured from that new minimum, not from the original one. Example: 0..100 with
        /// fractions 0.2 and 0.5 gives minimum 20 and maximum 20 + 50 = 70. Fractions of 0 and 1
        /// leave the range unchanged.
        /// </summary>
        private void ApplyRange( double lowerFraction, double upperFraction ) {
            var range = this.maximum - this.minimum;
            if (lowerFraction != 0) {
                this.minimum += range * lowerFraction;
            }

            // With upperFraction 1 the old maximum is kept even when the minimum has moved, so the
            // shown span becomes smaller than the original range.
            if (upperFraction != 1) {
                this.maximum = this.minimum + range * upperFraction;
            }
        }
        /// <summary>
        /// When the value axis is on the right, the category size is measured as a string of zeros
        /// as long as the longest category name, plus 10%. Otherwise it is one font height plus
        /// 10%.
        /// </summary>
        private int GetCategoryAxisSize() {
            var size = 0;
            if (this.valueAxisOnRight) {
                var length = this.categories == null ? this.GetLongestCategoryLength() : this.categories.Max(category => category.Length);
                size = (int)( this.canvas.MeasureString(new string('0', length), this.typeface).Width * 1.1f);
            } else {
                size = (int)(this.fontHeight * 1.1f);
            }
            // Fixed extra room of 10 + 24 + 16 = 50 pixels.
            return size + 10 + 24 + 16;

        }
        /// <summary>
        /// Starts at 1, so the measured string always has at least one character even when every
        /// category is empty.
        /// </summary>
        private int GetLongestCategoryLength() {
            var length = 1;
            this.ForEachPoint(( point, index ) => {
                length = Math.Max(point.Category.Length, length);
            });
            return length;
        }
        /// <summary>
        /// Example: if the formatted maximum is 40 px wide and the formatted minimum is 30 px wide,
        /// the result is 44 + 20 + title size.
        /// </summary>
        private int GetValueAxisSize() {
            return (int)(Math.Max(this.canvas.MeasureString(this.FormatValue(this.maximum), this.typeface).Width, this.canvas.MeasureString(this.FormatValue(this.minimum), this.typeface).Width) * 1.1f) + 20 + this.GetTitleSize();
        }
        /// <summary>
        /// Space for an axis title is reserved only when the title has visible text.
        /// </summary>
        private int GetTitleSize() {            
            if (!string.IsNullOrWhiteSpace(this.valueAxisTitle)) {
                return (int)this.fontHeight + 15;
            }
            return 0;
        }
        /// <summary>
        /// Returns a fraction of the value range, not a raw value. Example: plotBottom 400,
        /// pixelsPerUnit 2, minimum 10, maximum 110 and pixel 300 give value 10 + 100/2 = 60, then
        /// (60 − 10)/100 = 0.5. Pixels above the maximum give results above 1.
        /// </summary>
        public double ToValue( int pixel) {
            var value = -((pixel - this.plotBottom) / this.pixelsPerUnit) + this.minimum;
            var range = maximum - minimum;
            return (value - minimum) / range;
        }
        /// <summary>
        /// Pads the range by 10%, picks a power-of-ten step near a tenth of the range, then widens
        /// the step until the ticks fit the available length. Ticks stays null when fewer than 3
        /// labels fit.
        /// </summary>
        private AxisScale CalculateScale( int length, double low, double high, float labelHeight ) {
            var scale = new AxisScale();
            var range = high - low;
            // A zero or tiny range is raised to a minimum so that Log10 and the padding stay
            // finite.
            if (range == 0)
            {
                range = 0.1;
            } else if (range < 0.001) {
                range = 0.001;
            }
            // The padding comes from the clamped range, so a flat series 5..5 is padded to
            // 4.99..5.01.
            var padding = range * 0.1;
            high += padding;
            // Non-negative data never gets a negative lower bound from padding; the bound stops at
            // 0.
            if (low < 0)
            {
                low -= padding;
            }
            else
            {
                low = Math.Max(0, low - padding);
            }            
            // Example: low 2, high 7 → padded 1.5..7.5; Log10(5) ≈ 0.7 rounds to 1, exponent 0,
            // step 1, indices 1..8.
            var magnitude = Math.Log10(range);
            // Allows one label for every 2.5 label heights. For example, 300 px at 12 px allows 10
            // ticks.
            var maxTicks = (int)(length / (labelHeight * 2.5f));
            var exponent = Math.Round(magnitude) - 1;
            var step = Math.Pow(10, exponent);
            var upperIndex = (int)Math.Ceiling(high / step);
            var lowerIndex = (int)Math.Floor(low / step);
            // Minimum and Maximum are set from the first step, before any widening below.
            scale.Maximum = upperIndex * step;
            scale.Minimum = lowerIndex * step;
            // The "2 +" counts the two bounding indices along with the interior ticks.
            if (maxTicks >= 3)
            {
                // Each pass multiplies the step by 10 until the tick count fits maxTicks. For
                // 1.5..7.5 with maxTicks 10, 2 + 8 − 1 = 9 fits, so there is no widening.
                while (2 + upperIndex - lowerIndex > maxTicks) {
                    step *= 10;
                    upperIndex = (int)Math.Ceiling(high / step);
                    lowerIndex = (int)Math.Floor(low / step);
                }
                // Tries a half step for denser ticks. In the example, 0.5 gives indices 3..15, and
                // 2 + 12 = 14 exceeds 10, so the step stays 1.
                var halfStep = step / 2;
                var halfUpperIndex = (int)Math.Ceiling(high / halfStep);
                var halfLowerIndex = (int)Math.Floor(low / halfStep);
                if (2 + halfUpperIndex - halfLowerIndex <= maxTicks)
                {
                    step = halfStep;
                    upperIndex = halfUpperIndex;
                    lowerIndex = halfLowerIndex;
                }
                var tickValues = new List<double>();
                // Only the interior indices become ticks. In the example these are 2, 3, 4, 5, 6
                // and 7. Rounding to 4 decimals removes floating-point noise such as
                // 0.30000000000000004.
                for (var index = lowerIndex + 1; index < upperIndex; index++)
                {
                    tickValues.Add(Math.Round(index * step, 4));
                }
                scale.Ticks = tickValues.ToArray();
            }
            return scale;
        }
        /// <summary>
        /// The value axis is drawn on the right edge of the plot or the left edge, matching
        /// valueAxisOnRight.
        /// </summary>
        private int GetValueAxisPosition() {
            if (this.valueAxisOnRight) {
                return this.GetPlotRight();
            }
            return this.GetPlotLeft();
        }
        /// <summary>
        /// The value axis takes horizontal room only when it is on the left. Either way a 16 px
        /// inset is kept.
        /// </summary>
        private int GetPlotLeft() {
            if (this.valueAxisOnRight) {
                return 16;
            }
            return 16 + this.valueAxisWidth;
        }
        /// <summary>
        /// Example: plot left 16, slotWidth 60 and index 2 give 16 + 30 + 120 = 166.
        /// </summary>
        private int GetSlotCenter( int index) {
            // A single category with a histogram is pushed to the right edge, one box width from
            // the end, so the histogram can spread to its left over the rest of the plot.
            if (this.categoryCount == 1 && this.showHistogram) {
                return this.GetPlotLeft() + (GetPlotWidth() - this.boxWidth);
            }
            return this.GetPlotLeft() + this.slotWidth / 2 + index * this.slotWidth;
        }
        /// <summary>
        /// Axes are drawn before the clip is set, so their labels can sit outside the plot area.
        /// </summary>
        public void Draw() {
            this.DrawBackground();
            this.DrawAxes();
            // The current clip is saved so it can be restored once the plot contents are drawn.
            var clip = this.canvas.Clip;
            this.ClipToPlotArea();
            var medians = this.CollectMedians();
            if (this.connectMedians) {
                this.DrawMedianLine(medians.ToArray());
            }
            if (this.showLimits) {
                this.DrawLimits();
            }
            // Restores the clip taken before ClipToPlotArea so that later drawing on the canvas is
            // not confined to the plot.
            this.canvas.Clip = clip;
        }
        private List<double> CollectMedians() {
            var medians = new List<double>();
            // Drawing happens as a side effect here. Medians are stored by slot index rather than
            // in enumeration order, and gaps are filled with NaN so that indices stay aligned.
            this.ForEachPoint((point, index) => {
                this.DrawPoint(point, this.GetSlotCenter(index));
                EnsureCount(medians, index + 1);
                medians[index] = point.Median;
            });
            return medians;
        }
        /// <summary>
        /// Pads with NaN up to the given count. NaN entries make DrawMedianLine skip the segments
        /// that touch empty slots.
        /// </summary>
        private static void EnsureCount( List<double> values, int count ) {
            while (values.Count < count) {
                values.Add(double.NaN);
            }
        }
        /// <summary>
        /// Shades the region outside each valid limit in translucent red. Below the lower limit the
        /// shade runs down to the plot bottom, and above the upper limit it runs up to the 16 px
        /// top edge.
        /// </summary>
        private void DrawLimits() {
            if (IsValid(this.lowerLimit)) {
                var lowerY = this.ToPixel(this.lowerLimit);
                // A limit whose pixel falls on or outside the plot's vertical bounds is not shaded
                // at all, so nothing is drawn beyond the plot.
                if (lowerY > 16 && lowerY < this.GetPlotBottom()) {
                    var lowerRect = new SKRect(this.GetPlotLeft(), lowerY, this.GetPlotRight(), this.GetPlotBottom());
                    this.canvas.FillRectangle(Translucent(SKColors.Red), lowerRect);
                }
            }

            if (IsValid(this.upperLimit))
            {
                var upperY = this.ToPixel(this.upperLimit);
                if (upperY > 16 && upperY < this.GetPlotBottom()) {
                    var upperRect = new SKRect(this.GetPlotLeft(), 16, this.GetPlotRight(), upperY);
                    this.canvas.FillRectangle(Translucent(SKColors.Red), upperRect);
                }
            }
        }
        /// <summary>
        /// Linear search that returns the first position where Comparer&lt;T&gt;.Default reports
        /// equality, or −1. For strings this comparer uses the current culture, not ordinal
        /// equality.
        /// </summary>
        private int IndexOf<T>( IEnumerable<T> items, T item ) {
            var index = 0;
            foreach (var current in items) {
                if (Comparer<T>.Default.Compare(current, item) == 0) {
                    return index;
                }
                index++;
            }
            return -1;
        }
        /// <summary>
        /// Passes each point together with its slot index.
        /// </summary>
        private void ForEachPoint( Action<DataPoint2, int> action ) {
            foreach (var pointRef in this.GetPoints()) {
                action(pointRef.Point, pointRef.Index);
            }
        }
        /// <summary>
        /// A lazy iterator that walks the points again on every call.
        /// </summary>
        private IEnumerable<PointRef> GetPoints()
        {
            int position = 0;
            int index;
            foreach (var point in this.points) {
                // Looking up categories costs one linear scan per point. Several points with the
                // same category share one slot, so their markers overlap and the last median
                // stored wins.
                if (this.categories != null)
                {
                    index = this.IndexOf(this.categories, point.Category);
                }
                else
                {
                    index = position;
                }
                // Points whose category is not in the list are dropped, so they are never drawn,
                // never affect the range and are never hit. Position still advances, but only the
                // path without categories uses it.
                if (index != -1) {
                    yield return new PointRef()
                    {
                        Point = point,
                        Index = index
                    };
                }
                position++;
            }
        }
        private void DrawAxes() {
            this.DrawValueAxis();
            this.DrawCategoryAxis();
        }
        /// <summary>
        /// Passes ActionScope.CreateScope the canvas, its current Transform and a callback that
        /// assigns a matrix back to the canvas Transform. PaintLabel wraps its translate and rotate
        /// in this scope inside a using block.
        /// </summary>
        internal static IDisposable BeginTransform( ISkiaCanvas canvas ) {
            return App.OwnerGantt.ActionScope.CreateScope(canvas, canvas.Transform, (target, matrix) =>
            {
                target.Transform = matrix;
            }, null);
        }
        /// <summary>
        /// Prefers the caller's formatter. A null formatter or a blank result falls back to
        /// value.ToString(), which uses the current culture.
        /// </summary>
        private string FormatValue( double value ) {
            if(valueFormatter !=null)
            {
              var text =  valueFormatter(value);
                if (!string.IsNullOrWhiteSpace(text) ) {
                    return text;
                }
            }
            return value.ToString();
        }
        /// <summary>
        /// Draws the baseline along the plot bottom, then one label per slot at the same centers
        /// the points use.
        /// </summary>
        private void DrawCategoryAxis() {
            this.canvas.DrawLine(CreateAxisPaint(this.typeface), new SKPoint(this.GetPlotLeft(), this.GetPlotBottom()), new SKPoint(this.GetPlotRight(), this.GetPlotBottom()));
            // Each DrawCategoryLabel call returns a value that is passed into the next call. −1
            // starts the chain.
            var lastExtent = -1f;
            // Without categories, labels follow the raw point order, which matches the slot
            // indices GetPoints assigns in that case.
            if (this.categories == null) {
                var index = 0;
                foreach (var point in this.points) {
                    lastExtent = this.DrawCategoryLabel(this.GetSlotCenter(index), point.Category, lastExtent);
                    index++;
                }
            } else {
                var index = 0;
                foreach (var category in this.categories) {
                    lastExtent = this.DrawCategoryLabel(this.GetSlotCenter(index), category, lastExtent);
                    index++;
                }
            }
        }
        /// <summary>
        /// Keeps the RGB channels and sets alpha to 128, about 50% opacity.
        /// </summary>
        private static SKColor Translucent( SKColor color ) {

            return new SKColor(color.Red, color.Green, color.Blue, 128);
        }
        private static SKPaint CreateAxisPaint( SKTypeface typeface ) {
            return new SKPaint()
            {
                Color = SKColors.Black,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1
            };
        }
        /// <summary>
        /// Each call uses its own MarkerPainter, so the Highlighted flag applies to one point only.
        /// </summary>
        private void DrawPoint( DataPoint2 point, int x ) {           
            var painter = new MarkerPainter(this.canvas, this.typeface, point.Highlighted);
            this.DrawElements(point, x, painter.PaintMarker, painter.PaintLabel);
            // Outliers are drawn only when enabled and when the point has an outlier list.
            if (this.showOutliers && point.Outliers != null)
            {
                foreach (var outlier in point.Outliers)
                {
                    this.DrawOutlier(x, outlier, SKColors.CornflowerBlue);
                }
            }

            if (this.showHistogram)
            {
                this.DrawHistogram(x, point);
            }
        }
        /// <summary>
        /// Builds a 15-bin count of the point's outliers across its Minimum..Maximum span. Each
        /// non-empty bin is drawn as a bar to the left of x, scaled to the fullest bin. Each empty
        /// bin is drawn as a vertical line at x.
        /// </summary>
        private void DrawHistogram( int x, DataPoint2 point ) {
            if (IsValid(point.Minimum) && IsValid(point.Maximum)) {
                // Bars may take half a slot. In the single-category layout they may take the whole
                // plot width left of the box.
                var maxWidth = (int)(this.slotWidth * 0.5f);
                if (this.categoryCount == 1 && this.showHistogram) {
                    maxWidth = this.GetPlotWidth() - this.boxWidth;
                }
                var bins = new int[BinCount];
                var range = point.Maximum - point.Minimum;
                // With a zero span there is nothing to divide into, so no bins are drawn.
                if (range != 0) {
                    var maxCount = 0;
                    if (point.Outliers != null) {
                        foreach (var outlier in point.Outliers) {
                            // Example: Minimum 0, Maximum 30 and outlier 12 give (12·15)/30 = bin
                            // 6. An outlier of 30 gives bin 15, which is clamped to 14. Values
                            // below Minimum are clamped to bin 0.
                            var bin = (int)((outlier - point.Minimum) * 15 / range);
                            if (bin >= bins.Length) {
                                bin = bins.Length - 1;
                            }
                            if (bin < 0) {
                                bin = 0;
                            }

                            bins[bin]++;
                            maxCount = Math.Max(maxCount, bins[bin]);
                        }
                    }
                    for (var bin = 0; bin < bins.Length; bin++) {
                        var binLow = (bin / 15d) * range + point.Minimum;
                        var binHigh = ((bin + 1) / 15d) * range + point.Minimum;
                        var lowY = this.ToPixel(binLow);
                        var highY = this.ToPixel(binHigh);
                        // Bins with no outliers are drawn as a plain line along the slot center,
                        // so the span stays visible.
                        if (bins[bin] == 0) {
                            var linePaint = new SKPaint
                            {
                                Color = SKColors.DarkTurquoise,
                                Style = SKPaintStyle.Stroke
                            };
                            this.canvas.DrawLine(linePaint, new SKPoint(x, (int)lowY), new SKPoint(x, (int)highY));
                        } else {                            
                            // Example: a bin count of 2 with maxCount 4 and maxWidth 30 gives
                            // width 15, drawn from x − 7 to x. Only the left half of the width is
                            // used.
                            var width = (int)((bins[bin] / (double)maxCount) * maxWidth);
                            var left = x - width / 2;
                            var top = highY;
                            var right = x;
                            var bottom = lowY;
                            var rect = new SKRect(left, top, right, bottom);
                            this.canvas.FillRectangle(ChartAxis.Translucent(SKColors.PaleTurquoise), rect);
                            this.canvas.DrawRectangle(SKColors.DarkTurquoise, 1, rect);
                        }                        
                    }
                }
            }
        }
        /// <summary>
        /// Shared by drawing and hit testing. The same rectangles reach either MarkerPainter or
        /// GetHits' containment test, and their order decides which element is painted over the
        /// others and the order of the hits returned.
        /// </summary>
        private void DrawElements( DataPoint2 point, int x, MarkerDrawCallback drawMarker, LabelDrawCallback drawLabel ) {
            this.DrawBar(x, point.Maximum, point.Minimum, 0.05f, DrawMode.Mode3, drawMarker);
            this.DrawBar(x, point.LowerQuartile, point.UpperQuartile, 0.8f, DrawMode.Mode7,drawMarker);
            this.DrawBar(x, point.UpperQuartile, point.WhiskerHigh, 0.8f, DrawMode.Mode8, drawMarker);
            if (this.showIntervals) {
                this.DrawBar(x, point.ConfidenceLow, point.ConfidenceHigh, 0.7f, DrawMode.Mode11,drawMarker);
                this.DrawBar(x, point.RangeLow, point.WhiskerLow, 0.5f, DrawMode.Mode5,drawMarker);
                this.DrawBar(x, point.SpreadHigh, point.SpreadLow, 0.5f, DrawMode.Mode6,drawMarker);
                this.DrawBar(x, point.DeviationLow, point.DeviationHigh, 0.5f, DrawMode.Mode4,drawMarker);
            }
            this.DrawDot(x, point.Median, DrawMode.Mode1,drawMarker);
            if (this.showMean) {
                this.DrawMeanLine(x, point.Mean, DrawMode.Mode2,drawMarker);
            }
            if (this.showLabels) {
                this.DrawLabel(x, point.Median, point.Label, point.Color, DrawMode.Mode10, drawLabel);
            }
            if (this.showLimits) {
                // The limit bars run from the axis maximum down to Target and from Reference down
                // to the axis minimum, at full box width.
                this.DrawBar(x, this.maximum, point.Target, 1, DrawMode.Mode9, drawMarker);
                this.DrawBar(x, point.Reference, this.minimum, 1, DrawMode.Mode9, drawMarker);
            }
        }
        /// <summary>
        /// Skips the bar when either end is missing. The rectangle's top and bottom are the pixels
        /// of from and to in the order given.
        /// </summary>
        private void DrawBar( int x, double from, double to, float widthFactor, DrawMode mode, MarkerDrawCallback drawMarker ) {
            if (IsValid(from) && IsValid(to)) {
                var fromY = this.ToPixel(from);
                var toY = this.ToPixel(to);
                // Example: boxWidth 40 and factor 0.8 give width 32, so at x 100 the bar spans
                // 84..116.
                var width = (int)(widthFactor * this.boxWidth);
                drawMarker(new SKRect(x - width / 2, fromY, x + width / 2, toY), mode);
            }
        }
        /// <summary>
        /// An 8×8 rectangle centered on the value's pixel. MarkerPainter draws Mode1 as an ellipse
        /// inside it.
        /// </summary>
        private void DrawDot( int x, double value, DrawMode mode, MarkerDrawCallback drawMarker ) {
            if (IsValid(value)) {
                var y = this.ToPixel(value);
                var left = (float)(x - 4);
                var top = (float)(y - 4);
                var rect = new SKRect(left, top, left + 8, top + 8);
                drawMarker(rect, mode);
            }
        }
        /// <summary>
        /// A band 3 pixels tall, from y − 1 to y + 2, spanning the full box width.
        /// </summary>
        private void DrawMeanLine( int x, double value, DrawMode mode,MarkerDrawCallback drawMarker ) {
            if (IsValid(value)) {
                var y = this.ToPixel(value);
                var left = x - (int)(this.boxWidth / 2.0);
                var top = y - 1;
                var rect = new SKRect(left, top, left + this.boxWidth, top + 3);
                drawMarker(rect, mode);
            }
        }
        /// <summary>
        /// Skips blank text and an invalid value. The anchor is 16 px above the value's pixel.
        /// </summary>
        private void DrawLabel( int x, double value, string text, SKColor color, DrawMode mode, LabelDrawCallback drawLabel ) {
            if (!string.IsNullOrWhiteSpace(text)) {
                if (IsValid(value)) {
                    var y = this.ToPixel(value);                  
                    drawLabel(new SKPoint(x, y - 16), text, color, mode);
                }                
            }
        }
        /// <summary>
        /// The single test for a missing statistic: any NaN or infinite value is treated as absent
        /// and not drawn.
        /// </summary>
        private static bool IsValid( double value) {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
        /// <summary>
        /// Replays DrawElements with a callback that records each element's mode instead of
        /// painting. Labels are ignored, so they are never reported as hits.
        /// </summary>
        private IEnumerable<DrawMode> GetHits( SKPoint location, DataPoint2 point, int x ) {
            var hits = new List<DrawMode>();
            this.DrawElements(point, x, (rect, mode) => {
                // Grows every side by 1 px so that thin elements, such as the 5% min–max bar, can
                // still be hit.
                rect.Inflate(1, 1);
                if (rect.Contains(location)) {
                    hits.Add(mode);
                }
            }, (position, text, color, mode) => {
                
            });
            return hits;
        }
        /// <summary>
        /// Draws a short horizontal tick from x to the right, as long as 10% of the box width, at
        /// the outlier's height.
        /// </summary>
        private void DrawOutlier( int x, double value, SKColor color ) {
            var y = this.ToPixel(value);
            using var paint = new SKPaint()
            {
                Color = color,
                Style = SKPaintStyle.Stroke
            };
            this.canvas.DrawLine(paint, new SKPoint(x, y), new SKPoint((int)(x + this.boxWidth * 0.1), y));
        }
        /// <summary>
        /// Connects the medians of adjacent slots.
        /// </summary>
        private void DrawMedianLine( double[] medians ) {
            for (var index = 0; index < medians.Length - 1; index++) {
                var current = medians[index];
                var next = medians[index + 1];
                // A segment is drawn only when both neighbours have a median, so a NaN gap breaks
                // the line rather than bridging it.
                if (IsValid(current) && IsValid(next)) {
                    var start = new SKPoint(this.GetSlotCenter(index), (int)this.ToPixel(current));
                    var end = new SKPoint(this.GetSlotCenter(index + 1), (int)this.ToPixel(next));
                    using (var paint = new SKPaint()
                    {
                        Color = SKColors.DarkGoldenrod,
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 2
                    }) {
                        this.canvas.DrawLine(paint, start, end);
                    }
                }
            }

        }
        /// <summary>
        /// A lazy query: each point can give several hits, one per element under the location, each
        /// tagged with the point's Tag.
        /// </summary>
        internal IEnumerable<TaggedValue> FindHits(SKPoint location) {
            return this.GetPoints().SelectMany(pointRef=> this.GetHits(location, pointRef.Point, this.GetSlotCenter(pointRef.Index)).Select(mode=>new TaggedValue() {
                Value = pointRef.Point.Tag,
                Mode = mode
            }));
        }
        /// <summary>
        /// Only these four statistics widen the axis range. Quartiles, intervals, targets and
        /// outliers outside it can fall off the plot and are clipped by Draw.
        /// </summary>
        private void IncludePointInRange(DataPoint2 point, int index) {
            this.IncludeValue(point.Minimum);
            this.IncludeValue(point.Maximum);
            this.IncludeValue(point.Median);
            this.IncludeValue(point.Mean);
        }
        /// <summary>
        /// These callbacks let DrawElements either paint or hit test without changing any geometry.
        /// </summary>
        private delegate void MarkerDrawCallback( SKRect p0, DrawMode p1 );
        private delegate void LabelDrawCallback( SKPoint p0, string p1, SKColor p2, DrawMode p3 );

        /// <summary>
        /// Paints the markers and labels for one point. Each DrawMode value maps to a fixed shape
        /// and colour.
        /// </summary>
        private class MarkerPainter
        {
            private ISkiaCanvas canvas;
            private SKTypeface typeface;
            private bool highlighted;
            public MarkerPainter( ISkiaCanvas canvas, SKTypeface typeface, bool highlighted ) {
                this.canvas = canvas;
                this.typeface = typeface;
                this.highlighted = highlighted;
            }
            /// <summary>
            /// The drawing sits inside a try block. An OverflowException from any call in it is
            /// caught and ignored, and the rest of that marker is not drawn.
            /// </summary>
            public void PaintMarker( SKRect rect, DrawMode mode ) {
                
                try {                    
                var linePaint = new SKPaint()
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Black,
                    StrokeWidth = 1
                };
                if (mode == DrawMode.Mode1) {
                    canvas.FillEllipse(SKColors.Goldenrod, rect);
                    canvas.DrawEllipse(SKColors.DarkGoldenrod, 2, rect);
                } else if (mode == DrawMode.Mode3) {
                    var centerX = rect.Left + rect.Width / 2f;
                    canvas.DrawLine(linePaint, new SKPoint(centerX, rect.Top), new SKPoint(centerX, rect.Bottom));
                    canvas.FillRectangle(SKColors.Black, rect);
                } else if (mode == DrawMode.Mode7 || mode == DrawMode.Mode8) {
                    canvas.FillRectangle(SKColors.White, rect);
                    canvas.DrawRectangle(SKColors.Black, 2, rect);
                } else if (mode == DrawMode.Mode2) {
                    canvas.FillRectangle(SKColors.Red, rect);
                } else if (mode == DrawMode.Mode9) {
                    canvas.FillRectangle(ChartAxis.Translucent(SKColors.Red), rect);
                } else {
                    var fill = SKColors.White;
                    switch (mode) {
                        case DrawMode.Mode5:
                            fill = ChartAxis.Translucent(SKColors.LightBlue);
                            break;
                        case DrawMode.Mode6:
                            fill = ChartAxis.Translucent(SKColors.LightBlue);
                            break;
                        case DrawMode.Mode4:
                            fill = ChartAxis.Translucent(SKColors.DarkGoldenrod);
                            break;
                        case DrawMode.Mode11:
                            fill = ChartAxis.Translucent(SKColors.DodgerBlue);
                            break;
                    }
                    canvas.FillRectangle(fill, rect);
                }
                } catch (OverflowException ) {
                }
            }
            /// <summary>
            /// Pads the measured text by 2 px, then translates and rotates by −90° so that the text
            /// reads vertically. The box is centered on the anchor's x.
            /// </summary>
            public void PaintLabel( SKPoint position, string text, SKColor color, DrawMode mode ) {
                var size = canvas.MeasureString(text, typeface);
                size.Width += 2;
                size.Height += 2;
                using (ChartAxis.BeginTransform(canvas)) {
                    // Shifting left by half the padded height centers the box on x once the
                    // rotation turns its height into screen width.
                    canvas.TranslateTransform(position.X - (int)(size.Height / 2f), position.Y, TransformSpace.World);
                    canvas.RotateTransform(-90, TransformSpace.Parent);
                    // SKColor.Empty means no label colour, and white is used instead.
                    var background = color == SKColor.Empty ? SKColors.White : color;
                    canvas.FillRectangle(background, 0, 0, size.Width, size.Height);
                    canvas.DrawRectangle(SKColors.Black, 1, 0, 0, size.Width, size.Height);
                    var textPaint = new SKPaint()
                    {
                        IsAntialias = true,
                        Color = SKColors.Black
                    };
                    // The baseline sits at 1 + half the box height, inside the rotated box.
                    canvas.DrawString(text, textPaint, new SKPoint(1, (1 + (int)(size.Height / 2f))));
                }

            }
        }
        /// <summary>
        /// The result of CalculateScale: padded bounds snapped to the step, plus the interior tick
        /// values.
        /// </summary>
        private struct AxisScale
        {
            public double Minimum;
            public double Maximum;
            /// <summary>
            /// Null when fewer than 3 labels fit along the axis.
            /// </summary>
            public double[] Ticks;
        }
        /// <summary>
        /// Pairs a point with the slot index that GetPoints assigned to it.
        /// </summary>
        private struct PointRef
        {
            public DataPoint2 Point;
            public int Index;
        }
    }
    /// <summary>
    /// Immutable statistics for one category. Any double may be NaN or infinite to mean the value
    /// is absent, and drawing then skips the element that uses it.
    /// </summary>
    internal struct DataPoint2
    {
        public readonly object Tag;
        public readonly string Category;
        public readonly double Mean;
        public readonly double Minimum;
        public readonly double Maximum;
        public readonly double Median;
        public readonly double UpperQuartile;
        public readonly double LowerQuartile;
        public readonly double WhiskerHigh;
        public readonly double WhiskerLow;
        public readonly double RangeLow;
        public readonly double SpreadLow;
        public readonly double SpreadHigh;
        public readonly double DeviationHigh;
        public readonly double DeviationLow;
        public readonly double ConfidenceHigh;
        public readonly double ConfidenceLow;
        public readonly double Target;
        public readonly double Reference;
        public readonly bool Highlighted;
        public readonly string Label;
        public readonly SKColor Color;
        /// <summary>
        /// May be null, in which case no outlier ticks are drawn and the histogram stays empty.
        /// </summary>
        public readonly IEnumerable<double> Outliers;
        public DataPoint2( object tag, string category, double mean, double minimum, double maximum, double median, double upperQuartile, double lowerQuartile, double whiskerHigh, double whiskerLow, double rangeLow, double spreadLow, double spreadHigh, double deviationHigh, double deviationLow, double confidenceHigh, double confidenceLow, double target, double reference, bool highlighted, string label, SKColor color, IEnumerable<double> outliers ) {
            this.Tag = tag;
            this.Category = category;
            this.Mean = mean;
            this.Minimum = minimum;
            this.Maximum = maximum;
            this.Median = median;
            this.UpperQuartile = upperQuartile;
            this.LowerQuartile = lowerQuartile;
            this.WhiskerHigh = whiskerHigh;
            this.WhiskerLow = whiskerLow;
            this.RangeLow = rangeLow;
            this.SpreadLow = spreadLow;
            this.SpreadHigh = spreadHigh;
            this.DeviationHigh = deviationHigh;
            this.DeviationLow = deviationLow;
            this.ConfidenceHigh = confidenceHigh;
            this.ConfidenceLow = confidenceLow;
            this.Target = target;
            this.Reference = reference;
            this.Highlighted = highlighted;
            this.Label = label;
            this.Color = color;
            this.Outliers = outliers;
        }
    }
}
