// Shim for System.Runtime.Loader.AssemblyDependencyResolver, which net48 lacks. net48 libraries
// carry no deps.json, so a library's dependencies are the files in its own folder.
using System.IO;
using System.Reflection;

namespace System.Runtime.Loader
{
    public sealed class AssemblyDependencyResolver
    {
        private readonly string directory;

        public AssemblyDependencyResolver(string componentAssemblyPath)
        {
            directory = Path.GetDirectoryName(Path.GetFullPath(componentAssemblyPath));
        }

        /// <summary>The library's folder holding <c>name.dll</c>, or null.</summary>
        public string ResolveAssemblyToPath(AssemblyName assemblyName)
        {
            string path = Path.Combine(directory, assemblyName.Name + ".dll");
            return File.Exists(path) ? path : null;
        }

        /// <summary>The library's folder holding the name as given or with the platform's prefix and suffix, or null.</summary>
        public string ResolveUnmanagedDllToPath(string unmanagedDllName)
        {
            foreach (string candidate in new[] { unmanagedDllName, unmanagedDllName + ".dll", "lib" + unmanagedDllName + ".so", unmanagedDllName + ".so" })
            {
                string path = Path.Combine(directory, candidate);
                if (File.Exists(path))
                    return path;
            }
            return null;
        }
    }
}
