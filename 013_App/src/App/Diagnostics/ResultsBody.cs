using System.Collections.Generic;
using System.IO;
using System.Threading;
using App.Definitions;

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

        /// <summary>
        /// The results of one table's targets by target name, one result per row; null when the
        /// body holds no section for the table. Nothing in the tree writes table target results
        /// to this stream, so no section is known and no table is found.
        /// </summary>
        public Dictionary<string, ResultItem[]> GetByTable(string tableName) {
            return null;
        }
    }
}
