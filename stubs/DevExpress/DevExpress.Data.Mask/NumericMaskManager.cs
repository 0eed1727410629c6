// Stand-in for DevExpress Data.Mask: the mask manager kind a text editor is told to use for numbers.
namespace DevExpress.Data.Mask
{
    public class NumericMaskManager
    {
    }
}
