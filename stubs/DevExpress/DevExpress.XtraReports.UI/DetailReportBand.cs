// Stand-in for the reporting library's nested report band (DevExpress.XtraReports.UI.DetailReportBand).
namespace DevExpress.XtraReports.UI
{
    public class DetailReportBand : XtraReportBase
    {
    }
}
