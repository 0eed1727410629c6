// Stand-in for the report designer's ribbon window (DevExpress.XtraReports.UserDesigner.XRDesignRibbonFormEx).
namespace DevExpress.XtraReports.UserDesigner
{
    public class XRDesignRibbonFormEx : XRDesignFormExBase
    {
    }
}
