using System.CodeDom.Compiler;

namespace App.Caching
{
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal struct NativeRecord
    {
        internal uint Attributes;

        internal global::System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;

        internal global::System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;

        internal global::System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;

        internal uint FileSizeHigh;

        internal uint FileSizeLow;

        internal uint Reserved0;

        internal uint Reserved1;

        internal uint FileIndexHigh;

        internal uint FileIndexLow;

        internal uint NumberOfLinks;

        internal L Extra;

        internal ushort MajorVersion;

        internal ushort MinorVersion;

        internal unsafe byte* Buffer;

        internal o Owner;

        internal o Parent;

        internal o Child;
    }
}
