using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;

namespace Win32Interop
{
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal class SafeCloseHandle : SafeHandle
    {
        private static readonly IntPtr INVALID_VALUE = new(-1);

        internal SafeCloseHandle() : base(INVALID_VALUE, true)
        {
        }

        internal SafeCloseHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_VALUE, ownsHandle)
        {
            SetHandle(preexistingHandle);
        }

        public override bool IsInvalid => handle.ToInt64() == -1 || handle.ToInt64() == 0;

        protected override bool ReleaseHandle()
        {
            return NativeMethods.FreeLibrary((NativeHandle2)handle);
        }
    }

    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal class SafeObjectHandle : SafeHandle
    {
        private static readonly IntPtr INVALID_VALUE = new(-1);

        internal SafeObjectHandle() : base(INVALID_VALUE, true)
        {
        }

        internal SafeObjectHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_VALUE, ownsHandle)
        {
            SetHandle(preexistingHandle);
        }

        public override bool IsInvalid => handle.ToInt64() == -1 || handle.ToInt64() == 0;

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle((NativeWindowHandle)handle);
        }
    }
}
