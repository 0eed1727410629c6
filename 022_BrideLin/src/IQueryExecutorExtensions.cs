/*
 * Runs a query through the executor when only the non-generic IQuery is at hand.
 * GetQueryReturnType reads T from the query's IQuery<T> interface. Reflection then closes either
 * the synchronous Execute<TResult> or the private ExecuteAsyncImpl<TResult> over T and invokes it.
 * Both paths repackage the typed result as a QueryResult<object> built from its ObjectData,
 * TotalCount and Status.
 */
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BrideLin
{
    public static class IQueryExecutorExtensions
    {
        static IQueryExecutorExtensions()
        {
            var methods = typeof(IQueryExecutorExtensions).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).ToArray();

            _executeSyncMethodInfo = methods.First(m => m.Name == nameof(Execute));
            _executeAsyncMethodInfo = methods.First(m => m.Name == nameof(ExecuteAsyncImpl));
        }

        private static readonly MethodInfo _executeSyncMethodInfo;
        private static readonly MethodInfo _executeAsyncMethodInfo;

        public static QueryResult<TResult> Execute<TResult>(this IQueryExecutor executor, IQuery<TResult> query, QueryContext queryContext)
            => executor.ExecuteAsync(query, queryContext).GetAwaiter().GetResult();

        /// <summary>
        /// Awaiting here widens the typed result to QueryResult, so the returned
        /// Task&lt;QueryResult&gt; can be cast by a caller that does not know TResult.
        /// </summary>
        private static async Task<QueryResult> ExecuteAsyncImpl<TResult>(this IQueryExecutor executor, IQuery<TResult> query, QueryContext queryContext) =>
            await executor.ExecuteAsync(query, queryContext);

        private static System.Type GetQueryReturnType(IQuery query)
        {
            var type = query.GetType();
            System.Type returnType = null;
            var ifaces = type.GetInterfaces();

            foreach (var iface in ifaces)
            {
                if (iface.IsGenericType)
                {
                    if (iface.GetGenericTypeDefinition() == typeof(IQuery<>))
                    {
                        // If the type implements IQuery<T> more than once, the last interface
                        // listed wins; with none, null is returned.
                        returnType = iface.GetGenericArguments()[0];
                    }
                }
            }

            return returnType;
        }

        public static QueryResult<object> Execute(this IQueryExecutor executor, IQuery query, QueryContext queryContext)
        {
            var returnType = GetQueryReturnType(query);

            if (returnType == null)
            {
                // A query with no IQuery<T> interface yields a null result rather than an
                // exception.
                return null;
            }

            var execMethod = _executeSyncMethodInfo.MakeGenericMethod(returnType);

            // The target is null because Execute<TResult> is static; the executor travels as the
            // extension method's first argument.
            var qr = execMethod.Invoke(null, new object[]
            {
                executor,
                query,
                queryContext
            }) as QueryResult;

            // The null-conditional access turns a missing result into a QueryResult<object> whose
            // data, count and status are all null.
            return new QueryResult<object>(qr?.ObjectData, qr?.TotalCount, qr?.Status);
        }

        public static async Task<QueryResult<object>> ExecuteUntypedAsync(this IQueryExecutor executor, IQuery query, QueryContext queryContext)
        {
            var returnType = GetQueryReturnType(query);

            if (returnType == null)
            {
                return null;
            }

            var execMethod = _executeAsyncMethodInfo.MakeGenericMethod(returnType);
            var task = execMethod.Invoke(executor, new object[]
                {
                    executor,
                    query,
                    queryContext
                }) as Task<QueryResult>;

            var qr = await task;

            return new QueryResult<object>(qr?.ObjectData, qr?.TotalCount, qr?.Status);
        }
    }
}
