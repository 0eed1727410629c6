/*
 * Disposable server entry point: creates command and query executors per tenant, exposes
 * administration and login storage, and looks up descriptions of command or query types and
 * properties.
 */
using System;
using System.Reflection;

namespace BrideLin;
public interface IBradeLor : IDisposable
{
    ICommandExecutor CreateCommandExecutor(string tenant);
    IQueryExecutor CreateQueryExecutor(string tenant);
    public IBradeLorSystemAdministration SystemAdministration { get; }
    public IBradeLorUserLoginInfoStore UserLoginInfoStore { get; }
    public string GetDescriptionForCommandOrQueryType(Type t);
    public string GetDescriptionForCommandOrQueryProperty(PropertyInfo prop);
}
