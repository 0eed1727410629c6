// Stand-in for the dashboard library's export document holder (DevExpress.DashboardCommon.Native.IReportHolder).
namespace DevExpress.DashboardCommon.Native
{
    public interface IReportHolder
    {
    }
}
