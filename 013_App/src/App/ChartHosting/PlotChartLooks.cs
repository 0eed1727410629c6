/*
 * Lists one preview per palette combination for time plots, and holds the time plot model those
 * previews use. Looks builds a preview-mode plot with three fixed lines of five points each over
 * one hour, fits its scales, then draws it at 128 by 128 once per palette, changing only the look
 * between images. TimePlotChart keeps its lines in index order, each owning one series of a chart
 * made by the platform services. Adding a value converts hours to a time after the start, widens
 * the tracked value range and refits the chart. SetupPlot rebuilds the chart only when the range,
 * the start or the line count changed; otherwise it passes the title, axis titles and look on.
 */
namespace App.ChartHosting
{
    using App;
    using App.ModelHelper;
    using App.Resources;
    using AutoCompleteUi;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;

    internal class PlotChartLooks : ILookCollection
    {
        private readonly IPlatformServices platformServices;

        public PlotChartLooks(IPlatformServices platformServices)
        {
            this.platformServices = platformServices;
        }

        public IEnumerable<ILookPreview> Looks
        {
            get
            {
                // The null callback means no change is reported anywhere; a preview only needs the
                // images.
                global::AgentModel.aKp.TimePlotChart plotter = new global::AgentModel.aKp.TimePlotChart(null, this.platformServices);
                // Preview mode is set before any setup, so SetupPlot repeats the hide step after
                // each rebuild.
                plotter.A(true);
                // One time is reused for every setup, because a different start time would make
                // each SetupPlot rebuild the chart.
                DateTime now = DateTime.Now;
                // This first setup records a line count of zero, before any line exists, and
                // leaves the look unset.
                plotter.SetupPlot(string.Empty, string.Empty, string.Empty, 1, 0, now, null, 1.0, EvlaRex.Summarization.None, EvlaRex.Aggregation.None);
                // All values lie between 0 and 2 at x from 0 to 1 hour, so after these lines the
                // tracked range is 0 to 2 and the last hour is 1.
                PlotLineEntry line1 = plotter.GetOrCreatePlotLine(0);
                line1.PlotLine.AddValue(0.0, 0.5);
                line1.PlotLine.AddValue(0.25, 1.0);
                line1.PlotLine.AddValue(0.5, 0.5);
                line1.PlotLine.AddValue(0.75, 1.0);
                line1.PlotLine.AddValue(1.0, 2.0);
                PlotLineEntry line2 = plotter.GetOrCreatePlotLine(1);
                line2.PlotLine.AddValue(0.0, 1.5);
                line2.PlotLine.AddValue(0.25, 0.25);
                line2.PlotLine.AddValue(0.5, 1.5);
                line2.PlotLine.AddValue(0.75, 0.5);
                line2.PlotLine.AddValue(1.0, 0.5);
                PlotLineEntry line3 = plotter.GetOrCreatePlotLine(2);
                line3.PlotLine.AddValue(0.0, 0.0);
                line3.PlotLine.AddValue(0.25, 1.0);
                line3.PlotLine.AddValue(0.5, 1.0);
                line3.PlotLine.AddValue(0.75, 2.0);
                line3.PlotLine.AddValue(1.0, 0.25);
                // Each AddValue has already refitted the scales; this call refits once more with
                // the final range, 0 to 2 at hour 1.
                plotter.d();
                foreach (string paletteName in ChartPalettes.PaletteCombinations)
                {
                    // The first pass sees three lines where setup saw none, so the chart is
                    // rebuilt, hidden for preview and refitted; later passes only change the look.
                    plotter.SetupPlot(string.Empty, string.Empty, string.Empty, 1, 0, now, paletteName, 1.0, EvlaRex.Summarization.None, EvlaRex.Aggregation.None);
                    int size = 128;
                    using (IChartImageGenerator generator = plotter.CreateImageGenerator((double) size, (double) size))
                    {
                        Bitmap bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb);
                        generator.DrawToBitmap(bitmap, new RectangleF(0f, 0f, (float) size, (float) size), 1.0, 1.0, 1.0);
                        // The image is made when the caller reaches it, and the generator is
                        // disposed once the caller moves on.
                        yield return new PlotLookEntry(paletteName, bitmap);
                    }
                }
            }
        }

