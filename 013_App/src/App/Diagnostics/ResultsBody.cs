using System.IO;
using System.Threading;

namespace App.Diagnostics {
    /// <summary>
    /// A replication's table target results as they come back from the statistics repository: the
    /// stream is copied into memory, so the results stay once the repository's stream is closed.
    /// </summary>
    internal class ResultsBody {
        private byte[] tableTargetResults = new byte[0];

        /// <summary>
        /// Reads the whole stream; a cancelled token stops the copy and leaves the results that were
        /// held before.
        /// </summary>
        public void A(Stream stream, CancellationToken cancellationToken) {
            using (MemoryStream copy = new MemoryStream()) {
                byte[] buffer = new byte[81920];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0) {
                    if (cancellationToken.IsCancellationRequested) {
                        return;
                    }
                    copy.Write(buffer, 0, count);
                }
                tableTargetResults = copy.ToArray();
            }
        }
    }
}
