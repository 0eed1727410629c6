/*
 * Hosts a DevExpress chart that renders status data off-screen. Callers push DataPoint records
 * into an in-memory list, configure the chart through SetupChart, and draw it into bitmaps through
 * the generator that CreateImageGenerator returns. Each data mutator except
 * RemoveDataWithArgumentOlderThan sets a dirty flag and invokes the callback given to the
 * constructor. The generator's DrawToBitmap refreshes the chart's bound data only while that flag
 * is set, then clears it. SetupChart compares each setting with a stored copy, applies only what
 * differs, and reports whether anything changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using App.Resources;
using AutoCompleteUi;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Native;
using EvlaRex;
using EvlaRex.StatusObjects.DataSource;

namespace App.ChartHosting
{
	internal sealed class StatusChartModel : IStatusChart, IDisposable
	{
		private ChartEventHost chartHost;
		private Chart chart;
		/// <summary>
		/// May be null, since every invocation uses the null-conditional call. It is invoked after
		/// add, insert, update, remove and clear.
		/// </summary>
		private Action dataChangedCallback;
		/// <summary>
		/// Set by the data mutators and read and cleared by ChartImageGenerator.DrawToBitmap, which
		/// calls RefreshData only while it is true.
		/// </summary>
		private bool dataDirty;
		private StatusChartArgumentType argumentType;
		private DateTime? rangeStart;
		private int? rangeCount;
		/// <summary>
		/// Interval code 0 to 4, turned into a time span by GetIntervalSpan and into grid alignment
		/// and label pattern in SetupChart.
		/// </summary>
		private int? rangeInterval;
		private string axisXTitle;
		private string axisYTitle;
		private Summarization summarization;
		private Aggregation aggregation;
		/// <summary>
		/// Multiplied into the draw-time text scale, but only when it is positive.
		/// </summary>
		private double textScale = 1.0;
		/// <summary>
		/// When false, OnCustomDrawSeriesPoint blanks the legend text of single-value points equal
		/// to zero.
		/// </summary>
		private bool showZeroValues = true;
		private StatusChartType chartType = StatusChartType.Bar;
		/// <summary>
		/// Reassigned as the chart's DataSource at the end of every SetupChart call.
		/// </summary>
		private readonly ChartDataSeries dataPoints = new ChartDataSeries();

		public StatusChartModel(Action dataChangedCallback)
		{
			this.dataChangedCallback = dataChangedCallback;
			this.chartHost = new ChartEventHost();
			((ChartContainer.ChartDataProvider)this.chartHost.DataProvider).BoundDataChanged += this.OnBoundDataChanged;
			((DefaultChartEventsProvider)this.chartHost.EventsProvider).AddCustomDrawSeriesPointHandler(this.OnCustomDrawSeriesPoint);
			this.chart = new Chart(this.chartHost);
			this.chartHost.Assign(this.chart);
			this.ConfigureDataMembers();
		}

		public IChartImageGenerator CreateImageGenerator(double width, double height)
		{
			// The generator keeps a reference to this model, so it reads the current chart and
			// dirty flag at draw time rather than at creation.
			return new StatusChartModel.ChartImageGenerator(this, width, height);
		}

		internal double GetTextScale()
		{
			return this.textScale;
		}

		/// <summary>
		/// Returns true when the title, appearance, palette, legend, zero-value, text scale, range,
		/// axis title or argument type settings differ. Changes to only the chart type,
		/// summarization or aggregation are applied but leave the result false.
		/// </summary>
		public bool SetupChart(string title, string paletteName, bool showLegend, bool showZeroValues, double textScale, StatusChartType chartType, StatusChartArgumentType argumentType, DateTime? rangeStart, int? rangeCount, int? rangeInterval, string axisXTitle, string axisYTitle, Summarization summarization = Summarization.None, Aggregation aggregation = Aggregation.None)
		{
			bool changed = false;
			if (this.textScale != textScale)
			{
				this.textScale = textScale;
				changed = true;
			}
			bool argumentTypeChanged = false;
			// A title object is created only for a non-empty title when none exists. Its empty
			// placeholder text lets the next check detect the difference and assign the real
			// title.
			if (!string.IsNullOrEmpty(title) && this.chart.Titles.Count == 0)
			{
				this.chart.Titles.Add(new ChartTitle
				{
					Text = string.Empty
				});
			}
			if (this.chart.Titles.Count > 0 && this.chart.Titles[0].Text != title)
			{
				this.chart.Titles[0].Text = (title ?? string.Empty);
				changed = true;
			}
			// A value with a semicolon must split into exactly two non-empty parts, appearance
			// then palette. For example, "A;B" sets appearance A and palette B, while "A;B;C" or
			// "A;" changes nothing. A value without a semicolon only sets the palette, and null or
			// empty falls back to the default pair.
			string text = paletteName;
			if (string.IsNullOrEmpty(text))
			{
				text = "Nature Colors;Nature Colors";
			}
			if (text.IndexOf(';') != -1)
			{
				string[] array = text.Split(';', StringSplitOptions.None);
				if (array.Length == 2 && !string.IsNullOrEmpty(array[0]) && !string.IsNullOrEmpty(array[1]))
				{
					if (this.chart.AppearanceName != array[0])
					{
						this.chart.AppearanceName = array[0];
						changed = true;
					}
					if (this.chart.PaletteName != array[1])
					{
						this.chart.PaletteName = array[1];
						changed = true;
					}
				}
			}
			else if (this.chart.PaletteName != text)
			{
				this.chart.PaletteName = text;
				changed = true;
			}
			// Showing the legend restores DevExpress's Default visibility rather than forcing
			// True. Hiding it forces False, and a chart without a legend is skipped.
			DevExpress.Utils.DefaultBoolean legendVisibility = showLegend ? DevExpress.Utils.DefaultBoolean.Default : DevExpress.Utils.DefaultBoolean.False;
			if (this.chart.Legend != null && this.chart.Legend.Visibility != legendVisibility)
			{
				this.chart.Legend.Visibility = legendVisibility;
				changed = true;
			}
			if (this.showZeroValues != showZeroValues)
			{
				this.showZeroValues = showZeroValues;
				changed = true;
			}
			if (this.textScale != textScale)
			{
				this.textScale = textScale;
				changed = true;
			}
			// Set when start, count or interval differ. It triggers the axis range rebuild below
			// and ConfigureDataMembers.
			bool rangeChanged = false;
			if (this.rangeStart != rangeStart)
			{
				this.rangeStart = rangeStart;
				changed = true;
				rangeChanged = true;
			}
			if (this.rangeCount != rangeCount)
			{
				this.rangeCount = rangeCount;
				changed = true;
				rangeChanged = true;
			}
			if (this.rangeInterval != rangeInterval)
			{
				this.rangeInterval = rangeInterval;
				changed = true;
				rangeChanged = true;
			}
			if (this.axisXTitle != axisXTitle)
			{
				this.axisXTitle = axisXTitle;
				changed = true;
			}
			if (this.axisYTitle != axisYTitle)
			{
				this.axisYTitle = axisYTitle;
				changed = true;
			}
			if (argumentType != this.argumentType)
			{
				this.argumentType = argumentType;
				argumentTypeChanged = true;
				changed = true;
			}
			ViewType viewType;
			// The chart type is matched to a DevExpress ViewType by enum name. A name with no
			// match leaves the current view in place, and the view is replaced only when it
			// differs.
			if (Enum.TryParse<ViewType>(chartType.ToString(), out viewType) && viewType != SeriesViewFactory.GetViewType(this.chart.DataContainer.SeriesTemplate.View))
			{
				this.chart.DataContainer.SeriesTemplate.ChangeView(viewType);
			}
			PointSeriesViewBase pointSeriesViewBase = this.chart.DataContainer.SeriesTemplate.View as PointSeriesViewBase;
			if (pointSeriesViewBase != null)
			{
				// Compares against the stored aggregation, which is overwritten only later in this
				// method. Both axes lose automatic ranging here, but the Y axis gets it back
				// further down on every call.
				if (rangeChanged || this.aggregation != aggregation)
				{
					pointSeriesViewBase.AxisX.WholeRange.Auto = false;
					pointSeriesViewBase.AxisX.WholeRange.AutoSideMargins = false;
					pointSeriesViewBase.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
					pointSeriesViewBase.AxisY.WholeRange.Auto = false;
					pointSeriesViewBase.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
					DevExpress.XtraCharts.DateTimeMeasureUnit measureUnit;
					// Here Aggregation.None maps to Millisecond, whereas ApplyAggregation maps it
					// to Day. Any other value throws.
					switch (aggregation)
					{
						case Aggregation.None:
							measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Millisecond;
							break;
						case Aggregation.Hour:
							measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Hour;
							break;
						case Aggregation.Day:
							measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Day;
							break;
						case Aggregation.MonthWithYear:
							measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Month;
							break;
						case Aggregation.QuarterWithYear:
							measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Quarter;
							break;
						case Aggregation.Year:
							measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Year;
							break;
						default:
							throw new InvalidOperationException("uh... invalid aggregation for bar chart");
					}
					pointSeriesViewBase.AxisX.DateTimeScaleOptions.MeasureUnit = measureUnit;
					if (this.rangeInterval != null)
					{
						// Each case takes the larger of a fixed floor and the measure unit's
						// numeric value, cast to a grid alignment. Interval codes outside 0 to 4
						// leave alignment and label pattern as they were.
						switch (this.rangeInterval.Value)
						{
							case 0:
								{
									pointSeriesViewBase.AxisX.DateTimeScaleOptions.GridAlignment = (DateTimeGridAlignment)Math.Max(3, (int)measureUnit);
									pointSeriesViewBase.AxisX.Label.TextPattern = "{A:t}";
									break;
								}
							case 1:
								{
									pointSeriesViewBase.AxisX.DateTimeScaleOptions.GridAlignment = (DateTimeGridAlignment)Math.Max(2, (int)measureUnit);
									pointSeriesViewBase.AxisX.Label.TextPattern = "{A:t}";
									break;
								}
							case 2:
								{
									pointSeriesViewBase.AxisX.DateTimeScaleOptions.GridAlignment = (DateTimeGridAlignment)Math.Max(1, (int)measureUnit);
									pointSeriesViewBase.AxisX.Label.TextPattern = "{A:h:mm:ss}";
									break;
								}
							case 3:
								{
									pointSeriesViewBase.AxisX.DateTimeScaleOptions.GridAlignment = (DateTimeGridAlignment)Math.Max(4, (int)measureUnit);
									pointSeriesViewBase.AxisX.Label.TextPattern = "{A:d}";
									break;
								}
							case 4:
								{
									pointSeriesViewBase.AxisX.DateTimeScaleOptions.GridAlignment = (DateTimeGridAlignment)Math.Max(4, (int)measureUnit);
									pointSeriesViewBase.AxisX.Label.TextPattern = "{A:M}";
									break;
								}
						}
					}
					// The end is start plus count times the interval span, computed in ticks. For
					// example, start 08:00, count 6 and interval 0 (one hour) give a range from
					// 08:00 to 14:00.
					if (this.rangeStart != null && this.rangeCount != null && this.rangeInterval != null)
					{
						pointSeriesViewBase.AxisX.WholeRange.SetMinMaxValues(this.rangeStart.Value, this.rangeStart.Value + TimeSpan.FromTicks((long)this.rangeCount.Value * StatusChartModel.GetIntervalSpan(this.rangeInterval.Value).Ticks));
					}
				}
				// Axis titles are rewritten on every call, with null shown as empty. Y
				// auto-ranging is restored here even after the range block disabled it.
				pointSeriesViewBase.AxisX.Title.Text = (this.axisXTitle ?? string.Empty);
				pointSeriesViewBase.AxisY.Title.Text = (this.axisYTitle ?? string.Empty);
				pointSeriesViewBase.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
				pointSeriesViewBase.AxisY.WholeRange.Auto = true;
			}
			else
			{
				BarSeriesView barSeriesView = this.chart.DataContainer.SeriesTemplate.View as BarSeriesView;
				if (barSeriesView != null)
				{
					barSeriesView.AxisX.Title.Text = (this.axisXTitle ?? string.Empty);
					barSeriesView.AxisY.Title.Text = (this.axisYTitle ?? string.Empty);
					barSeriesView.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
					barSeriesView.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
				}
			}
			// Rebinds the argument column and scale type whenever the argument type or the range
			// changed.
			if (argumentTypeChanged || rangeChanged)
			{
				this.ConfigureDataMembers();
			}
			if (this.summarization != summarization)
			{
				this.summarization = summarization;
				this.ApplySummaryFunction();
			}
			bool chartTypeChanged = this.chartType != chartType;
			// Skipped for PointSeriesView-based views. It must run before the aggregation and
			// chartType fields are overwritten, because it compares the new values against them.
			if (!(this.chart.DataContainer.SeriesTemplate.View is PointSeriesView) && (this.aggregation != aggregation || chartTypeChanged || rangeChanged))
			{
				this.ApplyAggregation(this.chart.DataContainer.SeriesTemplate.View, aggregation, chartTypeChanged);
			}
			this.aggregation = aggregation;
			this.chartType = chartType;
			this.chart.DataContainer.DataSource = this.dataPoints;
			return changed;
		}

		/// <summary>
		/// Builds a DevExpress summary expression over the Value column. None or any unlisted value
		/// yields an empty string. The expression is set on the qualitative, numeric and date-time
		/// options, so it applies whatever the argument scale.
		/// </summary>
		private void ApplySummaryFunction()
		{
			string text = string.Empty;
			switch (this.summarization)
			{
				case Summarization.Average:
					text = string.Format("AVERAGE([{0}])", "Value");
					break;
				case Summarization.Sum:
					text = string.Format("SUM([{0}])", "Value");
					break;
				case Summarization.Minimum:
					text = string.Format("MIN([{0}])", "Value");
					break;
				case Summarization.Maximum:
					text = string.Format("MAX([{0}])", "Value");
					break;
				case Summarization.Count:
					text = "COUNT()";
					break;
			}
			this.chart.DataContainer.SeriesTemplate.QualitativeSummaryOptions.SummaryFunction = text;
			this.chart.DataContainer.SeriesTemplate.NumericSummaryOptions.SummaryFunction = text;
			this.chart.DataContainer.SeriesTemplate.DateTimeSummaryOptions.SummaryFunction = text;
		}

		/// <summary>
		/// Maps aggregation to a measure unit, with None treated as Day and unknown values
		/// throwing. Bar views get it as the X-axis unit. Pie views use it for date-time summaries,
		/// and other views get nothing further.
		/// </summary>
		private void ApplyAggregation(SeriesViewBase view, Aggregation aggregation, bool chartTypeChanged)
		{
			DevExpress.XtraCharts.DateTimeMeasureUnit measureUnit;
			switch (aggregation)
			{
				case Aggregation.None:
					measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Day;
					break;
				case Aggregation.Hour:
					measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Hour;
					break;
				case Aggregation.Day:
					measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Day;
					break;
				case Aggregation.MonthWithYear:
					measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Month;
					break;
				case Aggregation.QuarterWithYear:
					measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Quarter;
					break;
				case Aggregation.Year:
					measureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Year;
					break;
				default:
					throw new InvalidOperationException("uh... invalid aggregation for bar chart");
			}
			BarSeriesView barSeriesView = view as BarSeriesView;
			if (barSeriesView != null)
			{
				barSeriesView.AxisX.DateTimeScaleOptions.MeasureUnit = measureUnit;
				// Summaries follow the axis measure unit only when there is no aggregation or the
				// chart type just changed.
				if (aggregation == Aggregation.None || chartTypeChanged)
				{
					this.chart.DataContainer.SeriesTemplate.DateTimeSummaryOptions.UseAxisMeasureUnit = true;
				}
			}
			else
			{
				PieSeriesView pieSeriesView = view as PieSeriesView;
				if (pieSeriesView != null)
				{
					// With date-time arguments, a pie view summarizes by the explicit unit instead
					// of the axis unit and returns. With other argument types, only None updates
					// the summary options.
					if (this.argumentType == StatusChartArgumentType.DateTime)
					{
						this.chart.DataContainer.SeriesTemplate.DateTimeSummaryOptions.MeasureUnit = measureUnit;
						this.chart.DataContainer.SeriesTemplate.DateTimeSummaryOptions.UseAxisMeasureUnit = false;
						return;
					}
					if (aggregation == Aggregation.None)
					{
						this.chart.DataContainer.SeriesTemplate.DateTimeSummaryOptions.MeasureUnit = measureUnit;
						this.chart.DataContainer.SeriesTemplate.DateTimeSummaryOptions.UseAxisMeasureUnit = true;
					}
				}
			}
		}

		/// <summary>
		/// Maps an interval code to its span. For example, 3 gives one day and 4 gives seven days,
		/// and any code other than 0 to 4 falls back to one hour.
		/// </summary>
		private static TimeSpan GetIntervalSpan(int interval)
		{
			switch (interval)
			{
				case 0:
					return TimeSpan.FromHours(1);
				case 1:
					return TimeSpan.FromMinutes(1);
				case 2:
					return TimeSpan.FromSeconds(1);
				case 3:
					return TimeSpan.FromDays(1);
				case 4:
					return TimeSpan.FromDays(7);
				default:
					return TimeSpan.FromHours(1);
			}
		}

		/// <summary>
		/// Points are grouped into series by their Series column. The argument member is cleared
		/// before the scale type changes and set again afterwards. Values come from Value and
		/// Value2 and colors from Color, and an unlisted argument type leaves the argument member
		/// untouched.
		/// </summary>
		private void ConfigureDataMembers()
		{
			this.chart.DataContainer.SeriesDataMember = "Series";
			switch (this.argumentType)
			{
				case StatusChartArgumentType.Automatic:
					this.chart.DataContainer.SeriesTemplate.ArgumentDataMember = string.Empty;
					this.chart.DataContainer.SeriesTemplate.ArgumentScaleType = ScaleType.Auto;
					this.chart.DataContainer.SeriesTemplate.ArgumentDataMember = "Argument";
					break;
				case StatusChartArgumentType.Numeric:
					this.chart.DataContainer.SeriesTemplate.ArgumentDataMember = string.Empty;
					this.chart.DataContainer.SeriesTemplate.ArgumentScaleType = ScaleType.Numerical;
					this.chart.DataContainer.SeriesTemplate.ArgumentDataMember = "ArgumentDouble";
					break;
				case StatusChartArgumentType.String:
					this.chart.DataContainer.SeriesTemplate.ArgumentDataMember = string.Empty;
					this.chart.DataContainer.SeriesTemplate.ArgumentScaleType = ScaleType.Qualitative;
					this.chart.DataContainer.SeriesTemplate.ArgumentDataMember = "ArgumentString";
					break;
				case StatusChartArgumentType.DateTime:
					this.chart.DataContainer.SeriesTemplate.ArgumentDataMember = string.Empty;
					this.chart.DataContainer.SeriesTemplate.ArgumentScaleType = ScaleType.DateTime;
					this.chart.DataContainer.SeriesTemplate.ArgumentDataMember = "ArgumentDateTime";
					break;
			}
			this.chart.DataContainer.SeriesTemplate.ValueDataMembers.AddRange(new string[] { "Value", "Value2" });
			this.chart.DataContainer.SeriesTemplate.ColorDataMember = "Color";
		}

		/// <summary>
		/// Modifies the passed point in place. Only a null Series is replaced with "Series 1",
		/// while an empty string is kept.
		/// </summary>
		private DataPoint EnsureSeries(DataPoint dataPoint)
		{
			if (dataPoint.Series == null)
			{
				dataPoint.Series = "Series 1";
			}
			return dataPoint;
		}

		/// <summary>
		/// Returns the index of the appended point, which is the list count minus one after the
		/// add.
		/// </summary>
		public int AddData(DataPoint dataPoint)
		{
			this.dataPoints.Add(this.EnsureSeries(dataPoint));
			int index = this.dataPoints.Count - 1;
			this.dataDirty = true;
			this.dataChangedCallback?.Invoke();
			return index;
		}

		public void InsertData(int index, DataPoint dataPoint)
		{
			this.dataPoints.Insert(index, this.EnsureSeries(dataPoint));
			this.dataDirty = true;
			this.dataChangedCallback?.Invoke();
		}

		/// <summary>
		/// An out-of-range index leaves the list unchanged but still marks the data dirty and
		/// invokes the callback.
		/// </summary>
		public void UpdateData(int index, DataPoint dataPoint)
		{
			if (index >= 0 && index < this.dataPoints.Count)
			{
				this.dataPoints[index] = this.EnsureSeries(dataPoint);
			}
			this.dataDirty = true;
			this.dataChangedCallback?.Invoke();
		}

		public void RemoveData(int index)
		{
			this.dataPoints.RemoveAt(index);
			this.dataDirty = true;
			this.dataChangedCallback?.Invoke();
		}

		/// <summary>
		/// Removes repeatedly at startIndex, because each removal shifts the next point into that
		/// slot. It stops at the first argument that is not a DateTime or not older than cutoff, or
		/// after count removals. For example, arguments at 01:00, 02:00 and 05:00 with a 03:00
		/// cutoff and count 3 remove two points and return 2. Unlike the other mutators, it neither
		/// sets dataDirty nor invokes the callback.
		/// </summary>
		public int RemoveDataWithArgumentOlderThan(int startIndex, int count, DateTime cutoff)
		{
			int removed = 0;
			for (int i = 0; i < count; i++)
			{
				object argument = this.dataPoints[startIndex].Argument;
				if (!(argument is DateTime))
				{
					break;
				}
				if (!((DateTime)argument < cutoff))
				{
					break;
				}
				this.dataPoints.RemoveAt(startIndex);
				removed++;
			}
			return removed;
		}

		public void ClearData()
		{
			this.dataPoints.Clear();
			this.dataDirty = true;
			this.dataChangedCallback?.Invoke();
		}

		/// <summary>
		/// Disposes only the chart. A second call does nothing because the field is nulled.
		/// </summary>
		public void Dispose()
		{
			if (this.chart != null)
			{
				this.chart.Dispose();
				this.chart = null;
			}
		}

		/// <summary>
		/// Runs after bound data regenerates the series. Pie series get labels placed inside their
		/// slices, showing the value as a percentage with four decimals, and other views are
		/// untouched.
		/// </summary>
		private void OnBoundDataChanged(object sender, EventArgs e)
		{
			foreach (Series series in this.chart.DataContainer.Series.OfType<Series>())
			{
				if (series.View is PieSeriesViewBase)
				{
					((PieSeriesLabel)series.Label).Position = PieSeriesLabelPosition.Inside;
					series.Label.TextPattern = "{VP:P4}";
				}
			}
		}

		/// <summary>
		/// The legend entry shows the point's argument. With showZeroValues off, only points with
		/// exactly one value equal to 0.0 lose their legend text, so two-value points are never
		/// blanked.
		/// </summary>
		private void OnCustomDrawSeriesPoint(CustomDrawSeriesPointEventArgs e)
		{
			if (e.SeriesPoint != null)
			{
				e.LegendText = e.SeriesPoint.Argument;
				if (!this.showZeroValues && e.SeriesPoint.Values.Length == 1 && e.SeriesPoint.Values[0] == 0.0)
				{
					e.LegendText = string.Empty;
				}
			}
		}

		private class ChartImageGenerator : IChartImageGenerator, IDisposable
		{
			private StatusChartModel owner;
			private double width;
			private double height;
			internal const int BaseScale = 1;
			private const int MaxImageSize = 1024;

			public ChartImageGenerator(StatusChartModel owner, double width, double height)
			{
				this.owner = owner;
				this.width = width;
				this.height = height;
			}

			/// <summary>
			/// Ignores scale and returns the width and height fixed at construction.
			/// </summary>
			public SizeF ImageSize(double scale)
			{
				return new SizeF((float)this.width, (float)this.height);
			}

			/// <summary>
			/// Refreshes data only while the owner is dirty, turning off dependent Y ranges on XY
			/// diagrams first. It then colors point and bar series and draws the chart into the
			/// bitmap.
			/// </summary>
			public void DrawToBitmap(Bitmap bitmap, RectangleF bounds, double scaleX, double scaleY, double textScale)
			{
				Chart chart = this.owner.chart;
				if (this.owner.dataDirty)
				{
					XYDiagram2D diagram = chart.Diagram as XYDiagram2D;
					if (diagram != null)
					{
						diagram.DependentAxesYRange = DevExpress.Utils.DefaultBoolean.False;
					}
					chart.RefreshData(true);
					this.owner.dataDirty = false;
				}
				// A series takes its color from the DataPoint behind its first point. The tag is
				// either a DataPoint or a list whose first element is one, and a missing color
				// resets the series to Color.Empty.
				foreach (Series series in chart.Series)
				{
					if (series.View is PointSeriesView || series.View is BarSeriesView)
					{
						if (series.Points.Count > 0)
						{
							DataPoint dataPoint = null;
							if (series.Points[0].Tag is DataPoint)
							{
								dataPoint = (DataPoint)series.Points[0].Tag;
							}
							else
							{
								IList<object> tags = series.Points[0].Tag as IList<object>;
								if (tags != null && tags.Count > 0)
								{
									dataPoint = tags[0] as DataPoint;
								}
							}
							if (dataPoint != null && dataPoint.Color.HasValue)
							{
								series.View.Color = Color.FromArgb(dataPoint.Color.Value);
							}
							else
							{
								series.View.Color = Color.Empty;
							}
							// Line series are drawn as solid, one-unit, bevel-joined lines without
							// antialiasing.
							LineSeriesView lineSeriesView = series.View as LineSeriesView;
							if (lineSeriesView != null)
							{
								lineSeriesView.EnableAntialiasing = DevExpress.Utils.DefaultBoolean.False;
								lineSeriesView.LineStyle.LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel;
								lineSeriesView.LineStyle.DashStyle = DevExpress.XtraCharts.DashStyle.Solid;
								lineSeriesView.LineStyle.Thickness = 1;
							}
						}
					}
				}
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.ScaleTransform((float)scaleX, (float)scaleY);
					// Combines the caller's and the model's text scale. For example, 1.5 and 2
					// give 3, and a model scale of zero or less leaves the caller's value
					// unchanged.
					if (this.owner.GetTextScale() > 0.0)
					{
						textScale *= this.owner.GetTextScale();
					}
					graphics.ScaleTransform((float)textScale, (float)textScale);
					graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					double inverseScale = 1.0 / textScale;
					// The chart is laid out in unscaled units, so the bounds are divided by the
					// text scale, then each side is capped at 1024. For example, 600 by 300 bounds
					// at text scale 3 become 200 by 100.
					Rectangle chartBounds = new Rectangle((int)bounds.Left, (int)bounds.Top, (int)(bounds.Width * inverseScale), (int)(bounds.Height * inverseScale));
					chartBounds.Width = Math.Min(MaxImageSize, chartBounds.Width);
					chartBounds.Height = Math.Min(MaxImageSize, chartBounds.Height);
					// When either side is 1 or less, the text scaling is undone, the bounds are
					// painted white with a message, and no chart is drawn.
					if (chartBounds.Width <= 1 || chartBounds.Height <= 1)
					{
						graphics.ScaleTransform((float)(1.0 / textScale), (float)(1.0 / textScale));
						graphics.FillRectangle(Brushes.White, bounds);
						using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
						{
							graphics.DrawString("Increase the chart's size, or decrease the text scale, to view its layout", SystemFonts.MessageBoxFont, Brushes.Black, bounds, format);
						}
						return;
					}
					// The background and a fallback message are painted at unit text scale first,
					// then the saved transform is restored. The chart is drawn over them, and any
					// exception from DrawContent is discarded, leaving the message visible.
					System.Drawing.Drawing2D.Matrix savedTransform = graphics.Transform;
					graphics.ScaleTransform(1f / (float)textScale, 1f / (float)textScale);
					graphics.FillRectangle(Brushes.White, bounds);
					using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
					{
						graphics.DrawString("Increase the text scale, to view chart in its entirety", SystemFonts.MessageBoxFont, Brushes.Black, bounds, format);
					}
					graphics.Transform = savedTransform;
					try
					{
						chart.DrawContent(DrawingUtils.CreateDXGraphics(graphics), chartBounds, false);
					}
					catch
					{
					}
				}
			}

			/// <summary>
			/// Releases nothing. The chart belongs to the owning model and is disposed there.
			/// </summary>
			public void Dispose()
			{
			}
		}
	}
}
