using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AddInLoader;
using App.Facility;
using GalteZa;

namespace App.Definitions
{
    /// <summary>
    /// The file services an add-in gets from the model (grid data importers and exporters, model
    /// helpers, list properties): a relative path is taken from the folder of the import or export
    /// script data when one is given, else from the project's folder (the replication's project
    /// folder when the run is a replication).
    /// </summary>
    internal class EditorContext : IFileServices
    {
        private readonly FacilityModel model;

        private readonly IReplicationInfo replicationInfo;

        private readonly string importScriptDataFolder;

        private readonly string exportScriptDataFolder;

        public EditorContext(FacilityModel model, IReplicationInfo replicationInfo = null, string importScriptDataFolder = null, string exportScriptDataFolder = null)
        {
            this.model = model;
            this.replicationInfo = replicationInfo;
            this.importScriptDataFolder = importScriptDataFolder;
            this.exportScriptDataFolder = exportScriptDataFolder;
        }

        /// <summary>
        /// The folder relative paths are taken from; null when there is none (a project that has
        /// no file yet), and then a relative path is taken as it is.
        /// </summary>
        private string GetBaseFolder()
        {
            if (!string.IsNullOrEmpty(this.importScriptDataFolder))
            {
                return this.importScriptDataFolder;
            }
            if (!string.IsNullOrEmpty(this.exportScriptDataFolder))
            {
                return this.exportScriptDataFolder;
            }
            if (this.replicationInfo != null)
            {
                return this.replicationInfo.ProjectFolder;
            }
            string projectFile = this.model?.Runtime?.Project?.FileName;
            return string.IsNullOrEmpty(projectFile) ? null : Path.GetDirectoryName(projectFile);
        }

        private string Resolve(string location, string path)
        {
            string folder = this.GetBaseFolder();
            if (!string.IsNullOrEmpty(location))
            {
                folder = folder == null || Path.IsPathRooted(location) ? location : Path.Combine(folder, location);
            }
            if (string.IsNullOrEmpty(path))
            {
                return folder;
            }
            return folder == null || Path.IsPathRooted(path) ? path : Path.Combine(folder, path);
        }

        public IFileReference GetReference(string path)
        {
            return this.GetReference(null, path);
        }

        public IFileReference GetReference(string location, string path)
        {
            return new FileReference(Path.GetFullPath(this.Resolve(location, path)));
        }

        public IEnumerable<IFileReference> GetAllReferences(string location, bool bRecursive)
        {
            string folder = this.Resolve(location, null);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return Enumerable.Empty<IFileReference>();
            }
            return Directory.EnumerateFiles(folder, "*", bRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(file => (IFileReference)new FileReference(Path.GetFullPath(file)));
        }

        public IFileReference CreateEntry(string path)
        {
            return this.CreateEntry(null, path);
        }

        /// <summary>
        /// The folder of the new file is made when it does not exist; the file itself is made when
        /// it is first written.
        /// </summary>
        public IFileReference CreateEntry(string location, string path)
        {
            string fullPath = Path.GetFullPath(this.Resolve(location, path));
            string folder = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return new FileReference(fullPath);
        }

        /// <summary>
        /// A file on disk by its full path.
        /// </summary>
        private sealed class FileReference : IFileReference
        {
            private readonly string path;

            public FileReference(string path)
            {
                this.path = path;
            }

            public string Name => System.IO.Path.GetFileName(this.path);

            public string Path => this.path;

            public Stream OpenRead()
            {
                return new FileStream(this.path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }

            public Stream OpenWrite()
            {
                return new FileStream(this.path, FileMode.Create, FileAccess.Write, FileShare.Read);
            }

            public Stream OpenReadWrite()
            {
                return new FileStream(this.path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            }

            public DateTime LastWriteTime => File.GetLastWriteTime(this.path);
        }
    }
}