        private class PlotLookEntry : ILookPreview
        {
            private string lookIndex;
            private Image previewImage;

            public PlotLookEntry(string lookIndex, Image previewImage)
            {
                this.lookIndex = lookIndex;
                this.previewImage = previewImage;
            }

            public string LookIndex
            {
                get
                {
                    return this.lookIndex;
                }
            }

            public Image PreviewImage
            {
                get
                {
                    return this.previewImage;
                }
            }
        }
    }
}

namespace AgentModel
{
    using System;
    using System.Collections.Generic;
    using App;
    using App.ModelHelper;
    using AutoCompleteUi;

    internal static class aKp
    {
        /// <summary>
        /// A time plot over the host's core plot chart: one series per plot line, against hours
        /// since the start time, over a window of the range interval that scrolls on as values
        /// pass its end. The callback, which may be null, is told whenever the image changes.
        /// </summary>
        internal sealed class TimePlotChart : IPlotChart, IDisposable, ITimeRangeSettings
        {
            /// <summary>
            /// May be null; RaiseChanged checks it.
            /// </summary>
            private readonly Action changed;
            private IChartControl chart;
            private readonly List<PlotLine> lines = new List<PlotLine>();
            /// <summary>
            /// Holds the line count at the last rebuild; starting at -1 makes the first SetupPlot
            /// rebuild even with no lines.
            /// </summary>
            private int linesAtSetup = -1;
            private bool preview;
            private string title;
            private string xTitle;
            private string yTitle;
            private string look;
            private int rangeInterval = 1;
            /// <summary>
            /// The unit code read by RangeDuration; 0 means hours.
            /// </summary>
            private int rangeUnit;
            private DateTime startTime;
            private double textScale;
            /// <summary>
            /// The largest x seen, in hours from the start; the time window is moved to it.
            /// </summary>
            private double lastHours;
            /// <summary>
            /// With min starting at MaxValue and max at MinValue, valueMax &gt;= valueMin stays
            /// false until a value is added, which keeps the scales from being fitted to no data.
            /// </summary>
            private double valueMin = double.MaxValue;
            private double valueMax = double.MinValue;

            public TimePlotChart(Action changed, IPlatformServices services)
            {
                this.changed = changed;
                // The chart comes from the platform services, which are handed this plot.
                this.chart = services.CreateCorePlotFunc(this);
            }

            /// <summary>
            /// A preview only shows how the plot looks, so the chart hides what only a live plot
            /// needs (its legend).
            /// </summary>
            public void A(bool preview)
            {
                this.preview = preview;
                if (preview)
                {
                    this.chart.HideStuffForPreview();
                }
            }

            /// <summary>
            /// Fits the value axis to the values added so far and moves the time window on to the
            /// last of them.
            /// </summary>
            public void d()
            {
                // The fit is skipped while no value has been added; the change is raised in either
                // case.
                if (this.valueMax >= this.valueMin)
                {
                    this.chart.UpdateScalesAtTime(this.lastHours, this.valueMin, this.valueMax);
                }
                this.RaiseChanged();
            }

            public IChartImageGenerator CreateImageGenerator(double width, double height)
            {
                return this.chart.CreateImageGenerator(width, height);
            }

            /// <summary>
            /// Lines missing below the index are made too, so the line at an index stays the one
            /// its caller numbered.
            /// </summary>
            public PlotLineEntry GetOrCreatePlotLine(int index)
            {
                // With two lines, index 4 adds three and returns the fifth; each new line adds its
                // series to the chart at once.
                while (this.lines.Count <= index)
                {
                    this.lines.Add(new PlotLine(this));
                }
                return new PlotLineEntry { PlotLine = this.lines[index], IsVisible = true };
            }

