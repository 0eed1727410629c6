// Stand-in for the reporting library's report band (DevExpress.XtraReports.UI.Band): a section of a report layout.
namespace DevExpress.XtraReports.UI
{
    public class Band : XRControl
    {
    }
}
