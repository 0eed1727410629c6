using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using App.Adapters;
using App.ResourceLocations;
using Csv;

using Dorvetec.DorvetecEnums;

using BrideLin;

namespace Querying;

/// <summary>
/// Resolves a query path into the chain of selectable query options (one selection set per level),
/// an error message (if any), and the object the path ends on.
/// </summary>
internal class QueryPathResolver : IDisposable
{
    private ISelectionSource[] nodes = [];
    public ISelectionSource[] GetNodes() => nodes;
    private void SetNodes(ISelectionSource[] value) => nodes = value;

    private string? errorMessage;
    public string? ErrorMessage
    {
        get => errorMessage;
        private set => errorMessage = value;
    }

    private object? result;
    public object? Result
    {
        get => result;
        private set => result = value;
    }

    private readonly DtoMapper dtoMapper = new();
    internal DtoMapper GetContext() => dtoMapper;

    public const string OverallLabel = "[Overall]";

    /// <summary>
    /// Walks the specified path. Path parts alternate between query names and object ids; for every level the
    /// available queries are collected, the matching one is selected and the object with the given id is looked up.
    /// </summary>
    public async Task ResolveAsync(string path
                , Func<IQuery, Task<QueryResult2<object>>> queryExecutor
        )
    {
        path = path.TrimStart('/');                 // Remove any leading "/" as they are not relevant in this case
        var pathParts = path.Split('/');            // Alternating query names and object ids
        var currentPath = string.Empty;
        object? currentObject = null;
        ErrorMessage = null;

        var options = BuildOptions(GetContext().GetQueries(null), currentPath);
        var rootSelection = new SelectionSet();
        rootSelection.SetPossibleSelections(options);
        // Index 0 is always the overall entry, because BuildOptions puts it first, so an options
        // array is never empty.
        rootSelection.ActiveSelection = options[0];
        var selections = new List<SelectionSet> { rootSelection };

        // Path parts alternate name, id, name, id, so the loop steps by two: index i holds a query
        // name and i + 1 holds the id of a record that query returned. For "/A/7/B", "A" is
        // matched, record 7 is looked up, then "B" is matched among the queries of record 7.
        for (var i = 0; i < pathParts.Length; i += 2)
        {
            var part = pathParts[i];
            // The prefix is built from the raw parts, but option paths use escaped ids (see
            // EscapePathSegment), so an id containing "\" or "/" only matches if the incoming path
            // already carries it in escaped form.
            var prefix = $"/{string.Join("/", pathParts.Take(i + 1))}";

            var match = selections.Last().PossibleSelections?.
                FirstOrDefault(
                    aQp =>
                        NameComparer.A(aQp.Path, prefix)
                    );

            // The overall entry has a null Query and never matches here, so a name that points at
            // it ends the walk with an error just like an unknown name.
            if (match is QueryInfo queryOption && queryOption.Query is not null)
            {
                selections.Last().ActiveSelection = queryOption;
                currentPath += "/" + queryOption.Name;
                currentObject = queryOption.Query;

                // A path that ends on a query name stops here without running that query; the
                // result then wraps the query itself rather than a record.
                if (i + 1 < pathParts.Length)
                {
                    var nextPart = pathParts[i + 1];

                    var (targetObj, serverResult) = await FindItemAsync(queryOption.Query, nextPart, queryExecutor);
                    if (targetObj is null)
                    {
                        ErrorMessage = $"Failed to find object with id '{nextPart}'";

                        // The result is disposed here only because it is not handed to a selection
                        // set; on success it is kept as the set's Items.
                        serverResult?.Dispose();

                        break;
                    }

                    // The id is stored escaped so that the "/" separators of currentPath stay
                    // unambiguous.
                    currentPath += "/" + EscapePathSegment(nextPart);
                    currentObject = targetObj;

                    options = BuildOptions(GetContext().GetQueries(targetObj), currentPath);

                    var selection = new SelectionSet();
                    selection.SetPossibleSelections(options);
                    selection.ActiveSelection = options[0];
                    selection.Items = serverResult;
                    selections.Add(selection);
                }
            }
            else
            {
                ErrorMessage = $"Query '{part}' is not an available query for this object";

                break;
            }
        }

        // Nodes from an earlier resolve are disposed before being replaced, so calling
        // ResolveAsync again on the same resolver does not leak their server results.
        ClearNodes();

        SetNodes([.. selections]);

        // On error the walk stops early, but the nodes and result still reflect the part of the
        // path that resolved.
        if (currentObject is IQuery currentQuery)
            Result = new PathBuilder(currentQuery, currentPath);
        else
        {
            // currentObject is either a query or a found record here. When the path is empty past
            // the root it stays null and is passed on with the null-forgiving operator.
            Result = new CommandSource(this, currentObject!);
        }
    }

