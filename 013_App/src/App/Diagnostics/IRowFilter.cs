using System.IO;
using System.Threading;

namespace App.Diagnostics {
    /// <summary>
    /// A replication's plan results as they come back from the statistics repository: the stream
    /// is copied into memory, so the results stay once the repository's stream is closed.
    /// </summary>
    internal class IRowFilter {
        private byte[] planResults = new byte[0];

        /// <summary>
        /// Reads the whole stream; a cancelled token stops the copy and leaves the results that were
        /// held before.
        /// </summary>
        public void A(Stream stream, CancellationToken cancellationToken) {
            planResults = ReadAll(stream, cancellationToken) ?? planResults;
        }

        /// <summary>
        /// The whole stream in memory, or null when the token is cancelled before it is read; the
        /// table target results read their stream the same way.
        /// </summary>
        internal static byte[] ReadAll(Stream stream, CancellationToken cancellationToken) {
            using (MemoryStream copy = new MemoryStream()) {
                byte[] buffer = new byte[81920];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0) {
                    if (cancellationToken.IsCancellationRequested) {
                        return null;
                    }
                    copy.Write(buffer, 0, count);
                }
                return copy.ToArray();
            }
        }
    }
}
