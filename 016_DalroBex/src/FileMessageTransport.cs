/*
 * Opens an existing file exclusively in the constructor and gives the stream-based base transport
 * separate read and write streams over that one handle. Connecting needs no extra work, and
 * Dispose closes both streams.
 */
using System;
using System.IO;

namespace DalroBex
{
    /// <summary>
    /// Message transport that reads and writes messages through a single exclusively opened file.
    /// </summary>
    public class FileMessageTransport : StreamMessageTransport, IDisposable
    {
        public FileMessageTransport(string filePath)
        {
            FilePath = filePath;

            // FileMode.Open fails if the file does not exist, and FileShare.None keeps other
            // openers out while this transport holds it.
            var handle = File.OpenHandle(FilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None, FileOptions.None);
            // A buffer size of 1 leaves each stream effectively unbuffered.
            ReadStream = new FileStream(handle, FileAccess.Read, 1, false);
            WriteStream = new FileStream(handle, FileAccess.Write, 1, false);
        }

        private string FilePath { get; }
        private FileStream ReadStream { get; }
        private FileStream WriteStream { get; }

        protected override Stream InStream => ReadStream;
        protected override Stream OutStream => WriteStream;

        public override void Connect() { }
        public override void WaitForConnection() { }
        public void Dispose()
        {
            this.ReadStream.Dispose();
            this.WriteStream.Dispose();
        }
    }
}
