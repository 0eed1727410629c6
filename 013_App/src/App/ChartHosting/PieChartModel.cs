/*
 * Holds a pie chart built on the chart library, where each slice is an item that owns one series
 * point, kept in a list in the same order as the series' points. Slices are made on demand by
 * index and change their point directly, refreshing the chart data and calling the optional
 * changed callback. SetupPie sets title, palette, legend and a scale factor and reports whether
 * anything changed. Image generators draw the model's current chart into a bitmap, applying that
 * scale as extra zoom.
 */
namespace App.ChartHosting
{
    using App.ModelHelper;
    using AutoCompleteUi;
    using DevExpress.Utils;
    using DevExpress.XtraCharts;
    using DevExpress.XtraCharts.Native;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;

    internal sealed class PieChartModel : IPieChart, IDisposable
    {
        /// <summary>
        /// Parallel to the series' points: the item at index i owns the point added together with
        /// it.
        /// </summary>
        private List<PieSliceItem> slices = new List<PieSliceItem>();
        /// <summary>
        /// May be null; every notifier checks it before calling.
        /// </summary>
        private Action changed;
        private IChartContainer container;
        private Chart chart;
        private Series series;
        private double scale = 1.0;

        public PieChartModel(Action changed)
        {
            this.changed = changed;
            this.container = new ChartEventsHost();
            this.chart = new Chart(this.container);
            this.container.Assign(this.chart);
            this.series = new Series("Values", ViewType.Pie);
            this.series.ArgumentScaleType = ScaleType.Qualitative;
            this.series.ValueScaleType = ScaleType.Numerical;
            ((PieSeriesLabel) this.series.Label).Position = PieSeriesLabelPosition.Inside;
            // Labels show each slice's value as a percentage with four decimals.
            this.series.Label.TextPattern = "{VP:P4}";
            this.chart.Series.Add(this.series);
            // One placeholder slice exists from the start; PieSliceCount reports it as zero
            // slices.
            this.GetOrCreatePieSlice(0);
            this.InitializeLegendAndTitle();
        }

        private void InitializeLegendAndTitle()
        {
            this.chart.Legend.Visibility = DefaultBoolean.True;
            // Guarantees a first title, which SetupPie reads and writes at index 0.
            if (this.chart.Titles.Count < 1)
            {
                this.chart.Titles.Add(new ChartTitle());
            }
            this.chart.Titles[0].Visibility = DefaultBoolean.Default;
        }

        public void ShowLabels()
        {
            this.series.LabelsVisibility = DefaultBoolean.True;
            this.chart.Legend.Visibility = DefaultBoolean.False;
        }

        public IChartImageGenerator CreateImageGenerator(double width, double height)
        {
            return new PieImageGenerator(this, width, height);
        }

        /// <summary>
        /// The chart is disposed first, then the series; both fields are nulled, so a second
        /// Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.chart != null)
            {
                this.chart.Dispose();
                this.chart = null;
            }
            if (this.series != null)
            {
                this.series.Dispose();
                this.series = null;
            }
        }

        /// <summary>
        /// Adds slices until the index exists, and reports IsVisible true only when this call
        /// created at least one. With one slice, index 3 adds three slices and returns the fourth
        /// with IsVisible true; asking for index 3 again adds none and gives false. A negative
        /// index adds nothing, and the list indexer throws.
        /// </summary>
        public PieSliceEntry GetOrCreatePieSlice(int index)
        {
            bool flag = false;
            while ((this.slices.Count - 1) < index)
            {
                PieSliceItem item = new PieSliceItem(this);
                this.slices.Add(item);
                this.series.Points.Add(item.GetPoint());
                flag = true;
            }
            return new PieSliceEntry { IsVisible = flag, Slice = this.slices[index] };
        }

        public int PieSliceCount
        {
            get
            {
                // A single slice is taken to be the constructor's placeholder: one slice gives 0,
                // two give 2, and none left after removals gives 0.
                if (this.slices.Count == 1)
                {
                    return 0;
                }
                return this.slices.Count;
            }
        }

        /// <summary>
        /// Removes the point and the item together so the two stay in step; no chart data refresh
        /// or changed callback happens here.
        /// </summary>
        public void RemovePieSlice(int index)
        {
            PieSliceItem item = this.slices[index];
            this.series.Points.Remove(item.GetPoint());
            this.slices.Remove(item);
        }

        internal double GetScale()
        {
            return this.scale;
        }

