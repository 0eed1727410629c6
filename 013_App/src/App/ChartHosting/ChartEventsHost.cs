/*
 * A chart container whose events provider is one default provider, created with the host and
 * returned on every request.
 */
namespace App.ChartHosting
{
    using App.Resources;

    internal class ChartEventsHost : ChartContainer
    {
        private readonly DevExpress.XtraCharts.Native.IChartEventsProvider eventsProvider = new DefaultChartEventsProvider();

        public override DevExpress.XtraCharts.Native.IChartEventsProvider EventsProvider
        {
            get
            {
                return this.eventsProvider;
            }
        }
    }
}
