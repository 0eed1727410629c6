/*
 * Builds file-system containers for one project path and slot, passing the caller's stream through
 * untouched. Read and query both open in read mode and unsigned; only write takes the caller's
 * signing mode.
 */
using System.IO;
using Containers;

namespace Packaging2
{
    internal class SimProjectFileFactory : IContainerFactory
    {
        private readonly string path;
        private readonly ContainerSlot slot;

        /// <summary>
        /// The slot defaults to Primary, which makes the container keep side files in a sibling
        /// .Files folder.
        /// </summary>
        public SimProjectFileFactory(string path, ContainerSlot compressionLevel = ContainerSlot.Primary)
        {
            this.path = path;
            this.slot = compressionLevel;
        }

        public IContainerStore OpenContainerForRead(Stream stream)
        {
            return new FileSystemContainer(stream, this.path, this.slot, true, ContainerSigningMode.Unsigned);
        }

        public IContainerStore OpenContainerForWrite(Stream stream, ContainerSigningMode level)
        {
            return new FileSystemContainer(stream, this.path, this.slot, false, level);
        }

        public IContainerStore OpenContainerForQuery(Stream stream)
        {
            return new FileSystemContainer(stream, this.path, this.slot, true, ContainerSigningMode.Unsigned);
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
    }
}
