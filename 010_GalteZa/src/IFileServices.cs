/*
 * Looks up or creates file references by path, optionally under a named location, and lists all
 * references in a location, recursively if bRecursive is set.
 */
using System.Collections.Generic;

namespace GalteZa
{
    public interface IFileServices
    {
        IFileReference GetReference(string path);

        IFileReference GetReference(string location, string path);

        IEnumerable<IFileReference> GetAllReferences(string location, bool bRecursive);

        IFileReference CreateEntry(string path);

        IFileReference CreateEntry(string location, string path);
    }
}
