/*
 * Named log expression that runs a typed query and groups the formatted rows into time buckets of
 * a fixed granularity through TimedLogRecordSet. CreateTimeBuckets expands one query into hourly,
 * daily and weekly variants that share the same query and formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.DTO;
using App.OwnerGantt;
using App.Reports;
using RecordExport;

namespace App.Tables.Columns
{
    internal class TimeBucketedLogExpression<T> : LogExpressionBase
        where T : class, ILogExpressionRecord, ILogStartEndTimeRecord<T>
    {
        private readonly Granularity granularity;
        private readonly IQuery<T> query;
        private readonly LogExpressionNameAndDataFormatDTO[] formats;

        public TimeBucketedLogExpression(string name, Granularity granularity, IQuery<T> query, LogExpressionNameAndDataFormatDTO[] formats)
            : base(name)
        {
            this.granularity = granularity;
            this.query = query;
            this.formats = formats;
        }

        private Granularity BucketSize { get { return granularity; } }

        public IQuery<T> Query { get { return query; } }

        public LogExpressionNameAndDataFormatDTO[] Formats { get { return formats; } }

        public override object GetData(Func<IQuery, QueryResult<object>> query)
        {
            // The query parameter is the executor and Query is what it runs. A null result yields
            // an empty sequence rather than a bucketed set.
            var queryResult = QueryResultExtensions.ToQueryResult<T>(query, Query);
            if (queryResult == null)
            {
                return Enumerable.Empty<T>();
            }

            // Rows are formatted first, then bucketed by BucketSize.
            return new TimedLogRecordSet<T>(BucketSize, new ExpressionLogView<T>(queryResult, Formats));
        }

        public override async Task<object> GetDataAsync(Func<IQuery, Task<QueryResult<object>>> query)
        {
            // Same steps as GetData, but the query is awaited.
            var queryResult = await QueryResultAsyncExtensions.ToQueryResultAsync<T>(query, Query);
            if (queryResult == null)
            {
                return Enumerable.Empty<T>();
            }

            return new TimedLogRecordSet<T>(BucketSize, new ExpressionLogView<T>(queryResult, Formats));
        }

        /// <summary>
        /// Lazy iterator: the expressions are built on enumeration, and each enumeration makes new
        /// instances. For the name "Load" it yields "Load By Hour", "Load By Day" and "Load By
        /// Week", in that order.
        /// </summary>
        public static IEnumerable<LogExpressionBase> CreateTimeBuckets(string name, IQuery<T> query, LogExpressionNameAndDataFormatDTO[] formats)
        {
            yield return new TimeBucketedLogExpression<T>(name + " By Hour", App.OwnerGantt.Granularity.Hour, query, formats);
            yield return new TimeBucketedLogExpression<T>(name + " By Day", App.OwnerGantt.Granularity.Day, query, formats);
            yield return new TimeBucketedLogExpression<T>(name + " By Week", App.OwnerGantt.Granularity.Week, query, formats);
        }
    }
}
