namespace App.Resources;
using System;
using System.IO;
using System.Linq;
// For DLLs that are load-in time reliant on static-linked dependencies, preload the DLLs
// in the proper directory so that the OS doesn't attempt to dynamically load the missing DLL.
// This is done by adding the specific VC runtime directory to the path.
internal static class NativeLoader
{
	[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "LoadLibrary", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
	private static extern nint LoadLibrary([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string? fileName);

	public static void EnsureCrtOnPath()
	{
		// The runtime folder sits beside this assembly and is chosen by process bitness.
		string runtimePath = Path.Combine(Path.GetDirectoryName(typeof(NativeLoader).Assembly.Location)!, "Microsoft.VC142.CRT." + (Environment.Is64BitProcess ? "x64" : "x86"));
		if (Directory.Exists(runtimePath))
		{
			string? path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
			// The substring check keeps repeated calls from appending the folder again; empty
			// parts are dropped so no stray separator appears.
			if (!path.Contains(runtimePath))
			{
				string newPath = string.Join(";", new[] { path, runtimePath }.Where(x => !string.IsNullOrWhiteSpace(x)));
				Environment.SetEnvironmentVariable("PATH", newPath);
			}
		}

		// Loads ucrtbase.dll even when no runtime folder exists, and the result is ignored.
		_ = LoadLibrary("ucrtbase.dll");
	}
}
