/*
 * Shows a histogram dialog. ShowHistogram binds the values to the chart's single series and sets
 * the X-axis interval count to binCount. It also fills the HTML-enabled label above the chart with
 * bold key/value lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;

namespace App.Dashboards;

internal class HistogramDialog : XtraForm
{
  private IContainer components;
  private LabelControl labelControl1;
  private ChartControl chartControl1;

  public HistogramDialog() {
    InitializeComponent();
  }
  public void ShowHistogram(
    IEnumerable<double> values,
    int binCount,
    IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> keyValuePairs)
  {
    // Materializes the sequence once, so the chart binds to a fixed array rather than a lazy
    // query.
    var data = values.ToArray();
    chartControl1.Series[0].DataSource = data;
    ((XYDiagram)chartControl1.Diagram).AxisX.NumericScaleOptions.IntervalOptions.Count = binCount;
    // Pairs whose value is null, empty or whitespace are dropped; for example ("A","One") and
    // ("B","") give just "<b>A:</b> One".
    string text = string.Join(Environment.NewLine, keyValuePairs.Where(x => !string.IsNullOrWhiteSpace(x.Value)).Select(x => "<b>" + x.Key + ":</b> " + x.Value));

    labelControl1.Text = text;
  }

  protected override void Dispose(bool disposing) {
    if (disposing && components != null) {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary>
  /// The X axis aggregates values as a histogram split into a set count of intervals, 7 by default
  /// until ShowHistogram overrides it.
  /// </summary>
  private void InitializeComponent() {
    XYDiagram diagram = new XYDiagram();
    Series series = new Series();
    SideBySideBarSeriesView barView = new SideBySideBarSeriesView();
    labelControl1 = new LabelControl();
    chartControl1 = new ChartControl();
    ((ISupportInitialize)chartControl1).BeginInit();
    ((ISupportInitialize)diagram).BeginInit();
    ((ISupportInitialize)series).BeginInit();
    ((ISupportInitialize)barView).BeginInit();
    SuspendLayout();
    // labelControl1
    labelControl1.AllowHtmlString = true;
    labelControl1.AutoSizeMode = LabelAutoSizeMode.Vertical;
    labelControl1.Dock = DockStyle.Top;
    labelControl1.Location = new Point(0, 0);
    labelControl1.Name = "labelControl1";
    labelControl1.Padding = new Padding(4);
    labelControl1.Size = new Size(784, 34);
    labelControl1.TabIndex = 2;
    labelControl1.Text = "<b>A:</b> One\r\n<b>B:</b> Two";
    // chartControl1
    diagram.AxisX.GridLines.Visible = true;
    diagram.AxisX.NumericScaleOptions.AggregateFunction = AggregateFunction.Histogram;
    diagram.AxisX.NumericScaleOptions.IntervalOptions.Count = 7;
    diagram.AxisX.NumericScaleOptions.IntervalOptions.DivisionMode = IntervalDivisionMode.Count;
    diagram.AxisX.NumericScaleOptions.IntervalOptions.GridLayoutMode = GridLayoutMode.GridShiftedLabelCentered;
    diagram.AxisX.NumericScaleOptions.IntervalOptions.Pattern = "{OB}{A1:n4}, {A2:n4}{CB}";
    diagram.AxisX.NumericScaleOptions.ScaleMode = ScaleMode.Interval;
    diagram.AxisX.VisibleInPanesSerializable = "-1";
    diagram.AxisY.VisibleInPanesSerializable = "-1";
    chartControl1.Diagram = diagram;
    chartControl1.Dock = DockStyle.Fill;
    chartControl1.Legend.Visibility = DefaultBoolean.False;
    chartControl1.Location = new Point(0, 34);
    chartControl1.Name = "chartControl1";
    series.Name = "Series 1";
    series.SeriesID = 0;
    barView.BarWidth = 1D;
    series.View = barView;
    chartControl1.SeriesSerializable = new Series[] { series };
    chartControl1.Size = new Size(784, 610);
    chartControl1.TabIndex = 1;
    // HistogramDialog
    AutoScaleDimensions = new SizeF(6F, 13F);
    AutoScaleMode = AutoScaleMode.Font;
    ClientSize = new Size(784, 644);
    Controls.Add(chartControl1);
    Controls.Add(labelControl1);
    IconOptions.ShowIcon = false;
    MaximizeBox = false;
    MinimizeBox = false;
    Name = "HistogramDialog";
    Text = "HistogramDialog";
    ((ISupportInitialize)diagram).EndInit();
    ((ISupportInitialize)barView).EndInit();
    ((ISupportInitialize)series).EndInit();
    ((ISupportInitialize)chartControl1).EndInit();
    ResumeLayout(false);
  }
}
