// Stand-in for the chart library's chart engine (DevExpress.XtraCharts.Native.Chart): holds series, titles, legend,
// diagram, palette and data binding, and draws plainly: titles at the top, a legend at the right, XY series (lines,
// areas, points, bars) against labelled axes, or pie slices with their labels.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Utils;
using DevExpress.XtraCharts;

namespace DevExpress.XtraCharts.Native
{
    public class Chart : IDisposable
    {
        private static readonly Regex Pattern = new Regex(@"\{(A|V|VP|S)(?::([^}]*))?\}");
        private readonly IChartContainer container;
        private readonly SimpleDiagram simpleDiagram = new SimpleDiagram();
        private Rectangle paneBounds = Rectangle.Empty;

        public Chart(IChartContainer container)
        {
            this.container = container;
            Series = new SeriesCollection(this);
            DataContainer = new ChartDataContainer(this);
        }

        public SeriesCollection Series { get; }

        public ChartTitleCollection Titles { get; } = new ChartTitleCollection();

        public Legend Legend { get; } = new Legend();

        public ChartDataContainer DataContainer { get; }

        public string AppearanceName { get; set; } = "Nature Colors";

        public string PaletteName { get; set; } = "Nature Colors";

        public Palette Palette => Palette.Get(PaletteName);

        internal XYDiagram XYDiagram { get; private set; } = new XYDiagram();

        /// <summary>Shown when there is no point to draw.</summary>
        internal string EmptyText { get; set; } = string.Empty;

        /// <summary>A simple diagram when the first series is a pie, else the XY diagram; an XY diagram set here
        /// gives the axes.</summary>
        public Diagram Diagram
        {
            get
            {
                SeriesViewBase first = Series.Count > 0 ? Series[0].View : DataContainer.DataSource != null ? DataContainer.SeriesTemplate.View : null;
                return first is PieSeriesViewBase ? simpleDiagram : (Diagram)XYDiagram;
            }
            set
            {
                if (value is XYDiagram xy)
                    XYDiagram = xy;
            }
        }

        /// <summary>Makes the series from the data source again and tells the container.</summary>
        public void RefreshData(bool force)
        {
            if (DataContainer.Bind())
                container?.DataProvider?.OnBoundDataChanged(EventArgs.Empty);
        }

        /// <summary>Where the last drawing put the XY plotting area.</summary>
        public Rectangle GetPaneMappingBounds(XYDiagramPane pane) => paneBounds;

        public void DrawContent(Graphics graphics, Rectangle bounds) => DrawContent(graphics, bounds, false);

        public void DrawContent(Graphics graphics, Rectangle bounds, bool selectionMode)
        {
            if (DataContainer.DataSource != null && !Series.Items.Any(s => s.IsBound))
                RefreshData(true);
            paneBounds = Rectangle.Empty;
            graphics.FillRectangle(Brushes.White, bounds);
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            using (var titleFont = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold))
            {
                Rectangle area = bounds;
                foreach (ChartTitle title in Titles.Where(t => t.Shown(!string.IsNullOrEmpty(t.Text))))
                {
                    Font ownFont = title.DXFont?.ToFont() ?? titleFont;
                    SizeF size = graphics.MeasureString(title.Text, ownFont, bounds.Width);
                    bool atBottom = title.Dock == ChartTitleDockStyle.Bottom;
                    float top = atBottom ? area.Bottom - size.Height : area.Top;
                    graphics.DrawString(title.Text, ownFont, Brushes.Black, new RectangleF(area.Left, top, area.Width, size.Height), new StringFormat { Alignment = (StringAlignment)title.DXAlignment });
                    area = new Rectangle(area.Left, atBottom ? area.Top : area.Top + (int)size.Height + 2, area.Width, Math.Max(0, area.Height - (int)size.Height - 2));
                }
                if (!Series.Items.Any(s => s.Points.Count > 0))
                {
                    if (!string.IsNullOrEmpty(EmptyText))
                        graphics.DrawString(EmptyText, font, Brushes.Gray, area, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
                    return;
                }

                List<Tuple<string, Color>> entries = new List<Tuple<string, Color>>();
                Palette palette = Palette;
                bool pie = Diagram is SimpleDiagram;
                int colorIndex = 0;
                var pointColors = new Dictionary<SeriesPoint, Color>();
                foreach (Series series in Series.Items)
                {
                    Color seriesColor = series.View.Color.IsEmpty ? palette[colorIndex % palette.Count].Color : series.View.Color;
                    if (!pie)
                        colorIndex++;
                    foreach (SeriesPoint point in series.Points)
                    {
                        Color color = !point.Color.IsEmpty ? point.Color : pie ? palette[colorIndex++ % palette.Count].Color : seriesColor;
                        pointColors[point] = color;
                        string legendText = pie ? point.Argument : series.Name;
                        var args = new CustomDrawSeriesPointEventArgs(series, point, legendText);
                        container?.HandleCustomDrawSeriesPoint(args);
                        if (container?.EventsProvider != null && container.EventsProvider.ShouldCustomDrawSeriesPoints)
                            container.EventsProvider.OnCustomDrawSeriesPoint(args);
                        if (pie && series.ShowInLegend && !string.IsNullOrEmpty(args.LegendText))
                            entries.Add(Tuple.Create(args.LegendText, color));
                    }
                    if (!pie && series.ShowInLegend && !string.IsNullOrEmpty(series.Name))
                        entries.Add(Tuple.Create(series.Name, seriesColor));
                }

                bool legend = Legend.Visibility == DefaultBoolean.True || (Legend.Visibility == DefaultBoolean.Default && entries.Count > 1);
                if (legend && entries.Count > 0)
                {
                    int width = (int)Math.Min(area.Width / 3f, entries.Max(e => graphics.MeasureString(e.Item1, font).Width) + 20);
                    int y = area.Top + 4;
                    foreach (Tuple<string, Color> entry in entries)
                    {
                        using (var brush = new SolidBrush(entry.Item2))
                            graphics.FillRectangle(brush, area.Right - width, y + 2, 10, 10);
                        graphics.DrawString(entry.Item1, font, Brushes.Black, area.Right - width + 14, y);
                        y += font.Height + 2;
                    }
                    area = new Rectangle(area.Left, area.Top, Math.Max(0, area.Width - width - 4), area.Height);
                }

                if (pie)
                    DrawPies(graphics, area, font, pointColors);
                else
                    DrawXY(graphics, area, font, pointColors);
            }
        }

