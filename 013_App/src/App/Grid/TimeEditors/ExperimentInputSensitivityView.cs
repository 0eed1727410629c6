/*
 * Shows one experiment's sensitivity results as a tornado chart, a full-stacked bar chart, a pie
 * chart and a raw-data grid, on tabs along the bottom. Setting SensitivityData is the only way
 * data gets in: it hands the same results to the tornado chart and to a shared binding source,
 * which feeds both the bar and the pie chart, and it gives the grid a separate record set. On
 * every Application.Idle the view checks the results' error and, if there is one, hides the tabs
 * so the error label shows instead. Disposing the view disposes its component container, which
 * holds the dispose notifier that unsubscribes the idle handler.
 */
using App.Adapters2;
using App.Dashboards;
using App.Editors;
using Commands;
using Dorvetec;
using Dorvetec.Subdermal;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Timeline;

namespace App.Grid.TimeEditors
{
    /// <summary>
    /// View for displaying input sensitivity results.
    /// </summary>
    internal class ExperimentInputSensitivityView : ResizingUserControl
    {
        #region fields
        /// <summary>
        /// Null until SensitivityData is set; while null, the idle handler changes nothing.
        /// </summary>
        private ExperimentSensitivity sensitivityData;
        private IContainer components;
        private DevExpress.XtraCharts.ChartControl chartControl1;
        /// <summary>
        /// Feeds both the bar and pie charts with absolute sensitivities; for an output Y with
        /// input A = 2 and B = -6, the bar for Y shows A at 25% and B at 75%.
        /// </summary>
        private BindingSource recordBindingSource;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        /// <summary>
        /// Binds the red status label to the results-status command; its manager is only assigned
        /// after InitializeComponent, in the constructor.
        /// </summary>
        private CommandBinder commandBinder;
        private DevExpress.XtraTab.XtraTabControl xtraTabControl1;
        private DevExpress.XtraTab.XtraTabPage barChartPage;
        private DevExpress.XtraTab.XtraTabPage pieChartPage;
        private DevExpress.XtraCharts.ChartControl chartControl2;
        private DevExpress.XtraTab.XtraTabPage rawDataTabPage;
        /// <summary>
        /// Bound to the grid records, not the chart records the three charts read.
        /// </summary>
        private BandedGridHost dorvetecDataGridView1;
        private DevExpress.XtraTab.XtraTabPage tornadoChartPage;
        /// <summary>
        /// Gets its data through HVF rather than through recordBindingSource.
        /// </summary>
        private TornadoChartControl experimentInputSensitivityTornadoChart1;
        #endregion

        #region constructors

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        /// <param name="commandManager">Command manager used by the command bindings of this view.</param>
        public ExperimentInputSensitivityView(CommandManager commandManager)
            : base()
        {
            InitializeComponent();
            commandBinder.Hrm = commandManager;
            if (components == null)
            {
                // All DorvetecView controls must add all of the controls instantiated in this object
                // to this local container so they can be disposed to avoid resource leaks.
                components = new Container();
            }
            // This forces the view to get disposed on Form close idle, to ensure GalteZa GUI objects are disposed of.
            components.Add(new DisposeNotifier(OnDisposeRequested));

            // The Idle event will fire when this view has become visible or hidden.  Whereas OnVisibleChanged only
            // fires when the view *changes* visible state, Idle will always fire.  We have the need to make changes
            // when first shown, so we will watch for Idle.
            Application.Idle += OnApplicationIdle;
        }

        /// <summary>
        /// Handler for when this view is being disposed.
        /// </summary>
        /// <param name="disposing">True, if we should be disposed.</param>
        private void OnDisposeRequested(bool disposing)
        {
            if (disposing)
            {
                // Application.Idle is static and holds a reference to this view, so without this
                // removal the handler would keep running after disposal.
                Application.Idle -= OnApplicationIdle;
            }
        }

