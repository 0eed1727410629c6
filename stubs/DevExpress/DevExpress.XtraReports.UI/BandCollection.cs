// Stand-in for the reporting library's band list (DevExpress.XtraReports.UI.BandCollection).
using System.Collections.ObjectModel;

namespace DevExpress.XtraReports.UI
{
    public class BandCollection : Collection<Band>
    {
    }
}
