/*
 * Tells whether the current Windows process is flagged in its token. It opens the process token
 * and reads one information field into four bytes. The result is true only when both calls succeed
 * and those bytes hold a nonzero integer. Any failure gives false, and an exception is also
 * written to the trace.
 */
namespace ScriptHost;

using System;
using System.Diagnostics;
using System.IO.Compression;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Versioning;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32.SafeHandles;
using Python.Runtime;
using GalteZa;

using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using InvalidCastException = System.InvalidCastException;

internal static class WindowsAppContainerDetector
{
	[SupportedOSPlatform("windows")]
	public static bool IsAppContainerProcess()
	{
		bool result;
		try
		{
			SafeFileHandle tokenHandle;
			if (!WindowsTokenNative.OpenProcessTokenHandle(WindowsTokenNative.CurrentProcessHandle(), NativeAccessFlags.Flag4, out tokenHandle))
			{
				result = false;
			}
			else
			{
				byte[] buffer = new byte[4];
				uint returnLength;
				if (!WindowsTokenNative.GetTokenInformationSafe(tokenHandle, NativeCode.Code29, buffer.AsSpan(), out returnLength))
				{
					result = false;
				}
				else
				{
					// BitConverter reads the bytes in machine order, so 01 00 00 00 gives 1 on a
					// little-endian machine.
					result = BitConverter.ToInt32(buffer, 0) != 0;
				}
			}
		}
		catch (Exception ex)
		{
			Trace.WriteLine(string.Format("Could not resolve is application is isolated. Exception: {0}", ex));
			result = false;
		}
		return result;
	}
}
