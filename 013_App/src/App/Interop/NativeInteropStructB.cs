namespace App.Interop
{
    /// <summary>
    /// A native structure held in NativeHandlePair. No code reads or writes its fields, so none
    /// are declared.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    struct NativeInteropStructB
    {
    }
}
