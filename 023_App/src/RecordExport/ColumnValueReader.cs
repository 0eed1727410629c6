/*
 * Reads one page of a named column's values as strings from a list that both enumerates its items
 * and describes them through ITypedList; any failed lookup yields an empty sequence.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RecordExport
{
    static class ColumnValueReader
    {
        public static IEnumerable<string> ReadColumnValues(object obj, string column, int skip, int pageSize)
        {
            if (obj is IEnumerable<object> enu && obj is ITypedList list)
            {
                var properties = list.GetItemProperties(null);
                if (properties is { } && properties.Find(column, true) != null)
                {
                    // Find above ignores case, but this match is exact, so a column that differs
                    // only in case still returns nothing.
                    var prop = properties.OfType<PropertyDescriptor>().FirstOrDefault(p => p.Name == column && !typeof(System.Collections.ICollection).IsAssignableFrom(p.PropertyType));
                    if (prop != null)
                        return enu.Skip(skip).Take(pageSize).Select(o => prop.GetValue(o)?.ToString()).Where(s => s != null);
                }
            }

            return Enumerable.Empty<string>();
        }
    }
}