        /// <summary>
        /// Event handler for when the application becomes idle.  Checks error status and changes display accordingly.
        /// </summary>
        /// <param name="sender">Back-reference to object raising event.</param>
        /// <param name="e">Information about what caused event.</param>
        private void OnApplicationIdle(object sender, EventArgs e)
        {
            if (sensitivityData != null)
            {
                // An error hides the tab control, leaving the error text in labelControl1 visible;
                // with no error the label text becomes null.
                xtraTabControl1.Visible = sensitivityData.GetError() == null;
                labelControl1.Text = sensitivityData.GetError();
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the ExperimentInputSensitivityResults for this view.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExperimentSensitivity SensitivityData
        {
            get
            {
                return sensitivityData;
            }
            set
            {
                sensitivityData = value; // set the binding list
                // The tornado chart fetches its own chart records from the same object, so it is
                // set before and regardless of the null check.
                experimentInputSensitivityTornadoChart1.HVF = sensitivityData; // set the tornado chart data as well
                if (sensitivityData != null)
                {
                    // Set first chart data to the results.

                    recordBindingSource.DataSource = sensitivityData.GetChartRecords();
                    dorvetecDataGridView1.BoundDataSource = sensitivityData.GetGridRecords();
                }
                else
                {
                    recordBindingSource.DataSource = null;
                    dorvetecDataGridView1.BoundDataSource = null;
                }
            }
        }
        #endregion
        #region methods

        /// <summary>
        /// Events for the pie chart to ensure proper behavior
        /// </summary>
        /// <param name="sender">Back-reference to object raising event.</param>
        /// <param name="e">Information about what caused event.</param>
        private void OnPieChartCustomDrawSeriesPoint(object sender, DevExpress.XtraCharts.CustomDrawSeriesPointEventArgs e)
        {
            // for custom drawing event, drawing a series point
            e.LegendText = e.SeriesPoint.Argument;
            // The pie chart has one series per output, and each repeats every input as a point, so
            // legend text is kept only for the first series; with 3 outputs and 4 inputs, 4 of the
            // 12 points keep their legend text.
            if (chartControl2.Series.Count > 1 && e.Series != chartControl2.Series[0])
                e.LegendText = string.Empty;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // This follows Microsoft guidance on application Dispose pattern:
            // https://learn.microsoft.com/en-us/dotnet/fundamentals/code-analysis/quality-rules/ca1063

            // If you need thread safety, use a lock around these lines of code.
            if (disposing)
            {

                // Container disposal disposes its members, including the DisposeNotifier added in
                // the constructor, which routes into OnDisposeRequested.
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            DevExpress.XtraCharts.XYDiagram xyDiagram1 = new DevExpress.XtraCharts.XYDiagram();
            DevExpress.XtraCharts.FullStackedBarSeriesLabel fullStackedBarSeriesLabel1 = new DevExpress.XtraCharts.FullStackedBarSeriesLabel();
            DevExpress.XtraCharts.FullStackedBarSeriesView fullStackedBarSeriesView1 = new DevExpress.XtraCharts.FullStackedBarSeriesView();
            DevExpress.XtraCharts.PieSeriesLabel pieSeriesLabel1 = new DevExpress.XtraCharts.PieSeriesLabel();
            DevExpress.XtraCharts.PieSeriesView pieSeriesView1 = new DevExpress.XtraCharts.PieSeriesView();
            DevExpress.XtraCharts.SeriesTitle seriesTitle1 = new DevExpress.XtraCharts.SeriesTitle();
            chartControl1 = new DevExpress.XtraCharts.ChartControl();
            recordBindingSource = new BindingSource(components);
            labelControl1 = new DevExpress.XtraEditors.LabelControl();
            labelControl2 = new DevExpress.XtraEditors.LabelControl();
            commandBinder = new CommandBinder(components);
            xtraTabControl1 = new DevExpress.XtraTab.XtraTabControl();
            barChartPage = new DevExpress.XtraTab.XtraTabPage();
            pieChartPage = new DevExpress.XtraTab.XtraTabPage();
            chartControl2 = new DevExpress.XtraCharts.ChartControl();
            rawDataTabPage = new DevExpress.XtraTab.XtraTabPage();
            dorvetecDataGridView1 = new BandedGridHost();
            tornadoChartPage = new DevExpress.XtraTab.XtraTabPage();
            experimentInputSensitivityTornadoChart1 = new TornadoChartControl();
            ((System.ComponentModel.ISupportInitialize)chartControl1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)xyDiagram1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)fullStackedBarSeriesLabel1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)fullStackedBarSeriesView1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)recordBindingSource).BeginInit();
            ((System.ComponentModel.ISupportInitialize)xtraTabControl1).BeginInit();
            xtraTabControl1.SuspendLayout();
            tornadoChartPage.SuspendLayout();
            barChartPage.SuspendLayout();
            pieChartPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)chartControl2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pieSeriesLabel1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pieSeriesView1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)seriesTitle1).BeginInit();
            rawDataTabPage.SuspendLayout();
            SuspendLayout();
            // 
            // chartControl1
            // 
            chartControl1.CrosshairOptions.ShowArgumentLine = false;
            chartControl1.DataSource = recordBindingSource;
            xyDiagram1.AxisX.VisibleInPanesSerializable = "-1";
            xyDiagram1.AxisY.VisibleInPanesSerializable = "-1";
            chartControl1.Diagram = xyDiagram1;
            chartControl1.Dock = DockStyle.Fill;
            chartControl1.Location = new System.Drawing.Point(0, 0);
            chartControl1.Name = "chartControl1";
            chartControl1.SeriesDataMember = "InputName";
            fullStackedBarSeriesLabel1.TextPattern = "{VP:P2}";
            chartControl1.SeriesTemplate.ArgumentDataMember = "OutputName";
            chartControl1.SeriesTemplate.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Qualitative;
            chartControl1.SeriesTemplate.CrosshairLabelPattern = "{S} : {VP:P}";
            chartControl1.SeriesTemplate.Label = fullStackedBarSeriesLabel1;
            chartControl1.SeriesTemplate.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
            chartControl1.SeriesTemplate.SeriesDataMember = "InputName";
            chartControl1.SeriesTemplate.ValueDataMembersSerializable = "AbsoluteSensitivity";
            chartControl1.SeriesTemplate.View = fullStackedBarSeriesView1;
            chartControl1.Size = new System.Drawing.Size(667, 540);
            chartControl1.TabIndex = 0;
            // 
            // recordBindingSource
            // 
            recordBindingSource.DataSource = typeof(ExperimentInputSensitivityRecord);
            // 
            // labelControl1
            // 
            labelControl1.Appearance.Options.UseTextOptions = true;
            labelControl1.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
            labelControl1.Dock = DockStyle.Fill;
            labelControl1.Location = new System.Drawing.Point(0, 8);
            labelControl1.Name = "labelControl1";
            labelControl1.Size = new System.Drawing.Size(669, 565);
            labelControl1.TabIndex = 1;
            labelControl1.Text = "No error.";
            // 
            // labelControl2
            // 
            labelControl2.Appearance.BackColor = System.Drawing.Color.Red;
            labelControl2.Appearance.Options.UseBackColor = true;
            labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            labelControl2.Dock = DockStyle.Top;
            labelControl2.Location = new System.Drawing.Point(0, 0);
            labelControl2.Name = "labelControl2";
            labelControl2.Padding = new Padding(4);
            commandBinder.A(labelControl2, DorvetecCommand.ExperimentResultsStatus);
            labelControl2.Size = new System.Drawing.Size(669, 8);
            labelControl2.TabIndex = 7;
            labelControl2.Visible = false;
            // 
            // xtraTabControl1
            // 
            xtraTabControl1.Dock = DockStyle.Fill;
            xtraTabControl1.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Bottom;
            xtraTabControl1.Location = new System.Drawing.Point(0, 8);
            xtraTabControl1.Name = "xtraTabControl1";
            xtraTabControl1.SelectedTabPage = tornadoChartPage;
            xtraTabControl1.ShowTabHeader = DevExpress.Utils.DefaultBoolean.True;
            xtraTabControl1.Size = new System.Drawing.Size(669, 565);
            xtraTabControl1.TabIndex = 8;
            xtraTabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            tornadoChartPage,
            barChartPage,
            pieChartPage,
            rawDataTabPage});
            // 
            // tornadoChartPage
            // 
            tornadoChartPage.Controls.Add(experimentInputSensitivityTornadoChart1);
            tornadoChartPage.Name = "tornadoChartPage";
            tornadoChartPage.Size = new System.Drawing.Size(667, 540);
            tornadoChartPage.Text = "Tornado Chart";
            // 
            // experimentInputSensitivityTornadoChart1
            // 
            experimentInputSensitivityTornadoChart1.Dock = DockStyle.Fill;
            experimentInputSensitivityTornadoChart1.Location = new System.Drawing.Point(0, 0);
            experimentInputSensitivityTornadoChart1.Name = "experimentInputSensitivityTornadoChart1";
            experimentInputSensitivityTornadoChart1.Size = new System.Drawing.Size(667, 540);
            experimentInputSensitivityTornadoChart1.TabIndex = 0;
            // 
            // barChartPage
            // 
            barChartPage.Controls.Add(chartControl1);
            barChartPage.Name = "barChartPage";
            barChartPage.Size = new System.Drawing.Size(667, 540);
            barChartPage.Text = "Bar Chart";
            // 
            // pieChartPage
            // 
            pieChartPage.Controls.Add(chartControl2);
            pieChartPage.Name = "pieChartPage";
            pieChartPage.Size = new System.Drawing.Size(667, 540);
            pieChartPage.Text = "Pie Chart";
            // 
            // chartControl2
            // 
            chartControl2.DataSource = recordBindingSource;
            chartControl2.Dock = DockStyle.Fill;
            chartControl2.Location = new System.Drawing.Point(0, 0);
            chartControl2.Name = "chartControl2";
            chartControl2.SeriesDataMember = "OutputName";
            pieSeriesLabel1.TextPattern = "{A}: {VP:P2}";
            chartControl2.SeriesTemplate.ArgumentDataMember = "InputName";
            chartControl2.SeriesTemplate.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Qualitative;
            chartControl2.SeriesTemplate.Label = pieSeriesLabel1;
            chartControl2.SeriesTemplate.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
            chartControl2.SeriesTemplate.SeriesDataMember = "OutputName";
            chartControl2.SeriesTemplate.ToolTipEnabled = DevExpress.Utils.DefaultBoolean.True;
            chartControl2.SeriesTemplate.ToolTipPointPattern = "{S} : {VP:P}";
            chartControl2.SeriesTemplate.ValueDataMembersSerializable = "AbsoluteSensitivity";
            seriesTitle1.TitleID = 0;
            pieSeriesView1.Titles.AddRange(new DevExpress.XtraCharts.SeriesTitle[] {
            seriesTitle1});
            chartControl2.SeriesTemplate.View = pieSeriesView1;
            chartControl2.Size = new System.Drawing.Size(667, 540);
            chartControl2.TabIndex = 1;
            chartControl2.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(OnPieChartCustomDrawSeriesPoint);
            // 
            // rawDataTabPage
            // 
            rawDataTabPage.Controls.Add(dorvetecDataGridView1);
            rawDataTabPage.Name = "rawDataTabPage";
            rawDataTabPage.Size = new System.Drawing.Size(667, 540);
            rawDataTabPage.Text = "Raw Data";
            // 
            // dorvetecDataGridView1
            // 
            dorvetecDataGridView1.BoundDataSource = null;
            dorvetecDataGridView1.Dock = DockStyle.Fill;
            dorvetecDataGridView1.Location = new System.Drawing.Point(0, 0);
            dorvetecDataGridView1.Name = "dorvetecDataGridView1";
            dorvetecDataGridView1.Size = new System.Drawing.Size(667, 540);
            dorvetecDataGridView1.TabIndex = 0;
            // 
            // ExperimentInputSensitivityView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(xtraTabControl1);
            Controls.Add(labelControl1);
            Controls.Add(labelControl2);
            Name = "ExperimentInputSensitivityView";
            Size = new System.Drawing.Size(669, 573);
            ((System.ComponentModel.ISupportInitialize)xyDiagram1).EndInit();
            ((System.ComponentModel.ISupportInitialize)fullStackedBarSeriesLabel1).EndInit();
            ((System.ComponentModel.ISupportInitialize)fullStackedBarSeriesView1).EndInit();
            ((System.ComponentModel.ISupportInitialize)chartControl1).EndInit();
            ((System.ComponentModel.ISupportInitialize)recordBindingSource).EndInit();
            ((System.ComponentModel.ISupportInitialize)xtraTabControl1).EndInit();
            xtraTabControl1.ResumeLayout(false);
            tornadoChartPage.ResumeLayout(false);
            barChartPage.ResumeLayout(false);
            pieChartPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pieSeriesLabel1).EndInit();
            ((System.ComponentModel.ISupportInitialize)seriesTitle1).EndInit();
            ((System.ComponentModel.ISupportInitialize)pieSeriesView1).EndInit();
            ((System.ComponentModel.ISupportInitialize)chartControl2).EndInit();
            rawDataTabPage.ResumeLayout(false);
            ResumeLayout(false);

        }
        #endregion

    }
}

