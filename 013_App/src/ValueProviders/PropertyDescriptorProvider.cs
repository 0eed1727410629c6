/*
 * Registers two factories for element reference properties, keyed "ElementProperty" and
 * "NetworkProperty". The second restricts the property to NetworkElementInstance.
 */
using System.Collections.Generic;
using App.Elements;
using App.Expressions2;
using App.Inventory;

namespace ValueProviders
{
    internal class PropertyDescriptorProvider : IFactoryProvider
    {
        public List<FactoryEntry> PropertyDescriptors
        {
            get
            {
                // Each read of this property builds a new list with new entries, so callers never
                // share instances.
                var entries = new List<FactoryEntry>();

                var entry = new FactoryEntry();

                entry.Key = "ElementProperty";
                entry.Create = name => new ElementReferenceProperty(name);
                entries.Add(entry);

                entry = new FactoryEntry();
                entry.Key = "NetworkProperty";
                entry.Create = name => new ElementReferenceProperty(name, typeof(NetworkElementInstance));
                entries.Add(entry);

                return entries;
            }
        }

        /// <summary>
        /// The explicit interface member exposes the same freshly built list.
        /// </summary>
        List<FactoryEntry> IFactoryProvider.Factories => PropertyDescriptors;
    }
}
