/*
 * Supplies chart data and chart event handling. ChartDataSeries is a list of data points that
 * reports display names for data binding. DefaultChartEventsProvider answers the chart's event
 * hooks; all but one are empty, and only series-point drawing is switched on, which sets legend
 * text unless callers have registered their own handlers. ChartEventHost gives each chart
 * container its own provider instance through the EventsProvider override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Native;
using EvlaRex.StatusObjects.DataSource;

namespace App.Resources
{
    class ChartDataSeries : List<EvlaRex.StatusObjects.DataSource.DataPoint>, DevExpress.Data.IDisplayNameProvider
    {
        public string GetDataSourceDisplayName()
        {
            return "Chart Data";
        }

        public string GetFieldDisplayName(string[] fieldNames)
        {
            // Returns the last name in the array, for example ["Point", "Value"] gives "Value"; a
            // null or empty array gives null.
            return fieldNames?.LastOrDefault();
        }
    }

    internal class DefaultChartEventsProvider : DevExpress.XtraCharts.Native.IChartEventsProvider
    {
        
        /// <summary>
        /// Holds every handler combined into one delegate; it is null while none are registered,
        /// and the default legend logic below depends on that.
        /// </summary>
        private Action<CustomDrawSeriesPointEventArgs> customDrawSeriesPointEventHandler;
        public void OnAxisScaleChanged(AxisScaleChangedEventArgs args)
        {
            
        }

        public void OnAxisVisualRangeChanged(AxisRangeChangedEventArgs args)
        {
           
        }

        public void OnAxisWholeRangeChanged(AxisRangeChangedEventArgs args)
        {
           
        }

        public void OnCustomDrawAxisLabel(CustomDrawAxisLabelEventArgs args)
        {
           
        }

        public void OnCustomDrawSeries(CustomDrawSeriesEventArgs args)
        {
            
        }

        public void OnCustomDrawSeriesPoint(CustomDrawSeriesPointEventArgs args)
        {
            // Registered handlers replace the default legend behaviour entirely rather than
            // running after it.
            if (this.customDrawSeriesPointEventHandler != null)
            {
                this.customDrawSeriesPointEventHandler(args);
                return;
            }
            if (args.SeriesPoint != null)
            {
                // By default the legend shows the point's argument.
                args.LegendText = args.SeriesPoint.Argument;
                // The legend text is blanked only when Tag is the boolean false; a Tag of true,
                // null or any non-bool value keeps the argument as legend text.
                if (args.SeriesPoint.Tag != null && args.SeriesPoint.Tag is bool && !((bool)args.SeriesPoint.Tag))
                {
                    args.LegendText = string.Empty;
                }
            }
        }
        public void AddCustomDrawSeriesPointHandler(Action<CustomDrawSeriesPointEventArgs> handler)
        {
            // Combining with a null delegate yields just the new handler; adding the same handler
            // twice makes it run twice per point.
            this.customDrawSeriesPointEventHandler = (Action<CustomDrawSeriesPointEventArgs>)Delegate.Combine(customDrawSeriesPointEventHandler, handler);
        }

        public void RemoveCustomDrawSeriesPointHandler(Action<CustomDrawSeriesPointEventArgs> handler)
        {
            // Delegate.Remove drops one occurrence of the handler; removing the last one leaves
            // null, which brings back the default legend logic.
            this.customDrawSeriesPointEventHandler = (Action<CustomDrawSeriesPointEventArgs>)Delegate.Remove(this.customDrawSeriesPointEventHandler, handler);
        }

        public void OnCustomPaint(CustomPaintEventArgs args)
        {
           
        }

        public void OnCustomizeAutoBindingSettings(EventArgs args)
        {

        }

        public void HandleCustomizeLegend(CustomizeLegendEventArgs args)
        {
            
        }

        public void HandleCustomizeResolveOverlappingMode(CustomizeResolveOverlappingModeEventArgs args)
        {
            
        }

        public void OnCustomizeSimpleDiagramLayout(CustomizeSimpleDiagramLayoutEventArgs args)
        {
            
        }

        public void HandleCustomizeXAxisLabels(CustomizeXAxisLabelsEventArgs args)
        {
           
        }

        public void OnPivotChartingCustomizeLegend(CustomizeLegendEventArgs args)
        {
            
        }

        public void OnPivotChartingCustomizeResolveOverlappingMode(CustomizeResolveOverlappingModeEventArgs args)
        {
            
        }

        public void OnPivotChartingCustomizeXAxisLabels(CustomizeXAxisLabelsEventArgs args)
        {

        }

        public void OnSmallChartTextShowing(EventArgs args)
        {
           
        }

        /// <summary>
        /// Of the Should flags in this class, only ShouldCustomDrawSeriesPoints returns true,
        /// matching the one hook that has a body.
        /// </summary>
        public bool ShouldCustomDrawAxisLabels => false;

        public bool ShouldCustomDrawSeries => false;

        public bool ShouldCustomDrawSeriesPoints => true;

        public void OnDeserialized(EventArgs args)
        {
            
        }

        public bool ShouldRaiseOnDeserialized => false;

        public void OnDrillDownStateChanged(DrillDownStateChangedEventArgs args)
        {
            
        }

        public bool ShouldRaiseDrillDownStateChanged => false;

        /// <summary>
        /// Always returns false for any drill-down state change.
        /// </summary>
        public bool OnDrillDownStateChanging(DrillDownStateChangingEventArgs args)
        {
            return false;
        }

        public void OnCustomizeStackedBarTotalLabel(CustomizeStackedBarTotalLabelEventArgs args)
        {
            
        }

        public void OnCustomizePieTotalLabel(CustomizePieTotalLabelEventArgs args)
        {

        }

        public bool ShouldRaiseDrillDownStateChanging => false;
        public bool ShouldCustomPaint => false;
        public bool ShouldRaiseCustomizeStackedBarTotalLabel => false;
        public bool ShouldRaiseCustomizePieTotalLabel => false;
    }
}

namespace App.ChartHosting
{
    internal class ChartEventHost : App.Resources.ChartContainer
    {
        /// <summary>
        /// Created once per host and never replaced, so handlers added to this provider stay in
        /// effect for the host's lifetime and do not reach other hosts.
        /// </summary>
        readonly IChartEventsProvider chartEventsProvider = new App.Resources.DefaultChartEventsProvider();
        public override IChartEventsProvider EventsProvider
        {
            get { return chartEventsProvider; }
        }
    }
}
