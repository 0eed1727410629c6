/*
 * Finds add-in types in DLLs under the given directories and keeps one instance of each type
 * assignable to T0 in loadedItems, paired with a permission flag. The constructor walks the
 * directories, LoadFromDirectory picks candidate files, CanLoad decides whether a file may be
 * loaded, and LoadFromFile creates instances of the matching types. All loading finishes inside
 * the base constructor, so derived constructors already see the full list.
 */
using System.Collections.Generic;
using AgentStatistics;
using Csv;
using Engine;
using Parsing;
using Resources;

namespace AddInLoader
{
  internal abstract class AddInLoaderBase<T0>
  {
    protected List<LoadedItem<T0>> loadedItems = new();

    /// <summary>
    /// Missing directories are skipped without a log message. For a directory "AddIns" holding a
    /// folder "Foo", every file directly in AddIns goes on to the .dll check, but inside Foo only a
    /// file named "Foo" (ignoring case and extension) does. Folders below Foo are not searched.
    /// </summary>
    protected AddInLoaderBase(string[] directories, ILogSink modelMonitor, ModelContext kernel)
    {
      foreach (var directory in directories)
      {
        if (System.IO.Directory.Exists(directory))
        {
          // Load assemblies in the provided directories
          LoadFromDirectory(directory, null, modelMonitor, kernel);

          // Assume there are folders in the directory corresponding to the entire assembly name (the assembly name goes to the right of the last '.') 
          //  that include the assemblies that contain implementations of the interface 
          var assemblyFolders = System.IO.Directory.GetDirectories(directory);
          foreach (var assemblyFolder in assemblyFolders)
          {
            LoadFromDirectory(assemblyFolder, System.IO.Path.GetFileName(assemblyFolder), modelMonitor, kernel);
          }
        }
      }
    }

    private void LoadFromDirectory(string searchDirectory, string expectedfileName, ILogSink modelMonitor, ModelContext kernel)
    {
      // Get paths to files in the extension
      var extensionFilePaths = System.IO.Directory.GetFiles(searchDirectory);

      foreach (string extensionPath in extensionFilePaths)
      {
        // Inside an assembly folder only the file named like the folder is loaded
        if (expectedfileName == null || string.Compare(System.IO.Path.GetFileNameWithoutExtension(extensionPath), expectedfileName, System.StringComparison.InvariantCultureIgnoreCase) == 0)
        {
          if (NameComparer.A(System.IO.Path.GetExtension(extensionPath), ".dll"))
            LoadFromFile(extensionPath, modelMonitor, kernel);
        }
      }
    }

    private void LoadFromFile(string filePath, ILogSink modelMonitor, ModelContext kernel)
    {
      // Stays null when CanLoad skipped the IsTrustedAssembly check. In that case the check runs
      // here at most once, on the first matching type, and its result is reused for the rest of
      // the file.
      bool? isTrusted;

      if (CanLoad(filePath, modelMonitor, kernel, out isTrusted))
      {
        try
        {
          var loaded = AssemblyLoader.LoadTypes(filePath, modelMonitor);
          if (loaded is null)
            return;

          var assembly = loaded.Item1;

          foreach (var type in loaded.Item2)
          {
            if (typeof(T0).IsAssignableFrom(type))
            {
              // The second argument also allows a non-public parameterless constructor. An
              // abstract matching type, or one with no parameterless constructor, throws here;
              // that ends this file's loop, but items already added stay in loadedItems.
              T0 item = (T0)System.Activator.CreateInstance(type, true);
              if (!isTrusted.HasValue)
                isTrusted = AssemblyLoader.IsTrustedAssembly(filePath, modelMonitor);
              loadedItems.Add(new LoadedItem<T0>(item, isTrusted.HasValue && isTrusted.Value));
              TypeScanner.RegisterAssembly(assembly);
              modelMonitor?.LogMessage($"Loaded type '{type.Name}' from '{filePath}'");
            }
          }
        }
        catch (System.Exception e)
        {
          modelMonitor?.LogMessage($"Exception in loading types from '{filePath}', message: '{e.Message}'");
          // The extra hint is logged only when the exception message contains this code.
          if (e.Message?.Contains("0x80131515") ?? false)
            modelMonitor?.LogMessage($"Loading '{filePath}' may have failed because the DLL was copied from another computer and has been blocked by Windows. To unblock it, copy the file to a user writable directory, right click on it and select Properties, on the General tab, click Unblock, then click OK, and then copy it back to your UserExtensions folder if necessary. See http://www.sevenforums.com/tutorials/124367-open-file-security-warning-unblock-file.html for more information.");
        }
      }
    }

    private bool CanLoad(string filePath, ILogSink modelMonitor, ModelContext kernel, out bool? isTrusted)
    {
      isTrusted = null;
      // When ExportSettings.A(kernel).Bt() is true, the file is loaded with isTrusted left null.
      // Otherwise a file that fails IsTrustedAssembly is logged and not loaded.
      if (ExportSettings.A(kernel).Bt())
      {
        return true;
      }

      if (AssemblyLoader.IsTrustedAssembly(filePath, modelMonitor))  // Don't allow untrusted DLLs
      {
        isTrusted = true;
      }
      else
      {
        isTrusted = false;
        modelMonitor?.LogMessage($"Did not have Dorvetec permission to load '{filePath}'");
        return false;
      }
      return true;
    }
  }
}
