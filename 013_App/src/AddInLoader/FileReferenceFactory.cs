/*
 * Presents files of a library file store as IFileReference objects. The factory makes one for a
 * given path, or one for each path the store lists for a location. Reads come straight from the
 * store, while writes build up in a memory stream that uploads its whole content to the store when
 * it is disposed.
 */
using Constraints;
using GalteZa;
using System;
using System.Collections.Generic;
using System.IO;

namespace AddInLoader
{
    internal static class FileReferenceFactory
    {
        public static IFileReference CreateFileReference(ILibraryFileStore model, string name, string location, string path) => new FileReference(model, name, location, path);

        public static IEnumerable<IFileReference> EnumerateFileReferences(ILibraryFileStore model, string name, string location, bool allowPaths)
        {
            // The method is a lazy iterator, so the store is asked for paths only when enumeration
            // starts.
            foreach (string p in model.GetPathsForLocation(location, allowPaths))
            {
                // When paths are not allowed, any entry containing either separator is skipped,
                // even if the store returned it.
                if (!allowPaths && (p.Contains("/") || p.Contains("\\")))
                    continue;

                yield return new FileReference(model, name, location, p);
            }
        }
    }

    /// <summary>
    /// A file in a named file store, by its location in the store and its path there; shown as
    /// [store]/location/path. What is written goes to the store when the stream is closed.
    /// </summary>
    internal sealed class FileReference : IFileReference
    {
        private readonly ILibraryFileStore store;
        private readonly string storeName;
        private readonly string location;
        private readonly string path;

        public FileReference(ILibraryFileStore store, string storeName, string location, string path)
        {
            this.store = store;
            this.storeName = storeName;
            this.location = location;
            this.path = path;
        }

        public string Name => System.IO.Path.GetFileName(this.path);

        /// <summary>
        /// Store "lib", location "docs" and path "a.txt" give "[lib]/docs/a.txt"; an empty location
        /// gives "[lib]/a.txt".
        /// </summary>
        public string Path => string.IsNullOrEmpty(this.location) ? $"[{this.storeName}]/{this.path}" : $"[{this.storeName}]/{this.location}/{this.path}";

        public Stream OpenRead()
        {
            return this.store.OpenRead(this.location, this.path);
        }

        public Stream OpenWrite()
        {
            return new UploadStream(this);
        }

        /// <summary>The file's content to change in memory, written back when the stream is closed.</summary>
        public Stream OpenReadWrite()
        {
            UploadStream stream = new UploadStream(this);
            using (Stream content = OpenRead())
            {
                content.CopyTo(stream);
            }
            // The copy leaves the position at the end, so it is rewound for the caller to read
            // from the start.
            stream.Position = 0;
            return stream;
        }

        /// <summary>A store keeps no write times of its files.</summary>
        public DateTime LastWriteTime => DateTime.MinValue;

        private sealed class UploadStream : MemoryStream
        {
            private readonly FileReference file;
            private bool uploaded;

            public UploadStream(FileReference file)
            {
                this.file = file;
            }

            protected override void Dispose(bool disposing)
            {
                // The flag makes repeated disposal upload only once. Rewinding hands the store the
                // whole content, and this happens before the base dispose closes the stream.
                if (disposing && !this.uploaded)
                {
                    this.uploaded = true;
                    this.Position = 0;
                    this.file.store.Upload(this, this.file.location, this.file.path);
                }
                base.Dispose(disposing);
            }
        }
    }
}
