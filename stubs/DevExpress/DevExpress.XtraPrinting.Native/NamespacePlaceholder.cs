// Stand-in for the namespace DevExpress.XtraPrinting.Native, which the dashboard designer form imports while no App code uses a type
// of it yet; a namespace of a referenced library is only seen when it holds a type, so this empty one holds it.
namespace DevExpress.XtraPrinting.Native
{
    public static class NamespacePlaceholder
    {
    }
}
