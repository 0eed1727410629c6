/*
 * Describes a queried result type by its public properties and the one chosen as its key, found
 * either from the type itself or from the type argument of the IQuery<> interface a query type
 * implements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrideLin;

namespace Querying
{
    internal readonly struct QueryKeyInfo
    {
        private readonly List<PropertyInfo> _allProperties;
        private readonly PropertyInfo _keyProperty;
        public QueryKeyInfo(List<PropertyInfo> allProperties, PropertyInfo keyProperty)
        {
            this._allProperties = allProperties;
            this._keyProperty = keyProperty;
        }
        public List<PropertyInfo> AllProperties => this._allProperties;
        public PropertyInfo KeyProperty => this._keyProperty;
        /// <summary>
        /// Both members of Empty are null.
        /// </summary>
        public static readonly QueryKeyInfo Empty = new QueryKeyInfo(null, null);
        public static QueryKeyInfo FromType(Type type)
        {
            var allProperties = type.GetProperties().ToList();
            PropertyInfo keyProperty = null;
            // Candidates are tried in priority order and compared case-insensitively; a type with
            // both Id and Name gets Id, and one with none of the three gets a null key while
            // AllProperties is still filled.
            foreach (var name in new string[] { "publishedexperimentrunid", "id", "name" })
            {
                keyProperty = allProperties.FirstOrDefault(p => String.Compare(p.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
                if (keyProperty != null)
                    break;
            }
            return new QueryKeyInfo(allProperties, keyProperty);
        }

        public static QueryKeyInfo FromQueryInterface(Type queryType)
        {
            Type type = null;
            var interfaces = queryType.GetInterfaces();

            // The loop does not stop at a match, so if several IQuery<> interfaces are
            // implemented, the last one in GetInterfaces order decides the type.
            foreach (Type t in interfaces)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IQuery<>))
                {
                    type = t.GetGenericArguments()[0];
                }
            }
            // A query type without any IQuery<> interface throws an InvalidOperationException with
            // no message.
            if (type == null) throw new InvalidOperationException();
            
            return QueryKeyInfo.FromType(type);
        }
    }
}