namespace App.Grid.TimeEditors
{
    /// <summary>
    /// The tornado chart of the input sensitivity view: one bar per input for each response,
    /// reaching to the input's signed sensitivity, so inputs that raise and lower a response show
    /// on either side of zero. It reads the same records the bar and pie charts read.
    /// </summary>
    internal class TornadoChartControl : DevExpress.XtraCharts.ChartControl
    {
        private ExperimentSensitivity sensitivity;

        /// <summary>
        /// Builds one side-by-side bar series per output, with one bar per input.
        /// </summary>
        public TornadoChartControl()
        {
            Diagram = new DevExpress.XtraCharts.XYDiagram();
            SeriesDataMember = "OutputName";
            SeriesTemplate.SeriesDataMember = "OutputName";
            SeriesTemplate.ArgumentDataMember = "InputName";
            SeriesTemplate.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Qualitative;
            // Uses the signed Sensitivity, unlike the bar and pie charts, which use
            // AbsoluteSensitivity, so negative effects draw below zero.
            SeriesTemplate.ValueDataMembersSerializable = "Sensitivity";
            SeriesTemplate.View = new DevExpress.XtraCharts.SideBySideBarSeriesView();
        }

        /// <summary>The sensitivity results the chart shows; null empties it.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExperimentSensitivity HVF
        {
            get
            {
                return sensitivity;
            }
            set
            {
                sensitivity = value;
                // A null value sets DataSource to null, which empties the chart.
                DataSource = value?.GetChartRecords();
            }
        }
    }
}
