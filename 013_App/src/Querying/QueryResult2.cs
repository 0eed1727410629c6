/*
 * Holds a query's result items, an optional count reported by the server, and an optional resource
 * that Dispose releases.
 */
namespace Querying;

using System;

internal class QueryResult2<T>:
    IDisposable
{
    private readonly IDisposable                           disposable;
    private readonly T[]                                   items;
    private readonly int?                                  totalCount;
    public QueryResult2(T[] items, int? totalCount, IDisposable disposable)
    {
        this.items = items;
        this.totalCount = totalCount;
        this.disposable = disposable;
    }
    
    public T[] Items => items;
    
    public int? TotalCount => totalCount;
    
    public void Dispose()
    {
        disposable?.Dispose();
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public QueryResult2<object> AsUntyped()
    {
        // Copies items into an object array, which is empty when Items is null, and passes the
        // same disposable to the copy, so disposing either result releases that resource.
        var res = new object[this.Items?.Length ?? 0];
        for (var i = 0; i < this.Items?.Length; i++)
        {
            res[i] = this.Items[i]!;
        }
        
        return new QueryResult2<object>(res, this.TotalCount, disposable);
    }
}
