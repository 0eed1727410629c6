/*
 * Makes the C runtime reachable for native importer code: it adds the architecture's CRT folder
 * beside this assembly to PATH when that folder exists and isn't already listed, then loads
 * ucrtbase.dll into the process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Win32Interop {
    internal static class NativeDllLoader {
        [DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr), In] string fileName);

        public static void PrepareRuntime() {
            string binDir = Path.Combine(Path.GetDirectoryName(typeof(NativeDllLoader).Assembly.Location), "Microsoft.VC142.CRT." + (Environment.Is64BitProcess ? "x64" : "x86"));
            if (Directory.Exists(binDir)) {
                string pathValue = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
                if (!pathValue.Contains(binDir)) {
                    // Blank parts are dropped, so an empty PATH becomes just the folder.
                    string path = string.Join(";", new[] { pathValue, binDir }.Where((string p) => !string.IsNullOrWhiteSpace(p)));
                    Environment.SetEnvironmentVariable("PATH", path);
                }
            }
            LoadLibrary("ucrtbase.dll");
        }
    }
}
