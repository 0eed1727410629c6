/*
 * Creates XML-backed containers that share a main stream and a lazily built XmlStore. The
 * factory's container name is read at each Open call and copied into the new container, so
 * SetContainerName must run before opening to take effect. The container hands out the main stream
 * on demand, rebuilding it from buffered bytes or from the file path when the original can no
 * longer seek. It then wraps that stream according to the access mode and signing mode.
 */
using System.IO;
using Configuration;
using Containers;
using Parsing;

namespace Packaging2
{
    internal class XmlContainerFactory : IContainerFactory
    {
        private enum AccessMode
        {
            Read,
            Query,
            Write
        }

        private bool fullPathContainer;
        private string temporaryDirectory;

        /// <summary>
        /// The flag is passed unchanged to each container as its isTempDirectory value and from
        /// there to XmlStore; the parameterless constructor sets it to true.
        /// </summary>
        public XmlContainerFactory(bool fullPath)
        {
            this.fullPathContainer = fullPath;
        }

        public XmlContainerFactory() : this(true) { }

        public string GetContainerName()
        {
            return this.temporaryDirectory;
        }

        public void SetContainerName(string path)
        {
            this.temporaryDirectory = path;
        }

        public IContainerStore OpenContainerForRead(Stream stream)
        {
            return new XmlContainer(stream, this.fullPathContainer, AccessMode.Read, ContainerSigningMode.Unsigned, this.GetContainerName());
        }

        public IContainerStore OpenContainerForWrite(Stream stream, ContainerSigningMode securityLevel)
        {
            return new XmlContainer(stream, this.fullPathContainer, AccessMode.Write, securityLevel, this.GetContainerName());
        }

        public IContainerStore OpenContainerForQuery(Stream stream)
        {
            return new XmlContainer(stream, this.fullPathContainer, AccessMode.Query, ContainerSigningMode.Unsigned, this.GetContainerName());
        }

        public bool VerifyContainer(Stream stream, out string error)
        {
            error = null;

            // Only a null stream fails; its contents are not inspected.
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

        private class XmlContainer : IContainerStore, System.IDisposable
        {
            private readonly Stream mainStream;
            private readonly bool isTempDirectory;
            private readonly AccessMode mode;
            private readonly ContainerSigningMode access;
            private readonly string temporaryDirectory;

            private XmlStore streamStore;
            private byte [] bufferedContent;

            public XmlContainer(Stream stream, bool isTempDirectory, AccessMode actionType, ContainerSigningMode privilegeLevel, string temporaryDirectory)
            {
                this.mainStream = stream;
                this.isTempDirectory = isTempDirectory;
                this.mode = actionType;
                this.access = privilegeLevel;
                this.temporaryDirectory = temporaryDirectory;
            }

            public IArchive StreamStore
            {
                get
                {
                    if (streamStore == null)
                    {
                        // Built on first access with the container's flag and name, then reused
                        // afterwards.
                        this.streamStore = new XmlStore(this.isTempDirectory, this.temporaryDirectory);
                    }

                    return this.streamStore;
                }
            }

            public Stream OpenMainStream()
            {
                var currentStream = this.mainStream;

                var inMemoryStream = currentStream as MemoryStream;
                // A MemoryStream that cannot seek is copied to an array once, since ToArray still
                // works after the stream is closed. Each call then gets a new MemoryStream over
                // that same array with its own position.
                if (inMemoryStream != null && false == currentStream.CanSeek)
                {
                    if (this.bufferedContent == null)
                    {
                        this.bufferedContent = inMemoryStream.ToArray();
                    }

                    currentStream = new MemoryStream(this.bufferedContent);
                }
                else
                {
                    var fileStream = currentStream as FileStream;
                    // A FileStream that cannot seek is replaced by a new read stream opened from
                    // its file name, so every such call opens a separate handle.
                    if (fileStream != null && false == currentStream.CanSeek)
                    {
                        currentStream = File.OpenRead(fileStream.Name);
                    }
                }

                // A signed write wraps the stream, other write requests get it
                // unwrapped, and read and query always wrap it.
                if (this.mode == AccessMode.Write)
                {
                    if (this.access == ContainerSigningMode.Signed)
                    {
                        return StreamWrappers.A(currentStream);
                    }
                    return currentStream;
                }

                return StreamWrappers.a(currentStream);
            }

            /// <summary>
            /// Disposing does nothing, so the main stream and any streams returned here are left to
            /// their callers.
            /// </summary>
            public void Dispose() { }
        }
    }
}
