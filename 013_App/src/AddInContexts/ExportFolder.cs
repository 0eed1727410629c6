using System;
using System.IO;

namespace AddInContexts;

/// <summary>
/// A new, uniquely named folder for one set of script exports or imports, made under a kind
/// folder ("Exports", "Imports") of the given location; disposing it deletes the folder and all
/// in it. It may be disposed more than once.
/// </summary>
internal class ExportFolder : IDisposable
{
    /// <summary>
    /// The folder's full path
    /// </summary>
    private readonly string path;

    /// <summary>
    /// Makes the folder at once, under <paramref name="location"/>\<paramref name="kind"/>.
    /// </summary>
    public ExportFolder(string location, string kind)
    {
        path = Path.Combine(location, kind, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
    }

    /// <summary>
    /// The folder's full path, for the scripts to use.
    /// </summary>
    public string GetPath() => path;

    /// <summary>
    /// Deletes the folder with its contents; a folder already gone or still in use is left as it is.
    /// </summary>
    public void Dispose()
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