            public void RemovePlotLine(int index)
            {
                // An index out of range is ignored. Lines after the removed one move down by one,
                // and the changed count makes the next SetupPlot rebuild the chart.
                if (index >= 0 && index < this.lines.Count)
                {
                    this.lines[index].Remove();
                    this.lines.RemoveAt(index);
                    this.RaiseChanged();
                }
            }

            public int PlotLineCount => this.lines.Count;

            /// <summary>
            /// Lines and their series stay and only their points go; the value range returns to its
            /// starting values and the axis is set up afresh.
            /// </summary>
            public void ClearValues()
            {
                foreach (PlotLine line in this.lines)
                {
                    line.Clear();
                }
                this.valueMin = double.MaxValue;
                this.valueMax = double.MinValue;
                this.lastHours = 0;
                this.chart.SetupAxis();
                this.RaiseChanged();
            }

            public void Destroy()
            {
                this.Dispose();
            }

            /// <summary>
            /// Returns true when the setup changed what the plot shows. The chart is set up again
            /// (titles, legend and the time window from the start) when the range or the set of
            /// lines changed.
            /// </summary>
            public bool SetupPlot(string title, string xTitle, string yTitle, int rangeInterval, int rangeUnit, DateTime startTime, string look, double textScale, EvlaRex.Summarization summarization = EvlaRex.Summarization.None, EvlaRex.Aggregation aggregation = EvlaRex.Aggregation.None)
            {
                bool dirty = false;
                // Intervals below 1 are compared as 1, so passing 0 when 1 is stored counts as no
                // change.
                if (this.rangeInterval != Math.Max(1, rangeInterval) || this.rangeUnit != rangeUnit || this.startTime != startTime || this.linesAtSetup != this.lines.Count)
                {
                    this.rangeInterval = Math.Max(1, rangeInterval);
                    this.rangeUnit = rangeUnit;
                    this.startTime = startTime;
                    this.linesAtSetup = this.lines.Count;
                    this.chart.SetupChart();
                    if (this.preview)
                    {
                        this.chart.HideStuffForPreview();
                    }
                    // Setting the chart up puts the axes back to their defaults, so the values
                    // already added are fitted again.
                    if (this.valueMax >= this.valueMin)
                    {
                        this.chart.UpdateScalesAtTime(this.lastHours, this.valueMin, this.valueMax);
                    }
                    dirty = true;
                }
                if (this.title != title)
                {
                    this.title = title;
                    // The chart decides through dirty whether the new title changed anything.
                    this.chart.SetTitle(title, ref dirty);
                }
                if (this.xTitle != xTitle || this.yTitle != yTitle)
                {
                    this.xTitle = xTitle;
                    this.yTitle = yTitle;
                    this.chart.SetAxisTitles(xTitle, yTitle, ref dirty);
                }
                if (this.look != look)
                {
                    this.look = look;
                    this.chart.SetLook(look, ref dirty);
                }
                // Text scale is only stored here, where TextScale can read it.
                if (this.textScale != textScale)
                {
                    this.textScale = textScale;
                    dirty = true;
                }
                return dirty;
            }

            public object PlotData { get; set; }

            /// <summary>
            /// Lines are dropped without removing their series; the chart is disposed and set to
            /// null, after which Remove on an old line skips the chart.
            /// </summary>
            public void Dispose()
            {
                this.lines.Clear();
                if (this.chart != null)
                {
                    this.chart.Dispose();
                    this.chart = null;
                }
            }

            private void RaiseChanged()
            {
                this.changed?.Invoke();
            }

            private void OnValueAdded(double hours, double value)
            {
                // Max keeps the window from moving back when a value arrives for an earlier hour;
                // every value then refits the chart through d.
                this.lastHours = Math.Max(this.lastHours, hours);
                this.valueMin = Math.Min(this.valueMin, value);
                this.valueMax = Math.Max(this.valueMax, value);
                this.d();
            }

