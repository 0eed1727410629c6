/*
 * Presents a main file plus a folder of side files as one container store. OpenMainStream returns
 * the main stream, either reopened from its path or wrapped, depending on read mode and signing
 * mode. StreamStore lazily builds a directory-backed archive whose entries are written as
 * individual files. Reads through that archive are served from temporary copies cached per name,
 * so later reads of a name do not see changes made to its file on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Configuration;
using Containers;
using Parsing;

namespace Packaging2
{
    /// <summary>
    /// A handle to an open structured file.
    /// </summary>
    internal class FileSystemContainer : IContainerStore, IDisposable
    {
        private readonly Stream mainStream;
        private readonly bool isReadMode;
        private readonly ContainerSigningMode access;
        private readonly string mainFilePath;
        private readonly ContainerSlot slot;
        private DirectoryStore streamStore;

        public FileSystemContainer(Stream mainFileStream, string mainFilePath, ContainerSlot privilegeLevel, bool isReadMode, ContainerSigningMode keyInfo)
        {
            this.mainStream = mainFileStream;
            this.isReadMode = isReadMode;
            this.mainFilePath = mainFilePath;
            this.slot = privilegeLevel;
            this.access = keyInfo;
        }

        public IArchive StreamStore
        {
            get
            {
                // Built on first access and reused afterwards. For the Primary slot the store
                // lives in a sibling folder named after the main file, so C:\p\proj.simproj gives
                // C:\p\proj.Files, and that folder is created only when writing. Other slots use
                // the main file's own folder.
                if (streamStore == null)
                {
                    var backupDirectory = Path.GetDirectoryName(mainFilePath);

                    if (ContainerSlot.Primary == slot)
                    {
                        var streamFileDirectory = $"{Path.GetFileNameWithoutExtension(mainFilePath)}.Files";
                        backupDirectory = Path.Combine(Path.GetDirectoryName(mainFilePath), streamFileDirectory);

                        if (!isReadMode && !Directory.Exists(backupDirectory))
                        {
                            Directory.CreateDirectory(backupDirectory);
                        }
                    }

                    streamStore = new DirectoryStore(backupDirectory, access);
                }

                return streamStore;
            }
        }

        public Stream OpenMainStream()
        {
            var fileStream = this.mainStream as FileStream;
            // In read mode, a FileStream that can no longer be read is replaced by a fresh read
            // stream opened from the path.
            if (null != fileStream && !fileStream.CanRead && isReadMode)
            {
                return StreamWrappers.a(File.OpenRead(mainFilePath));
            }

            // Only a signed write wraps the output; other write requests get the raw
            // stream.
            if (!isReadMode && ContainerSigningMode.Signed == access)
            {
                return StreamWrappers.A(this.mainStream);
            }

            if (isReadMode)
            {
                return StreamWrappers.a(this.mainStream);
            }

            return this.mainStream;
        }

        /// <summary>
        /// Disposing does nothing, so the main stream and any cached temporary copies stay open.
        /// </summary>
        public void Dispose() { }

        private class DirectoryStore : IArchive
        {
            private string directoryPath;
            private ContainerSigningMode access;
            /// <summary>
            /// Holds only the names handed out by CreateEntry in this instance; files already on
            /// disk are not included.
            /// </summary>
            private List<string> entryNames = new List<string>();
            /// <summary>
            /// Keyed by the name exactly as passed to OpenReadStream, not by the normalized path.
            /// </summary>
            private readonly Dictionary<string, TempFileBackedStream> cachedStreams = new Dictionary<string, TempFileBackedStream>();

            public DirectoryStore(string backupDirectoryPath, ContainerSigningMode EncryptionScheme)
            {
                this.directoryPath = backupDirectoryPath;
                access = EncryptionScheme;
            }

            public IArchiveEntry CreateEntry(string streamName)
            {
                streamName = PathNormalizer.Normalize(streamName);
                var directoryName = Path.GetDirectoryName(streamName);
                var name = Path.GetFileNameWithoutExtension(streamName);
                var extension =Path.GetExtension(streamName);

                var candidateStreamName = streamName;
                var count = 1;

                // A taken name gets a counter before its extension, counting up from 1 until a
                // free name is found. If a\b.xml and a\b1.xml are taken, the next request for
                // a\b.xml gets a\b2.xml.
                while (this.entryNames.Contains(candidateStreamName))
                {
                    candidateStreamName = Path.Combine(directoryName, $"{name}{count}{extension}");
                    count++;
                }

                this.entryNames.Add(candidateStreamName);
                return new DirectoryEntry(this.directoryPath, candidateStreamName, access);
            }

            public Stream OpenReadStream(string streamName)
            {
                TempFileBackedStream cachedStream = null;

                // A cached name gets a new stream over the same temporary copy on each call.
                if (this.cachedStreams.TryGetValue(streamName, out cachedStream))
                {
                    return cachedStream.OpenStream();
                }

                Stream newStream = null;
                var fixedStreamName = PathNormalizer.Normalize(Path.Combine(this.directoryPath, streamName));

                // A missing file returns null and caches nothing, so a later call checks the disk
                // again. Otherwise the file is copied once into a temporary backing file and then
                // closed by the using block.
                if (File.Exists(fixedStreamName))
                {
                    using (var fileStream = File.OpenRead(fixedStreamName))
                    {
                        cachedStream = new TempFileBackedStream(fileStream);
                        this.cachedStreams[streamName] = cachedStream;
                        newStream = cachedStream.OpenStream();
                    }
                }

                return newStream;
            }

            public IEnumerable<string> AvailableStreams
            {
                get
                {
                    // Only top-level file names are listed, so entries created with a subfolder in
                    // their name do not appear. The query runs when enumerated and throws
                    // DirectoryNotFoundException if the folder is absent at that time.
                    return (from m in Directory.EnumerateFiles(this.directoryPath) select Path.GetFileName(m));
                }
            }

            public bool PrepareFromXml(System.Xml.XmlReader reader)
            {
                return false;
            }

            public void WriteToXml(System.Xml.XmlWriter writer)
            {
            }

            private class DirectoryEntry : IArchiveEntry
            {
                private string name;
                private string directoryPath;
                private ContainerSigningMode access;

                public DirectoryEntry(string backupFilePath, string streamFriendlyName, ContainerSigningMode EncryptionType)
                {
                    this.name = streamFriendlyName;
                    this.directoryPath = backupFilePath;
                    access = EncryptionType;
                }

                public string Name
                {
                    get
                    {
                        return this.name;
                    }
                }

                public Stream OpenWriteStream()
                {
                    // Entry names may contain subfolders, so the parent folder is created as
                    // needed. FileMode.Create truncates an existing file.
                    var backupFile = Path.Combine(this.directoryPath, this.name);

                    var directory = Path.GetDirectoryName(backupFile);

                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    Stream s = File.Open(backupFile, FileMode.Create, FileAccess.Write, FileShare.None);

                    // Only ".xml" entries are wrapped, case-insensitively, and only when signed.
                    bool doEncrypt = (ContainerSigningMode.Signed == access) && this.name.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase);

                    return doEncrypt ? StreamWrappers.A(s) : s;
                }
            }
        }
    }
}