        private void DrawPies(Graphics graphics, Rectangle area, Font font, Dictionary<SeriesPoint, Color> colors)
        {
            List<Series> pies = Series.Items.Where(s => s.Points.Count > 0).ToList();
            if (pies.Count == 0 || area.Width <= 4 || area.Height <= 4)
                return;
            int cell = area.Width / pies.Count;
            for (int index = 0; index < pies.Count; index++)
            {
                Series series = pies[index];
                int size = Math.Min(cell, area.Height) - 8;
                if (size <= 0)
                    continue;
                var circle = new Rectangle(area.Left + index * cell + (cell - size) / 2, area.Top + (area.Height - size) / 2, size, size);
                foreach (SeriesTitle title in (series.View as PieSeriesView)?.Titles ?? Enumerable.Empty<SeriesTitle>())
                {
                    if (title.Shown(true))
                        graphics.DrawString(string.IsNullOrEmpty(title.Text) ? series.Name : title.Text, font, Brushes.Black,
                            new RectangleF(area.Left + index * cell, circle.Top - font.Height - 2, cell, font.Height + 2), new StringFormat { Alignment = StringAlignment.Center });
                }
                double total = series.Points.Sum(p => Math.Abs(FirstValue(p)));
                if (total <= 0)
                    continue;
                float start = -90;
                foreach (SeriesPoint point in series.Points)
                {
                    float sweep = (float)(360 * Math.Abs(FirstValue(point)) / total);
                    using (var brush = new SolidBrush(colors[point]))
                        graphics.FillPie(brush, circle, start, sweep);
                    graphics.DrawPie(Pens.White, circle, start, sweep);
                    if (series.LabelsVisibility != DefaultBoolean.False && sweep > 0)
                    {
                        bool inside = (series.Label as PieSeriesLabel)?.Position == PieSeriesLabelPosition.Inside;
                        double angle = (start + sweep / 2) * Math.PI / 180;
                        float radius = size / 2f * (inside ? 0.6f : 1.1f);
                        string text = FormatPattern(series.Label.TextPattern, series, point, total);
                        SizeF textSize = graphics.MeasureString(text, font);
                        graphics.DrawString(text, font, Brushes.Black,
                            circle.Left + size / 2f + radius * (float)Math.Cos(angle) - textSize.Width / 2,
                            circle.Top + size / 2f + radius * (float)Math.Sin(angle) - textSize.Height / 2);
                    }
                    start += sweep;
                }
            }
        }

