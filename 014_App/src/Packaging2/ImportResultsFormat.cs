using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Containers;
using Parsing;

namespace Packaging2
{
    /// <summary>
    /// Factory for package files (".zip", ".spfx", ".ssfx", ".spdfx" and import results): one zip
    /// archive holding the main XML stream, named after the package type, and the stream store's
    /// entries beside it.
    /// </summary>
    internal class ImportResultsFormat : IContainerFactory
    {
        private readonly string packageType;

        public ImportResultsFormat(string packageType)
        {
            this.packageType = packageType;
        }

        public IContainerStore OpenContainerForRead(Stream stream)
        {
            return new PackageContainer(stream, this.packageType, false, ContainerSigningMode.Unsigned);
        }

        public IContainerStore OpenContainerForWrite(Stream stream, ContainerSigningMode securityLevel)
        {
            return new PackageContainer(stream, this.packageType, true, securityLevel);
        }

        /// <summary>
        /// Query is treated exactly like read.
        /// </summary>
        public IContainerStore OpenContainerForQuery(Stream stream)
        {
            return new PackageContainer(stream, this.packageType, false, ContainerSigningMode.Unsigned);
        }

        public bool VerifyContainer(Stream stream, out string error)
        {
            error = null;

            if (stream == null)
            {
                error = "No valid stream given";
                return false;
            }
            return true;
        }

        public bool SigningPreferred
        {
            get { return false; }
        }

        /// <summary>
        /// An open package. Written entries are kept in memory while the container is open (the
        /// main stream and store entries are written at the same time) and go into the archive
        /// when it is disposed; a read opens the archive once and copies each entry out.
        /// </summary>
        private class PackageContainer : IContainerStore, IDisposable
        {
            private readonly Stream stream;
            private readonly string mainEntryName;
            private readonly bool isWriteMode;
            private readonly ContainerSigningMode access;
            private readonly Dictionary<string, byte[]> writtenEntries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            private readonly List<string> writtenNames = new List<string>();
            private ZipArchive readArchive;
            private PackageStore streamStore;

            public PackageContainer(Stream stream, string packageType, bool isWriteMode, ContainerSigningMode access)
            {
                this.stream = stream;
                this.mainEntryName = packageType + ".xml";
                this.isWriteMode = isWriteMode;
                this.access = access;
            }

            public IArchive StreamStore
            {
                get
                {
                    if (this.streamStore == null)
                    {
                        this.streamStore = new PackageStore(this);
                    }
                    return this.streamStore;
                }
            }

            public Stream OpenMainStream()
            {
                // Only a signed write wraps the output; reads always go through the read wrapper.
                if (this.isWriteMode)
                {
                    Stream main = new EntryStream(this, this.mainEntryName);
                    return ContainerSigningMode.Signed == this.access ? StreamWrappers.A(main) : main;
                }

                Stream content = this.OpenEntry(this.mainEntryName);
                return content == null ? null : StreamWrappers.a(content);
            }

            public void Dispose()
            {
                if (!this.isWriteMode)
                {
                    this.readArchive?.Dispose();
                    this.readArchive = null;
                    return;
                }

                // The caller's stream stays open; it is theirs to close.
                using (var archive = new ZipArchive(this.stream, ZipArchiveMode.Create, true))
                {
                    foreach (string name in this.writtenNames)
                    {
                        ZipArchiveEntry entry = archive.CreateEntry(ToEntryName(name));
                        using (Stream entryStream = entry.Open())
                        {
                            byte[] content = this.writtenEntries[name];
                            entryStream.Write(content, 0, content.Length);
                        }
                    }
                }
                this.stream.Flush();
            }

            internal void Store(string name, byte[] content)
            {
                if (!this.writtenEntries.ContainsKey(name))
                {
                    this.writtenNames.Add(name);
                }
                this.writtenEntries[name] = content;
            }

            /// <summary>
            /// A copy of the entry's data; null when the package has no such entry.
            /// </summary>
            internal Stream OpenEntry(string name)
            {
                byte[] written;
                if (this.writtenEntries.TryGetValue(name, out written))
                {
                    return new MemoryStream(written, false);
                }
                if (this.isWriteMode)
                {
                    return null;
                }

                ZipArchiveEntry entry = this.GetReadArchive().GetEntry(ToEntryName(name));
                if (entry == null)
                {
                    return null;
                }
                var copy = new MemoryStream();
                using (Stream entryStream = entry.Open())
                {
                    entryStream.CopyTo(copy);
                }
                copy.Position = 0;
                return copy;
            }

            internal IEnumerable<string> EntryNames()
            {
                if (this.isWriteMode)
                {
                    return this.writtenNames.Where(n => n != this.mainEntryName).ToList();
                }
                return this.GetReadArchive().Entries
                    .Select(e => e.FullName)
                    .Where(n => n != this.mainEntryName)
                    .Select(n => n.Replace('/', '\\'))
                    .ToList();
            }

            private ZipArchive GetReadArchive()
            {
                if (this.readArchive == null)
                {
                    this.readArchive = new ZipArchive(this.stream, ZipArchiveMode.Read, true);
                }
                return this.readArchive;
            }

            /// <summary>
            /// Store names use '\' between folders, zip entries '/'.
            /// </summary>
            private static string ToEntryName(string name)
            {
                return name.Replace('\\', '/');
            }
        }

        private class PackageStore : IArchive
        {
            private readonly PackageContainer container;

            public PackageStore(PackageContainer container)
            {
                this.container = container;
            }

            public IArchiveEntry CreateEntry(string streamName)
            {
                return new PackageEntry(this.container, streamName);
            }

            /// <summary>
            /// A missing entry yields null rather than an exception.
            /// </summary>
            public Stream OpenReadStream(string streamName)
            {
                Stream content = this.container.OpenEntry(streamName);
                return content == null ? null : StreamWrappers.a(content);
            }

            public IEnumerable<string> AvailableStreams
            {
                get { return this.container.EntryNames(); }
            }

            public bool PrepareFromXml(XmlReader reader)
            {
                return false;
            }

            public void WriteToXml(XmlWriter writer)
            {
            }
        }

        private class PackageEntry : IArchiveEntry
        {
            private readonly PackageContainer container;
            private readonly string name;

            public PackageEntry(PackageContainer container, string name)
            {
                this.container = container;
                this.name = name;
            }

            public string Name
            {
                get { return this.name; }
            }

            public Stream OpenWriteStream()
            {
                return new EntryStream(this.container, this.name);
            }
        }

        /// <summary>
        /// Keeps what is written and stores it under the entry's name when closed.
        /// </summary>
        private class EntryStream : MemoryStream
        {
            private readonly PackageContainer container;
            private readonly string name;

            public EntryStream(PackageContainer container, string name)
            {
                this.container = container;
                this.name = name;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    this.container.Store(this.name, this.ToArray());
                }
                base.Dispose(disposing);
            }
        }
    }
}
