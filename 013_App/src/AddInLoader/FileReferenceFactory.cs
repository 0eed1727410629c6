using Constraints;
using GalteZa;
using System.Collections.Generic;

namespace AddInLoader
{
    internal static class FileReferenceFactory
    {
        public static IFileReference CreateFileReference(ILibraryFileStore model, string name, string location, string path) => new FileReference(model, name, location, path);

        public static IEnumerable<IFileReference> EnumerateFileReferences(ILibraryFileStore model, string name, string location, bool allowPaths)
        {
            foreach (string p in model.GetPathsForLocation(location, allowPaths))
            {
                // Without path entries, any returned path holding a forward or back slash is
                // skipped, so only bare file names at this location are listed.
                if (!allowPaths && (p.Contains("/") || p.Contains("\\")))
                    continue;

                // The location and path go in swapped relative to CreateFileReference, which takes
                // location before path.
                yield return new FileReference(model, name, p, location);
            }
        }
    }
}
