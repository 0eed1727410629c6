/*
 * Adapts a sync or async callback that returns an untyped query result into a typed result for the
 * same query, keeping the total count and leaving the status unset.
 */
using System;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.Enum;
using BrideLin.Queries;

namespace RecordExport
{
    internal static class QueryResultExtensions
    {
        public static QueryResult<T> ToQueryResult<T>(this Func<IQuery, QueryResult<object>> result, IQuery<T> query)
            where T : class
        {
            var data = result(query);
            // The cast to T[] only succeeds if the array's runtime element type is T or derived
            // from it.
            return new QueryResult<T>((T[])(object[])data, data?.TotalCount, default(RequestStatus?));
        }
    }

    internal static class QueryResultAsyncExtensions
    {
        public static async Task<QueryResult<T>> ToQueryResultAsync<T>(this Func<IQuery, Task<QueryResult<object>>> result, IQuery<T> query) where T : class
        {
            var data = await result(query);
            return new QueryResult<T>((T[])(object[])data, data?.TotalCount, default(RequestStatus?));
        }
    }
}
