/*
 * Keeps a private temporary copy of a source stream on disk and hands out fresh read-only file
 * streams over it. The copy is held open by a stream opened with DeleteOnClose, so the file lives
 * only as long as that handle. If the file is gone or cannot be opened, a new copy is made from
 * the held stream and the stored path is swapped.
 */
using System;
using System.IO;
using Configuration;
using Publishing;

namespace Containers
{
    internal class TempFileBackedStream
    {
        private Stream tempStream;
        private string tempFilePath;

        public TempFileBackedStream(Stream stream)
        {
            var tuple = CreateTempCopy(stream);
            this.tempStream = tuple.Item1;
            this.tempFilePath = tuple.Item2;
        }

        public Stream OpenStream()
        {
            return StreamWrappers.a(this.OpenTempFileStream());
        }

        public Stream OpenTempFileStream()
        {
            if (!File.Exists(this.tempFilePath))
            {
                var tuple = CreateTempCopy(this.tempStream);
                this.tempStream = tuple.Item1;
                this.tempFilePath = tuple.Item2;
            }

            try
            {
                // Delete and ReadWrite sharing are needed because the holding handle has write
                // access and was opened with DeleteOnClose.
                return new FileStream(this.tempFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 512, FileOptions.None);
            }
            catch(IOException)
            {
                return this.ReopenTempFileStream();
            }
        }

        private Stream ReopenTempFileStream()
        {
            var tuple = CreateTempCopy(this.tempStream);
            this.tempStream = tuple.Item1;
            this.tempFilePath = tuple.Item2;

            return new FileStream(this.tempFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 512, FileOptions.None);
        }

        private static Tuple<Stream, string> CreateTempCopy(Stream sourceStream)
        {
            string fileName = TempPathService.GetInstance().GetNewTempPath();

            // CreateNew fails if the path already exists. The copy starts at the source's current
            // position and is rewound before it is returned.
            FileStream newStream = new FileStream(fileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite, 512, FileOptions.DeleteOnClose);
            sourceStream.CopyTo(newStream);
            newStream.Flush();
            newStream.Position = 0;

            return Tuple.Create<Stream, string>(newStream, fileName);
        }
    }
}
