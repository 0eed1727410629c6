/*
 * Shows an input-parameter source as an item list (an InterfaceView in the upper split panel)
 * above a step-area histogram of its records. Setting CurrentItemSource hands the source to the
 * list and binds its histogram records to the chart. An Application.Idle handler keeps the chart's
 * visibility and title in step with the source, and that subscription is dropped through a
 * notifier kept in the component container that Dispose releases.
 */
#pragma warning disable CA2213

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using App.ListViews;
using DevExpress.Drawing;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using Dorvetec;
using Dorvetec.Subdermal;

namespace App.Dashboards;

internal class InputParameterView : XtraUserControl, IItemSelector<IItemDescriptor>
{
    private InputParameterSource? _model;
    private InterfaceView? _myInterfaceView;
    private System.ComponentModel.IContainer? _components;
    private SplitContainerControl splitContainerControl1 = null!;
    private ChartControl chartControl1 = null!;
    private BindingSource inputParameterHistogramRecordBindingSource = null!;
    private LabelControl labelControl1 = null!;

    public InputParameterView()
    {
        InitializeComponent();

        // Setup events
        if (_components == null) _components = new System.ComponentModel.Container();
        // The notifier's callback is the bool overload below, which removes the static Idle
        // subscription that would otherwise keep this control reachable.
        _components.Add(new DisposeNotifier(OnApplicationIdle));
        _myInterfaceView = new InterfaceView
        {
            Dock = DockStyle.Fill
        };
        splitContainerControl1.Panel1.Controls.Add(_myInterfaceView);
        Application.Idle += OnApplicationIdle;
    }


    private void OnApplicationIdle(bool toShutdown)
    {
        // Only a shutdown notification unsubscribes; false leaves the idle refresh running.
        if (!toShutdown) return;
        Application.Idle -= OnApplicationIdle;
    }

