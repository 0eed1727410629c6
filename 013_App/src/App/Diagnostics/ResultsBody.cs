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
            tableTargetResults = IRowFilter.ReadAll(stream, cancellationToken) ?? tableTargetResults;
        }
    }
}
