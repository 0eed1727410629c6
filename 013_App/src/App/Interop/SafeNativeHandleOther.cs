namespace App.Interop
{
	using System;
	using System.CodeDom.Compiler;
	using System.Runtime.InteropServices;
	using global::App.Memory;

	[GeneratedCode( "Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR" )]
	internal class SafeNativeHandleOther : SafeHandle
	{
		private static readonly IntPtr InvalidHandleValue = new IntPtr( -1L );

		internal SafeNativeHandleOther()
			: base( InvalidHandleValue, true )
		{
		}

		internal SafeNativeHandleOther( nint preexistingHandle, bool ownsHandle = true )
			: base( InvalidHandleValue, ownsHandle )
		{
			this.SetHandle( preexistingHandle );
		}

		public override bool IsInvalid => this.handle.ToInt64() == -1L || this.handle.ToInt64() == 0L;

		protected override bool ReleaseHandle()
		{
			return (bool)global::AutoCompleteUi.NativeMethods.A( (global::Win32Interop.PointerHandle)this.handle );
		}
	}
}
