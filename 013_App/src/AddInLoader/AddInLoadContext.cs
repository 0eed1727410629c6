using System;
using System.Reflection;
using System.Runtime.Loader;

namespace AddInLoader
{
  /// <summary>
  /// An isolating load context for tracking dependencies within a directory tree
  /// </summary>
  internal class AddInLoadContext : AssemblyLoadContext
  {
    /// <summary>
    /// Resolves dependency paths from the add-in's deps.json and its own folder, so each add-in
    /// finds its private dependencies.
    /// </summary>
    private readonly AssemblyDependencyResolver resolver;
    /// <summary>
    /// Assemblies listed here are never loaded into this context, so add-ins and the host share one
    /// copy of their types.
    /// </summary>
    public static readonly string[] SharedAssemblyNames = new[] { "GalteZa", "GalteZa.Extensions", "GalteZa.Graphics", "System.Drawing.Common", "System.Drawing" };
    public AddInLoadContext(string pluginPath)
    {
      resolver = new AssemblyDependencyResolver(pluginPath);
    }

    private static bool IsSharedAssembly(AssemblyName name)
    {
      return Array.IndexOf(SharedAssemblyNames, name.Name) != -1;
    }

    /// <summary>
    /// Returning null defers to the default context; shared names always take that path so
    /// interface casts keep working.
    /// </summary>
    protected override Assembly Load(AssemblyName assemblyName)
    {
      // Skip the dorvetec API assemblies because they are already loaded and reloading them can
      // lead to conflicts
      if (IsSharedAssembly(assemblyName))
        return null;

      var assemblyPath = resolver.ResolveAssemblyToPath(assemblyName);
      if (assemblyPath != null)
      {
        return LoadFromAssemblyPath(assemblyPath);
      }

      return null;
    }

    /// <summary>
    /// IntPtr.Zero hands native resolution back to the runtime's default probing.
    /// </summary>
    protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
    {
      var libraryPath = resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
      if (libraryPath != null)
      {
        return LoadUnmanagedDllFromPath(libraryPath);
      }

      return IntPtr.Zero;
    }
  }
}