    private void ClearNodes()
    {
        foreach (var node in GetNodes())
            (node as IDisposable)?.Dispose();

        SetNodes([]);
    }

    /// <summary>
    /// Returns the name of the first default role that holds the permission, or an empty string.
    /// </summary>
    private static string GetRoleName(PermissionEnum permission)
    {
        // The order sets priority: a permission held by several default roles is labelled with the
        // first role in this chain. A permission held by none gets an empty category.
        return RoleNameIfGranted(DefaultRoles.Administrator, permission)
            ?? RoleNameIfGranted(DefaultRoles.Modeler, permission)
            ?? RoleNameIfGranted(DefaultRoles.Experimenter, permission)
            ?? RoleNameIfGranted(DefaultRoles.Scheduler, permission)
            ?? RoleNameIfGranted(DefaultRoles.Viewer, permission)
            ?? string.Empty;
    }

    private static string? RoleNameIfGranted(DefaultRoleInfo role, PermissionEnum permission)
    {
        if (role.Permissions.Contains(permission))
            return role.Name;

        return null;
    }

    private static string GetCategory(IQuery query, string parentPath)
    {
        // At the root, queries are grouped by role only; below it, type names containing "Log" or
        // "Table" take precedence over the role.
        if (string.IsNullOrEmpty(parentPath) || parentPath == "/")
            return GetRoleName(query.RequiredPermission);

        if (query.GetType().Name.Contains("Log"))
            return "Logs";

        if (query.GetType().Name.Contains("Table"))
            return "Tables";

        return GetRoleName(query.RequiredPermission);
    }

    private static string GetDisplayName(IQuery query)
    {
        // Prefixes are stripped longest first, so "GetModel..." loses "GetModel" rather than just
        // "Get". After one longer prefix is gone, the final "Get" no longer matches.
        return CsvEscaping.A(
            StripPrefix(
                StripPrefix(
                    StripPrefix(
                        StripPrefix(
                            StripPrefix(
                                StripPrefix(query.GetType().Name, "GetModel"),
                                "GetExperimentRunScenario"),
                            "GetExperimentRun"),
                        "GetPublishedPlanResults"),
                    "GetScenarioPlanResults"),
                "Get"));
    }

    private static string StripPrefix(string name, string prefix)
    {
        // A prefix is stripped only if at least two characters would remain, so a type named
        // exactly like a prefix, or the prefix plus one letter, keeps its full name.
        if (name.StartsWith(prefix) && name.Length >= prefix.Length + 2)
            return name.Substring(prefix.Length);

        return name;
    }

    /// <summary>
    /// Builds the list of selectable options below the given path: an overall entry followed by one entry per query.
    /// </summary>
    private ICommandInfo[] BuildOptions(IEnumerable<IQuery> queries, string parentPath)
    {
        ICommandInfo[] options =
        [
            new QueryInfo(OverallLabel, null, string.Empty, parentPath, null),
            .. queries.Select(
                aQuery => new QueryInfo(
                    aQuery.GetType().Name,
                    GetDisplayName(aQuery),
                    GetCategory(aQuery, parentPath),
                    parentPath + "/" + aQuery.GetType().Name,
                    aQuery))
        ];

        return options;
    }

    /// <summary>
    /// For "a/b\c" this gives "a$$b__c". A segment that already contains "__" or "$$" does not
    /// round-trip: it unescapes to "\" or "/".
    /// </summary>
    internal static string EscapePathSegment(string s) => s.Replace("\\", "__").Replace("/", "$$");
    private static string UnescapePathSegment(string s) => s.Replace("__", "\\").Replace("$$", "/");

