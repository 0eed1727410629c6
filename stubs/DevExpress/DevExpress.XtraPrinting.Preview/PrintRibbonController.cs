// Stand-in for the printing library's preview ribbon link (DevExpress.XtraPrinting.Preview.PrintRibbonController): the
// component that ties the preview ribbon's commands to the print control now shown.
using System.ComponentModel;
using DevExpress.XtraPrinting.Control;

namespace DevExpress.XtraPrinting.Preview
{
    public class PrintRibbonController : Component
    {
        public PrintRibbonController()
        {
        }

        public PrintRibbonController(IContainer container)
        {
            container?.Add(this);
        }

        public PrintControl PrintControl { get; set; }
    }
}
