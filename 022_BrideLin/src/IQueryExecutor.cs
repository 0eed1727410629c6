/*
 * Disposable query runner. CanQuery reports availability, and ExecuteAsync takes the generic
 * IQuery<TResult> and returns a typed QueryResult.
 */
using System;
using System.Threading.Tasks;

namespace BrideLin;
public interface IQueryExecutor : IDisposable
{
	public bool CanQuery { get; }
    System.Threading.Tasks.Task<QueryResult<TResult>> ExecuteAsync<TResult>(IQuery<TResult> query, QueryContext queryContext);
}