        private void DrawXY(Graphics graphics, Rectangle area, Font font, Dictionary<SeriesPoint, Color> colors)
        {
            AxisX axisX = XYDiagram.AxisX;
            AxisY axisY = XYDiagram.AxisY;
            Dictionary<Series, List<SeriesPoint>> shown = Series.Items.ToDictionary(s => s, s => Intervals(axisX, s.Points.ToList()));
            foreach (SeriesPoint point in shown.Values.SelectMany(p => p).Where(p => !colors.ContainsKey(p)))
                colors[point] = colors[Series.Items.First(s => shown[s].Contains(point)).Points.First()];
            List<SeriesPoint> all = shown.Values.SelectMany(p => p).ToList();
            List<object> categories = all.Select(p => p.ArgumentValue).Where(a => !(a is DateTime) && !IsNumber(a)).Distinct().ToList();
            bool qualitative = categories.Count > 0;
            if (all.Count > 0)
            {
                if (!qualitative)
                    axisX.WholeRange.Fit(all.Select(p => p.ArgumentValue).Min(), all.Select(p => p.ArgumentValue).Max());
                IEnumerable<double> values = all.SelectMany(p => p.Values).Concat(new[] { 0.0 });
                List<Series> stacks = Series.Items.Where(s => s.View is StackedBarSeriesView).ToList();
                if (stacks.Count > 0 && stacks.All(s => s.View is FullStackedBarSeriesView))
                    values = new[] { 0.0, 1.0 };
                else if (stacks.Count > 0)
                    values = values.Concat(stacks.SelectMany(s => shown[s]).GroupBy(p => p.ArgumentValue).Select(g => g.Sum(FirstValue)));
                axisY.WholeRange.Fit(values.Min(), values.Max());
            }
            double xMin = qualitative ? -0.5 : Range.ToNumber(axisX.WholeRange.MinValue);
            double xMax = qualitative ? categories.Count - 0.5 : Range.ToNumber(axisX.WholeRange.MaxValue);
            int arguments = Math.Max(1, all.Select(p => p.ArgumentValue).Distinct().Count());
            bool hasBars = Series.Items.Any(s => s.View is BarSeriesView);
            if (!qualitative && hasBars && axisX.WholeRange.Auto && axisX.WholeRange.AutoSideMargins)
            {
                // Half a step beyond the first and last argument, so their bars are whole.
                double pad = arguments > 1 ? (xMax - xMin) / (arguments - 1) / 2 : 0.5;
                xMin -= pad;
                xMax += pad;
            }
            double yMin = Range.ToNumber(axisY.WholeRange.MinValue);
            double yMax = Range.ToNumber(axisY.WholeRange.MaxValue);
            if (xMax <= xMin)
                xMax = xMin + 1;
            if (yMax <= yMin)
                yMax = yMin + 1;

            int left = 50 + (axisY.Title.Shown(false) && !string.IsNullOrEmpty(axisY.Title.Text) ? font.Height + 4 : 0);
            int bottom = font.Height + 8 + (axisX.Title.Shown(false) && !string.IsNullOrEmpty(axisX.Title.Text) ? font.Height + 4 : 0);
            var plot = new Rectangle(area.Left + left, area.Top + 6, area.Width - left - 10, area.Height - bottom - 6);
            if (plot.Width <= 2 || plot.Height <= 2)
                return;
            paneBounds = plot;
            float X(object argument) => qualitative
                ? plot.Left + (float)((categories.IndexOf(argument) - xMin) / (xMax - xMin) * plot.Width)
                : plot.Left + (float)((Range.ToNumber(argument) - xMin) / (xMax - xMin) * plot.Width);
            float Y(double value) => plot.Bottom - (float)((value - yMin) / (yMax - yMin) * plot.Height);

            graphics.DrawRectangle(Pens.Gray, plot);
            const int ticks = 5;
            for (int tick = 0; tick <= ticks; tick++)
            {
                double value = yMin + (yMax - yMin) * tick / ticks;
                float y = Y(value);
                graphics.DrawLine(Pens.Gainsboro, plot.Left, y, plot.Right, y);
                string text = AxisLabel(axisY, value.ToString("g4", CultureInfo.CurrentCulture), value);
                SizeF size = graphics.MeasureString(text, font);
                graphics.DrawString(text, font, Brushes.Black, plot.Left - size.Width - 2, y - size.Height / 2);
            }
            int xTicks = qualitative ? categories.Count : ticks;
            bool dates = all.Any(p => p.ArgumentValue is DateTime) || axisX.WholeRange.MinValue is DateTime;
            string dateFormat = xMax - xMin < 1 ? "t" : "d";
            float lastRight = float.MinValue;
            for (int tick = 0; tick <= xTicks; tick++)
            {
                if (qualitative && tick == categories.Count)
                    break;
                object argument = qualitative ? categories[tick]
                    : dates ? (object)DateTime.FromOADate(xMin + (xMax - xMin) * tick / ticks)
                    : xMin + (xMax - xMin) * tick / ticks;
                float x = X(argument);
                string plain = argument is DateTime time ? time.ToString(dateFormat, CultureInfo.CurrentCulture)
                    : argument is double number ? number.ToString("g4", CultureInfo.CurrentCulture)
                    : Convert.ToString(argument, CultureInfo.CurrentCulture);
                string text = AxisLabel(axisX, plain, argument);
                SizeF size = graphics.MeasureString(text, font);
                // A label that would overlap the one before it is left out.
                if (x - size.Width / 2 < lastRight)
                    continue;
                graphics.DrawString(text, font, Brushes.Black, x - size.Width / 2, plot.Bottom + 2);
                lastRight = x + size.Width / 2 + 4;
            }
            if (axisX.Title.Shown(false) && !string.IsNullOrEmpty(axisX.Title.Text))
                graphics.DrawString(axisX.Title.Text, font, Brushes.Black, new RectangleF(plot.Left, plot.Bottom + font.Height + 6, plot.Width, font.Height + 2), new StringFormat { Alignment = StringAlignment.Center });
            if (axisY.Title.Shown(false) && !string.IsNullOrEmpty(axisY.Title.Text))
            {
                GraphicsState state = graphics.Save();
                graphics.TranslateTransform(area.Left + 2, plot.Top + plot.Height / 2f);
                graphics.RotateTransform(-90);
                SizeF size = graphics.MeasureString(axisY.Title.Text, font);
                graphics.DrawString(axisY.Title.Text, font, Brushes.Black, -size.Width / 2, 0);
                graphics.Restore(state);
            }

            Region clip = graphics.Clip;
            graphics.SetClip(plot);
            List<Series> bars = Series.Items.Where(s => s.View is BarSeriesView && !(s.View is StackedBarSeriesView)).ToList();
            List<Series> stacked = Series.Items.Where(s => s.View is StackedBarSeriesView).ToList();
            // Stacked bars stand on the ones before them at the same argument; full-stacked bars show shares of the argument's total.
            var stackBase = new Dictionary<object, double>();
            Dictionary<object, double> stackTotal = stacked.SelectMany(s => shown[s]).GroupBy(p => p.ArgumentValue).ToDictionary(g => g.Key, g => g.Sum(FirstValue));
            float slot = plot.Width / (float)arguments;
            foreach (Series series in Series.Items)
            {
                List<SeriesPoint> points = shown[series];
                if (points.Count == 0)
                    continue;
                Color color = colors[points[0]];
                if (series.View is StackedBarSeriesView)
                {
                    bool full = series.View is FullStackedBarSeriesView;
                    foreach (SeriesPoint point in points)
                    {
                        double total = stackTotal[point.ArgumentValue];
                        double value = full ? (total == 0 ? 0 : FirstValue(point) / total) : FirstValue(point);
                        stackBase.TryGetValue(point.ArgumentValue, out double below);
                        stackBase[point.ArgumentValue] = below + value;
                        float x = X(point.ArgumentValue) - slot * 0.4f;
                        float top = Y(below + value), floor = Y(below);
                        using (var brush = new SolidBrush(colors[point]))
                            graphics.FillRectangle(brush, x, top, slot * 0.8f, Math.Max(1, floor - top));
                        if (series.LabelsVisibility == DefaultBoolean.True)
                            graphics.DrawString(FormatPattern(series.Label.TextPattern, series, point, total), font, Brushes.Black, x + 2, top + 2);
                    }
                    continue;
                }
                if (series.View is BarSeriesView)
                {
                    float width = Math.Max(1, slot * 0.8f / Math.Max(1, bars.Count));
                    int place = bars.IndexOf(series);
                    foreach (SeriesPoint point in points)
                    {
                        float x = X(point.ArgumentValue) - slot * 0.4f + place * width;
                        float top = Y(Math.Max(0, FirstValue(point))), baseline = Y(Math.Min(0, FirstValue(point)));
                        using (var brush = new SolidBrush(colors[point]))
                            graphics.FillRectangle(brush, x, top, width, Math.Max(1, baseline - top));
                    }
                    continue;
                }
                PointF[] line = points.OrderBy(p => qualitative ? categories.IndexOf(p.ArgumentValue) : Range.ToNumber(p.ArgumentValue))
                    .Select(p => new PointF(X(p.ArgumentValue), Y(FirstValue(p)))).ToArray();
                if (series.View is AreaSeriesView && line.Length > 1)
                {
                    var polygon = new List<PointF> { new PointF(line[0].X, Y(Math.Max(yMin, 0))) };
                    polygon.AddRange(line);
                    polygon.Add(new PointF(line[line.Length - 1].X, Y(Math.Max(yMin, 0))));
                    using (var brush = new SolidBrush(Color.FromArgb(128, color)))
                        graphics.FillPolygon(brush, polygon.ToArray());
                }
                if (series.View is LineSeriesView lineView && line.Length > 1)
                {
                    using (var pen = new Pen(color, lineView.LineStyle.Thickness) { LineJoin = lineView.LineStyle.LineJoin })
                        graphics.DrawLines(pen, line);
                }
                bool markers = !(series.View is LineSeriesView view) || view.MarkerVisibility == DefaultBoolean.True;
                if (markers)
                {
                    using (var brush = new SolidBrush(color))
                        foreach (PointF point in line)
                            graphics.FillEllipse(brush, point.X - 3, point.Y - 3, 6, 6);
                }
            }
            graphics.Clip = clip;
        }

