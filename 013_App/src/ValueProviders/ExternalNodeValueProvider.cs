/*
 * Builds the choice list for an external node property: the facility's node names, then the names
 * of elements whose definition is exactly ExternalNodePropertyDefinition, with the optional null
 * entry in front. A null facility gives null rather than an empty array.
 */
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Properties;

using System.Collections.Generic;

namespace ValueProviders
{
    internal class ExternalNodeValueProvider : IValueSource
    {
        private string nullEntry;

        public ExternalNodeValueProvider(string nullEntry)
        {
            this.nullEntry = nullEntry;
        }

        public string[] GetValuesUnder(FacilityModel facility)
        {
            if (facility == null)
            {
                return null;
            }
            List<string> collection = new List<string>();
            foreach (ExternalNode node in facility.Nodes)
            {
                collection.Add(node.InstanceName);
            }
            collection.Sort();
            // Each group is sorted on its own. With nodes B and A, property elements Y and X and a
            // null entry N, the result is N, A, B, X, Y.
            List<string> items = new List<string>(facility.GetElementNames(definition => definition.GetType() == typeof(ExternalNodePropertyDefinition)));
            items.Sort();
            collection.AddRange(items);
            if (this.nullEntry != null)
            {
                collection.Insert(0, this.nullEntry);
            }
            return collection.ToArray();
        }
    }
}
