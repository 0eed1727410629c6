using System;
using System.IO;
using System.Diagnostics;
using Interop;
using Publishing;


namespace Containers
{
    /// <summary>
    /// This file provides access to the streams in the structured file.
    /// </summary>
    internal class FileOpener
    {
        // Header string for gzip
        static readonly string HeaderStr = "gzip";
        /// <summary>
        /// Open a stream based on the presence of the header
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Stream OpenForRead(string fileName)
        {

            // Any failure to find or open the file yields null, not an exception.
            if (!File.Exists(fileName))
                return null;

            Stream stream = null;
            try
            {
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch
            {
                return null;
            }


            // Only these extensions may carry the gzip marker; all others are returned unread.
            if (!ExtensionMatcher.A(System.IO.Path.GetExtension(fileName), ".spf") && !ExtensionMatcher.A(System.IO.Path.GetExtension(fileName), ".ssf") && !ExtensionMatcher.A(System.IO.Path.GetExtension(fileName), ".spdf") && !ExtensionMatcher.A(System.IO.Path.GetExtension(fileName), ".backup"))
            {                 
                return stream;
            }

            string str = null;
            try
            {
                // The marker is stored as UTF-16 chars, two bytes each, so 4 chars take 8 bytes.
                int bufSize = HeaderStr.Length * 2;
                byte[] buf1 = new byte[bufSize];
                stream.Read(buf1, 0, bufSize);
                char[] buf2 = new char[HeaderStr.Length];
                for (int i = 0; i < HeaderStr.Length; i++)
                {
                    buf2[i] = BitConverter.ToChar(buf1, 2 * i);
                }
                str = new string(buf2);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception reading header of file read stream. Message: " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }

            // A short or failed header read leaves a mismatch, so the file is treated as
            // uncompressed and rewound.
            if (str != HeaderStr)
            {
                // File is not compressed...turn it around
                stream.Position = 0;
                return stream;

            }
            else
            {
                // GZip Decompress
                return new GzipDecompressStream(stream);
            }

        }

        /// <summary>
        /// Returns a stream based on the extension.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="log">A reference to the Log, to log any exceptions during this process. 
        /// If null, exceptions will not be logged.</param>
        /// <returns></returns>
        public static Stream OpenForWrite(String fileName, IMessageLogger log = null)
        {
            string fbLastErr;
            return OpenForWrite(fileName, out fbLastErr, log);
        }

        /// <summary>
        /// Returns a stream based on the extension.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="log">A reference to the Log, to log any exceptions during this process. 
        /// If null, exceptions will not be logged.</param>
        /// <returns></returns>
        public static Stream OpenForWrite(String fileName, out string error, IMessageLogger log = null)
        {

            error = null;

            try
            {
                Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);

                // ".backup" is recognised on read but never compressed on write.
                if (!ExtensionMatcher.A(System.IO.Path.GetExtension(fileName), ".spf") && !ExtensionMatcher.A(System.IO.Path.GetExtension(fileName), ".ssf") && !ExtensionMatcher.A(System.IO.Path.GetExtension(fileName), ".spdf"))
                {    
                    return stream;
                }
                
                // gzip compression
                int bufSize = HeaderStr.Length * 2;
                byte[] buf1 = new byte[bufSize];
                char[] buf2 = HeaderStr.ToCharArray();
                for (int i = 0; i < HeaderStr.Length; i++)
                {
                    // Writes the same two-byte-per-char marker that OpenForRead looks for.
                    Array.Copy(BitConverter.GetBytes(buf2[i]), 0, buf1, i * 2, 2);
                }
                stream.Write(buf1, 0, bufSize);

                // Closing the gzip stream also closes the underlying file.
                return new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress);

            }
            catch (IOException ex)
            {
                error = "Exception: " + ex.Message + "\nStack trace: " + ex.StackTrace;

                if (log != null)
                    log.LogMessage("Exception: " + ex.Message);
                if (log != null)
                    log.LogMessage("Stack trace: " + ex.StackTrace);
            }
            catch (UnauthorizedAccessException ex)
            {
                error = "Exception: " + ex.Message + "\nStack trace: " + ex.StackTrace;

                if (log != null)
                    log.LogMessage("Exception: " + ex.Message);
                if (log != null)
                    log.LogMessage("Stack trace: " + ex.StackTrace);
            }

            // Reached only after an exception; error then holds the message and stack trace.
            return null;
        }

        /// <summary>
        /// Decompresses a stream of bytes using the gzip algorithm
        /// and reports an estimated uncompressed length.
        /// </summary>
        class GzipDecompressStream : System.IO.Compression.GZipStream
        {
            public GzipDecompressStream(Stream stream)
                : base(stream, System.IO.Compression.CompressionMode.Decompress)
            {
            }

            /// <summary>
            /// Reports three times the underlying length, an estimate rather than the true size, so
            /// it must not be used for exact buffers.
            /// </summary>
            override public long Length
            {
                get
                {
                    // We are compressing by about 3, so multiply by this ratio.
                    // The length just needs to be "in the ballpark"
                    return BaseStream.Length * 3;
                }
            }
        }

    }
}