        /// <summary>With an interval scale and the histogram function, the points are counted into IntervalOptions.Count
        /// equal intervals of their arguments, each labelled by the interval pattern; otherwise they are shown as they are.</summary>
        private static List<SeriesPoint> Intervals(AxisX axis, List<SeriesPoint> points)
        {
            NumericScaleOptions options = axis.NumericScaleOptions;
            if (options.ScaleMode != ScaleMode.Interval || options.AggregateFunction != AggregateFunction.Histogram || points.Count == 0)
                return points;
            double[] arguments = points.Select(p => Range.ToNumber(p.ArgumentValue)).ToArray();
            double min = arguments.Min(), max = arguments.Max();
            int count = Math.Max(1, options.IntervalOptions.Count);
            double width = max > min ? (max - min) / count : 1;
            var counts = new int[count];
            foreach (double argument in arguments)
                counts[Math.Min(count - 1, (int)((argument - min) / width))]++;
            var intervals = new List<SeriesPoint>();
            for (int index = 0; index < count; index++)
            {
                double from = min + index * width, to = from + width;
                string label = Regex.Replace(options.IntervalOptions.Pattern ?? string.Empty, @"\{(OB|CB|A1|A2)(?::([^}]*))?\}", m =>
                {
                    switch (m.Groups[1].Value)
                    {
                        case "OB": return "[";
                        case "CB": return index == count - 1 ? "]" : ")";
                        case "A1": return Format(from, m.Groups[2].Value);
                        default: return Format(to, m.Groups[2].Value);
                    }
                });
                intervals.Add(new SeriesPoint(label, counts[index]));
            }
            return intervals;
        }

