/*
 * Wraps a DevExpress chart so the rest of the program can drive it through the chart-control
 * interface. Callers create and add series, set titles, look and axis scales, and then draw
 * through an image generator. After every scale change, UpdateCurrentScales turns the axes' whole
 * ranges into hours from settings.InitialStartDate plus a value minimum and range. When anything
 * has moved, it fires the settings' refresh callbacks. The nested ImageGenerator renders the chart
 * into a bitmap and records the default pane's bounds as fractions of the drawn area.
 * SeriesWrapper hands out the underlying Series objects, and the last remaining series is kept for
 * reuse instead of being removed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Native;

namespace App.ChartHosting
{
    class ChartAdapter : AutoCompleteUi.IChartControl, IDisposable
    {
        private App.Resources.ChartContainer container;
        private Chart chart;
        private AutoCompleteUi.ITimeRangeSettings settings;
        /// <summary>
        /// Cached results of UpdateCurrentScales, in hours from settings.InitialStartDate and in
        /// axis value units; the getters below only return these, so they reflect the last scale
        /// update, not the live axes.
        /// </summary>
        private double currentStartTimeHours, currentTimeRangeHours, currentValueMin, currentValueRange;
        /// <summary>
        /// Set by RemoveSeries when the only series would be removed; the next CreateSeries then
        /// takes chart.Series[0] back instead of building a new series.
        /// </summary>
        private bool reuseSeries;
        /// <summary>
        /// Pane bounds as fractions of the drawn area, set after each bitmap draw; stays Empty
        /// until the first draw.
        /// </summary>
        private RectangleF lastPaneRect = RectangleF.Empty;

        public ChartAdapter(AutoCompleteUi.ITimeRangeSettings timeSettings)
        {
            settings = timeSettings;
            // The chart is constructed against the container, and the container is then handed the
            // chart, so both references are set before any other call.
            container = new App.Resources.ChartContainer();
            chart = new Chart(container);
            container.Assign(chart);
        }
        /// <summary>
        /// Returns true only when drawing finishes without an exception and the container sets
        /// axisLabelCustomized during that draw; any exception is swallowed and reported as false.
        /// </summary>
        private bool DrawChart(Graphics graphics, Rectangle bounds)
        {
            // Cleared first so a value left from an earlier draw cannot make this draw report
            // true.
            container.axisLabelCustomized = false;
            try
            {
                chart.DrawContent(DrawingUtils.CreateDXGraphics(graphics), bounds, false);
            }
            catch
            {
                return false;
            }
            return container.axisLabelCustomized;
        }
        // Summary:
        // Sets the defaults for the plotline chart visuals, titles and axes.
        public void SetupChart()
        {
            // The legend is shown only with two or more series.
            if (chart.Series.Count > 1)
                chart.Legend.Visibility = DevExpress.Utils.DefaultBoolean.True;
            else
                chart.Legend.Visibility = DevExpress.Utils.DefaultBoolean.False;
            // SetTitle writes only Titles[0] and does nothing when no title exists, so one is
            // created here.
            if (chart.Titles.Count < 1)
                chart.Titles.Add(new ChartTitle());
            chart.Titles[0].Visibility = DevExpress.Utils.DefaultBoolean.Default;
            SetupAxis();
        }
        // Summary:
        // Called when we only intended to update the chart for appearance, not to calc scales.
        public void HideStuffForPreview()
        {
            chart.Legend.Visibility = DevExpress.Utils.DefaultBoolean.False;
        }

        // Summary:
        // Time start taking chart current scales into account.
        public double CurrentStartTimeHours
        {
            get { return currentStartTimeHours; }
        }
        // Summary:
        // Time range taking into account the chart's current scales.
        public double CurrentTimeRangeHours
        {
            get { return currentTimeRangeHours; }
        }
        // Summary:
        // Value minimum taking into account the chart's current scales.
        public double CurrentValueMin
        {
            get { return currentValueMin; }
        }
        // Summary:
        // Value range taking into account the chart's current scales.
        public double CurrentValueRange
        {
            get { return currentValueRange; }
        }
        /// <summary>
        /// With InitialStartDate at 08:00 and the X axis spanning 10:00 to 14:00, start becomes 2
        /// and range 4; a Y range of 0 to 50 gives min 0 and range 50. Plot lines and display are
        /// refreshed only when at least one of the four values differs exactly from its previous
        /// value.
        /// </summary>
        private void UpdateCurrentScales()
        {
            var oldStart = currentStartTimeHours;
            var oldRange = currentTimeRangeHours;
            var oldMin = currentValueMin;
            var oldValueRange = currentValueRange;
            // Assumes the diagram is an XYDiagram; the Y bounds are read through the internal
            // numeric values and the X bounds are cast to DateTime.
            XYDiagram diagram = chart.Diagram as XYDiagram;
            currentValueMin = (double)diagram.AxisY.WholeRange.MinValueInternal;
            var valueMax = (double)diagram.AxisY.WholeRange.MaxValueInternal;
            currentValueRange = valueMax - currentValueMin;
            DateTime minTime = (DateTime)diagram.AxisX.WholeRange.MinValue, maxTime = (DateTime)diagram.AxisX.WholeRange.MaxValue;

            currentStartTimeHours = (minTime - settings.InitialStartDate).TotalHours;
            var endHours = (maxTime - settings.InitialStartDate).TotalHours;
            currentTimeRangeHours = endHours - currentStartTimeHours;
            if ((oldStart != currentStartTimeHours) || (oldRange != currentTimeRangeHours) || (oldMin != currentValueMin) || (oldValueRange != currentValueRange))
            {
                RefreshPlotLines();
                RefreshDisplay();
            }
        }

        /// <summary>
        /// Turns off automatic ranges so the explicit minimum and maximum set below stay in force.
        /// It then resets both axes to the initial dates and default value bounds, and recomputes
        /// the cached scales.
        /// </summary>
        public void SetupAxis()
        {
            XYDiagram diagram = chart.Diagram as XYDiagram;

            diagram.AxisX.WholeRange.Auto = false;
            diagram.AxisX.WholeRange.AutoSideMargins = false;
            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.WholeRange.Auto = false;
            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            // Keeps argument detail at millisecond level rather than grouping points into coarser
            // date-time units.
            diagram.AxisX.DateTimeScaleOptions.MeasureUnit = DateTimeMeasureUnit.Millisecond;
            // Each RangeType code from 0 to 4 picks a grid alignment and label pattern: 0 is hour
            // with short time, 1 is minute with short time, 2 is second with h:mm:ss, 3 is day
            // with short date, and 4 is day with month-day. Any other value leaves the previous
            // settings.
            switch (settings.RangeType)
            {
                case 2:
                    diagram.AxisX.DateTimeScaleOptions.GridAlignment = DateTimeGridAlignment.Second;
                    diagram.AxisX.Label.TextPattern = "{A:h:mm:ss}";
                    break;
                case 0:
                    diagram.AxisX.DateTimeScaleOptions.GridAlignment = DateTimeGridAlignment.Hour;
                    diagram.AxisX.Label.TextPattern = "{A:t}";
                    break;
                case 1:
                    diagram.AxisX.DateTimeScaleOptions.GridAlignment = DateTimeGridAlignment.Minute;
                    diagram.AxisX.Label.TextPattern = "{A:t}";
                    break;
                case 3:
                    diagram.AxisX.DateTimeScaleOptions.GridAlignment = DateTimeGridAlignment.Day;
                    diagram.AxisX.Label.TextPattern = "{A:d}";
                    break;
                case 4:
                    diagram.AxisX.DateTimeScaleOptions.GridAlignment = DateTimeGridAlignment.Day;
                    diagram.AxisX.Label.TextPattern = "{A:M}";
                    break;
            }
            diagram.AxisX.WholeRange.SetMinMaxValues(settings.InitialStartDate, settings.InitialEndDate);
            diagram.AxisY.WholeRange.SetMinMaxValues(settings.DEFAULT_MIN, settings.DEFAULT_MAX);
            UpdateCurrentScales();
        }

        /// <summary>
        /// Moves the X window forward when the given time falls past its end, and sets the Y range
        /// when valueMax exceeds valueMin. With RangeSpan 1 h, ScrollSpan 30 min and time 2 h 10
        /// min, the offsets 30 min and 1 h give window ends of 1 h 30 and 2 h, both too early.
        /// Offset 1 h 30 ends at 2 h 30, so the window becomes 1 h 30 to 2 h 30.
        /// </summary>
        public void UpdateScalesAtTime(double timeHours, double valueMin, double valueMax)
        {
            DateTime time = settings.InitialStartDate + TimeSpan.FromHours(timeHours);
            XYDiagram diagram = chart.Diagram as XYDiagram;
            // Only a time beyond the current maximum moves the window; earlier times leave it
            // unchanged, and the offset is always counted from InitialStartDate in whole
            // ScrollSpan steps.
            if (time > (DateTime)diagram.AxisX.WholeRange.MaxValue)
            {
                TimeSpan offset = settings.ScrollSpan;
                while (time > settings.InitialStartDate + offset + settings.RangeSpan)
                    offset += settings.ScrollSpan;
                diagram.AxisX.WholeRange.SetMinMaxValues(settings.InitialStartDate + offset, settings.InitialStartDate + offset + settings.RangeSpan);
            }
            // An empty or inverted value range is ignored and the previous Y range kept.
            if (valueMax > valueMin)
                diagram.AxisY.WholeRange.SetMinMaxValues(valueMin, valueMax);
            UpdateCurrentScales();
        }
        /// <summary>
        /// The generator holds this adapter and draws whatever state the chart has when
        /// DrawToBitmap is called.
        /// </summary>
        public AutoCompleteUi.IChartImageGenerator CreateImageGenerator(double width, double height)
        {
            return new ImageGenerator(this, width, height);
        }
        // Summary:
        // Obtain the graph region representing the diagram's main data plotting area.
        public RectangleF LastPaneRect
        {
            get { return lastPaneRect; }
        }
        /// <summary>
        /// Plot lines are refreshed only when the pane rectangle actually changes.
        /// </summary>
        private void SetLastPaneRect(RectangleF paneRect)
        {
            if (lastPaneRect != paneRect)
            {
                lastPaneRect = paneRect;
                RefreshPlotLines();
            }
        }
        // Summary:
        // Causes the chart panel to refresh.
        private void RefreshDisplay()
        {
            // The delegate is copied to a local so the null check and the call see the same value.
            var refresh = settings.RefreshDisplay;
            if (refresh != null)
                refresh();
        }
        // Summary:
        // Causes all plot-line overlays to refresh.
        private void RefreshPlotLines()
        {
            var refresh = settings.RefreshPlotLineDisplays;
            if (refresh != null)
                refresh();
        }
        class ImageGenerator : AutoCompleteUi.IChartImageGenerator, IDisposable
        {
            internal const int BaseScale = 1;
            /// <summary>
            /// Caps each side of the rectangle handed to the chart, in text-scaled units.
            /// </summary>
            private const int MaxDrawSize = 1024;
            private ChartAdapter owner;
            private double width;
            private double height;
            public ImageGenerator(ChartAdapter adapter, double imageWidth, double imageHeight)
            {
                owner = adapter;
                width = imageWidth;
                height = imageHeight;
            }
            /// <summary>
            /// Ignores the scale and returns the size given at construction.
            /// </summary>
            public SizeF ImageSize(double scale)
            {
                return new SizeF((float)width, (float)height);
            }
            /// <summary>
            /// Applies scaleX and scaleY, then the text scale, multiplied by settings.TextScale
            /// when that is positive. Bounds are divided by the text scale so the chart is laid out
            /// in a smaller space and drawn enlarged. With bounds 800 by 600 and text scale 2,
            /// fullBounds is 400 by 300. With text scale 0.25, the 3200 width is capped to 1024, so
            /// the chart covers only part of the bitmap.
            /// </summary>
            public void DrawToBitmap(Bitmap bitmap, RectangleF bounds, double scaleX, double scaleY, double textScale)
            {
                Chart chart = owner.chart;
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.ScaleTransform((float)scaleX, (float)scaleY);
                    if (owner.settings.TextScale > 0)
                        textScale *= owner.settings.TextScale;
                    graphics.ScaleTransform((float)textScale, (float)textScale);
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    double inverseScale = 1 / textScale;
                    Rectangle fullBounds = new Rectangle((int)bounds.Left, (int)bounds.Top, (int)(bounds.Width * inverseScale), (int)(bounds.Height * inverseScale)
                        );
                    Rectangle drawBounds = fullBounds;
                    drawBounds.Width = Math.Min(MaxDrawSize, drawBounds.Width);
                    drawBounds.Height = Math.Min(MaxDrawSize, drawBounds.Height);
                    bool drawn = false;
                    RectangleF paneRect = RectangleF.Empty;
                    // A draw area of one unit or less shows only the message; drawn stays false,
                    // so the recorded pane rect is zero.
                    if ((drawBounds.Width <= 1) || (drawBounds.Height <= 1))
                    {
                        // Undoes the text scale so the white fill and message use bounds in the
                        // scaleX and scaleY space.
                        graphics.ScaleTransform((float)(1 / textScale), (float)(1 / textScale));
                        graphics.FillRectangle(Brushes.White, bounds);
                        
                        using (StringFormat format = new StringFormat
                        {
                            Alignment = StringAlignment.Center,
                            LineAlignment = StringAlignment.Center
                        })
                        {
                            graphics.DrawString("Increase the chart's size, or decrease the text scale, to view its layout", 
                            System.Drawing.SystemFonts.MessageBoxFont, Brushes.Black, bounds, format);
                        }
                    }
                    else
                    {
                        // The transform is saved, the fill and message are painted unscaled, and
                        // the transform is restored. The chart is then drawn over the message,
                        // which remains visible only where the chart does not cover the bitmap.
                        System.Drawing.Drawing2D.Matrix transform = graphics.Transform;
                        graphics.ScaleTransform((float)(1 / textScale), (float)(1 / textScale));
                        graphics.FillRectangle(Brushes.White, bounds);
                        
                        using (StringFormat format = new StringFormat
                        {
                            Alignment = StringAlignment.Center,
                            LineAlignment = StringAlignment.Center
                        }
                        )
                        {
                            graphics.DrawString("Increase the text scale, to view chart in its entirety", System.Drawing.SystemFonts.MessageBoxFont,
                            Brushes.Black, bounds, format);
                        }
                        graphics.Transform = transform;
                        drawn = owner.DrawChart(graphics, drawBounds);
                        // Fractions are taken against fullBounds, not the capped drawBounds, so
                        // they describe the pane's position within the whole bitmap area; a pane
                        // left of 40 in a 400 wide area gives 0.1.
                        Rectangle paneBounds = chart.GetPaneMappingBounds((chart.Diagram as XYDiagram).DefaultPane);
                        paneRect = new RectangleF((float)paneBounds.Left / (float)fullBounds.Width, 
                        (float)paneBounds.Top / (float)fullBounds.Height, 
                        (float)paneBounds.Width / (float)fullBounds.Width, 
                        (float)paneBounds.Height / (float)fullBounds.Height);
                        // A non-empty pane counts as drawn even when DrawChart returned false.
                        if ((paneBounds.Width > 0) && (paneBounds.Height > 0))
                            drawn = true;
                    }

                    if (!drawn)
                        paneRect = new RectangleF(0, 0, 0, 0);
                    
                    // Records the rectangle on the adapter, which triggers a plot-line refresh
                    // when it changed.
                    owner.SetLastPaneRect(paneRect);
                }
            }
            public void Dispose()
            {
            }
        }
        /// <summary>
        /// When reuse is flagged and exactly one series exists, that series is taken back and the
        /// flag cleared. Otherwise a new line series is built, which stays outside the chart until
        /// AddSeries. Scale types, label and marker settings are applied in both cases, and the
        /// view is assumed to be a LineSeriesView.
        /// </summary>
        public AutoCompleteUi.IChartSeries CreateSeries()
        {
            Series series;
            if ((reuseSeries ) && (chart.Series.Count == 1))
            {
                series = chart.Series[0];
                reuseSeries = false;
            }
            else
            {
                series  = new Series("DataSeries", ViewType.Line);
            }

            series.ValueScaleType = ScaleType.Numerical;
            series.ArgumentScaleType = ScaleType.DateTime;
            series.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;
            series.ShowInLegend  = true;
            (series.View as LineSeriesView).MarkerVisibility = DevExpress.Utils.DefaultBoolean.False;
            return new SeriesWrapper(series);
        }
        /// <summary>
        /// The Contains check keeps a reused series, already in the chart, from being added a
        /// second time.
        /// </summary>
        public void AddSeries(AutoCompleteUi.IChartSeries chartSeries)
        {
            SeriesWrapper wrapper = chartSeries as SeriesWrapper;
            if (!chart.Series.Contains(wrapper.GetSeries()))
                chart.Series.Add(wrapper.GetSeries());
        }
        /// <summary>
        /// With more than one series the series leaves the chart; the last one stays in the chart
        /// with its name cleared and is flagged for reuse by the next CreateSeries, its points
        /// untouched.
        /// </summary>
        public void RemoveSeries(AutoCompleteUi.IChartSeries chartSeries)
        {
            SeriesWrapper wrapper = chartSeries as SeriesWrapper;
            if (chart.Series.Count > 1)
                chart.Series.Remove(wrapper.GetSeries());
            else
            {
                wrapper.Name = "";
                reuseSeries = true;
            }
        }
        /// <summary>
        /// changed is only ever set to true, never reset, so a caller can collect changes across
        /// several setter calls.
        /// </summary>
        public void SetTitle(string title, ref bool changed)
        {
            if ((chart.Titles.Count > 0) && (chart.Titles[0].Text != title))
            {
                chart.Titles[0].Text = title;
                changed = true;
            }
        }
        /// <summary>
        /// Null titles count as empty text; returns false, leaving changed as it was, when the
        /// diagram is not an XYDiagram.
        /// </summary>
        public bool SetAxisTitles(string xTitle, string yTitle, ref bool changed)
        {
            XYDiagram diagram = chart.Diagram as XYDiagram;
            if (diagram != null)
            {
                if (xTitle == null)
                    xTitle = string.Empty;
                if (diagram.AxisX.Title.Text != xTitle)
                {
                    diagram.AxisX.Title.Text = xTitle;
                    changed = true;
                }
                if (yTitle == null)
                    yTitle = string.Empty;
                if (diagram.AxisY.Title.Text != yTitle)
                {
                    diagram.AxisY.Title.Text = yTitle;
                    changed =true;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Expects exactly two non-empty parts, appearance then palette, separated by ';'; null or
        /// empty input uses the default pair. Text with no ';', three parts, or an empty part
        /// changes nothing. Returns true only when at least one of the two names actually changed.
        /// </summary>
        public bool SetLook(string look, ref bool changed)
        {
            bool applied = false;
            string lookText = look;
            if (string.IsNullOrEmpty(lookText))
                lookText = "Nature Colors;Nature Colors";
            if (lookText.IndexOf(';') != -1)
            {
                string[] parts = lookText.Split(';');
                if ((parts.Length == 2) && (!string.IsNullOrEmpty(parts[0])) &&
                    (!string.IsNullOrEmpty(parts[1])))
                {
                    if (chart.AppearanceName != parts[0])
                    {
                        chart.AppearanceName = parts[0];
                        changed = true;
                        applied = true;
                    }
                    if (chart.PaletteName != parts[1])
                    {
                        chart.PaletteName = parts[1];
                        changed = true;
                        applied = true;
                    }
                }
            }
            return applied;
        }
        /// <summary>
        /// The index wraps around the palette; with eight entries, index 10 gives entry 2. Black is
        /// returned when the chart has no palette.
        /// </summary>
        public Color ColorForIndex(int index)
        {
            if (chart.Palette != null)
                return chart.Palette[index % chart.Palette.Count].Color;
            return Color.Black;
        }
        public void Dispose()
        {
            chart.Dispose();
        }
        /// <summary>
        /// Hides a Series behind the series interface; GetSeries lets the adapter reach the wrapped
        /// object for adding and removing.
        /// </summary>
        class SeriesWrapper : AutoCompleteUi.IChartSeries, IDisposable
        {
            private readonly Series series;
            public SeriesWrapper(Series wrappedSeries)
            {
                series = wrappedSeries;
            }
            internal Series GetSeries()
            {
                return series;
            }
            public string Name
            {
                get
                {
                    return series.Name;
                }
                set
                {
                    series.Name = value;
                }
            }
            // Summary:
            // Add a new data point to the data series.
            //
            // Parameters:
            // time:
            // Time value of point.
            //
            // value:
            // Value of point.
            public void AddPoint(DateTime time, double value)
            {
                series.Points.Add(new SeriesPoint(time, new double[]{value}));
            }

            // Summary:
            // Erase all data points.
            public void ClearPoints()
            {
                series.Points.Clear();
            }
            public void Dispose()
            {
                series.Dispose();
            }
        }
    }
}