            /// <summary>
            /// The duration of the range interval in its unit: 0 hours, 1 minutes, 2 seconds, 3
            /// days, 4 weeks, as the status chart's own range duration reads them.
            /// </summary>
            private TimeSpan RangeDuration()
            {
                // For example, interval 2 with unit 4 gives 14 days; any other unit code falls
                // back to hours.
                switch (this.rangeUnit)
                {
                    case 2: return TimeSpan.FromSeconds(this.rangeInterval);
                    case 1: return TimeSpan.FromMinutes(this.rangeInterval);
                    case 3: return TimeSpan.FromDays(this.rangeInterval);
                    case 4: return TimeSpan.FromDays(this.rangeInterval * 7);
                    default: return TimeSpan.FromHours(this.rangeInterval);
                }
            }

            int ITimeRangeSettings.RangeType => this.rangeUnit;

            DateTime ITimeRangeSettings.InitialStartDate => this.startTime;

            /// <summary>
            /// With interval 1 and unit 0, the window first ends one hour after the start.
            /// </summary>
            DateTime ITimeRangeSettings.InitialEndDate => this.startTime + this.RangeDuration();

            /// <summary>
            /// Fixed value bounds of 0 and 1, whatever the data.
            /// </summary>
            double ITimeRangeSettings.DEFAULT_MIN => 0;

            double ITimeRangeSettings.DEFAULT_MAX => 1;

            /// <summary>The window moves on by a quarter of its span each time a value passes its end.</summary>
            TimeSpan ITimeRangeSettings.ScrollSpan => TimeSpan.FromTicks(this.RangeDuration().Ticks / 4);

            TimeSpan ITimeRangeSettings.RangeSpan => this.RangeDuration();

            double ITimeRangeSettings.TextScale => this.textScale;

            /// <summary>
            /// Both refresh hooks hand back RaiseChanged, so either one just reports a change to
            /// the callback.
            /// </summary>
            Action ITimeRangeSettings.RefreshPlotLineDisplays => this.RaiseChanged;

            Action ITimeRangeSettings.RefreshDisplay => this.RaiseChanged;

            /// <summary>
            /// One plot line: a series of the chart that takes x as hours since the start time.
            /// </summary>
            private sealed class PlotLine : IPlotSeries
            {
                private readonly TimePlotChart owner;
                private IChartSeries series;

                public PlotLine(TimePlotChart owner)
                {
                    this.owner = owner;
                    // The series is created and added at once, so a line is on the chart as soon
                    // as it is numbered.
                    this.series = owner.chart.CreateSeries();
                    owner.chart.AddSeries(this.series);
                }

                public string Label
                {
                    get { return this.series?.Name; }
                    set
                    {
                        // After Remove, the series is null: the label reads null and setting it
                        // does nothing.
                        if (this.series != null && this.series.Name != value)
                        {
                            this.series.Name = value;
                            this.owner.RaiseChanged();
                        }
                    }
                }

                public void AddValue(double x, double y)
                {
                    if (this.series == null)
                    {
                        return;
                    }
                    // x counts hours from the start time as it stands at the moment of adding, so
                    // x 0.25 becomes 15 minutes after it; points already added keep their times if
                    // the start changes later.
                    this.series.AddPoint(this.owner.startTime + TimeSpan.FromHours(x), y);
                    this.owner.OnValueAdded(x, y);
                }

                public void Clear()
                {
                    // Only this series' points go; the owner's value range stays until ClearValues
                    // resets it.
                    this.series?.ClearPoints();
                }

                /// <summary>
                /// The chart keeps its last series back for reuse, so the series is left to the
                /// chart rather than disposed here.
                /// </summary>
                public void Remove()
                {
                    if (this.series != null)
                    {
                        this.owner.chart?.RemoveSeries(this.series);
                        this.series = null;
                    }
                }
            }
        }
    }
}
