// Stand-in for the chart library's WinForms chart (DevExpress.XtraCharts.ChartControl): a control that holds a chart
// (series, titles, legend, diagram, data binding) and paints it, binding again when its data source's list changes.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraCharts.Native;

namespace DevExpress.XtraCharts
{
    public class CrosshairOptions
    {
        public bool ShowArgumentLine { get; set; } = true;

        public string GroupHeaderPattern { get; set; } = string.Empty;
    }

    public class EmptyChartText
    {
        public string Text { get; set; } = string.Empty;
    }

    public class BorderOptions
    {
        public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;
    }

    public class ChartControl : Control, IChartContainer, ISupportInitialize
    {
        private readonly Chart chart;
        private object dataSource;

        public ChartControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            chart = new Chart(this);
        }

        public event CustomDrawSeriesPointEventHandler CustomDrawSeriesPoint;

        public SeriesCollection Series => chart.Series;

        /// <summary>Replaces the series with these.</summary>
        public Series[] SeriesSerializable
        {
            get
            {
                var series = new Series[chart.Series.Count];
                chart.Series.CopyTo(series, 0);
                return series;
            }
            set
            {
                chart.Series.Clear();
                chart.Series.AddRange(value);
                RefreshData();
            }
        }

        public SeriesBase SeriesTemplate => chart.DataContainer.SeriesTemplate;

        public string SeriesDataMember
        {
            get => chart.DataContainer.SeriesDataMember;
            set
            {
                chart.DataContainer.SeriesDataMember = value;
                RefreshData();
            }
        }

        /// <summary>The data the series read; a list that reports changes is bound again on each change.</summary>
        public object DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource is IBindingList oldList)
                    oldList.ListChanged -= OnListChanged;
                dataSource = value;
                chart.DataContainer.DataSource = value;
                if (dataSource is IBindingList list)
                    list.ListChanged += OnListChanged;
                RefreshData();
            }
        }

        public Diagram Diagram
        {
            get => chart.Diagram;
            set
            {
                chart.Diagram = value;
                Invalidate();
            }
        }

        public ChartTitleCollection Titles => chart.Titles;

        public Legend Legend => chart.Legend;

        public string PaletteName
        {
            get => chart.PaletteName;
            set
            {
                chart.PaletteName = value;
                Invalidate();
            }
        }

        public string AppearanceName
        {
            get => chart.AppearanceName;
            set => chart.AppearanceName = value;
        }

        public CrosshairOptions CrosshairOptions { get; } = new CrosshairOptions();

        public BorderOptions BorderOptions { get; } = new BorderOptions();

        public EmptyChartText EmptyChartText { get; } = new EmptyChartText();

        public void RefreshData()
        {
            chart.RefreshData(true);
            Invalidate();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            RefreshData();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            chart.EmptyText = EmptyChartText.Text;
            chart.DrawContent(e.Graphics, ClientRectangle);
            if (BorderOptions.Visibility == DefaultBoolean.True)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Gray, ButtonBorderStyle.Solid);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (dataSource is IBindingList list)
                    list.ListChanged -= OnListChanged;
                chart.Dispose();
            }
            base.Dispose(disposing);
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            RefreshData();
        }

        Chart IChartContainer.Chart => chart;

        IChartDataProvider IChartContainer.DataProvider => null;

        IChartEventsProvider IChartContainer.EventsProvider => null;

        void IChartContainer.Assign(Chart assigned)
        {
        }

        void IChartContainer.HandleCustomDrawAxisLabel(CustomDrawAxisLabelEventArgs e)
        {
        }

        void IChartContainer.HandleCustomDrawSeriesPoint(CustomDrawSeriesPointEventArgs e)
        {
            CustomDrawSeriesPoint?.Invoke(this, e);
        }
    }
}
