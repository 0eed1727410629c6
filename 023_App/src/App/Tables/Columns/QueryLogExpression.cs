/*
 * Named log expression that runs one typed query and wraps its rows, together with the column
 * formats, in an ExpressionLogView.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.DTO;
using App.Reports;
using RecordExport;

namespace App.Tables.Columns
{
    internal class QueryLogExpression<T> : LogExpressionBase
        where T : class, ILogExpressionRecord
    {
        private readonly IQuery<T> query;
        private readonly LogExpressionNameAndDataFormatDTO[] parts;

        public QueryLogExpression(string name, IQuery<T> query, LogExpressionNameAndDataFormatDTO[] parts)
            : base(name)
        {
            this.query = query;
            this.parts = parts;
        }

        /// <summary>
        /// Hides the base string Name only for references typed as QueryLogExpression&lt;T&gt;.
        /// Through LogExpressionBase, as in name lookups, the constructor's string is still
        /// returned.
        /// </summary>
        public new IQuery<T> Name { get { return query; } }

        public LogExpressionNameAndDataFormatDTO[] Formats { get { return parts; } }

        public override object GetData(Func<IQuery, QueryResult<object>> query)
        {
            var queryResult = QueryResultExtensions.ToQueryResult<T>(query, Name);
            // A null query result gives an empty typed sequence rather than null, so callers never
            // receive null.
            if (queryResult == null)
            {
                return Enumerable.Empty<T>();
            }

            return new ExpressionLogView<T>(queryResult, Formats);
        }

        public override async Task<object> GetDataAsync(Func<IQuery, Task<QueryResult<object>>> query)
        {
            // Async twin of GetData with the same null fallback.
            var queryResult = await QueryResultAsyncExtensions.ToQueryResultAsync<T>(query, Name);
            if (queryResult == null)
            {
                return Enumerable.Empty<T>();
            }

            return new ExpressionLogView<T>(queryResult, Formats);
        }
    }
}
