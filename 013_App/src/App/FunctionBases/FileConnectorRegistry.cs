using Constraints;
using System;

namespace App.FunctionBases
{
    /// <summary>
    /// Holds a fixed set of file connectors, built once by the shared Instance.
    /// </summary>
    internal class FileConnectorRegistry : IFileConnectorCollection
    {
        private readonly IFileConnector[] connectors;

        protected FileConnectorRegistry()
        {
            connectors = new IFileConnector[]
            {
                new FolderFileStore(),
                new AzureBlobFileStore(),
                new ItemIdentifiers()
            };
        }

		public int Count
		{
			get
			{
                return connectors.Length;
			}
		}

        public IFileConnector this[int index]
		{
			get
			{
                return connectors[index];
			}
		}

		/// <summary>
		/// Returns the first connector whose UniqueID matches, or null when none does.
		/// </summary>
		public IFileConnector GetFileConnectorFor(Guid guid)
		{
            for (int i = 0; i < connectors.Length; i++)
            {
                var connector = connectors[i];
                if (connector.UniqueID == guid)
                {
                    return connector;
                }
            }
            return null;
		}

		public static readonly IFileConnectorCollection Instance = new FileConnectorRegistry();
    }

    /// <summary>
    /// File-store connector for a folder of the file system (a local folder or a network share):
    /// the locations and paths of the store are folders and files under its root folder.
    /// </summary>
    internal class FolderFileStore : IFileConnector
    {
        public string Name => "FolderFileStore";

        public string Description => "Connect to a folder on this computer or on a network share.\nLocations on this File Store are folders under the root folder. For example [MyFileStore]/A/B/C.txt is the file B/C.txt inside the folder A of the root folder.";

        /// <summary>
        /// The connector's fixed id. The product's own value is not in the source; this is a new
        /// GUID, so a project that saved a folder store under another id does not match it.
        /// </summary>
        public static readonly Guid TypeId = new Guid("BA770717-56BC-42BA-8B96-72FB88253B08");

        public Guid UniqueID => TypeId;

        public byte[] Signature => null;

        public void DefineSchema(ISchemaHolder schemaHolder)
        {
            GalteZa.Extensions.IStringAddInProperty rootProperty = schemaHolder.Schema.AddStringProperty("RootFolder");
            rootProperty.DisplayName = "Root Folder";
            rootProperty.Description = "The folder the locations of this File Store are under.";
        }

        public ILibraryFileStore CreateInstance(IPropertyBag propertyBag)
        {
            return new FolderFileStoreInstance(propertyBag.Properties["RootFolder"]?.Value?.ToString());
        }
    }

    /// <summary>
    /// The default file store's connector: it takes no settings, and its locations are folders of
    /// the file system as they are given.
    /// </summary>
    internal partial class ItemIdentifiers : IFileConnector
    {
        public string Name => "DefaultFileStore";

        public string Description => "The default File Store: locations are folders of the file system.";

        public Guid UniqueID => DefaultFileStoreId;

        public byte[] Signature => null;

        public void DefineSchema(ISchemaHolder schemaHolder)
        {
        }

        public ILibraryFileStore CreateInstance(IPropertyBag propertyBag)
        {
            return new FolderFileStoreInstance(null);
        }
    }

    /// <summary>
    /// A file store in a folder: a location is a folder under the root (or a folder of the file
    /// system when there is no root), and a path a file under the location.
    /// </summary>
    internal class FolderFileStoreInstance : ILibraryFileStore
    {
        private readonly string root;

        public FolderFileStoreInstance(string root)
        {
            this.root = root;
        }

        public void Upload(System.IO.Stream stream, string location, string path)
        {
            string file = GetFile(location, path);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            using (System.IO.FileStream output = System.IO.File.Create(file))
            {
                stream.CopyTo(output);
            }
        }

        public System.IO.Stream OpenRead(string location, string path)
        {
            return System.IO.File.OpenRead(GetFile(location, path));
        }

        /// <summary>
        /// The paths of the files under the location, relative to it; without recursion only the
        /// files directly in it. None when the location's folder does not exist.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetPathsForLocation(string location, bool recursive)
        {
            string folder = GetFolder(location);
            if (!System.IO.Directory.Exists(folder))
                yield break;
            string prefix = folder.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            foreach (string file in System.IO.Directory.EnumerateFiles(folder, "*", recursive ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly))
                yield return file.Substring(prefix.Length);
        }

        private string GetFolder(string location)
        {
            string normalized = (location ?? string.Empty).Replace('/', System.IO.Path.DirectorySeparatorChar);
            return string.IsNullOrEmpty(root) ? normalized : System.IO.Path.Combine(root, normalized.TrimStart(System.IO.Path.DirectorySeparatorChar));
        }

        private string GetFile(string location, string path)
        {
            string relative = (path ?? string.Empty).Replace('/', System.IO.Path.DirectorySeparatorChar).TrimStart(System.IO.Path.DirectorySeparatorChar);
            return System.IO.Path.Combine(GetFolder(location), relative);
        }
    }
}
