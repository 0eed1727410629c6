using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ScriptHost
{
	/// <summary>
	/// The Windows calls that open the current process's access token and read one piece of
	/// information from it.
	/// </summary>
	internal static class WindowsTokenNative
	{
		[DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess")]
		private static extern IntPtr GetCurrentProcess();

		[DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", SetLastError = true)]
		private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out SafeFileHandle tokenHandle);

		[DllImport("advapi32.dll", EntryPoint = "GetTokenInformation", SetLastError = true)]
		private static extern bool GetTokenInformation(SafeFileHandle tokenHandle, int tokenInformationClass, byte[] tokenInformation, uint tokenInformationLength, out uint returnLength);

		/// <summary>The pseudo handle of the current process (it needs no closing).</summary>
		public static IntPtr CurrentProcessHandle() => GetCurrentProcess();

		public static bool OpenProcessTokenHandle(IntPtr processHandle, NativeAccessFlags desiredAccess, out SafeFileHandle tokenHandle)
		{
			return OpenProcessToken(processHandle, (uint)desiredAccess, out tokenHandle);
		}

		/// <summary>Reads the token information of the given class into the buffer.</summary>
		public static bool GetTokenInformationSafe(SafeFileHandle tokenHandle, NativeCode informationClass, Span<byte> buffer, out uint returnLength)
		{
			byte[] information = new byte[buffer.Length];
			bool result = GetTokenInformation(tokenHandle, (int)informationClass, information, (uint)information.Length, out returnLength);
			if (result)
				information.AsSpan(0, (int)Math.Min(returnLength, (uint)information.Length)).CopyTo(buffer);
			return result;
		}
	}
}
