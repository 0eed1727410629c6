// Stand-in for the dashboard designer's look settings of its bars and docking (DevExpress.DashboardWin.Native.DashboardBarAndDockingController).
namespace DevExpress.DashboardWin.Native
{
    public class DashboardBarAndDockingController : DevExpress.XtraBars.BarAndDockingController
    {
    }
}
