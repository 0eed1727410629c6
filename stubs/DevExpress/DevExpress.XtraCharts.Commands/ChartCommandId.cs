// Stand-in for the chart library's command identifiers (DevExpress.XtraCharts.Commands.ChartCommandId).
namespace DevExpress.XtraCharts.Commands
{
    public enum ChartCommandId
    {
        None
    }
}
