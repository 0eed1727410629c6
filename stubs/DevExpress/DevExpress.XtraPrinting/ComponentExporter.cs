// Stand-in for the printing library's exporter of a printable component (DevExpress.XtraPrinting.ComponentExporter).
namespace DevExpress.XtraPrinting
{
    public class ComponentExporter
    {
        public ComponentExporter(IBasePrintable printable)
        {
            Printable = printable;
        }

        public IBasePrintable Printable { get; }
    }
}