        /// <summary>
        /// Returns true when the title, palette, legend visibility or scale differs from before. An
        /// empty or null palette means "Nature Colors"; showLegend false hides the legend, and true
        /// leaves it to the chart's default.
        /// </summary>
        public bool SetupPie(string title, string palette, bool showLegend, double scale)
        {
            bool flag = false;
            if ((this.chart.Titles.Count > 0) && (this.chart.Titles[0].Text != title))
            {
                this.chart.Titles[0].Text = title ?? string.Empty;
                flag = true;
            }
            string paletteName = palette;
            if (string.IsNullOrEmpty(paletteName))
            {
                paletteName = "Nature Colors";
            }
            if (this.chart.PaletteName != paletteName)
            {
                this.chart.PaletteName = paletteName;
                flag = true;
            }
            DefaultBoolean legendVisibility = showLegend ? DefaultBoolean.Default : DefaultBoolean.False;
            if ((this.chart.Legend != null) && (this.chart.Legend.Visibility != legendVisibility))
            {
                this.chart.Legend.Visibility = legendVisibility;
                flag = true;
            }
            if (this.scale != ((double) scale))
            {
                this.scale = (double) scale;
                flag = true;
            }
            return flag;
        }

        private class PieImageGenerator : IChartImageGenerator, IDisposable
        {
            private PieChartModel owner;
            private double width;
            private double height;

            public PieImageGenerator(PieChartModel owner, double width, double height)
            {
                this.owner = owner;
                this.width = width;
                this.height = height;
            }

            /// <summary>
            /// Scales by scaleX and scaleY, then by zoom times the model's scale when that is
            /// positive, and divides the bounds by the same zoom. With bounds of 128 by 128, zoom 1
            /// and scale 2, zoom becomes 2, and the chart is laid out in 64 by 64 and drawn twice
            /// as large. The chart is read from the model at draw time, so setup made after the
            /// generator was created still shows.
            /// </summary>
            public void DrawToBitmap(Bitmap bitmap, RectangleF bounds, double scaleX, double scaleY, double zoom)
            {
                Chart chart = this.owner.chart;
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.ScaleTransform((float) scaleX, (float) scaleY);
                    if (this.owner.GetScale() > 0.0)
                    {
                        zoom *= this.owner.GetScale();
                    }
                    graphics.ScaleTransform((float) zoom, (float) zoom);
                    graphics.SmoothingMode = SmoothingMode.None;
                    double num = 1.0 / zoom;
                    Rectangle rect = new Rectangle((int) (bounds.Left * num), (int) (bounds.Top * num), (int) (bounds.Width * num), (int) (bounds.Height * num));
                    // A failure while drawing is caught and ignored, leaving the bitmap as far as
                    // it was drawn.
                    try
                    {
                        chart.DrawContent(graphics, rect);
                    }
                    catch
                    {
                    }
                }
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// Always returns the size given at creation; zoom is not used.
            /// </summary>
            public SizeF ImageSize(double zoom)
            {
                return new SizeF((float) this.width, (float) this.height);
            }
        }

        private class PieSliceItem : ILegendEntry
        {
            private SeriesPoint point;
            private PieChartModel owner;

            public PieSliceItem(PieChartModel owner)
            {
                this.owner = owner;
                this.point = new SeriesPoint("Data", new double[] { 1.0 });
            }

            public SeriesPoint GetPoint()
            {
                return this.point;
            }

            public string Label
            {
                get
                {
                    return this.point.Argument;
                }
                set
                {
                    if (this.point.Argument != value)
                    {
                        string name = value;
                        // A blank or whitespace label falls back to "Data", the same argument new
                        // slices start with.
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            name = "Data";
                        }
                        this.point.Argument = name;
                        Action changed = this.owner.changed;
                        if (changed != null)
                        {
                            changed();
                        }
                    }
                }
            }

            public bool ShowInLegend
            {
                get
                {
                    // The point's tag holds the legend flag; without a bool there, the slice
                    // counts as shown.
                    if ((this.point.Tag == null) || !(this.point.Tag is bool))
                    {
                        return true;
                    }
                    return (bool) this.point.Tag;
                }
                set
                {
                    // The first assignment always stores a bool and notifies, even when it equals
                    // the default true; after that, only a change does.
                    if ((this.point.Tag == null) || !(this.point.Tag is bool))
                    {
                        this.point.Tag = value;
                        this.owner.chart.RefreshData(true);
                        Action changed = this.owner.changed;
                        if (changed != null)
                        {
                            changed();
                        }
                    }
                    else if (((bool) this.point.Tag) != value)
                    {
                        this.point.Tag = value;
                        this.owner.chart.RefreshData(true);
                        Action changed = this.owner.changed;
                        if (changed != null)
                        {
                            changed();
                        }
                    }
                }
            }

            public double Value
            {
                get
                {
                    return this.point.Values[0];
                }
                set
                {
                    // Only the first of the point's values is used; a change refreshes the chart
                    // data before notifying.
                    if (this.point.Values[0] != value)
                    {
                        this.point.Values[0] = value;
                        this.owner.chart.RefreshData(true);
                        Action changed = this.owner.changed;
                        if (changed != null)
                        {
                            changed();
                        }
                    }
                }
            }
        }
    }
}