    private static async Task<(object? foundItem, QueryResult2<object>? result)> FindItemAsync(IQuery query, string target, Func<IQuery, Task<QueryResult2<object>>> queryExecutor)
    {
        var targetInt = default(int?);

        // targetInt stays null when the id is not an integer, so integer keys then never match;
        // the comparison below returns false instead of throwing.
        if (int.TryParse(target, NumberStyles.Any, CultureInfo.InvariantCulture, out var i))
            targetInt = i;

        // The whole query result is fetched and searched client-side for the key; the result is
        // returned even when no item matches so the caller can dispose it.
        var serverResult = await queryExecutor(query);

        var keyInfo = QueryKeyInfo.FromQueryInterface(query.GetType());

        return (serverResult?.Items.FirstOrDefault(
                aO =>
                {
                    object? o = keyInfo.KeyProperty?.GetValue(aO);

                    if (o is null)
                        return false;

                    // Integer keys are compared numerically, so "007" or " 7" still matches key 7.
                    // Other keys are compared as strings against the id as given and unescaped.
                    if (keyInfo.KeyProperty?.PropertyType == typeof(int))
                        return (int)o == targetInt;
                    string? key = o.ToString();
                    return key == target || key == UnescapePathSegment(target);
                }
            ), serverResult);
    }

    public void Dispose()
    {
        ClearNodes();
    }
}

/// <summary>
/// Caches the permissions of users per queries controller for a limited time.
/// </summary>
internal class PermissionCache(Func<string, IQueryExecutor> getQueryExecutorFunc, TimeSpan cacheExpiration)
{
    private Func<string, IQueryExecutor> QueryExecutorFunc { get;} = getQueryExecutorFunc;

    private readonly object dictLock = new();

    private TimeSpan Expiration
    {
        get => cacheExpiration;
    }

    private Dictionary<string, Dictionary<string, CacheEntry>> Cache
    {
        get { return requestorPermissionsCache; }
    }

    private readonly struct CacheEntry(DateTimeOffset expiresUtc, HashSet<PermissionEnum> permissions)
    {
        public DateTimeOffset GetExpiry() => expiresUtc;

        public HashSet<PermissionEnum> GetPermissionSet() => permissions;
    }

    /// <summary>
    /// Caches and retrieves requesting user's permissions related to a particular queries controller for quick authorization checks.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, CacheEntry>> requestorPermissionsCache = [];

    /// <summary>
    /// Generates a cache key for permissions based on user and queries controller.
    /// </summary>
    /// <param name="context">The user context.</param>
    /// <param name="queriesController">The queries controller.</param>
    /// <returns>A string representing the cache key.</returns>
    static string Key(UserContext context, string queriesController) => $"Permissions.{queriesController.ToLower()}.{context.Name.ToLower()}";

    /// <summary>
    /// Retrieves permissions for a user and queries controller, using cache if available.
    /// </summary>
    /// <param name="context">The user context.</param>
    /// <param name="queriesController">The queries controller.</param>
    /// <param name="getQueryExecutorFuncOverride">Optional override for the query executor function.</param>
    /// <returns>A set of permissions for the specified user and queries controller.</returns>
    public HashSet<PermissionEnum> GetPermissions(UserContext context, string queriesController, Func<string, IQueryExecutor>? getQueryExecutorFuncOverride = null)
    {
        lock (dictLock)
        {
            // Controller and user names are lowercased, so lookups ignore case on both levels.
            if (!Cache.TryGetValue(queriesController.ToLower(), out var entry))
            {
                entry = [];

                Cache[queriesController.ToLower()] = entry;
            }

            // An entry is refetched once its expiry is reached. The server call runs inside the
            // lock, so concurrent callers wait on it instead of fetching twice.
            if (!entry.TryGetValue(context.Name.ToLower(), out var existing) || existing.GetExpiry() <= DateTimeOffset.UtcNow)
            {
                var perms = GetPermissionsFromServer(context, queriesController, getQueryExecutorFuncOverride);
                existing = new CacheEntry(DateTimeOffset.UtcNow + Expiration, perms);

                entry[context.Name.ToLower()] = existing;
            }

            // The cached set itself is returned, not a copy, so a caller that modifies it changes
            // the cached permissions until the entry expires.
            return existing.GetPermissionSet();
        }
    }

