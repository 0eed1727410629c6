using System.CodeDom.Compiler;

namespace App.Caching
{
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum ObjectCategory : int
    {
        Category0,
        Category1,
        Category2,
        Category3,
        Category4,
        Category5,
        Category6,
        Category7,
        Category8,
        Category9,
        Category10,
        Category11,
        Category12,
        Category13
    }
}
