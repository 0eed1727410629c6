/*
 * Shows the statistics of one experiment's responses, as a chart on the first tab and a read-only
 * banded grid on the second. Assigning Run detaches from the previous experiment, subscribes to
 * the new one's replication, content, property and state events, and rebinds both the grid and the
 * chart's response picker. Each of those events only rebuilds the chart's plot model. The chart
 * pulls per-response statistics through GetResponseStatistics and formats values through
 * FormatResponseValue, and both read the shared run field. Display toggles and zoom calls pass
 * through to the embedded ChartView, and disposal clears Run so the experiment's events are
 * unhooked.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using SkiaSharp;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using App.ViewStates;
using AddInRegistry;
using AddInLoader;
using Commands;
using GalteZa;
using Dorvetec.Subdermal;
using App.Adapters2;
using App.Drawing;
using App.Dashboards;
using App.Editors;
using App.ListViews;
using Timeline;
using Resources;
using Csv;
using DevExpress.XtraEditors;
using App.Resources;
namespace App.Experimentation {
	/// <summary>
	/// UI for displaying experiment details.
	/// </summary>	
	internal class ExperimentResponseView : DevExpress.XtraEditors.XtraUserControl, IScenarioOrder, IPlotOptions {
		#region Private Members
		/// <summary>
		/// Backing field for Run; null means no experiment is shown, and GetResponseStatistics then
		/// returns null.
		/// </summary>
		private ExperimentResponseSource run;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Feeds the grid; at design time its DataSource is the StatisticCollector type so columns
		/// resolve, and Run replaces it with the live statistics list.
		/// </summary>
		private BindingSource statisticsBindingSource;
		private DevExpress.XtraGrid.GridControl gridControl1;
		private DevExpress.XtraTab.XtraTabControl xtraTabControl1;
		private DevExpress.XtraTab.XtraTabPage xtraTabPage1;
		private DevExpress.XtraTab.XtraTabPage xtraTabPage2;
		private DevExpress.Utils.ToolTipController toolTipController1;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridView bandedGridView1;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colScenarioName;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colResponseName;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colCount;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colAverage;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colMinimum;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colMaximum;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colMedian;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colHalfWidth;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colAverageConfidenceIntervalStart;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colAverageConfidenceIntervalEnd;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colLowerPercentile;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colLowerPercentileConfidenceIntervalStart;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colLowerPercentileConfidenceIntervalEnd;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colUpperPercentile;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colUpperPercentileConfidenceIntervalStart;
		private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn colUpperPercentileConfidenceIntervalEnd;
		private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand5;
		private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand1;
		private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand2;
		private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand3;
		/// <summary>
		/// Gets the command manager from the constructor, because InitializeComponent has no access
		/// to it.
		/// </summary>
		private CommandBinder commandBinder1;
		private DevExpress.XtraEditors.LabelControl labelControl2;
		/// <summary>
		/// The chart control that holds all plot state; most properties of this view only read or
		/// write flags on its ModelView.
		/// </summary>
		private ChartView smoreView1;
		#endregion
		/// <summary>
		/// Constructs a <see cref="ExperimentResponseView"/> control.
		/// </summary>
		public ExperimentResponseView(CommandManager commandManager) {
			InitializeComponent();
			// Must follow InitializeComponent, which is what creates commandBinder1.
			commandBinder1.Hrm = commandManager;
			if (components == null) {
				components = new System.ComponentModel.Container();
			}
			// The notifier is placed in components, which Dispose(true) disposes, so that
			// detaching Run is tied to this control's own disposal.
			components.Add((System.ComponentModel.IComponent)new DisposeNotifier(new Action<bool>(OnDisposeNotified)));
			gridControl1.Cursor = Cursors.Default;
			smoreView1.NoResults = ImageResources.NoResponsesDefined;
			smoreView1.AddChartPointHandler(new EventHandler<ChartView.ChartPointEventArgs>(this.OnChartPointText));
			// The chart's bounds and combo members come from lambdas over ExperimentResponse,
			// passed through PropertyNameResolver's A instead of literal strings.
			smoreView1.UpperBound = PropertyNameResolver<ExperimentResponse>.A<double?>((Expression<Func<ExperimentResponse, double?>>)(r => r.UpperBoundInBaseUnits));
			smoreView1.LowerBound = PropertyNameResolver<ExperimentResponse>.A<double?>((Expression<Func<ExperimentResponse, double?>>)(r => r.LowerBoundInBaseUnits));
			smoreView1.TargetsComboBoxEdit.PrimaryMember = PropertyNameResolver<ExperimentResponse>.A<bool>((Expression<Func<ExperimentResponse, bool>>)(r => r.Primary));
			smoreView1.TargetsComboBoxEdit.DisplayMember = PropertyNameResolver<ExperimentResponse>.A<string>((Expression<Func<ExperimentResponse, string>>)(r => r.DisplayName));
			smoreView1.ValueSelector = PropertyNameResolver<ExperimentResponse>.A<string>((Expression<Func<ExperimentResponse, string>>)(r => r.DisplayNameWithUnits));
			// The chart calls back into GetResponseStatistics with the selected response to get
			// that response's collectors.
			smoreView1.ResultsSelector = new Func<object, object>(GetResponseStatistics);
			// Every plotted statistic is read from StatisticCollector members; for example Mean
			// maps to Average, not a member named Mean.
			smoreView1.ModelView.Minimum = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.Minimum));
			smoreView1.ModelView.Maximum = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.Maximum));
			smoreView1.ModelView.Mean = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.Average));
			smoreView1.ModelView.Median = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.Median));
			smoreView1.ModelView.UpperPercentile = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.UpperPercentile));
			smoreView1.ModelView.LowerPercentile = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.LowerPercentile));
			smoreView1.ModelView.UpperPercentileConfidenceIntervalStart = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.UpperPercentileConfidenceIntervalStart));
			smoreView1.ModelView.UpperPercentileConfidenceIntervalEnd = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.UpperPercentileConfidenceIntervalEnd));
			smoreView1.ModelView.LowerPercentileConfidenceIntervalStart = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.LowerPercentileConfidenceIntervalStart));
			smoreView1.ModelView.LowerPercentileConfidenceIntervalEnd = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.LowerPercentileConfidenceIntervalEnd));
			smoreView1.ModelView.AverageConfidenceIntervalStart = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.AverageConfidenceIntervalStart));
			smoreView1.ModelView.AverageConfidenceIntervalEnd = PropertyNameResolver<StatisticCollector>.A<double>((Expression<Func<StatisticCollector, double>>)(r => r.AverageConfidenceIntervalEnd));
			smoreView1.ModelView.Observations = PropertyNameResolver<StatisticCollector>.A<ICollection<double>>((Expression<Func<StatisticCollector, ICollection<double>>>)(r => r.DoubleObservations));
			smoreView1.ModelView.BadResult = PropertyNameResolver<StatisticCollector>.A<bool>((Expression<Func<StatisticCollector, bool>>)(r => r.IsBadResponse));
			// Each chart line is captioned with its collector's ScenarioName, so a response
			// measured in three scenarios yields three labelled lines.
			smoreView1.ModelView.LineCaption = PropertyNameResolver<StatisticCollector>.A<string>((Expression<Func<StatisticCollector, string>>)(r => r.ScenarioName));
			smoreView1.FormatValue = new Func<double, object, string>(FormatResponseValue);
		}
		private void OnDisposeNotified(bool disposing) {
			if (disposing) {
				// Setting Run to null runs the setter's unsubscribe branch, so the experiment's
				// event lists no longer hold this control.
				Run = null;
			}
		}
		/// <summary>
		/// Gets or sets the current Experiment.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ExperimentResponseSource Run {
			get {
				return run;
			}
			set {
				// Old handlers must be removed before run is overwritten; once the field changes,
				// the old experiment can no longer be reached.
				if (run != null) {
					// The -= works with a new delegate instance because delegates compare equal
					// when target and method match.
					run.GetExperiment().ReplicationEnded -= new EventHandler<ReplicationEndedEventArgs>(this.OnReplicationEnded);
					run.GetExperiment().RemoveContentChanged(new EventHandler(this.OnExperimentChanged));
					run.GetExperiment().PropertyChanged -= new PropertyChangedEventHandler(this.OnExperimentPropertyChanged);
					run.GetExperiment().RemoveStateHandler(new EventHandler<global::App.Diagnostics.ExperimentStateChangedEventArgs>(this.OnExperimentStateChanged));
					// Clearing both data sources keeps the grid and combo from showing the old
					// experiment's rows when the new value is null.
					statisticsBindingSource.DataSource = null;
					smoreView1.TargetsComboBoxEdit.DataSource = null;
				}
				run = value;
				if (run != null) {
					run.GetExperiment().ReplicationEnded += new EventHandler<ReplicationEndedEventArgs>(this.OnReplicationEnded);
					run.GetExperiment().AddContentChanged(new EventHandler(this.OnExperimentChanged));
					run.GetExperiment().PropertyChanged += new PropertyChangedEventHandler(this.OnExperimentPropertyChanged);
					run.GetExperiment().AddStateHandler(new EventHandler<global::App.Diagnostics.ExperimentStateChangedEventArgs>(this.OnExperimentStateChanged));
					smoreView1.TargetsComboBoxEdit.Label.Text = run.GetExperimentName();
					// The grid shows every collector for all responses, while the chart narrows
					// the same list per selected response.
					statisticsBindingSource.DataSource = run.GetResponseStatistics();
					smoreView1.TargetsComboBoxEdit.DataSource = run.GetResponses();
				}
			}
		}
		/// <summary>
		/// All four experiment handlers do the same thing, rebuilding the plot so it tracks new
		/// replications, edits and state changes.
		/// </summary>
		private void OnExperimentPropertyChanged(object sender, PropertyChangedEventArgs e) {
			smoreView1.UpdatePlotModel();
		}
		private void OnExperimentChanged(object sender, EventArgs e) {
			smoreView1.UpdatePlotModel();
		}
		private void OnReplicationEnded(object sender, ReplicationEndedEventArgs e) {
			smoreView1.UpdatePlotModel();
		}
		private void OnExperimentStateChanged(object sender, EventArgs e) {
			smoreView1.UpdatePlotModel();
		}
		/// <summary>
		/// Supplies label text for a chart point; with no Run, or when Run's A returns null, the
		/// chart keeps its default label.
		/// </summary>
		private void OnChartPointText(object sender, ChartView.ChartPointEventArgs e) {
			if (Run == null) {
				return;
			}
			var seriesKey = ChartView.ToSeriesKey(e.GetSeriesItem());
			string text = Run.A(seriesKey, e.GetValue() as StatisticCollector);
			if (text != null) {
				e.SetLabel(text);
			}
		}
		/// <summary>
		/// Sets the order of the scenarios in the response grid. This affects results views,
		/// and should be called after ScenarioResults has been set to allow it to establish
		/// the correct order.
		/// </summary>
		/// <param name="scenarioNames">Scenario names in the correct order for displaying in the response grid.</param>
		public void SetScenarioOrder(string[] scenarioNames) {
			// The order is stored on the model view, so it affects the chart lines; the grid keeps
			// its own sorting.
			smoreView1.ModelView.SetOrder(scenarioNames);
		}
		public void BeginRapidUpdate() {
		}
		public void EndRapidUpdate() {
		}
		/// <summary>
		/// Visible serialization lets the designer persist the value; this property holds no state
		/// and maps to the model view's ShowLabels.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowMarkers {
			get {
				return smoreView1.ModelView.ShowLabels;
			}
			set {
				smoreView1.ModelView.ShowLabels = value;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowConfidenceIntervals2 {
			get {
				return smoreView1.ModelView.ShowGridLines;
			}
			set {
				smoreView1.ModelView.ShowGridLines = value;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowAverageLine {
			get {
				return smoreView1.ModelView.ShowTitles;
			}
			set {
				smoreView1.ModelView.ShowTitles = value;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowMedianLine {
			get {
				return smoreView1.ModelView.ShowNotes;
			}
			set {
				smoreView1.ModelView.ShowNotes = value;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowMinMaxLines {
			get {
				return smoreView1.ModelView.ShowCrosshair;
			}
			set {
				smoreView1.ModelView.ShowCrosshair = value;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowLegend {
			get {
				return smoreView1.ModelView.ShowLegend;
			}
			set {
				smoreView1.ModelView.ShowLegend = value;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowDataLabels {
			get {
				return smoreView1.ModelView.ShowValues;
			}
			set {
				smoreView1.ModelView.ShowValues = value;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowGrid {
			get {
				return smoreView1.ModelView.AutoScale;
			}
			set {
				smoreView1.ModelView.SetAutoScale(value);
				// Unlike the other toggles, this setter rebuilds the plot immediately after
				// changing the scaling.
				smoreView1.UpdatePlotModel();
			}
		}
		/// <summary>
		/// Each read renders a fresh image, so repeated reads are costly and every returned Bitmap
		/// belongs to the caller to dispose.
		/// </summary>
		public Image ChartImage {
			get {
				using (MemoryStream memoryStream = new MemoryStream()) {
					using (SKImage sKImage = SKImage.FromBitmap(smoreView1.ModelView.GetPlotModelAsBitmap())) {
						// Encodes the Skia bitmap as PNG at quality 100 into memory, then rewinds
						// so Image.FromStream reads from the start.
						sKImage.Encode(SKEncodedImageFormat.Png, 100).SaveTo(memoryStream);
						memoryStream.Seek(0L, SeekOrigin.Begin);
					}
					using (Image streamImage = Image.FromStream(memoryStream)) {
						// Copying into a new Bitmap detaches the result from the stream, since an
						// Image loaded from a stream needs that stream for its lifetime and this
						// one is disposed on return.
						return new Bitmap(streamImage);
					}
				}
			}
		}
		/// <summary>
		/// Another name for ChartImage, so it also renders a new image on every access.
		/// </summary>
		public Image PlotImage => ChartImage;
		/// <summary>
		/// These plain pass-through flags carry no designer attribute and do not call
		/// UpdatePlotModel themselves, unlike ShowGrid.
		/// </summary>
		public bool ShowLinesBetweenMeans {
			get { return smoreView1.ModelView.ShowLinesBetweenMeans; }
			set { smoreView1.ModelView.ShowLinesBetweenMeans = value; }
		}
		public bool ShowConfidenceIntervals {
			get { return smoreView1.ModelView.ShowConfidenceIntervals; }
			set { smoreView1.ModelView.ShowConfidenceIntervals = value; }
		}
		public bool ShowObservations {
			get { return smoreView1.ModelView.ShowObservations; }
			set { smoreView1.ModelView.ShowObservations = value; }
		}
		public bool ShowBounds {
			get { return smoreView1.ModelView.ShowBounds; }
			set { smoreView1.ModelView.ShowBounds = value; }
		}
		public bool ShowHistogram {
			get { return smoreView1.ModelView.ShowHistogram; }
			set { smoreView1.ModelView.ShowHistogram = value; }
		}
		public bool ShowExpectedValue {
			get { return smoreView1.ModelView.ShowExpectedValue; }
			set { smoreView1.ModelView.ShowExpectedValue = value; }
		}
		public bool ShowDescription {
			get { return smoreView1.ModelView.ShowDescription; }
			set { smoreView1.ModelView.ShowDescription = value; }
		}
		public bool ShowSMORERotated {
			get { return smoreView1.ModelView.ShowSMORERotated; }
			set { smoreView1.ModelView.ShowSMORERotated = value; }
		}
		public void ZoomIn() {
			smoreView1.ZoomIn();
		}
		public void ZoomOut() {
			smoreView1.ZoomOut();
		}
		public void ZoomAll() {
			smoreView1.ZoomAll();
		}
		/// <summary>
		/// Read-only; the zoom state lives in the model view and is changed only through the three
		/// zoom methods.
		/// </summary>
		public bool IsZoomed {
			get {
				return smoreView1.ModelView.IsPlotZoomed();
			}
		}
		/// <summary>
		/// Overridden. Disposes of internal components.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Disposing components also disposes the DisposeNotifier added in the constructor,
			// which is how Run gets cleared.
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Designer layout: tab one holds the chart and is selected first, and tab two holds the
		/// grid. The grid has four bands, for identity, summary statistics, mean interval and
		/// percentiles, and column order within a band follows each band's Add calls. A red label
		/// is bound to the ExperimentResultsStatus command.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExperimentResponseView));
			statisticsBindingSource = new System.Windows.Forms.BindingSource(components);
			gridControl1 = new DevExpress.XtraGrid.GridControl();
			bandedGridView1 = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridView();
			gridBand5 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
			colScenarioName = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colResponseName = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			gridBand1 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
			colCount = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colAverage = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colMedian = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colMinimum = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colMaximum = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			gridBand2 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
			colHalfWidth = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colAverageConfidenceIntervalStart = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colAverageConfidenceIntervalEnd = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colLowerPercentile = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colLowerPercentileConfidenceIntervalStart = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colLowerPercentileConfidenceIntervalEnd = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			gridBand3 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
			colUpperPercentile = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colUpperPercentileConfidenceIntervalStart = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			colUpperPercentileConfidenceIntervalEnd = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
			xtraTabControl1 = new DevExpress.XtraTab.XtraTabControl();
			xtraTabPage1 = new DevExpress.XtraTab.XtraTabPage();
			smoreView1 = new ChartView();
			xtraTabPage2 = new DevExpress.XtraTab.XtraTabPage();
			toolTipController1 = new DevExpress.Utils.ToolTipController(components);
			commandBinder1 = new CommandBinder(components);
			labelControl2 = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)statisticsBindingSource).BeginInit();
			((System.ComponentModel.ISupportInitialize)gridControl1).BeginInit();
			((System.ComponentModel.ISupportInitialize)bandedGridView1).BeginInit();
			((System.ComponentModel.ISupportInitialize)xtraTabControl1).BeginInit();
			xtraTabControl1.SuspendLayout();
			xtraTabPage1.SuspendLayout();
			xtraTabPage2.SuspendLayout();
			SuspendLayout();
			// 
			// statisticsBindingSource
			// 
			statisticsBindingSource.DataSource = typeof(StatisticCollector);
			// 
			// gridControl1
			// 
			gridControl1.DataSource = statisticsBindingSource;
			resources.ApplyResources(gridControl1, "gridControl1");
			gridControl1.MainView = bandedGridView1;
			gridControl1.Name = "gridControl1";
			gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
			bandedGridView1});
			// 
			// bandedGridView1
			// 
			bandedGridView1.Bands.AddRange(new DevExpress.XtraGrid.Views.BandedGrid.GridBand[] {
			gridBand5,
			gridBand1,
			gridBand2,
			gridBand3});
			bandedGridView1.Columns.AddRange(new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn[] {
			colScenarioName,
			colResponseName,
			colCount,
			colAverage,
			colMinimum,
			colMaximum,
			colHalfWidth,
			colAverageConfidenceIntervalStart,
			colAverageConfidenceIntervalEnd,
			colLowerPercentile,
			colMedian,
			colUpperPercentile,
			colLowerPercentileConfidenceIntervalStart,
			colLowerPercentileConfidenceIntervalEnd,
			colUpperPercentileConfidenceIntervalStart,
			colUpperPercentileConfidenceIntervalEnd});
			bandedGridView1.GridControl = gridControl1;
			bandedGridView1.Name = "bandedGridView1";
			bandedGridView1.OptionsView.ColumnAutoWidth = false;
			// 
			// gridBand5
			// 
			resources.ApplyResources(gridBand5, "gridBand5");
			gridBand5.Columns.Add(colScenarioName);
			gridBand5.Columns.Add(colResponseName);
			gridBand5.VisibleIndex = 0;
			// 
			// colScenarioName
			// 
			colScenarioName.FieldName = "ScenarioName";
			colScenarioName.Name = "colScenarioName";
			colScenarioName.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colScenarioName, "colScenarioName");
			// 
			// colResponseName
			// 
			colResponseName.FieldName = "ResponseName";
			colResponseName.Name = "colResponseName";
			colResponseName.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colResponseName, "colResponseName");
			// 
			// gridBand1
			// 
			resources.ApplyResources(gridBand1, "gridBand1");
			gridBand1.Columns.Add(colCount);
			gridBand1.Columns.Add(colAverage);
			gridBand1.Columns.Add(colMedian);
			gridBand1.Columns.Add(colMinimum);
			gridBand1.Columns.Add(colMaximum);
			gridBand1.VisibleIndex = 1;
			// 
			// colCount
			// 
			colCount.FieldName = "Count";
			colCount.Name = "colCount";
			colCount.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colCount, "colCount");
			// 
			// colAverage
			// 
			colAverage.FieldName = "Average";
			colAverage.Name = "colAverage";
			colAverage.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colAverage, "colAverage");
			// 
			// colMedian
			// 
			colMedian.FieldName = "Median";
			colMedian.Name = "colMedian";
			colMedian.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colMedian, "colMedian");
			// 
			// colMinimum
			// 
			colMinimum.FieldName = "Minimum";
			colMinimum.Name = "colMinimum";
			colMinimum.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colMinimum, "colMinimum");
			// 
			// colMaximum
			// 
			colMaximum.FieldName = "Maximum";
			colMaximum.Name = "colMaximum";
			colMaximum.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colMaximum, "colMaximum");
			// 
			// gridBand2
			// 
			resources.ApplyResources(gridBand2, "gridBand2");
			gridBand2.Columns.Add(colHalfWidth);
			gridBand2.Columns.Add(colAverageConfidenceIntervalStart);
			gridBand2.Columns.Add(colAverageConfidenceIntervalEnd);
			gridBand2.VisibleIndex = 2;
			// 
			// colHalfWidth
			// 
			colHalfWidth.FieldName = "HalfWidth";
			colHalfWidth.Name = "colHalfWidth";
			colHalfWidth.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colHalfWidth, "colHalfWidth");
			// 
			// colAverageConfidenceIntervalStart
			// 
			colAverageConfidenceIntervalStart.FieldName = "AverageConfidenceIntervalStart";
			colAverageConfidenceIntervalStart.Name = "colAverageConfidenceIntervalStart";
			colAverageConfidenceIntervalStart.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colAverageConfidenceIntervalStart, "colAverageConfidenceIntervalStart");
			// 
			// colAverageConfidenceIntervalEnd
			// 
			colAverageConfidenceIntervalEnd.FieldName = "AverageConfidenceIntervalEnd";
			colAverageConfidenceIntervalEnd.Name = "colAverageConfidenceIntervalEnd";
			colAverageConfidenceIntervalEnd.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colAverageConfidenceIntervalEnd, "colAverageConfidenceIntervalEnd");
			// 
			// colLowerPercentile
			// 
			colLowerPercentile.FieldName = "LowerPercentile";
			colLowerPercentile.Name = "colLowerPercentile";
			colLowerPercentile.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colLowerPercentile, "colLowerPercentile");
			// 
			// colLowerPercentileConfidenceIntervalStart
			// 
			colLowerPercentileConfidenceIntervalStart.FieldName = "LowerPercentileConfidenceIntervalStart";
			colLowerPercentileConfidenceIntervalStart.Name = "colLowerPercentileConfidenceIntervalStart";
			colLowerPercentileConfidenceIntervalStart.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colLowerPercentileConfidenceIntervalStart, "colLowerPercentileConfidenceIntervalStart");
			// 
			// colLowerPercentileConfidenceIntervalEnd
			// 
			colLowerPercentileConfidenceIntervalEnd.FieldName = "LowerPercentileConfidenceIntervalEnd";
			colLowerPercentileConfidenceIntervalEnd.Name = "colLowerPercentileConfidenceIntervalEnd";
			colLowerPercentileConfidenceIntervalEnd.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colLowerPercentileConfidenceIntervalEnd, "colLowerPercentileConfidenceIntervalEnd");
			// 
			// gridBand3
			// 
			resources.ApplyResources(gridBand3, "gridBand3");
			gridBand3.Columns.Add(colLowerPercentile);
			gridBand3.Columns.Add(colLowerPercentileConfidenceIntervalStart);
			gridBand3.Columns.Add(colLowerPercentileConfidenceIntervalEnd);
			gridBand3.Columns.Add(colUpperPercentile);
			gridBand3.Columns.Add(colUpperPercentileConfidenceIntervalStart);
			gridBand3.Columns.Add(colUpperPercentileConfidenceIntervalEnd);
			gridBand3.VisibleIndex = 3;
			// 
			// colUpperPercentile
			// 
			colUpperPercentile.FieldName = "UpperPercentile";
			colUpperPercentile.Name = "colUpperPercentile";
			colUpperPercentile.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colUpperPercentile, "colUpperPercentile");
			// 
			// colUpperPercentileConfidenceIntervalStart
			// 
			colUpperPercentileConfidenceIntervalStart.FieldName = "UpperPercentileConfidenceIntervalStart";
			colUpperPercentileConfidenceIntervalStart.Name = "colUpperPercentileConfidenceIntervalStart";
			colUpperPercentileConfidenceIntervalStart.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colUpperPercentileConfidenceIntervalStart, "colUpperPercentileConfidenceIntervalStart");
			// 
			// colUpperPercentileConfidenceIntervalEnd
			// 
			colUpperPercentileConfidenceIntervalEnd.FieldName = "UpperPercentileConfidenceIntervalEnd";
			colUpperPercentileConfidenceIntervalEnd.Name = "colUpperPercentileConfidenceIntervalEnd";
			colUpperPercentileConfidenceIntervalEnd.OptionsColumn.ReadOnly = true;
			resources.ApplyResources(colUpperPercentileConfidenceIntervalEnd, "colUpperPercentileConfidenceIntervalEnd");
			// 
			// xtraTabControl1
			// 
			resources.ApplyResources(xtraTabControl1, "xtraTabControl1");
			xtraTabControl1.Name = "xtraTabControl1";
			xtraTabControl1.SelectedTabPage = xtraTabPage1;
			xtraTabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
			xtraTabPage1,
			xtraTabPage2});
			// 
			// xtraTabPage1
			// 
			xtraTabPage1.Controls.Add(smoreView1);
			xtraTabPage1.Name = "xtraTabPage1";
			resources.ApplyResources(xtraTabPage1, "xtraTabPage1");
			// 
			// smoreView1
			// 
			resources.ApplyResources(smoreView1, "smoreView1");
			smoreView1.HScrollValue = 0;
			smoreView1.LowerBound = null;
			smoreView1.Name = "smoreView1";
			smoreView1.NoResults = null;
			smoreView1.ValueSelector = null;
			smoreView1.UpperBound = null;
			smoreView1.VScrollValue = 0;
			// 
			// xtraTabPage2
			// 
			xtraTabPage2.Controls.Add(gridControl1);
			xtraTabPage2.Name = "xtraTabPage2";
			resources.ApplyResources(xtraTabPage2, "xtraTabPage2");
			// 
			// toolTipController1
			// 
			toolTipController1.AllowHtmlText = true;
			toolTipController1.Appearance.Options.UseTextOptions = true;
			toolTipController1.Appearance.TextOptions.HotkeyPrefix = DevExpress.Utils.HKeyPrefix.None;
			toolTipController1.ToolTipType = DevExpress.Utils.ToolTipType.SuperTip;
			// 
			// labelControl2
			// 
			labelControl2.Appearance.BackColor = Color.Red;
			labelControl2.Appearance.Options.UseBackColor = true;
			resources.ApplyResources(labelControl2, "labelControl2");
			labelControl2.Name = "labelControl2";
			// 
			// commandBinder1
			// 
			commandBinder1.A((System.ComponentModel.Component)labelControl2, DorvetecCommand.ExperimentResultsStatus);
			// 
			// ExperimentResponseView
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(xtraTabControl1);
			Controls.Add(labelControl2);
			Name = "ExperimentResponseView";
			((System.ComponentModel.ISupportInitialize)statisticsBindingSource).EndInit();
			((System.ComponentModel.ISupportInitialize)gridControl1).EndInit();
			((System.ComponentModel.ISupportInitialize)bandedGridView1).EndInit();
			((System.ComponentModel.ISupportInitialize)xtraTabControl1).EndInit();
			xtraTabControl1.ResumeLayout(false);
			xtraTabPage1.ResumeLayout(false);
			xtraTabPage2.ResumeLayout(false);
			ResumeLayout(false);
		}
		/// <summary>
		/// Returns only the collectors for one response; for example, a response named Throughput
		/// keeps every scenario's collector whose ResponseName is Throughput.
		/// </summary>
		private object GetResponseStatistics(object response) {
			// The filter object carries the response so its method group can be passed to Where
			// without a lambda.
			ResponseFilter filter = new ResponseFilter();
			filter.Response = response as ExperimentResponse;
			if (run != null) {
				return SequenceHelper.A(run.GetResponseStatistics().Where(filter.MatchesResponse));
			}
			// Without a run there are no statistics, and the chart receives null.
			return null;
		}
		/// <summary>
		/// Formats a plotted value for display, using the response's units when the chart supplies
		/// an ExperimentResponse.
		/// </summary>
		private string FormatResponseValue(double value, object response) {
			ExperimentResponse experimentResponse = response as ExperimentResponse;
			if (experimentResponse == null) {
				// Any other object falls back to double.ToString, which uses the current culture,
				// so 1.5 may show as "1,5".
				return value.ToString();
			}
			return run.A(value, experimentResponse);
		}
		#region Nested type: ResponseFilter
		/// <summary>
		/// Holds one response for the LINQ filter in GetResponseStatistics.
		/// </summary>
		private sealed class ResponseFilter {
			internal ExperimentResponse Response;
			internal bool MatchesResponse(StatisticCollector statistic) {
				// String == is ordinal and case-sensitive, so Throughput and throughput do not
				// match.
				return statistic.ResponseName == Response.Name;
			}
		}
		#endregion
	}
}
