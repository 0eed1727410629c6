using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RecordExport
{
    /// <summary>
    /// Hold BrideLin.IQuery property information
    /// </summary>
    internal struct KeyPropertyFinder
    {
        /// <summary>
        /// Both fields are null in Empty, so callers must check them before use.
        /// </summary>
        private readonly List<PropertyInfo> propertyList;
        private readonly PropertyInfo keyProperty;

        /// <summary>
        /// Constructs IQuery property information
        /// </summary>
        /// <param name="allProperties">All properties</param>
        /// <param name="sourceProperty">Key property</param>
        public KeyPropertyFinder(List<PropertyInfo> allProperties, PropertyInfo sourceProperty)
        {
            propertyList = allProperties;
            keyProperty = sourceProperty;
        }

        /// <summary>
        /// Default for table we cannot identify
        /// </summary>
        public static readonly KeyPropertyFinder Empty = new KeyPropertyFinder(null, null);

        /// <summary>
        /// All properties
        /// </summary>
        public List<PropertyInfo> AllProperties => propertyList;

        /// <summary>
        /// Get the key property, or null
        /// </summary>
        public PropertyInfo GetKeyProperty() => keyProperty;

        /// <summary>
        /// Get the property information associated with type
        /// </summary>
        /// <param name="type">Type to look for</param>
        /// <returns></returns>
        public static KeyPropertyFinder FindKeyProperty(Type type)
        {
            // Only public instance properties are returned by GetProperties, so private key
            // members are never found.
            var properties = type.GetProperties().ToList();
            PropertyInfo knownProperty = null;
            // Look for unique and reasonable database table names first in this order
            var names = new[] { "publishedexperimentrunid", "id", "name" };
            for (int i = 0; i < names.Length; i++)
            {
                var name = names[i];
                // Matching ignores case, so "ID" or "Name" also match; with no match the key stays
                // null while all properties are still kept.
                knownProperty = properties.FirstOrDefault(p => string.Compare(p.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
                if (knownProperty != null)
                {
                    break;
                }
            }
            return new KeyPropertyFinder(properties, knownProperty);
        }

        /// <summary>
        /// Get the property information for the type associated with the IQuery
        /// </summary>
        /// <param name="type">The BrideLin.IQuery class type to inspect</param>
        /// <returns>Property handlers and key property</returns>
        public static KeyPropertyFinder FindKeyPropertyOfQuery(Type type)
        {
            Type t = null;
            // When several IQuery<> interfaces are implemented, the last one found decides the
            // record type.
            foreach (var iface in type.GetInterfaces())
            {
                if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(BrideLin.IQuery<>))
                {
                    t = iface.GetGenericArguments()[0];
                }
            }
            if (t == null)
            {
                // A type that does not implement IQuery<> cannot be inspected and is rejected here
                // rather than returning Empty.
                throw new InvalidOperationException();
            }
            return FindKeyProperty(t);
        }
    }
}
