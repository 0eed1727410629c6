/*
 * Wraps a typed query as a named log expression. When data is requested, the query runs through
 * the caller's executor and the result is wrapped in an ExpressionLogView together with the stored
 * data formats. If the executor yields null, an empty sequence of T0 is returned instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.DTO;

namespace App.Adapters;

internal class QueryLogExpression<T0>(string name, IQuery<T0> query, LogExpressionNameAndDataFormatDTO[] formats) : ScriptHost.LogExpressionBase(name) where T0 : class, BrideLin.DTO.ILogExpressionRecord
{
    private readonly IQuery<T0> expressionQuery = query;
    private readonly LogExpressionNameAndDataFormatDTO[] dataFormats = formats;

    /// <summary>
    /// This method hides the base GetName and returns the query, not the name string. Callers typed
    /// as this class get the query, while base-typed callers still get the name; GetData relies on
    /// the former.
    /// </summary>
    public new IQuery<T0> GetName()
    {
        return expressionQuery;
    }

    public LogExpressionNameAndDataFormatDTO[] GetFormats()
    {
        return dataFormats;
    }

    public override object GetData(Func<IQuery, QueryResult<object>> executeQuery)
    {
        QueryResult<T0> result = Querying.QueryResultExtensions.InvokeAs(executeQuery, this.GetName());
        if ((object)result == null)
        {
            return Enumerable.Empty<T0>();
        }
        return new ScriptHost.ExpressionLogView<T0>(result, GetFormats());
    }

    public override async Task<object> GetDataAsync(Func<IQuery, Task<QueryResult<object>>> executeQuery)
    {
        var result = await Querying.QueryResultAsyncExtensions.InvokeAsync<T0>(executeQuery, GetName());
        if ((object)result == null)
        {
            return Enumerable.Empty<T0>();
        }

        return new ScriptHost.ExpressionLogView<T0>(result, GetFormats());
    }
}
