/*
 * One step of a resolved query path: the selections offered at this step, the one chosen, and an
 * optional paged result that the node owns and releases when it is disposed.
 */
#nullable enable
using System;
using RecordExport;

namespace App.Tables.Columns
{
    internal class QueryNode : QueryNodeBase, IDisposable
    {
        private QuerySelection[] possibleSelections = Array.Empty<QuerySelection>();

        public QuerySelection[] PossibleSelections
        {
            get
            {
                return this.possibleSelections;
            }
        }

        /// <summary>
        /// Stores the caller's array as given; the node keeps it and does not copy it.
        /// </summary>
        public void SetPossibleSelections(QuerySelection[] selections)
        {
            this.possibleSelections = selections;
        }

        public QuerySelection? Selection { get; set; }

        internal PagedResult<object>? Result { get; set; }

        public void Dispose()
        {
            // Result is null when no object lookup produced a result for this step.
            Result?.Dispose();
        }
    }
}
