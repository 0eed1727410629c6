/*
 * Runs a typed query whose records carry start and end times. It exposes the result, with its data
 * formats, as a TimedRecordAdapter over an ExpressionLogView, using the read mode fixed at
 * construction. A null result yields an empty sequence instead. Create builds three expressions
 * over the same query and formats that differ only in their name suffix and read mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.DTO;

namespace App.Adapters;

internal class TimedLogExpression<T0>(string name, App.ResourceLocations.ReadMode readMode, IQuery<T0> query, LogExpressionNameAndDataFormatDTO[] formats) : ScriptHost.LogExpressionBase(name) where T0 : class, ILogExpressionRecord, ILogStartEndTimeRecord<T0>
{
    private readonly App.ResourceLocations.ReadMode expressionReadMode = readMode;
    private readonly IQuery<T0> expressionQuery = query;
    private readonly LogExpressionNameAndDataFormatDTO[] dataFormats = formats;

    private App.ResourceLocations.ReadMode GetReadMode()
    {
        return expressionReadMode;
    }

    public IQuery<T0> GetQuery()
    {
        return expressionQuery;
    }

    public LogExpressionNameAndDataFormatDTO[] GetFormats()
    {
        return dataFormats;
    }

    public override object GetData(Func<IQuery, QueryResult<object>> executeQuery)
    {
        QueryResult<T0> result = Querying.QueryResultExtensions.InvokeAs(executeQuery, this.GetQuery());
        if ((object)result == null)
        {
            return Enumerable.Empty<T0>();
        }
        return new ScriptHost.TimedRecordAdapter<T0>(GetReadMode(), new ScriptHost.ExpressionLogView<T0>(result, GetFormats()));
    }

    public override async Task<object> GetDataAsync(Func<IQuery, Task<QueryResult<object>>> executeQuery)
    {
        var result = await Querying.QueryResultAsyncExtensions.InvokeAsync<T0>(executeQuery, GetQuery());
        if ((object)result == null)
        {
            return Enumerable.Empty<T0>();
        }

        return new ScriptHost.TimedRecordAdapter<T0>(GetReadMode(), new ScriptHost.ExpressionLogView<T0>(result, GetFormats()));
    }

    /// <summary>
    /// This is an iterator, so nothing is built until it is enumerated, and each enumeration
    /// creates new instances.
    /// </summary>
    public static IEnumerable<ScriptHost.LogExpressionBase> Create(string baseName, IQuery<T0> query, LogExpressionNameAndDataFormatDTO[] formats)
    {
        // Hour, Day and Week pair with the Default, Sequential and Random read modes. For the base
        // name "Load", this yields "Load By Hour", "Load By Day" and "Load By Week".
        yield return new TimedLogExpression<T0>(baseName + " By Hour", App.ResourceLocations.ReadMode.Default, query, formats);
        yield return new TimedLogExpression<T0>(baseName + " By Day", App.ResourceLocations.ReadMode.Sequential, query, formats);
        yield return new TimedLogExpression<T0>(baseName + " By Week", App.ResourceLocations.ReadMode.Random, query, formats);
    }
}