    private void OnApplicationIdle(object? sender, EventArgs? e)
    {
        // The chart shows only when a source is set and has at least one record. Chart and "No
        // histogram" label both fill the lower panel, so hiding the chart leaves the label
        // visible. Titles[0] is the single title added in InitializeComponent.
        chartControl1.Visible = _model != null && _model.GetHistogramRecords().Count > 0;
        chartControl1.Titles[0].Text = _model is null ? string.Empty : _model.GetHistogramTitle();
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public InputParameterSource? CurrentItemSource
    {
        get => _model;
        // Unbinding first keeps the chart off the old records; a null value leaves the chart
        // unbound and passes null to the list.
        set
        {
            // Null out old model
            inputParameterHistogramRecordBindingSource.DataSource = null;

            // Connect model
            _model = value;

            // Update the views
            _myInterfaceView!.CurrentItems = _model;

            // Update the chart
            if (_model != null) inputParameterHistogramRecordBindingSource.DataSource = _model.GetHistogramRecords();
        }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public DorvetecCommand InterfaceCommand { get => _myInterfaceView!.KeyCommand;
        set => _myInterfaceView!.KeyCommand = value;
    }

    public void SelectItem(IItemDescriptor item) => _myInterfaceView!.SelectItem(item);

    public IItemDescriptor? NextItemAfter(IItemDescriptor item) => _myInterfaceView!.NextItemAfter(item);
    public void BeginRenameItemInPlace() => _myInterfaceView!.BeginRenameItemInPlace();

    protected override void Dispose(bool disposing)
    {
        if (disposing && _components != null)
        {
            _components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _components = new System.ComponentModel.Container();
        var xyDiagram1 = new XYDiagram();
        var series1 = new Series();
        var stepAreaSeriesView1 = new StepAreaSeriesView();
        var stepAreaSeriesView2 = new StepAreaSeriesView();
        var chartTitle1 = new ChartTitle();
        splitContainerControl1 = new SplitContainerControl();
        chartControl1 = new ChartControl();
        inputParameterHistogramRecordBindingSource = new BindingSource(_components);
        labelControl1 = new LabelControl();
        ((ISupportInitialize)splitContainerControl1).BeginInit();
        ((ISupportInitialize)splitContainerControl1.Panel1).BeginInit();
        ((ISupportInitialize)splitContainerControl1.Panel2).BeginInit();
        splitContainerControl1.Panel2.SuspendLayout();
        splitContainerControl1.SuspendLayout();
        ((ISupportInitialize)chartControl1).BeginInit();
        ((ISupportInitialize)xyDiagram1).BeginInit();
        ((ISupportInitialize)series1).BeginInit();
        ((ISupportInitialize)stepAreaSeriesView1).BeginInit();
        ((ISupportInitialize)stepAreaSeriesView2).BeginInit();
        ((ISupportInitialize)inputParameterHistogramRecordBindingSource).BeginInit();
        SuspendLayout();
        //
        // splitContainerControl1
        //
        splitContainerControl1.CollapsePanel = SplitCollapsePanel.Panel2;
        splitContainerControl1.Dock = DockStyle.Fill;
        splitContainerControl1.FixedPanel = SplitFixedPanel.None;
        splitContainerControl1.Horizontal = false;
        splitContainerControl1.Location = new Point(0, 0);
        splitContainerControl1.Name = "splitContainerControl1";
        splitContainerControl1.Panel1.Text = "Panel1";
        splitContainerControl1.Panel2.Controls.Add(chartControl1);
        splitContainerControl1.Panel2.Controls.Add(labelControl1);
        splitContainerControl1.Panel2.Text = "Panel2";
        splitContainerControl1.Size = new Size(629, 468);
        splitContainerControl1.SplitterPosition = 248;
        splitContainerControl1.TabIndex = 0;
        splitContainerControl1.Text = "splitContainerControl1";
        //
        // chartControl1
        //
        chartControl1.DataSource = inputParameterHistogramRecordBindingSource;
        xyDiagram1.AxisX.VisibleInPanesSerializable = "-1";
        xyDiagram1.AxisX.WholeRange.AutoSideMargins = false;
        xyDiagram1.AxisX.WholeRange.EndSideMargin = 0D;
        xyDiagram1.AxisX.WholeRange.StartSideMargin = 0D;
        xyDiagram1.AxisY.VisibleInPanesSerializable = "-1";
        chartControl1.Diagram = xyDiagram1;
        chartControl1.Dock = DockStyle.Fill;
        chartControl1.EmptyChartText.Text = "A chart cannot be displayed for this type of Input Parameter";
        chartControl1.Legend.Visibility = DefaultBoolean.False;
        chartControl1.Location = new Point(0, 0);
        chartControl1.Name = "chartControl1";
        series1.ArgumentDataMember = "X";
        series1.ArgumentScaleType = ScaleType.Numerical;
        series1.CrosshairEnabled = DefaultBoolean.False;
        series1.Name = "Series 1";
        series1.SeriesID = 0;
        series1.ValueDataMembersSerializable = "Y";
        series1.View = stepAreaSeriesView1;
        chartControl1.SeriesSerializable = new Series[] { series1 };
        stepAreaSeriesView2.Transparency = 0;
        chartControl1.SeriesTemplate.View = stepAreaSeriesView2;
        chartControl1.Size = new Size(629, 210);
        chartControl1.TabIndex = 0;
        chartTitle1.Dock = ChartTitleDockStyle.Bottom;
        chartTitle1.DXAlignment = DXStringAlignment.Far;
        chartTitle1.DXFont = new DXFont("Tahoma", 8F);
        chartTitle1.EnableAntialiasing = DefaultBoolean.False;
        chartTitle1.Text = "Histogram based on 10,000 Random Samples";
        chartTitle1.TitleID = 0;
        chartControl1.Titles.AddRange(new ChartTitle[] { chartTitle1 });
        //
        // inputParameterHistogramRecordBindingSource
        //
        inputParameterHistogramRecordBindingSource.DataSource = typeof(InputParameterHistogramRecord);
        //
        // labelControl1
        //
        labelControl1.Appearance.Options.UseTextOptions = true;
        labelControl1.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
        labelControl1.AutoSizeMode = LabelAutoSizeMode.None;
        labelControl1.Dock = DockStyle.Fill;
        labelControl1.Location = new Point(0, 0);
        labelControl1.Name = "labelControl1";
        labelControl1.Size = new Size(629, 210);
        labelControl1.TabIndex = 1;
        labelControl1.Text = "No histogram can be displayed.";
        //
        // InputParameterView
        //
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(splitContainerControl1);
        Name = "InputParameterView";
        Size = new Size(629, 468);
        ((ISupportInitialize)splitContainerControl1.Panel1).EndInit();
        ((ISupportInitialize)splitContainerControl1.Panel2).EndInit();
        splitContainerControl1.Panel2.ResumeLayout(false);
        ((ISupportInitialize)splitContainerControl1).EndInit();
        splitContainerControl1.ResumeLayout(false);
        ((ISupportInitialize)xyDiagram1).EndInit();
        ((ISupportInitialize)stepAreaSeriesView1).EndInit();
        ((ISupportInitialize)series1).EndInit();
        ((ISupportInitialize)stepAreaSeriesView2).EndInit();
        ((ISupportInitialize)chartControl1).EndInit();
        ((ISupportInitialize)inputParameterHistogramRecordBindingSource).EndInit();
        ResumeLayout(false);
    }
}