        private string AxisLabel(Axis axis, string text, object argument)
        {
            if (!string.IsNullOrEmpty(axis.Label.TextPattern))
                text = Pattern.Replace(axis.Label.TextPattern, m => Format(argument, m.Groups[2].Value));
            var args = new CustomDrawAxisLabelEventArgs(axis, text);
            container?.HandleCustomDrawAxisLabel(args);
            if (container?.EventsProvider != null && container.EventsProvider.ShouldCustomDrawAxisLabels)
                container.EventsProvider.OnCustomDrawAxisLabel(args);
            return args.Text;
        }

        private static string FormatPattern(string pattern, Series series, SeriesPoint point, double total)
        {
            return Pattern.Replace(pattern ?? string.Empty, m =>
            {
                switch (m.Groups[1].Value)
                {
                    case "A": return Format(point.ArgumentValue, m.Groups[2].Value);
                    case "V": return Format(FirstValue(point), m.Groups[2].Value);
                    case "VP": return Format(total == 0 ? 0 : FirstValue(point) / total, m.Groups[2].Value);
                    default: return series.Name;
                }
            });
        }

        private static string Format(object value, string format)
        {
            return string.IsNullOrEmpty(format)
                ? Convert.ToString(value, CultureInfo.CurrentCulture)
                : string.Format(CultureInfo.CurrentCulture, "{0:" + format + "}", value);
        }

        private static double FirstValue(SeriesPoint point) => point.Values.Length > 0 ? point.Values[0] : 0;

        private static bool IsNumber(object value) => value is double || value is float || value is int || value is long || value is decimal || value is short;

        public void Dispose()
        {
            foreach (Series series in Series.Items.ToList())
                series.Dispose();
            Series.Clear();
        }
    }
}