    /// <summary>
    /// Removes a cache entry for a specified user.
    /// </summary>
    /// <param name="context">The user context.</param>
    /// <param name="queriesController">The queries controller.</param>
    public void Invalidate(UserContext context, string queriesController)
    {
        lock (dictLock)
        {
            if (Cache.TryGetValue(queriesController.ToLower(), out var entry))
            {
                entry.Remove(context.Name.ToLower());
            }
        }
    }

    /// <summary>
    /// Invalidates cache entries based on the type of command executed.
    /// Specific commands related to users and roles trigger cache removal or flush.
    /// </summary>
    /// <param name="cmd">The command executed.</param>
    /// <param name="res">The result of the command.</param>
    /// <param name="forUser">The user context for which the command was executed.</param>
    /// <param name="queriesController">The queries controller.</param>
    public void OnCommandExecuted(ICommand cmd, ICommandResult res, UserContext forUser, string queriesController)
    {
        // Failed commands leave the cache untouched, since they changed nothing on the server.
        if (!res.Succeeded) return;

        if (cmd is BrideLin.Commands.CreateUser createUser)
        {
            // User-specific commands drop only that user's entry. Role and group changes can
            // affect many users, so they drop the whole controller below.
            Invalidate((UserContext)createUser.Name, queriesController);
        }
        else if (cmd is BrideLin.Commands.EditUser editUser)
        {
            Invalidate((UserContext)editUser.Name, queriesController);
        }
        else if (cmd is BrideLin.Commands.SetUserLicenseInfo setLic)
        {
            Invalidate((UserContext)setLic.UserId, queriesController);
        }
        else if (
            cmd is BrideLin.Commands.AddPermissionsToRole
            || cmd is BrideLin.Commands.RemovePermissionsFromRole
            || cmd is BrideLin.Commands.DeleteRole
            || cmd is BrideLin.Commands.EditUserGroup
            || cmd is BrideLin.Commands.AddUsersToGroup
            || cmd is BrideLin.Commands.RemoveUsersFromGroup
            || cmd is BrideLin.Commands.DeleteUserGroup)
        {
            lock (dictLock)
            {
                Cache.Remove(queriesController.ToLower());
            }
        }
    }

    /// <summary>
    /// Queries the server for permissions for a user and a queries controller.
    /// </summary>
    /// <param name="context">The user context.</param>
    /// <param name="queriesController">The queries controller.</param>
    /// <param name="getQueryExecutorFuncOverride">Optional override for the query executor function.</param>
    /// <returns>A set of permissions.</returns>
    private HashSet<PermissionEnum> GetPermissionsFromServer(
            UserContext context,
            string queriesController,
            Func<string, IQueryExecutor>? getQueryExecutorFuncOverride = null
        )
    {
        var exec = (getQueryExecutorFuncOverride ?? QueryExecutorFunc).Invoke(queriesController);

        try
        {
            // When the executor cannot query, an empty set is cached and counts as no permissions
            // until expiry.
            if (exec.CanQuery)
                return new(exec.Execute(new BrideLin.Queries.GetPermissions(), (QueryContext)context).Data);

            return [];
        }
        catch (Exception)
        {
            throw;
        }
    }
}

/// <summary>
/// Converts text values into typed values according to a target expression data format.
/// </summary>
internal static class ValueConverter
{
    /// <summary>
    /// Parses the format name and converts the value; returns null if the format name is unknown.
    /// </summary>
    public static object? ConvertByFormatName(string value, string formatName, DateTime baseTime)
    {
        if (!Enum.TryParse<TargetExpressionDataFormat>(formatName, out var format))
            return null;

        return ConvertByFormat(value, format, baseTime);
    }

    /// <summary>
    /// Converts the value to the given format. Numbers used as date/time values are offsets from the base time.
    /// </summary>
    public static object? ConvertByFormat(string value, TargetExpressionDataFormat format, DateTime baseTime)
    {
        if (value == null)
            return null;

        switch (format)
        {
            case TargetExpressionDataFormat.Real:
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var realValue))
                    return realValue;
                // Unparsable input maps to sentinel values rather than null: -1 for numbers,
                // DateTime.MinValue for dates, false for booleans. Null is kept for a null value
                // and unknown formats.
                return -1d;

