// Stand-in for the printing library's printable contract (DevExpress.XtraPrinting.IBasePrintable): something that
// can be put on printed pages.
namespace DevExpress.XtraPrinting
{
    public interface IBasePrintable
    {
    }
}
