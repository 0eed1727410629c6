using System.CodeDom.Compiler;

namespace App.Caching
{
    [System.Flags]
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum AccessFlags : uint
    {
        Extended1 = 65536,
        ExtendedBaseAlt = 131072,
        Extended2 = 262144,
        Extended3 = 524288,
        Extended4 = 16777216,
        Option1 = 0x1,
        Option2 = 0x2,
        Option4 = 0x4,
        Option8 = 0x8,
        Option16 = 0x10,
        Option32 = 0x20,
        Option64 = 0x40,
        Option128 = 0x80,
        Option256 = 0x100,
        MixedAccessA = 0x20008,
        MixedAccessB = 0x200E0,
        ExtendedBase = 0x20000,
        MixedAccessC = 0x20018,
        PairMask = 0x18,
        PairAlias = 0x18,
        AllAccess = 0xF01FF
    }
}