            case TargetExpressionDataFormat.Integer:
                if (int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var intValue))
                    return intValue;
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var intAsDouble))
                    return (int)intAsDouble;
                return -1;

            case TargetExpressionDataFormat.DateTime:
                // Numeric text is read as an offset from baseTime before any date parsing. A NaN
                // offset returns a double, not a DateTime, so callers must not assume the result
                // type.
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var offset))
                {
                    if (double.IsNaN(offset))
                        return double.NaN;
                    return baseTime + global::TransformScopes.TimeSpanConverter.A(offset);
                }
                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateValue))
                    return dateValue;
                return DateTime.MinValue;

            case TargetExpressionDataFormat.Boolean:
                if (bool.TryParse(value, out var boolValue))
                    return boolValue;
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var boolAsDouble))
                    return boolAsDouble == 1d;
                return false;

            default:
                return null;
        }
    }
}

/// <summary>
/// Provides extension methods for converting between typed and untyped query result objects.
/// </summary>
internal static class QueryResultExtensions
{
    /// <summary>
    /// Invokes a Func that returns untyped query results and returns the result as a strongly-typed query result.
    /// </summary>
    /// <typeparam name="TResultObject">The type of the result objects in the query result.</typeparam>
    /// <param name="queryResults">
    /// A function that accepts an IQuery and returns a QueryResult containing objects of type Object.
    /// </param>
    /// <returns>
    /// A QueryResult containing objects of type TResultObject.
    /// </returns>
    public static QueryResult<TResultObject> InvokeAs<TResultObject>(
            this Func<IQuery, QueryResult<object>> queryResults
            , IQuery<TResultObject> query
        ) where TResultObject : class
    {
        var qr = queryResults(query);

        // The array cast only succeeds when the underlying array was created as TResultObject[];
        // array covariance allows the cast back but does not convert elements.
        return new((TResultObject[])(object[])qr, qr?.TotalCount);
    }
}

/// <summary>
/// Provides an extension method to invoke a query executor function that returns untyped results and get strongly-typed results.
/// </summary>
internal static class QueryResultAsyncExtensions
{
    /// <summary>
    /// Invokes a Func that returns untyped query results and returns the result as a strongly-typed query result.
    /// </summary>
    /// <typeparam name="TResultObject">The type of the result objects in the query result.</typeparam>
    /// <param name="queryResults">
    /// A function that accepts an IQuery and returns a task producing a QueryResult containing objects of type Object.
    /// </param>
    /// <returns>
    /// A task producing a QueryResult containing objects of type TResultObject.
    /// </returns>
    public static async Task<QueryResult<TResultObject>> InvokeAsync<TResultObject>(
            this Func<IQuery, Task<QueryResult<object>>> queryResults
            , IQuery<TResultObject> query
        ) where TResultObject : class
    {
        var qr = await queryResults(query);

        return new((TResultObject[])(object[])qr, qr?.TotalCount);
    }
}

/// <summary>
/// Provides utility methods for reading property values of entities.
/// </summary>
internal static class PropertyValueReader
{
    /// <summary>
    /// Searches a collection of objects for a property with the specified name and retrieves a list of non-null string representations of that property's values.
    /// </summary>
    public static IEnumerable<string> ReadPropertyStrings(object entities, string labelProperty, int skip, int take)
    {
        // The source must be both enumerable and an ITypedList, since the property descriptors
        // come from the list, not from the items.
        if (entities is IEnumerable<object> list && entities is ITypedList tl)
        {
            // find labels
            var props = tl.GetItemProperties(null);

            if (props is not null && props.Find(labelProperty, true) is not null)
            {
                // Collection-typed properties with the name are skipped, so a label is never read
                // from a nested list.
                var propd = props.OfType<PropertyDescriptor>()
                                  .FirstOrDefault(pd => pd.Name == labelProperty
                                                     && !typeof(ICollection).IsAssignableFrom(pd.PropertyType));

                if (propd is not null)
                {
                    // Skip and take are applied before null values are dropped, so a page can hold
                    // fewer than take strings.
                    return
                            list
                            .Skip(skip).Take(take)
                            .Select(a => propd.GetValue(a)?.ToString())
                            .Where(s => s != null)!;      // satisfies compiler
                }
            }
        }
        return [];
    }
}
