// Shim for System.Runtime.Loader.AssemblyLoadContext, which net48 lacks. net48 has one load context
// per domain, so a context here is the resolution rule it states: Load picks the file for a name,
// LoadFromAssemblyPath loads it in the load-from context (which finds its dependencies beside it),
// and a name Load leaves null goes to the default context.
using System.Reflection;
using System.Runtime.InteropServices;

namespace System.Runtime.Loader
{
    public class AssemblyLoadContext
    {
        /// <summary>Returns null to leave the name to the default context.</summary>
        protected virtual Assembly Load(AssemblyName assemblyName)
        {
            return null;
        }

        /// <summary>Returns IntPtr.Zero to leave the name to the runtime's own probing.</summary>
        protected virtual IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            return IntPtr.Zero;
        }

        public Assembly LoadFromAssemblyName(AssemblyName assemblyName)
        {
            return Load(assemblyName) ?? Assembly.Load(assemblyName);
        }

        public Assembly LoadFromAssemblyPath(string assemblyPath)
        {
            return Assembly.LoadFrom(assemblyPath);
        }

        protected IntPtr LoadUnmanagedDllFromPath(string unmanagedDllPath)
        {
            IntPtr handle = Environment.OSVersion.Platform == PlatformID.Win32NT ? LoadLibrary(unmanagedDllPath) : dlopen(unmanagedDllPath, RTLD_NOW);
            if (handle == IntPtr.Zero)
                throw new DllNotFoundException(unmanagedDllPath);
            return handle;
        }

        private const int RTLD_NOW = 2;

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);
    }
}
