using System.CodeDom.Compiler;

namespace Windows.Win32.Security;

/// <summary>Access rights for an access token, as passed to OpenProcessToken.</summary>
[Flags]
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal enum TOKEN_ACCESS_MASK : uint
{
    TOKEN_QUERY = 0x00000008,
}
