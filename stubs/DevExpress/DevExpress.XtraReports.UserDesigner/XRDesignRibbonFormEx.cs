// Stand-in for the report designer's ribbon window (DevExpress.XtraReports.UserDesigner.XRDesignRibbonFormEx): the
// designer window with a field list panel docked at its side.
using System.Windows.Forms;

namespace DevExpress.XtraReports.UserDesigner
{
    public class XRDesignRibbonFormEx : XRDesignFormExBase
    {
        public XRDesignRibbonFormEx()
        {
            var fieldList = new DesignDockPanel(DesignDockPanelType.FieldList) { Dock = DevExpress.XtraBars.Docking.DockingStyle.Right, Width = 200 };
            DesignRibbonController.XRDesignDockManager.Add(fieldList);
            Controls.Add(fieldList);
            DesignPanel.ReportStateChanged += (sender, e) => FieldList.Show(fieldList, DesignPanel.Report?.DataSource);
        }

        public XRDesignRibbonController DesignRibbonController { get; } = new XRDesignRibbonController();
    }
}
