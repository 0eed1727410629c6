// Stand-in for the dashboard library's export request (DevExpress.DashboardCommon.Printing.ExportInfo): which item, or
// the whole dashboard when none, is exported.
namespace DevExpress.DashboardCommon.Printing
{
    public class ExportInfo
    {
        public string DashboardItemName { get; set; } = string.Empty;
    }
}
