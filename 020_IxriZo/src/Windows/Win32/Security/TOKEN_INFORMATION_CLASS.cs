using System.CodeDom.Compiler;

namespace Windows.Win32.Security;

/// <summary>The kind of information GetTokenInformation reads from an access token.</summary>
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal enum TOKEN_INFORMATION_CLASS
{
    TokenIsAppContainer = 29,
}
