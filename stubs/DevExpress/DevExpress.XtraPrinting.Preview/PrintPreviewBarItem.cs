// Stand-in for the print preview's ribbon pieces (DevExpress.XtraPrinting.Preview): a command button, a page group and
// a page of the preview ribbon.
namespace DevExpress.XtraPrinting.Preview
{
    public class PrintPreviewBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class PrintPreviewRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class PrintPreviewRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
    }
}
