// Stand-in for the dashboard designer's backstage view (DevExpress.DashboardWin.Bars): its view, tab, buttons and
// recent-dashboards list.
namespace DevExpress.DashboardWin.Bars
{
    public class DashboardBackstageNewButton : DevExpress.XtraBars.Ribbon.BackstageViewButtonItem
    {
    }

    public class DashboardBackstageOpenButton : DevExpress.XtraBars.Ribbon.BackstageViewButtonItem
    {
    }

    public class DashboardBackstageRecentTab : DevExpress.XtraBars.Ribbon.BackstageViewTabItem
    {
    }

    public class DashboardBackstageSaveAsButton : DevExpress.XtraBars.Ribbon.BackstageViewButtonItem
    {
    }

    public class DashboardBackstageSaveButton : DevExpress.XtraBars.Ribbon.BackstageViewButtonItem
    {
    }

    public class DashboardBackstageViewControl : DevExpress.XtraBars.Ribbon.BackstageViewControl
    {
    }

    public class RecentDashboardsControl : DevExpress.XtraBars.Ribbon.RecentItemControl
    {
    }
}
