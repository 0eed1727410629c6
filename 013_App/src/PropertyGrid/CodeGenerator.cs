/*
 * A list of name and string-value pairs that also acts as a named collection of grid data-model
 * values. Entries can be looked up by name or by position.
 */
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;

namespace PropertyGrid
{
    internal class GridPropertyValueList : List<GridPropertyValue>, INamedDorvetecCollection<IGridDataModelPropertyValue>
    {
        /// <summary>
        /// Returns the first entry whose name matches under Csv.NameComparer.a. If nothing matches,
        /// the result is null, and later duplicates are never returned.
        /// </summary>
        public IGridDataModelPropertyValue this[string name] => this.FirstOrDefault<GridPropertyValue>(value => Csv.NameComparer.a(value.Name, name));

        IGridDataModelPropertyValue IDorvetecCollection<IGridDataModelPropertyValue>.this[int index] => this[index];

        /// <summary>
        /// The list's own enumerator already yields GridPropertyValue items, and covariance lets it
        /// be returned as the interface enumerator.
        /// </summary>
        IEnumerator<IGridDataModelPropertyValue> IEnumerable<IGridDataModelPropertyValue>.GetEnumerator() => GetEnumerator();
    }

    internal class GridPropertyValue : IGridDataModelPropertyValue
    {
        public GridPropertyValue(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name => this.name;

        public string StringValue => this.value;

        private readonly string name;

        private readonly string value;
    }
}
