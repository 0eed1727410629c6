/*
 * Base class for named log expressions. It holds the name and requires subclasses to fetch their
 * data, synchronously or asynchronously, through a query executor the caller supplies.
 */
using System;
using System.Threading.Tasks;
using BrideLin;

namespace ScriptHost;

internal abstract class LogExpressionBase(string name)
{
    private readonly string expressionName = name;

    public string GetName()
    {
        return expressionName;
    }

    public abstract object GetData(Func<IQuery, QueryResult<object>> executeQuery);

    public abstract Task<object> GetDataAsync(Func<IQuery, Task<QueryResult<object>>> executeQuery);
}
