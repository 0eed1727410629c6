using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using App.Definitions;

namespace App.Diagnostics {
    /// <summary>
    /// A replication's table target results: those its run evaluated (Add), or as they come back
    /// from the statistics repository, whose stream is copied into memory, so the results stay
    /// once the repository's stream is closed.
    /// </summary>
    internal class ResultsBody {
        private byte[] tableTargetResults = new byte[0];

        private readonly Dictionary<string, Dictionary<string, ResultItem[]>> resultsByTable = new Dictionary<string, Dictionary<string, ResultItem[]>>();

        /// <summary>
        /// Reads the whole stream; a cancelled token stops the copy and leaves the results that were
        /// held before.
        /// </summary>
        public void A(Stream stream, CancellationToken cancellationToken) {
            tableTargetResults = IRowFilter.ReadAll(stream, cancellationToken) ?? tableTargetResults;
        }

        /// <summary>
        /// Evaluates each target of the table for each of its rows at the end of the run, the rows
        /// the run added to a top-level table included, as the table's own target results do
        /// (TargetResultCache.UpdateColumn).
        /// </summary>
        public void Add(App.Tables.Table2 table, App.Facility.ObjectRunSpace runSpace) {
            int rowCount = Math.Max(table.GetNameStore().GetBindingList().Count, table.IsTopLevel() ? runSpace?.ObjectProcesses?[table.GetRunIndex()].GetRowCount() ?? 0 : 0);
            var results = new Dictionary<string, ResultItem[]>();
            table.GetScopeContext().ForEachTarget(target => results[target.Name] = Enumerable.Range(0, rowCount).Select(row => target.ComputeTableResult(table, row, runSpace)).ToArray());
            resultsByTable[table.Name] = results;
        }

        /// <summary>
        /// The results of one table's targets by target name, one result per row; null when the
        /// body holds no results of the table. The repository's stream is kept as it came, in no
        /// format read here, so only the results a run added are found.
        /// </summary>
        public Dictionary<string, ResultItem[]> GetByTable(string tableName) {
            Dictionary<string, ResultItem[]> results;
            return resultsByTable.TryGetValue(tableName, out results) ? results : null;
        }
    }
}
