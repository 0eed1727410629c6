namespace Querying {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    using App.ResourceLocations;
    using Csv;
    using BrideLin;
    using BrideLin.Queries;

    /// <summary>
    /// Resolves the automatic grid values for query parameters.
    /// </summary>
    internal class QueryResolver {
        /// <summary>
        /// Gets the values for the CommandType parameter of the audit log.
        /// </summary>
        /// <param name="context">Current PropertyInfo.</param>
        /// <returns>The values for the parameter.</returns>
        public IEnumerable<string> GetCommandTypeSuggestions(PropertyInfo context) {
            // Any property whose name contains the text qualifies, so a name like
            // "CommandTypeFilter" also gets the audit log command types.
            if (context.Name.Contains("CommandType")) {
                return GetAuditLogHelper.AuditableCommandTypes;
            }

            // Null rather than an empty list, so callers can tell "no suggestions apply" from "no
            // values".
            return null;
        }

        /// <summary>
        /// Gets the values for another query for the parameter.
        /// </summary>
        /// <typeparam name="T">The type of values to return.</typeparam>
        /// <param name="query">IQuery that was used to get the values.</param>
        /// <param name="queryExecutor">Function to execute the query.</param>
        /// <returns>IEnumerable of values of a type.</returns>
        private Func<CancellationToken, Task<IEnumerable<T>>> GetDataAsyncImpl<T>(IQuery query, Func<IQuery, CancellationToken, Task<QueryResult2<object>>> queryExecutor) {
            // Nothing runs here; the query executes only when the returned delegate is invoked,
            // once per call.
            return async (ct) => {
                // The result is disposed before the delegate returns, so the items are copied to
                // an array first.
                using (QueryResult2<object> result = await queryExecutor(query, ct)) {
                    if (result == null) {
                        return Enumerable.Empty<T>();
                    }

                    // Items not of type T are dropped silently instead of failing the cast.
                    return result.Items.OfType<T>().ToArray();
                }
            };
        }

        /// <summary>
        /// Gets the values for another query for the parameter.
        /// </summary>
        /// <param name="context">Current PropertyInfo.</param>
        /// <param name="queryExecutor">Function to execute the query.</param>
        /// <returns>The automatic property grid values.</returns>
        public PropertyEntry ResolveQuery(PropertyInfo context, Func<IQuery, CancellationToken, Task<QueryResult2<object>>> queryExecutor) {
            // A plain substring test, so names like "Identifier" pass here and are filtered out by
            // the word split below.
            if (!context.Name.Contains("Id")) {
                return null;
            }

            // For example "UserGroupIds" splits into "User", "Group", "Ids"; index is 2 and the
            // query name becomes "UserGroup".
            string[] text = CsvEscaping.SplitCamelCaseString(context.Name).Split(' ');
            int index = SequenceHelper.FirstIndexOf(text, x => x == "Id" || x == "Ids");

            // At least two words are needed so there is a prefix before the Id word; a bare "Id"
            // property gets nothing.
            if (text.Length >= 2 && index != -1) {
                string queryName = string.Join(string.Empty, text.Take(index));
                // Special case, so "GroupId" looks up "GetUserGroups" rather than "GetGroups".
                if (queryName == "Group") {
                    queryName = "UserGroup";
                }

                // Only query types with a public parameterless constructor qualify, since the
                // instance is created without arguments below.
                Type queryType = DtoMapper.FindQueryTypes().FirstOrDefault(x => x.Name == $"Get{queryName}s" && x.GetConstructor(Array.Empty<Type>())?.GetParameters().Length == 0);
                if (queryType != null) {
                    // Get the return type of the query.
                    Type data = null;
                    // If the type implements several IQuery<> interfaces, the last one found wins.
                    foreach (Type interfaceType in queryType.GetInterfaces()) {
                        if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IQuery<>)) {
                            data = interfaceType.GetGenericArguments()[0];
                        }
                    }

                    if (data == null) {
                        return null;
                    }

                    QueryKeyInfo queryKeyInfo = QueryKeyInfo.FromType(data);
                    if (data != null) {
                        object queryInstance = Activator.CreateInstance(queryType);
                        if (queryInstance == null) {
                            return null;
                        }

                        // GetDataAsyncImpl is generic over a type known only at run time, so it is
                        // closed with MakeGenericMethod and called through reflection.
                        MethodInfo method = GetType().GetMethod(nameof(GetDataAsyncImpl), BindingFlags.NonPublic | BindingFlags.Instance);
                        if (method == null) {
                            return null;
                        }

                        // Value is the Func<CancellationToken, Task<IEnumerable<data>>> built
                        // above; Name is null when the data type has no "Name" property.
                        return new PropertyEntry {
                            Value = method.MakeGenericMethod(data).Invoke(this, new object[] { queryInstance, queryExecutor }),
                            Name = queryKeyInfo.AllProperties?.FirstOrDefault(x => x.Name == "Name")?.Name,
                            Label = queryKeyInfo.KeyProperty?.Name,
                            ValueType = data
                        };
                    }
                 }
            }

            return null;
        }
    }
}
